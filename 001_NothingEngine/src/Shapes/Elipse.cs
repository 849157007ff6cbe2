using System;
using Microsoft.Xna.Framework;

namespace NothingEngine.Shapes
{
    /// <summary>
    /// An ellipse with half-axes A and B, turned by Rotation about its Center.
    /// </summary>
    public class Elipse
    {
        #region Fields
        public float A;
        public float B;
        public float Rotation;
        public Vector3 Center;
        #endregion Fields

        #region Constructors
        public Elipse()
        {
        }

        public Elipse(int a, int b, float rotation, Vector3 center)
        {
            A = a;
            B = b;
            Rotation = rotation;
            Center = center;
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// The point of the ellipse at the angle (radians) from its A axis.
        /// </summary>
        public Vector3 GetPoint(float angle)
        {
            float x = A * (float)Math.Cos(angle);
            float y = B * (float)Math.Sin(angle);
            // Turns the axis-aligned point (x, y) by Rotation, then adds Center, so Z is always
            // Center.Z. Example: A 2, B 1, Rotation π/2, angle 0 gives about Center + (0, 2, 0).
            float cos = (float)Math.Cos(Rotation);
            float sin = (float)Math.Sin(Rotation);
            return Center + new Vector3(x * cos - y * sin, x * sin + y * cos, 0);
        }
        #endregion Methods
    }
}
