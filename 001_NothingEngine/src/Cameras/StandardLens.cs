/*
 * Builds a perspective projection from the planes given at construction. The matrix is recomputed
 * on every read from the running game's current viewport, so it follows changes to the window's
 * shape.
 */
using Microsoft.Xna.Framework;

namespace NothingEngine.Cameras
{
    /// <summary>
    /// A perspective lens with a quarter-pi field of view and the game's aspect ratio.
    /// </summary>
    public class StandardLens
    {
        #region Fields
        private float nearPlane;
        private float farPlane;
        #endregion Fields

        #region Constructors
        public StandardLens(float nearPlane, float farPlane)
        {
            this.nearPlane = nearPlane;
            this.farPlane = farPlane;
        }
        #endregion Constructors

        #region Properties
        public Matrix ProjectionMatrix
        {
            get
            {
                // This needs Component.SetGame to have been called first, and
                // CreatePerspectiveFieldOfView needs 0 < nearPlane < farPlane.
                return Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4,
                    Component.Game.GraphicsDevice.Viewport.AspectRatio, nearPlane, farPlane);
            }
        }
        #endregion Properties
    }
}
