using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NothingEngine.Lightning
{
    /// <summary>
    /// A simple glow for a screen-sized texture: the texture is queued on the sprite batch with faint copies of it around it,
    /// in two rings, which blur and brighten it. The sprite batch must already be begun (LightningEngine.DrawBolt begins it).
    /// </summary>
    public class PostProcessGlow
    {
        #region Fields
        /// <summary>
        /// Eight copies per ring, 45 degrees apart.
        /// </summary>
        private const int tapsPerRing = 8;
        /// <summary>
        /// Two rings, 2 and 5 pixels out from the texture.
        /// </summary>
        private static readonly float[] ringRadii = new float[] { 2f, 5f };
        private int width;
        private int height;
        private SpriteBatch spriteBatch;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// A glow that draws over a width by height area (the back buffer) with the sprite batch.
        /// </summary>
        public PostProcessGlow(int width, int height, SpriteBatch spriteBatch)
        {
            this.width = width;
            this.height = height;
            this.spriteBatch = spriteBatch;
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Queues the texture and its glow of the given intensity on the begun sprite batch.
        /// </summary>
        public void Draw(Texture2D texture, float intensity)
        {
            Rectangle destination = new Rectangle(0, 0, width, height);
            spriteBatch.Draw(texture, destination, Color.White);
            // The whole intensity is split over all 16 copies. At 1.5, each copy is white scaled
            // by about 0.094, alpha included.
            Color tap = Color.White * (intensity / (tapsPerRing * ringRadii.Length));
            foreach (float radius in ringRadii)
            {
                for (int i = 0; i < tapsPerRing; i++)
                {
                    double angle = i * MathHelper.TwoPi / tapsPerRing;
                    // Only the position moves and the size stays, so each copy is shifted, not
                    // scaled. At radius 2 and 45 degrees, 1.414 rounds to an offset of (1, 1).
                    destination.X = (int)Math.Round(Math.Cos(angle) * radius);
                    destination.Y = (int)Math.Round(Math.Sin(angle) * radius);
                    spriteBatch.Draw(texture, destination, tap);
                }
            }
        }
        #endregion Methods
    }
}
