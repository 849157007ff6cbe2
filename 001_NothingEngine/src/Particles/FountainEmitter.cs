#region Using Statements

// System. Math Stuff\
using System;
using System.Collections.Generic;

// XNA Stuff
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

using NothingEngine.Shapes;

#endregion

namespace NothingEngine.Particles
{
    /// <summary>
    /// Particle fountain in which each particle moves on an ellipse built between the emitter and a
    /// point on the bonnet ellipse, then on one built between that point and a point on the splash
    /// ellipse, looping forever. All particles share one cloned effect whose Life, WvpXf, technique
    /// and Color parameters are written here, and each particle is drawn once per pass of the
    /// current technique.
    /// </summary>
    public class FountainEmitter : BaseEmitter
    {
        private const string effectAsset = "Shaders\\Particle";
        private const string colorTextureAsset = "Shaders\\Textures\\snow";

        private Effect effect;
        private Texture2D colorTexture;
        GraphicsDevice graphics;

        int numParticles;
        List<Particle2D> particles;
        private EffectParameter lifeParameter;
        private EffectParameter wvpParameter;

        Color emitterColor1 = Color.LightBlue;
        Color emitterColor2 = Color.LightCyan;

        /// <summary>
        /// Shared by all emitters; supplies the random parameter that picks each particle's
        /// matching bonnet and splash points.
        /// </summary>
        private static Random random = new Random();

        public FountainEmitter(
            Game game,
            string id,
            Vector3 position,
            bool useScreenCoords,
            float life,
            string technique,
            int numberOfParticles,
            int particleSize,
            Color emitterColor1,
            Color emitterColor2,
            Elipse splashElipse,
            Elipse bonnetElipse,
            int arcHeight,
            float minArcSpeed,
            float maxArcSpeed)
            : base(id, position, Vector3.Zero)
        {
            this.graphics = game.GraphicsDevice;

            // Cloned because ContentManager returns a cached instance, so this emitter's parameter
            // and technique changes do not reach other users of the same asset.
            effect = game.Content.Load<Effect>(effectAsset).Clone();
            colorTexture = game.Content.Load<Texture2D>(colorTextureAsset);

            // set the snow colors
            effect.Parameters["ColorTexture"].SetValue(colorTexture);

            // load the wvp parameter
            wvpParameter = effect.Parameters["WvpXf"];

            // Screen mode maps pixel coordinates straight to clip space: the look-at from z=1 to
            // the origin only moves z, and the ortho box with top 0 and bottom Height makes y grow
            // downward, e.g. pixel (Width, Height) lands at clip (1, -1). Without the flag WvpXf
            // keeps its loaded value until WVPMatrix is set.
            if (useScreenCoords)
            {
                wvpParameter.SetValue(Matrix.Identity *
                    Matrix.CreateLookAt(new Vector3(0, 0, 1), Vector3.Zero, Vector3.Up) *
                    Matrix.CreateOrthographicOffCenter(0, game.GraphicsDevice.Viewport.Width,
                    game.GraphicsDevice.Viewport.Height, 0, 0, 1));
            }

            this.emitterColor1 = emitterColor1;
            this.emitterColor2 = emitterColor2;

            // set the lifespan of the particles
            lifeParameter = effect.Parameters["Life"];
            lifeParameter.SetValue(life);

            // technique must name one of the effect's techniques; Draw loops over that technique's
            // passes.
            effect.CurrentTechnique = effect.Techniques[technique];
            effect.CurrentTechnique.Passes[0].Apply();

            numParticles = numberOfParticles;
            particles = new List<Particle2D>();

            // Even indices take emitterColor1 and odd ones emitterColor2, so 5 particles give 3
            // and 2.
            for (int i = 0; i < numParticles; i++)
            {
                Color particleColor;

                if (i % 2 == 0)
                {
                    particleColor = emitterColor1;
                }
                else
                {
                    particleColor = emitterColor2;
                }

                // One random parameter in [0, 2π) is fed to both ellipses, so a particle's bonnet
                // point and splash point sit at the same parameter on their ellipses.
                float timeStamp = (float)((random.NextDouble() * MathHelper.TwoPi));
                Vector3 elipsePosition = splashElipse.GetPoint(timeStamp);

                Vector3 bonnetElipsePosition = bonnetElipse.GetPoint(timeStamp);

                // Every particle starts at the emitter position and receives the shared effect,
                // not a copy.
                Particle2D particle = new Particle2D(
                    position,
                    elipsePosition,
                    bonnetElipsePosition,
                    particleColor,
                    particleSize,
                    effect,
                    arcHeight,
                    minArcSpeed,
                    maxArcSpeed);

                particles.Add(particle);
            }
        }

        /// <summary>
        /// Switches the effect technique by name; the next Draw loops over the new technique's
        /// passes.
        /// </summary>
        public string CurrentTechnique
        {
            get { return effect.CurrentTechnique.Name; }
            set { effect.CurrentTechnique = effect.Techniques[value]; }
        }

        /// <summary>
        /// Backed by the effect's Life parameter rather than a field, so a read returns what the
        /// effect holds.
        /// </summary>
        public float Life
        {
            get { return lifeParameter.GetValueSingle(); }
            set { lifeParameter.SetValue(value); }

        }

        public Matrix WVPMatrix
        {
            get { return wvpParameter.GetValueMatrix(); }
            set { wvpParameter.SetValue(value); }
        }

        /// <summary>
        /// Passes outside, particles inside: 2 passes and 100 particles make 200 draw calls, each
        /// setting Color and applying its pass first.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // for each pass in effect
            for (int i = 0; i < effect.CurrentTechnique.Passes.Count; i++)
            {

                /* for each snowflake, 
                 * do the drawing here instead of the system because we
                 * draw these for each pass.
                 */
                foreach (Particle2D item in particles)
                {
                    item.Draw(effect.CurrentTechnique.Passes[i], graphics);
                }
            }

            /* must set the device back to the default states in order
             * for the font and basic drawing utility to work normally.
             */
            ResetDevice();
        }

        public override Vector3 Position
        {
            get
            {
                return base.Position;
            }
            set
            {
                // Moves every particle to the new origin at once; each particle's next Update puts
                // it back on its arcs, which were built from the construction position and are not
                // rebuilt here.
                base.Position = value;

                foreach (Particle2D item in particles)
                {
                    item.Position = value;
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            // numParticles matches particles.Count because the constructor adds exactly that many.
            for (int i = 0; i < numParticles; i++)
            {
                particles[i].Update(gameTime);
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// A single four-vertex quad whose position comes from one of two ellipses, chosen by its
        /// current angle.
        /// </summary>
        class Particle2D
        {
            VertexPositionColorTexture[] verts;
            Vector3 position;
            Color color;
            float size;
            Elipse bonnetArc;
            Elipse splashArc;
            float angle;
            Effect effect;

            float speed;
            float minArcSpeed;
            float maxArcSpeed;

            float halfSize;

            /// <summary>
            /// Triangle-strip order: triangles (3,0,2) and (0,2,1) cover the quad whose corners the
            /// Position setter places at offsets (-,-), (+,-), (+,+) and (-,+).
            /// </summary>
            public short[] indicies = new short[] { 3, 0, 2, 1 };
            public static int NumPoints = 4;

            private static Random random = new Random();

            public Particle2D(
                Vector3 position,
                Vector3 finalPosition,
                Vector3 bonnetPosition,
                Color color,
                float size,
                Effect effect,
                int arcHeight,
                float arcSpeedMin,
                float arcSpeedMax)
            {
                this.position = position;
                this.color = color;
                this.size = size;
                // Lets the Position setter center the quad: size 8 puts its corners 4 units either
                // side of the position.
                this.halfSize = size / 2;

                this.effect = effect;

                verts = new VertexPositionColorTexture[NumPoints];

                // The first quad has corner 0 at position with size-long sides, and only verts[0]
                // keeps position.Z (the others use 0); the Position setter later centers it on the
                // position.
                verts[0] = new VertexPositionColorTexture(position, color, Vector2.Zero);
                verts[1] = new VertexPositionColorTexture(new Vector3(position.X + size, position.Y, 0), color, new Vector2(1, 0));
                verts[2] = new VertexPositionColorTexture(new Vector3(position.X + size, position.Y + size, 0), color, new Vector2(1, 1));
                verts[3] = new VertexPositionColorTexture(new Vector3(position.X, position.Y + size, 0), color, new Vector2(0, 1));

                // First arc: an Elipse centered midway between the emitter and the bonnet point,
                // with its first radius the full distance between them truncated to int (10.7
                // becomes 10), its second radius arcHeight, and the Atan2 angle of the emitter
                // minus the bonnet point.
                int xRadius = (int)Vector3.Distance(position, bonnetPosition);
                int yRadius = arcHeight;
                float angle = (float)Math.Atan2(position.Y - bonnetPosition.Y, position.X - bonnetPosition.X);
                Vector3 position2D = Vector3.Lerp(position, bonnetPosition, 0.5f);
                bonnetArc = new Elipse(xRadius, yRadius, angle, position2D);

                // Second arc uses the same scheme between the bonnet point and the splash point;
                // this local angle is not the field that Update advances, which comes from
                // SetStartingProjection.
                xRadius = (int)Vector3.Distance(bonnetPosition, finalPosition);
                yRadius = arcHeight;
                angle = (float)Math.Atan2(finalPosition.Y - bonnetPosition.Y, finalPosition.X - bonnetPosition.X);
                position2D = Vector3.Lerp(bonnetPosition, finalPosition, 0.5f);
                splashArc = new Elipse(xRadius, yRadius, angle, position2D);

                this.minArcSpeed = arcSpeedMin;
                this.maxArcSpeed = arcSpeedMax;

                SetStartingProjection();
                ChangeVelocity();
            }

            public void SetStartingProjection()
            {
                // A random start in [0, 2π) lets particles begin spread across both arcs instead
                // of in step.
                angle = (float)(random.NextDouble() * (Math.PI * 2));
            }

            public Vector3 Position
            {
                get { return position; }
                set
                {
                    position = value;
                    // Only X and Y are rewritten, so each vertex keeps the Z it got in the
                    // constructor.
                    verts[0].Position.X = position.X - halfSize;
                    verts[0].Position.Y = position.Y - halfSize;

                    verts[1].Position.X = position.X + halfSize;
                    verts[1].Position.Y = position.Y - halfSize;

                    verts[2].Position.X = position.X + halfSize;
                    verts[2].Position.Y = position.Y + halfSize;

                    verts[3].Position.X = position.X - halfSize;
                    verts[3].Position.Y = position.Y + halfSize;
                }
            }

            /// <summary>
            /// Updates the vertex colors too; Draw separately sends this color to the effect's
            /// Color parameter.
            /// </summary>
            public Color Color
            {
                get { return color; }
                set
                {
                    color = value;
                    verts[0].Color = color;
                    verts[1].Color = color;
                    verts[2].Color = color;
                    verts[3].Color = color;
                }
            }

            public void Move(Vector3 delta)
            {
                // Goes through the Position setter so the vertices follow.
                Position += delta;
            }

            /// <summary>
            /// pick a new random arc speed between the minimum and maximum
            /// </summary>
            public void ChangeVelocity()
            {
                // Uniform in [min, max) radians per second; with 2 and 4, a pick of 3 makes each
                // half-loop take π/3 ≈ 1.05 s.
                speed = minArcSpeed + ((float)random.NextDouble() * (maxArcSpeed - minArcSpeed));
            }

            /// <summary>
            /// Returns a copy, since VertexPositionColorTexture is a struct; changing it does not
            /// alter the quad.
            /// </summary>
            public VertexPositionColorTexture this[int index]
            {
                get { return verts[index]; }
            }

            /// <summary>
            /// The effect is shared by all particles, so Color is set and the pass applied again
            /// before every draw, which pushes the new value to the device; ToVector3 drops alpha.
            /// </summary>
            public void Draw(EffectPass pass, GraphicsDevice graphics)
            {
                // set the color
                effect.Parameters["Color"].SetValue(color.ToVector3());
                pass.Apply();

                // Two triangles from the four vertices, in the order given by indicies.
                graphics.DrawUserIndexedPrimitives(
                    PrimitiveType.TriangleStrip,
                    verts,
                    0,
                    NumPoints,
                    indicies,
                    0,
                    2);
            }

            public void Update(GameTime gameTime)
            {
                // Adds speed times elapsed seconds; at speed π and 16.67 ms that is about 0.052
                // rad.
                angle += (float)(speed * (gameTime.ElapsedGameTime.TotalMilliseconds / 1000));

                // Wraps to exactly 0, dropping any overshoot past 2π.
                if (angle >= MathHelper.TwoPi)
                {
                    angle = 0;
                }

                // Angles in [0, π) use the bonnet arc and [π, 2π) the splash arc, so each particle
                // spends half of every loop on each, passing the same angle to GetPoint.
                if (angle < MathHelper.Pi)
                {
                    Position = bonnetArc.GetPoint(angle);
                }
                else
                {
                    Position = splashArc.GetPoint(angle);
                }
            }
        }
    }
}
