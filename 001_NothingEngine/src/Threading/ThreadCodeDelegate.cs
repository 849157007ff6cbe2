/*
 * Delegate type for code run with the current frame's GameTime.
 */
using Microsoft.Xna.Framework;

namespace NothingEngine.Threading
{
    public delegate void ThreadCodeDelegate(GameTime gameTime);
}
