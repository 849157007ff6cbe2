/*
 * Rebuilds an AnimationData from a compiled content stream, reading values in a fixed order: a
 * count of frame rectangles and each rectangle, then a speed and a name, then either an explicit
 * origin or a reference point. A single value read out of order shifts every later read.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

using NothingEngine;
using NothingEngine.Objects;
using Tower_Defense.Battles;

namespace Tower_Defense_Content_Readers
{
    public class AnimationDataTypeReader : ContentTypeReader<AnimationData>
    {
        protected override AnimationData Read(ContentReader input, AnimationData existingInstance)
        {
            int numberRect = input.ReadInt32();
            Rectangle[] rect = new Rectangle[numberRect];
            for (int i = 0; i < numberRect; i++)
            {
                // Each rectangle is four integers, read in the X, Y, width, height order that the
                // Rectangle constructor takes them.
                rect[i] = new Rectangle(input.ReadInt32(), input.ReadInt32(), input.ReadInt32(), input.ReadInt32());
            }

            int speed = input.ReadInt32();

            string name = input.ReadString();

            Vector2? origin = null;
            ReferencePoint refPoint = ReferencePoint.Center;

            // If this flag is true, two floats follow for the origin and the reference point stays
            // Center. If it is false, a ReferencePoint object follows and origin stays null.
            if (input.ReadBoolean())
                origin = new Vector2(input.ReadSingle(), input.ReadSingle());
            else
                refPoint = input.ReadObject<ReferencePoint>();

            AnimationData result = new AnimationData(rect, speed, refPoint, origin);

            result.name = name;

            return result;

        }
    }
}
