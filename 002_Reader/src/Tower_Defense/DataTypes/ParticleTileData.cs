/*
 * A TileData that also carries a particle emitter name, a parameter array and a position
 * parameter. It can draw its own square marker texture: a white outline two pixels thick, crossed
 * by both diagonals, on a transparent background.
 */
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using NothingEngine.Pathing;

namespace Tower_Defense.DataTypes
{
    public class ParticleTileData : TileData
    {
        public string EmitterName;
        public object[] parameters;
        public int positionParameter;

        public ParticleTileData()
        {
            
        }

        public void SetupTexture(Game game, int size)
        {
            this.texture = new Texture2D(game.GraphicsDevice, size, size);
            List<Color> colors = new List<Color>();
            for (int x = 0; x < size; x++)
            {
                for (int y = 0; y < size; y++)
                {
                    // Pixels are white in columns and rows 0, 1, size-2 and size-1. They are also
                    // white where x == y, y == x + 1, x + y == size - 1 or x + y == size - 2. For
                    // size 8, pixel (3,4) is white because 4 - 1 == 3, and pixel (2,5) is white
                    // because 2 + 5 == 7.
                    if (x == 0 || x == 1 || x == size - 1 || x == size - 2 ||
                        y == 0 || y == 1 || y == size - 1 || y == size - 2 ||
                        (x == y || (y - 1) == x ||
                        x + y == size - 1 || (x + y) == size - 2))
                    {

                        colors.Add(Color.White);
                    }
                    else
                        colors.Add(Color.Transparent);
                }
            }

            // The two loops add exactly size * size colors, which is the count SetData needs for a
            // size-by-size texture.
            this.texture.SetData(colors.ToArray());
        }

        /// <summary>
        /// This constructor sets only the texture, the position and positionParameter, and leaves
        /// EmitterName and parameters null.
        /// </summary>
        public ParticleTileData(Game game, Vector3 position, int size, int positionParameter)
        {
            

            this.SetupTexture(game, size);
            this.position = position;
            this.positionParameter = positionParameter;

            
        }

        public ParticleTileData Clone()
        {
            // This is a shallow copy, so the clone shares the same texture and parameters array.
            return (ParticleTileData)this.MemberwiseClone();
        }
    }
}
