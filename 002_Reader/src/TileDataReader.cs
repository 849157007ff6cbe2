/*
 * Fills a TileData from compiled content by reading, in order, the texture file name, three floats
 * for its position, and an external reference to its texture.
 */
using Microsoft.Xna.Framework.Content;
using Tower_Defense.DataTypes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;


namespace Tower_Defense_Content_Readers
{
    /// <summary>
    /// Reads in tile data.
    /// </summary>
    public class TileDataReader : ContentTypeReader<TileData>
    {
        /// <summary>
        /// Reads in the tile data.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="existingInstance"></param>
        /// <returns></returns>
        protected override TileData Read(ContentReader input, TileData existingInstance)
        {
            // When an instance is passed in, it is reused and all three of its fields are
            // overwritten.
            if (existingInstance == null)
            {
                existingInstance = new TileData();
            }

            existingInstance.texturefile = input.ReadString();
            existingInstance.position = new Vector3(input.ReadSingle(), input.ReadSingle(), input.ReadSingle());
            // The texture is loaded from a separate asset rather than embedded in this one.
            existingInstance.texture = input.ReadExternalReference<Texture2D>();
            

            return existingInstance;
        }
    }
}
