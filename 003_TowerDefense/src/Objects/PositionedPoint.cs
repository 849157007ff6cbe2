/*
 * Groups four corner positions and a center as public Vector3 fields, and formats all five into
 * one labelled string.
 */
using Microsoft.Xna.Framework;

namespace Tower_Defense.Objects
{
    public struct PositionedPoint
    {
        public Vector3 TopLeft, TopRight, BottomLeft, BottomRight, Center;

        public override string ToString()
        {
            return "TopLeft: " + TopLeft + " TopRight: " + TopRight + " BottomLeft: " + BottomLeft + 
            " BottomRIght: " + BottomRight + " Center: " + Center;
        }
    }
}
