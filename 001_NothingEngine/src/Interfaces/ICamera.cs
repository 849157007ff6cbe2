/*
 * Read-only camera contract exposing view and projection matrices, orientation vectors and a
 * per-frame Update.
 */
using Microsoft.Xna.Framework;

namespace NothingEngine.Interfaces
{
    public interface ICamera
    {
        Matrix View { get; }
        Matrix Projection { get; }
        Vector3 Position { get; }
        Vector3 Forward { get; }
        Vector3 Up { get; }

        void Update(GameTime gameTime);
    }
}
