/*
 * Checks that a ParticleTile keeps the ParticleTileData object it is given and writes its position
 * both into that data and into the emitter parameters. A clone gets its own data and label, so
 * moving one leaves the other in place. Each test restarts the shared game's font manager before
 * building tiles and removes it in finally, even when an assert fails.
 */
using System.Reflection;
using Microsoft.Xna.Framework;
using NothingEngine.Managers;
using NothingEngine.User_Interface;
using Tower_Defense.DataTypes;
using Tower_Defense.Objects;
using Xunit;

namespace KnightsOfJadora.Tests.TowerDefense
{
    /// <summary>
    /// A particle tile: the place of an emitter on a battle's field, its emitter's name written over it.
    /// </summary>
    public class ParticleTileTests
    {
        /// <summary>
        /// An emitter's data, its position the second of its parameters.
        /// </summary>
        private static ParticleTileData MakeData(string emitter)
        {
            ParticleTileData data = new ParticleTileData(TestGame.Game, Vector3.Zero, 8, 1);
            data.EmitterName = emitter;
            // The tile writes its position into index 1, as the tests check.
            data.parameters = new object[] { 0.5f, Vector3.Zero };
            return data;
        }

        private static Label LabelOf(ParticleTile tile)
        {
            // The label is a private instance field, so reflection reads it by name; renaming the
            // field breaks this helper.
            return (Label)typeof(ParticleTile).GetField("label", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tile);
        }

        [Fact]
        public void DataGivenToATileIsTheDataItHoldsAndMoves()
        {
            TestGame.Game.RestartFontManager();
            FontManager fonts = TestGame.Game.FontManager;
            try
            {
                ParticleTile tile = new ParticleTile("tile", MakeData("Fire"));
                ParticleTileData smoke = MakeData("Smoke");
                tile.Data = smoke;
                // The assigned data is kept by reference, not copied.
                Assert.Same(smoke, tile.Data);
                tile.Position = new Vector3(40, 60, 0.5f);
                // Moving the tile updates both the emitter parameter and the data's own position.
                Assert.Equal(new Vector3(40, 60, 0.5f), smoke.parameters[1]);
                Assert.Equal(new Vector3(40, 60, 0.5f), tile.Data.position);
            }
            finally
            {
                TestGame.Game.Components.Remove(fonts);
            }
        }

        [Fact]
        public void ACloneMovesAloneWithItsOwnLabelAndData()
        {
            TestGame.Game.RestartFontManager();
            FontManager fonts = TestGame.Game.FontManager;
            try
            {
                ParticleTile tile = new ParticleTile("tile", MakeData("Fire"));
                tile.Position = new Vector3(10, 20, 0.5f);
                ParticleTile clone = tile.Clone();
                clone.Position = new Vector3(300, 200, 0.5f);

                // Each label follows only its own tile.
                Assert.Equal(new Vector3(10, 20, 0.5f), LabelOf(tile).Position);
                Assert.Equal(new Vector3(300, 200, 0.5f), LabelOf(clone).Position);
                // The clone owns separate data, so its moves do not reach the original's
                // parameters.
                Assert.NotSame(tile.Data, clone.Data);
                Assert.Equal(new Vector3(10, 20, 0.5f), tile.Data.parameters[1]);
                Assert.Equal(new Vector3(300, 200, 0.5f), clone.Data.parameters[1]);
            }
            finally
            {
                TestGame.Game.Components.Remove(fonts);
            }
        }
    }
}
