/*
 * Reads a Path from compiled content as an Int32 point count followed by that many X, Y, Z float
 * triples.
 */
using NothingEngine.Pathing;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;


namespace Tower_Defense_Content_Readers
{
    public class PathReader : ContentTypeReader<Path>
    {
        protected override Path Read(ContentReader input, Path existingInstance)
        {
            int count = input.ReadInt32();

            Vector3[] points = new Vector3[count];

            for (int i = 0; i < count; i++)
            {
                points[i] = new Vector3(input.ReadSingle(), input.ReadSingle(), input.ReadSingle());
            }

            // Every path loaded this way gets the same name, "path".
            return new Path("path", points);
        }
    }
}
