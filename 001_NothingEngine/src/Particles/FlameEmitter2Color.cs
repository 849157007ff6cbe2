using Microsoft.Xna.Framework;

namespace NothingEngine.Particles
{
    /// <summary>
    /// A two-colour flame whose particles rise to random heights between half the flame's height and its height.
    /// </summary>
    public class FlameEmitter2Color : FlameEmitter2ColorNoChaos
    {
        /// <summary>
        /// The lower bound is height / 2 in integer division and Random.Next excludes the upper
        /// bound, so height 10 gives per-particle path lengths 5 to 9.
        /// </summary>
        public FlameEmitter2Color(Game game,
            string id, Vector3 position, bool useScreenCoords, float life, string technique, int numberOfParticles,
            int particleSize, int height, Vector3 baseSpread,
            Color emitterColor1, Color emitterColor2, float negativeAngle, float positiveAngle, Vector3 direction)
            : base(game, id, position, useScreenCoords, life, technique, numberOfParticles, particleSize, height / 2, height,
                baseSpread, emitterColor1, emitterColor2, negativeAngle, positiveAngle, direction)
        {
        }
    }
}
