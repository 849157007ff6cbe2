/*
 * Wraps map tile data for a particle emitter and draws a magenta text label with the emitter's
 * name at the tile's spot, on top of the normal tile drawing. Moving the tile keeps the label and
 * the emitter's position parameter in step. Clone gives a copy whose data, parameter array and
 * label are separate from the original's.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NothingEngine;
using NothingEngine.Objects;
using NothingEngine.User_Interface;
using Tower_Defense.DataTypes;
using NothingEngine.Managers;

namespace Tower_Defense.Objects
{
    /// <summary>
    /// Class to hold the custom game data for the TMX file generated for the game.  It loads from
    /// the TMX file itself
    /// </summary>
    public class ParticleTile : Tile
    {
        private ParticleTileData data;
        private Label label;

        public ParticleTile(string id, ParticleTileData particleData)
            : base(id, particleData)
        {
            data = particleData;
            // The label is centred on the tile and uses the font registered under Arial with the
            // font manager service.
            label = new Label(Component.GetService<FontManager>()["Arial"], data.EmitterName, position, ReferencePoint.MiddleCenter, Color.Magenta);
        }

        public override void  Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            label.Draw(gameTime);
        }

        public override Vector3 Position
        {
            get
            {
                return base.Position;
            }
            set
            {
                // After the base setter runs, the position field is copied to the label and stored
                // in the data's parameter array at the index positionParameter.
                base.Position = value;
                label.Position = position;
                data.parameters[data.positionParameter] = position;
            }
        }

        public ParticleTileData Data
        {
            get 
            { 
                return (ParticleTileData)base.Data; 
            }
            set 
            { 
                data = value; 
                base.Data = value;
            }
        }
        
        public ParticleTile Clone()
        {
            // MemberwiseClone shares data and label with this tile, so each is replaced below.
            // Setting Data updates both the local field and the base copy. The parameter array is
            // copied so that moving the clone does not write into this tile's array.
            ParticleTile clone = (ParticleTile)this.MemberwiseClone();
            clone.Data = this.data.Clone();
            clone.data.parameters = (object[])this.data.parameters.Clone();
            clone.label = new Label(label.Font, data.EmitterName, position, ReferencePoint.MiddleCenter, Color.Magenta);
            return clone;
        }
    }
}
