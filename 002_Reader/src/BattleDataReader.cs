/*
 * Rebuilds a BattleData by reading, in this order: a count of monster waves and each wave, then
 * the mission name, ID and unlockable ID strings, then the map texture as an external reference,
 * then grid data and a path, then counted lists of tile data and particle tile data. Nested
 * objects go through ReadObject, which hands each one to the reader registered for its type, such
 * as MonsterWaveReader for waves.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using NothingEngine.Pathing;

using Tower_Defense.Battles;
using Tower_Defense.DataTypes;

namespace Tower_Defense_Content_Readers
{
    public class BattleDataReader : ContentTypeReader<BattleData>
    {
        protected override BattleData Read(ContentReader input, BattleData existingInstance)
        {
            BattleData result = new BattleData();

            int numWaves = input.ReadInt32();
            for (int i = 0; i < numWaves; i++)
            {
                // Waves are appended to the list that the BattleData constructor creates, so they
                // keep the order they have in the stream.
                result.Monsters.Add(input.ReadObject<MonsterWave>());
            }

            result.MissionName = input.ReadString();
            result.MissionId = input.ReadString();
            result.UnlockableId = input.ReadString();

            result.Map = input.ReadExternalReference<Texture2D>();

            result.griddata = input.ReadObject<GridData>();
            result.currentpath = input.ReadObject<Path>();

            int numTiles = input.ReadInt32();
            for (int i = 0; i < numTiles; i++)
            {
                result.tiledata.Add(input.ReadObject<TileData>());
            }

            // Particle tiles have their own count and list, even though ParticleTileData derives
            // from TileData.
            int numParticles = input.ReadInt32();
            for (int i = 0; i < numParticles; i++)
            {
                result.particledata.Add(input.ReadObject<ParticleTileData>());
            }

            return result;
        }
    }
}
