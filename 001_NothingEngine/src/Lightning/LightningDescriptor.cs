using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace NothingEngine.Lightning
{
    /// <summary>
    /// Describes the shape and look of a lightning bolt: how its one segment is subdivided, how far new points jitter,
    /// its forks, width and colours, how often it is regenerated and whether it glows. Lengths are in world units.
    /// </summary>
    public class LightningDescriptor
    {
        #region Constructors
        /// <summary>
        /// A bolt of 64 main segments with forks, white at its centre and blue at its edges, redrawn 15 times a second, glowing.
        /// </summary>
        public LightningDescriptor()
        {
            // Six passes, each halving every segment, turn the one segment into 2^6 = 64 main
            // segments. Forks come only from the two JitterAndFork passes.
            Topology = new List<LightningSubdivisionOp>
            {
                LightningSubdivisionOp.Jitter, LightningSubdivisionOp.JitterAndFork, LightningSubdivisionOp.Jitter,
                LightningSubdivisionOp.JitterAndFork, LightningSubdivisionOp.Jitter, LightningSubdivisionOp.Jitter
            };
            // A new middle point on a 10-unit segment moves at most 3 units sideways.
            JitterDeviation = 0.3f;
            // A fork is as long as the half segment it grows from.
            ForkLengthPercentage = 1f;
            BoltWidth = 0.5f;
            InteriorColor = Color.White;
            ExteriorColor = new Color(90, 130, 255);
            FallOffPower = 2f;
            // A new shape about every 1000 / 15 ≈ 66.7 ms.
            AnimationFramerate = 15f;
            IsGlowEnabled = true;
            GlowIntensity = 1.5f;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// The same bolt as a new descriptor gives, without the glow: drawn straight onto the current target.
        /// </summary>
        public static LightningDescriptor DefaultNoGlow
        {
            get
            {
                // Each read builds a new descriptor. Changing the one returned never changes what
                // a later read gives.
                LightningDescriptor descriptor = new LightningDescriptor();
                // Allowed here because the private setters are reachable inside the class.
                descriptor.IsGlowEnabled = false;
                return descriptor;
            }
        }

        /// <summary>
        /// The subdivision passes, in order; each one halves every segment.
        /// </summary>
        public List<LightningSubdivisionOp> Topology { get; private set; }

        /// <summary>
        /// Greatest sideways move of a new middle point, as a part of its segment's length.
        /// </summary>
        public float JitterDeviation { get; private set; }

        /// <summary>
        /// Length of a new fork, as a part of the half segment it grows from.
        /// </summary>
        public float ForkLengthPercentage { get; private set; }

        /// <summary>
        /// Width of the main branch; each fork level is narrower.
        /// </summary>
        public float BoltWidth { get; private set; }

        /// <summary>
        /// Colour on the centre line of the bolt (the effect's StartColor).
        /// </summary>
        public Color InteriorColor { get; private set; }

        /// <summary>
        /// Colour at the edges of the bolt (the effect's EndColor).
        /// </summary>
        public Color ExteriorColor { get; private set; }

        /// <summary>
        /// How sharply the bolt fades from its centre line to its edges (the effect's FallOffPower).
        /// </summary>
        public float FallOffPower { get; private set; }

        /// <summary>
        /// How many times a second the bolt takes a new shape; zero or less keeps its first shape.
        /// </summary>
        public float AnimationFramerate { get; private set; }

        /// <summary>
        /// Whether the bolt is drawn through an off-screen target and glows.
        /// </summary>
        public bool IsGlowEnabled { get; private set; }

        /// <summary>
        /// Brightness of the glow.
        /// </summary>
        public float GlowIntensity { get; private set; }
        #endregion Properties
    }
}
