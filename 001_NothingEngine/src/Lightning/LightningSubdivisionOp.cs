using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NothingEngine.Lightning
{
    /// <summary>
    /// Defines how to subdivide a lightning sgemnet
    /// </summary>
    public enum LightningSubdivisionOp
    {
        // jitter only
        Jitter,

        // jitter and create a new fork if we didn't create one last time
        JitterAndFork,
    }
}
