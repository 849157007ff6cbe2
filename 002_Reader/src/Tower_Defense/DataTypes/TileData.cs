/*
 * Holds one tile: the name of its texture file, its position and the loaded texture.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Tower_Defense.DataTypes
{
    public class TileData
    {
        #region Variables

        public string texturefile;
        public Vector3 position;        
        public Texture2D texture;

        #endregion

        #region Constructors

        /// <summary>
        /// This constructor leaves texturefile and texture null and sets only position, to zero.
        /// </summary>
        public TileData()
        {
            this.position = new Vector3();
        }

        public TileData(string file, Vector3 position, Texture2D texture)
        {
            this.texturefile = file;
            this.position = position;
            this.texture = texture;
        }

        #endregion
    }
}
