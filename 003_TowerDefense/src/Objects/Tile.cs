/*
 * Draws a map tile as a 2D sprite built from a TileData record, which supplies its starting
 * position and texture. The record is kept so it can be read back later, with its position updated
 * from the sprite.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NothingEngine.Objects;
using Tower_Defense.Generals;
using Tower_Defense.State_Machine;
using Tower_Defense.Units;
using Tower_Defense.DataTypes;

namespace Tower_Defense.Objects
{
    public class Tile : Sprite2D
    {
        const float scaleFactor = .7f;
        protected TileData data;

        public Tile(string id, TileData data)
            : base(id, data.position, data.texture)
        {
            this.data = data;
        }

        public override Vector3 Position
        {
            get
            {
                return base.Position;
            }
            set
            {
                base.Position = value;
            }
        }

        public TileData Data
        {
            get
            {
                // Copies the sprite's current position into the stored data first, so callers see
                // where the tile is now rather than where it was created.
                data.position = this.position;
                return data;
            }
            set
            {
                data = value;
            }
        }
        
    }
}
