/*
 * Renders a fireball as ten textured quads that drift away from a point moving along a two-point
 * path, then burst outward once that point reaches the end. Particle2D owns each quad's vertices
 * and fade value; the emitter owns the shared effect, the path and the timing. Start must run
 * before Update, since it builds or resets the particles; Update advances the path point, raises
 * the exploded handler once on arrival, and then converts one particle per frame to explosion
 * settings.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using Microsoft.Xna.Framework.Content;
using NothingEngine.Pathing;
using System.Collections.Generic;

namespace NothingEngine.Particles
{
    public class FireballEmitter : BaseEmitter
    {
        /// <summary>
        /// One flame quad. Each Update moves it by a fixed random velocity and snaps it back to its
        /// base once it has drifted Height units away, so it repeats a short trail while the
        /// emitter moves the base along the path.
        /// </summary>
        private class Particle2D
        {
            #region Variables
            public static int NumPoints = 4;
            /// <summary>
            /// As a triangle strip these indices give triangles (3,0,2) and (0,2,1), the two halves
            /// of the square.
            /// </summary>
            public short[] indicies = { 3, 0, 2, 1 };
            private static Random random = new Random();

            private VertexPositionColorTexture[] verts;

            private Vector3 position, basePosition;
            private Vector3 positionShift = Vector3.Zero;
            private Color color;
            private float size, halfSize;
            private Vector3 velocity;

            private Vector3 direction;

            private float life;
            /// <summary>
            /// Fade factor sent to the shader as Life; it keeps this starting value until the first
            /// Update recomputes it.
            /// </summary>
            private float currentLife = 0.5f;
            private float brightness = 1;

            /// <summary>
            /// Angles in radians. additionAngle is stored as the width of the whole spread
            /// (reduction plus addition), not as an upper bound; ChangeVelocity relies on that
            /// form.
            /// </summary>
            private float reductionAngle, additionAngle;

            private Effect flameEffect;
            #endregion

            /// <summary>
            /// Builds the quad at the given corner, recenters it on position, applies a random
            /// spread offset, picks a random velocity and takes one step, so each particle starts
            /// one velocity away from its shifted base.
            /// </summary>
            public Particle2D(Vector3 position, Color color, float size, Vector3 positionShift,
                int lifeMin, int lifeMax, float brightness, float reductionAngle, float additionAngle,
                Vector3 direction, Effect flameEffect)
            {
                this.color = color;
                this.size = size;
                halfSize = size / 2;
                this.flameEffect = flameEffect;
                // Random.Next excludes the upper bound: the emitter passes 6 and 25, giving drift
                // distances from 6 to 24.
                life = random.Next(lifeMin, lifeMax);
                this.brightness = brightness;
                this.reductionAngle = reductionAngle;
                // Stored as the full spread; with the emitter's 0.125π and 0.25π this becomes
                // 0.375π.
                this.additionAngle = reductionAngle + additionAngle;
                this.direction = direction;

                verts = new VertexPositionColorTexture[NumPoints];
                verts[0] = new VertexPositionColorTexture(position, color, Vector2.Zero);
                verts[1] = new VertexPositionColorTexture(new Vector3(position.X + size, position.Y, 0), color, new Vector2(1, 0));
                verts[2] = new VertexPositionColorTexture(new Vector3(position.X + size, position.Y + size, 0), color, Vector2.One);
                verts[3] = new VertexPositionColorTexture(new Vector3(position.X, position.Y + size, 0), color, new Vector2(0, 1));
                Position = position;

                this.positionShift = positionShift;
                ShiftPosition(positionShift);

                ChangeVelocity();
                Move(velocity);
            }

            #region Set Values
            public float NegativeAngle
            {
                get { return reductionAngle; }
                set { reductionAngle = value; }
            }
            public float PositiveAngle
            {
                get { return additionAngle; }
                set { additionAngle = value; }
            }
            public void SetRandomHeight(int min, int max)
            {
                life = random.Next(min, max);
            }
            public float Height
            {
                get { return life; }
                set { life = value; }
            }
            #endregion

            #region Shift Position
            /// <summary>
            /// Adds a random whole-number offset on each axis, from -shift up to just below +shift
            /// after truncation to int; a zero shift adds zero. The shifted point becomes
            /// basePosition, which Update snaps back to.
            /// </summary>
            private void ShiftPosition(Vector3 shiftAmount)
            {
                Position += new Vector3(random.Next((int)-shiftAmount.X, (int)shiftAmount.X),
                    random.Next((int)-shiftAmount.Y, (int)shiftAmount.Y),
                    random.Next((int)-shiftAmount.Z, (int)shiftAmount.Z));
                basePosition = position;
            }
            public void ShiftPosition()
            {
                ShiftPosition(positionShift);
            }
            #endregion

            #region Set Values
            public Vector3 Position
            {
                get { return position; }
                set
                {
                    position = value;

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
            public float Size
            {
                get { return (halfSize * 2); }
                set
                {
                    halfSize = value / 2;
                    Position = position;
                }
            }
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
            public Vector3 Velocity
            {
                get { return velocity; }
                set { velocity = value; }
            }
            #endregion

            #region Movement
            public void Move(Vector3 delta)
            {
                Position += delta;
            }

            /// <summary>
            /// Moves the current position by the same delta as the base, so the particle keeps its
            /// place along its trail; the emitter sets this every frame to follow the path.
            /// </summary>
            public Vector3 BasePosition
            {
                get { return basePosition; }
                set
                {
                    Position += value - basePosition;
                    basePosition = value;
                }
            }

            public Vector3 Direction
            {
                get { return direction; }
                set { direction = value; }
            }

            /// <summary>
            /// Scales direction by a random fraction in [0, 1) and rotates it about Z by an angle
            /// from -reductionAngle up to -reductionAngle + additionAngle. With the emitter's
            /// angles that is -0.125π to 0.25π; with the explosion values 0 and 2π any heading is
            /// possible. Velocity is picked only here, so it stays fixed between calls.
            /// </summary>
            public void ChangeVelocity()
            {
                velocity = Vector3.Transform(Vector3.Lerp(Vector3.Zero, direction, (float)random.NextDouble()),
                    Matrix.CreateRotationZ((float)(-reductionAngle + (random.NextDouble() * additionAngle))));
            }
            #endregion

            #region Dispose
            public void Dispose()
            {
                verts = null;
            }
            #endregion

            #region API Functions
            public VertexPositionColorTexture this[int index]
            {
                get { return verts[index]; }
            }
            /// <summary>
            /// Color and Life are written to the shared effect for each particle before pass.Apply,
            /// because Apply commits the parameter state used by this draw; values set after it
            /// would not reach this quad.
            /// </summary>
            public void Draw(EffectPass pass, GraphicsDevice graphics)
            {
                flameEffect.Parameters["Color"].SetValue(color.ToVector3());
                flameEffect.Parameters["Life"].SetValue(currentLife);
                pass.Apply();
                graphics.DrawUserIndexedPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleStrip, verts, 0, NumPoints,
                    indicies, 0, 2);
            }
            /// <summary>
            /// Fade is linear in drift distance, scaled by brightness: with life 20, distance 5 and
            /// brightness 1, currentLife is 0.75. At 20 or more the particle jumps back to its
            /// base, then still takes one velocity step.
            /// </summary>
            public void Update(GameTime gameTime)
            {
                float distance = Vector3.Distance(position, basePosition);
                currentLife = (1 - (distance / life)) * brightness;
                if (distance >= life)
                    Position = basePosition;

                Move(velocity);
            }
            #endregion
        }
        /***************************************************************************************/
        #region Variables
        const string effectAsset = @"Shaders\Particle";
        const string colorTextureAsset = @"Shaders\Textures\fire";
        const string technique = "AdditionNoZ";
        const int numParticles = 10;
        /// <summary>
        /// Particles get a drift distance from fireHeight / 4 (integer 6) up to fireHeight,
        /// exclusive.
        /// </summary>
        const int fireHeight = 25;
        const float particleSize = 24;
        /// <summary>
        /// Flame spread: velocity headings run from -0.125π to +0.25π around the travel direction.
        /// </summary>
        const float negativeAngle = .125f * (float)Math.PI;
        const float positiveAngle = .25f * (float)Math.PI;
        const float explosionNegativeAngle = 0;
        const float explosionPositiveAngle = 2 * (float)Math.PI;
        const float explosionHeight = 12.5f;
        const float explosionSize = 48;

        Effect flameEffect;
        Texture2D colorTexture;
        GraphicsDevice graphics;
        EffectParameter lifeParameter, colorParameter, wvpParameter;
        List<Particle2D> particles = new List<Particle2D>();
        Path fireballPath;
        Color fireColor1 = Color.White, fireColor2 = Color.White;
        float speed, life = 1;
        Vector3 baseSpread = Vector3.Zero;
        Vector3 currentBasePosition;
        bool explode = false;

        Vector3 direction = Vector3.Down;

        //Data stuff
        double timetotarget = 0;
        float percentToTarget = 0;

        EventHandler fireballExplodedEvent;

        Vector3 lastPosition;

        /// <summary>
        /// Index of the particle that gets explosion settings next; it advances once per Update and
        /// wraps at numParticles.
        /// </summary>
        int nextToEmit = 0;
        #endregion

        #region Constructor
        /// <summary>
        /// Loads the flame effect and fire texture through the game's content manager, binds the
        /// texture and selects the additive technique. The path starts with two zero points that
        /// Start overwrites; explodedEvent is invoked directly from Update, so a handler must be
        /// supplied.
        /// </summary>
        public FireballEmitter(string id, bool useScreenCoords, float speed, float brightness,
            EventHandler explodedEvent)
            : base(id, Vector3.Zero, Vector3.Zero)
        {
            graphics = Component.Game.GraphicsDevice;
            flameEffect = Component.Game.Content.Load<Effect>(effectAsset);
            colorTexture = Component.Game.Content.Load<Texture2D>(colorTextureAsset);
            flameEffect.Parameters["ColorTexture"].SetValue(colorTexture);
            wvpParameter = flameEffect.Parameters["WvpXf"];
            if (useScreenCoords == true)
            {
                // A look-at from z = 1 toward the origin followed by an off-center orthographic
                // projection with top 0 and bottom at the viewport height maps pixel coordinates
                // to the screen, origin top-left and y growing downward. Without screen
                // coordinates the matrix is left for the caller to set through WVPMatrix.
                wvpParameter.SetValue(Matrix.Identity * Matrix.CreateLookAt(new Vector3(0, 0, 1), Vector3.Zero,
                    Vector3.Up) * Matrix.CreateOrthographicOffCenter(0, Component.Game.GraphicsDevice.Viewport.Width,
                    Component.Game.GraphicsDevice.Viewport.Height, 0, 0, 1));
            }
            life = brightness;
            lifeParameter = flameEffect.Parameters["Life"];
            lifeParameter.SetValue(life);
            colorParameter = flameEffect.Parameters["Color"];
            flameEffect.CurrentTechnique = flameEffect.Techniques[technique];
            flameEffect.CurrentTechnique.Passes[0].Apply();

            this.speed = speed;

            fireballPath = new Path(id + "Path",
                    new Vector3[] { Vector3.Zero, Vector3.Zero });
            this.fireballExplodedEvent = explodedEvent;
        }
        #endregion

        #region Spawning
        /// <summary>
        /// Aims the fireball from startingPosition to endingPosition and resets the timer and
        /// explosion flag. The first call creates the particles; later calls reuse them and undo
        /// any explosion settings.
        /// </summary>
        public void Start(Vector3 startingPosition, Vector3 endingPosition)
        {
            timetotarget = 0;

            position = startingPosition;
            fireballPath[0] = startingPosition;
            lastPosition = startingPosition;

            fireballPath[1] = endingPosition;

            explode = false;

            // Unit Left rotated about Z by the angle the path reports for its second point;
            // particle velocities are rotations of this.
            direction = Vector3.Transform(Vector3.Left, Matrix.CreateRotationZ(fireballPath.GetAngle(1)));

            // The reset mirrors the Particle2D constructor: angles in the same sum form, a new
            // drift distance, size, direction, recentering, spread offset, velocity and one step.
            if (particles.Count != 0)
            {
                nextToEmit = 0;
                foreach (Particle2D particle in particles)
                {
                    particle.BasePosition = startingPosition;
                    particle.NegativeAngle = negativeAngle;
                    particle.PositiveAngle = negativeAngle + positiveAngle;
                    particle.SetRandomHeight(fireHeight / 4, fireHeight);
                    particle.Size = particleSize;
                    particle.Direction = direction;
                    particle.Position = startingPosition;
                    particle.ShiftPosition();
                    particle.ChangeVelocity();
                    particle.Move(particle.Velocity);
                }
            }
            else
            {
                for (int i = 0; i < numParticles; i++)
                {
                    Color color;
                    if ((i % 2) == 0)
                        color = fireColor1;
                    else
                        color = fireColor2;
                    Particle2D particle = new Particle2D(position, color, particleSize,
                        baseSpread, fireHeight / 4, fireHeight, life, negativeAngle,
                        positiveAngle, direction, flameEffect);
                    particles.Add(particle);
                }
            }
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Afterwards the particle list is null, so the emitter cannot be started, updated or moved
        /// again.
        /// </summary>
        public override void Dispose()
        {
            foreach (Particle2D particle in particles)
                particle.Dispose();
            particles.Clear();
            particles = null;
            base.Dispose();
        }
        #endregion

        #region API Functions
        public void SetParticleSize(float newSize)
        {
            foreach (Particle2D particle in particles)
            {
                particle.Size = newSize;
            }
        }
        public string CurrentTechnique
        {
            get { return flameEffect.CurrentTechnique.Name; }
            set { flameEffect.CurrentTechnique = flameEffect.Techniques[value]; }
        }
        /// <summary>
        /// Life and ColorParameter write the shared effect directly; Particle2D.Draw overwrites
        /// Life and Color with per-particle values before each quad.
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
        public Color ColorParameter
        {
            get { return new Color(colorParameter.GetValueVector3()); }
            set { colorParameter.SetValue(value.ToVector3()); }
        }
        public override Vector3 Position
        {
            get { return base.Position; }
            set
            {
                base.Position = value;
                foreach (Particle2D particle in particles)
                {
                    particle.Position = position;
                }
            }
        }
        /// <summary>
        /// Shifts each particle's base, which also moves the particle by delta; Update replaces the
        /// base with the path point on every frame.
        /// </summary>
        public void Move(Vector3 delta)
        {
            foreach (Particle2D particle in particles)
            {
                particle.BasePosition += delta;
            }
        }
        #endregion

        #region Data Functions
        public float DistanceToImpact
        {
            get { return percentToTarget; }
        }
        #endregion

        #region IGameComponent Implementation
        /// <summary>
        /// Passes form the outer loop, so every particle is drawn with pass 0 before any is drawn
        /// with pass 1.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            for (int j = 0; j < flameEffect.CurrentTechnique.Passes.Count; j++)
            {
                foreach (Particle2D particle in particles)
                {
                    particle.Draw(flameEffect.CurrentTechnique.Passes[j], graphics);
                }
            }
        }
        public override void Update(GameTime gameTime)
        {
            timetotarget += gameTime.ElapsedGameTime.TotalMilliseconds;
            // Milliseconds since Start and speed go to the path, which writes the current point
            // into currentBasePosition and returns the value exposed as DistanceToImpact.
            percentToTarget = fireballPath.GetLocation(speed, timetotarget, 1, ref currentBasePosition);

            // The handler fires on the first frame the point exactly equals the end point; explode
            // blocks repeats until the next Start.
            if (currentBasePosition == fireballPath[1] && !explode)
            {
                explode = true;
                fireballExplodedEvent(this, new EventArgs());
            }

            for (int i = 0; i < numParticles; i++)
            {
                // After arrival one particle per frame switches to explosion spread, drift and
                // size; because nextToEmit wraps, all ten are converted within ten Updates.
                if (i == nextToEmit && explode)
                {
                    particles[nextToEmit].NegativeAngle = explosionNegativeAngle;
                    particles[nextToEmit].PositiveAngle = explosionPositiveAngle;
                    particles[nextToEmit].Height = explosionHeight;
                    particles[nextToEmit].Size = explosionSize;
                }
                particles[i].BasePosition = currentBasePosition;
                particles[i].Update(gameTime);
            }

            // The counter also advances before arrival, so the first particle converted can be any
            // index.
            nextToEmit++;
            if (nextToEmit >= numParticles)
                nextToEmit = 0;

            base.Update(gameTime);
        }
        #endregion
    }
}
