using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Tower_Defense.Battles;
using NothingEngine.Objects;
using NothingEngine.Pathing;
using System.IO;

namespace Tower_Defense.DataTypes
{
    /// <summary>
    /// Holds one battle's waves, map, grid, path, tiles and particle tiles.
    /// </summary>
    public class BattleData
    {
        #region Variables

        /// <summary>
        /// List of monsters on the field, in how many monsters are on each path
        /// </summary>
        public List<MonsterWave> Monsters;

        public string MissionName;

        public string MissionId;

        public string UnlockableId;

        /// <summary>
        /// The overhead map for this battle
        /// </summary>
        public Texture2D Map;

        public GridData griddata;
        public NothingEngine.Pathing.Path currentpath;

        /// <summary>
        /// The textures that build the background of the battle and where they are drawn
        /// </summary>
        public List<TileData> tiledata;

        public List<ParticleTileData> particledata;

        #endregion  

        #region Constructors

        public BattleData()
        {
            this.Monsters = new List<MonsterWave>();
            this.tiledata = new List<TileData>();
            this.particledata = new List<ParticleTileData>();
        }

        #endregion

        #region Dispose
        /// <summary>
        /// Disposes of all data managed by the battle data.
        /// </summary>
        public void Dispose()
        {
            // Waves and the path are disposed; Map, griddata and tile entries are only
            // unreferenced.
            for (int i = 0; i < this.Monsters.Count; i++)
            {
                this.Monsters[i].Dispose();
                this.Monsters[i] = null;
            }
            this.Monsters.Clear();

            // The lists end up null, so any use after Dispose, including a second Dispose, throws
            // NullReferenceException.
            this.Monsters = null;

            if (this.Map != null)
            {
                this.Map = null;

            }


            this.griddata = null;

            if (currentpath != null)
            {
                this.currentpath.Dispose();
                this.currentpath = null;
            }


            for (int i = 0; i < this.tiledata.Count; i++)
            {
                this.tiledata[i] = null;
            }
            this.tiledata.Clear();
            this.tiledata = null;


            for (int i = 0; i < this.particledata.Count; i++)
            {
                this.particledata[i] = null;
            }
            this.particledata.Clear();
            this.particledata = null;
        }

        #endregion

        #region Clone Code

        /// <summary>
        /// Makes a copy of the battle data by creating a new battle data object
        /// and copying all the data from the existing one to the new one. 
        /// </summary>
        /// <returns></returns>
        public BattleData Clone()
        {
            BattleData copy = new BattleData();

            copy.MissionName = this.MissionName;
            copy.MissionId = this.MissionId;
            copy.UnlockableId = this.UnlockableId;
            // Map, griddata and the tile and particle entries are shared with the source, not
            // copied.
            copy.Map = this.Map;
            copy.griddata = this.griddata;
            // Gets its own Path object, so disposing one battle's path does not dispose the
            // other's.
            copy.currentpath = this.currentpath == null ? null : new NothingEngine.Pathing.Path(this.currentpath.objectID, this.currentpath.Points.ToArray());

            TileData[] tiles = new TileData[this.tiledata.Count];
       
            this.tiledata.CopyTo(tiles);
            // Only the list is new; both lists point at the same TileData objects.
            copy.tiledata = new List<TileData>(tiles);

            ParticleTileData[] particles = new ParticleTileData[this.particledata.Count];
            this.particledata.CopyTo(particles);
            copy.particledata = new List<ParticleTileData>(particles);
           
           
            foreach (MonsterWave wave in this.Monsters)
            {
                // Waves are cloned via MonsterWave.Clone, so horde progress counters carry over
                // but event subscribers do not.
                copy.Monsters.Add(wave.Clone());
            }

            return copy;
        }

        #endregion
    }
}
