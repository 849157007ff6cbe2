using NothingEngine.Pathing;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;


namespace Tower_Defense_Content_Readers
{
    public class PathReader : ContentTypeReader<Path>
    {
        protected override Path Read(ContentReader input, Path existingInstance)
        {
            int i = input.ReadInt32();

            Vector3[] pnts = new Vector3[i];

            for (int j = 0; j < i; j++)
            {
                pnts[j] = new Vector3(input.ReadSingle(), input.ReadSingle(), input.ReadSingle());
            }

            return new Path("path", pnts);
        }
    }
}
