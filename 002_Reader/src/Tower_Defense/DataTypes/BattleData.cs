using System.Collections.Generic;


using Microsoft.Xna.Framework.Content;
using NothingEngine.Pathing;
using NothingEngine;
using Tower_Defense.Battles;

namespace Tower_Defense.DataTypes
{
    public class BattleData
    {
        public List<MonsterWave> Monsters;

        public string MissionName;

        public string MissionId;
        public string UnlockableId;

        public Microsoft.Xna.Framework.Graphics.Texture2D Map;

        public GridData griddata; 
        public Path currentpath; 
        public List<TileData> tiledata;
        public List<ParticleTileData> particledata;

        public BattleData()
        {
            Monsters = new List<MonsterWave>();
            
            tiledata = new List<TileData>();
            particledata = new List<ParticleTileData>();

            
        }
    }
}
