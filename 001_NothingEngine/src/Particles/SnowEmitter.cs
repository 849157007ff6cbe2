/*
 * Animates and draws a set of flakes that fly from start points scattered about the emitter, sway
 * sideways and fade until they reach a set distance, then begin again. The constructor gives each
 * flake its start, speed, angle, sway phase and a head start, then places its quad. Each Update
 * adds one frame of travel to every flake and places it again, and each Draw fades it by how far
 * it has gone. Movement is counted per Update call, not by elapsed time.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NothingEngine.Particles
{
    /// <summary>
    /// Snow blown along a direction: flakes start about the emitter within the spread, fly at random speeds with a
    /// sideways flutter, fade over the distance and start again.
    /// </summary>
    public class SnowEmitter : BaseEmitter
    {
        #region Fields
        private const string effectAsset = @"Shaders\Particle";
        private const string colorTextureAsset = @"Shaders\Textures\snow";
        private static Random random = new Random();
        /// <summary>
        /// Draws the quad as a two-triangle strip: top-left, bottom-left, top-right, bottom-right.
        /// </summary>
        private static readonly short[] indices = new short[] { 3, 0, 2, 1 };

        private GraphicsDevice graphics;
        private Effect snowEffect;
        private List<Flake> flakes = new List<Flake>();
        /// <summary>
        /// Scales every flake's fade; it is taken from the life argument.
        /// </summary>
        private float brightness;
        #endregion Fields

        private class Flake
        {
            public Vector3 start, position, velocity, side;
            public float distance, travelled, phase;
            public Color color;
            public VertexPositionColorTexture[] verts = new VertexPositionColorTexture[4];
        }

        #region Constructors
        /// <param name="distance">How far a flake flies before it starts again.</param>
        /// <param name="spread">How far from the emitter a flake may start, on each axis.</param>
        /// <param name="negativeAngle">Degrees a flake may turn one way from the direction.</param>
        /// <param name="positiveAngle">Degrees a flake may turn the other way.</param>
        /// <param name="minSpeed">Least speed, in units a frame.</param>
        /// <param name="maxSpeed">Greatest speed, in units a frame.</param>
        /// <param name="flutter">How far a flake sways across its path.</param>
        public SnowEmitter(Game game, string id, Vector3 position, bool useScreenCoords, float life, string technique,
            int numberOfParticles, int particleSize, int distance, Vector3 spread, Color color1, Color color2,
            int negativeAngle, int positiveAngle, Vector3 direction, int minSpeed, int maxSpeed, float flutter)
            : base(id, position)
        {
            graphics = game.GraphicsDevice;
            brightness = life;
            // The effect is cloned so that the per-flake Color and Life set in Draw belong to this
            // emitter alone.
            snowEffect = game.Content.Load<Effect>(effectAsset).Clone();
            snowEffect.Parameters["ColorTexture"].SetValue(game.Content.Load<Texture2D>(colorTextureAsset));
            if (useScreenCoords)
            {
                // Maps pixels straight to the screen, with y running down from the top-left corner
                // of the viewport.
                snowEffect.Parameters["WvpXf"].SetValue(Matrix.CreateLookAt(new Vector3(0, 0, 1), Vector3.Zero, Vector3.Up)
                    * Matrix.CreateOrthographicOffCenter(0, graphics.Viewport.Width, graphics.Viewport.Height, 0, 0, 1));
            }
            snowEffect.CurrentTechnique = snowEffect.Techniques[technique];

            direction.Normalize();
            for (int i = 0; i < numberOfParticles; i++)
            {
                Flake flake = new Flake();
                // Flakes alternate colours, so an odd count has one more flake of the first
                // colour.
                flake.color = i % 2 == 0 ? color1 : color2;
                flake.start = position + new Vector3(Spread(spread.X), Spread(spread.Y), Spread(spread.Z));
                // Next excludes its upper bound, hence the +1: angles 30 and 30 give whole degrees
                // from -30 to 30.
                float angle = MathHelper.ToRadians(random.Next(-negativeAngle, positiveAngle + 1));
                flake.velocity = Vector3.Transform(direction, Matrix.CreateRotationZ(angle)) * random.Next(minSpeed, maxSpeed + 1);
                // The sway runs at right angles to the direction, in the XY plane.
                flake.side = Vector3.Transform(direction, Matrix.CreateRotationZ(MathHelper.PiOver2)) * flutter;
                flake.distance = distance;
                // A random head start spreads the flakes along their paths instead of starting
                // them all together.
                flake.travelled = random.Next(0, Math.Max(1, distance));
                flake.phase = (float)(random.NextDouble() * MathHelper.TwoPi);
                for (int v = 0; v < 4; v++)
                {
                    flake.verts[v] = new VertexPositionColorTexture(Vector3.Zero, flake.color, new Vector2(v == 1 || v == 2 ? 1 : 0, v >= 2 ? 1 : 0));
                }
                Place(flake, particleSize / 2f);
                flakes.Add(flake);
            }
        }
        #endregion Constructors

        #region Methods
        private static float Spread(float amount)
        {
            return (float)((random.NextDouble() * 2 - 1) * amount);
        }

        private static void Place(Flake flake, float halfSize)
        {
            // Turns distance travelled into frames of flight. With speed 3 and 30 travelled, along
            // is 10, so the flake sits 30 units from its start. The sine goes through a full sway
            // about every 63 frames.
            float along = flake.travelled / Math.Max(1f, flake.velocity.Length());
            flake.position = flake.start + flake.velocity * along + flake.side * (float)Math.Sin(flake.phase + along / 10f);
            flake.verts[0].Position = flake.position + new Vector3(-halfSize, -halfSize, 0);
            flake.verts[1].Position = flake.position + new Vector3(halfSize, -halfSize, 0);
            flake.verts[2].Position = flake.position + new Vector3(halfSize, halfSize, 0);
            flake.verts[3].Position = flake.position + new Vector3(-halfSize, halfSize, 0);
        }

        public override void Update(GameTime gameTime)
        {
            foreach (Flake flake in flakes)
            {
                // Half the size is recovered from the quad's width because it is not stored.
                float halfSize = (flake.verts[1].Position.X - flake.verts[0].Position.X) / 2;
                flake.travelled += flake.velocity.Length();
                // Once the flake reaches its distance it returns to its start.
                if (flake.travelled >= flake.distance)
                {
                    flake.travelled = 0;
                }
                Place(flake, halfSize);
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (EffectPass pass in snowEffect.CurrentTechnique.Passes)
            {
                foreach (Flake flake in flakes)
                {
                    // Colour and fade are set for each flake before pass.Apply, which commits them
                    // for that draw.
                    snowEffect.Parameters["Color"].SetValue(flake.color.ToVector3());
                    // Fades linearly: with a distance of 100, 25 travelled and a brightness of 1,
                    // Life is 0.75.
                    snowEffect.Parameters["Life"].SetValue((1f - flake.travelled / flake.distance) * brightness);
                    pass.Apply();
                    graphics.DrawUserIndexedPrimitives(PrimitiveType.TriangleStrip, flake.verts, 0, 4, indices, 0, 2);
                }
            }
        }
        #endregion Methods
    }
}
