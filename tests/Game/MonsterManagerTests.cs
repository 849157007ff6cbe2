/*
 * Checks that a MonsterManager built with an empty monster database, and never given a battle,
 * reports itself disposed after Dispose.
 */
using Tower_Defense.Battles;
using Tower_Defense.DataTypes;
using Xunit;

namespace KnightsOfJadora.Tests.TowerDefense
{
    public class MonsterManagerTests
    {
        [Fact]
        public void AManagerThatRanNoBattleIsDisposed()
        {
            Assert.NotNull(TestGame.Game);
            MonsterManager manager = new MonsterManager("monsterManager", new MonsterDatabase(), null);

            manager.Dispose();
            Assert.True(manager.IsDisposed);
        }
    }
}
