/*
 * Fills a GridData from the stream. It reads a position as three floats, then three
 * length-prefixed arrays: point vectors, integer indices and boolean cell mask flags. The instance
 * passed in is reused when present, and its fields are assigned only after every value has been
 * read.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;


using Tower_Defense.DataTypes;

namespace Tower_Defense_Content_Readers
{
    public class GridTypeReader : ContentTypeReader<GridData>
    {
        protected override GridData Read(ContentReader input, GridData existingInstance)
        {
            if (existingInstance == null)
                existingInstance = new GridData();

            Vector3 position = new Vector3(input.ReadSingle(), input.ReadSingle(), input.ReadSingle());

            // A count of zero gives an empty array, not null, and the same holds for the indices
            // and the mask.
            int points = input.ReadInt32();

            Vector3[] pointArray = new Vector3[points];
            for (int i = 0; i < points; i++)
            {
                // Each point is three floats, read as X, then Y, then Z.
                pointArray[i] = new Vector3(input.ReadSingle(), input.ReadSingle(), input.ReadSingle());
            }


            int indicies = input.ReadInt32();

            int[] indexArray = new int[indicies];
            for (int i = 0; i < indicies; i++)
            {
                indexArray[i] = input.ReadInt32();
            }

            int mask = input.ReadInt32();

            bool[] maskArray = new bool[mask];

            for (int i = 0; i < mask; i++)
            {
                maskArray[i] = input.ReadBoolean();
            }

            // These assignments come after all the reads, so if a read throws partway through, a
            // reused instance keeps its earlier fields.
            existingInstance.position = position;
            existingInstance.points = pointArray;
            existingInstance.indicies = indexArray;
            existingInstance.cellMask = maskArray;

            
            return existingInstance;
        }
    }
}
