#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using NothingEngine.Pathing;
using NothingEngine;
#endregion

namespace NothingEngine.Particles
{
    /// <summary>
    /// Defines a particle system to be used in a 2D environment.
    /// </summary>
    public class FireBreath : BaseEmitter
    {
        #region Fields

        /// <summary>
        /// The clone made from this asset is owned and disposed by this emitter.
        /// </summary>
        private const string effectAsset = "Shaders\\Particle"; // name of particle file
        private const string colorTextureAsset = "Shaders\\Textures\\fire"; // name of particle texture

        private const bool useScreenCoords = true; // do we want our particles to use screen coords?

        /// <summary>
        /// Only the effect-wide Life starts at this value. Particle draws overwrite it with their
        /// own value.
        /// </summary>
        private const float life = 1f; // life of particles

        private const string technique = "Addition"; // current technique

        /// <summary>
        /// Also the upper bound in SetStartingProjection, whose result is divided by 100. At 100
        /// the start point falls 0..99% of the way along the track; at 50 it would only reach 49%.
        /// </summary>
        private const int numberOfParticles = 100; // number of particles to draw

        private Effect flameEffect; // particle effect
        private Texture2D colorTexture; // texture to draw with

        private GraphicsDevice graphics;

        private int numParticles; // number of particles to draw
        private List<RadiusParticle2D> particles;
        private List<BreathParticle2D> breathParticles;

        private int fireHeight; // how high should the particle fall to

        // an explination of these parameters can be found in the Particle.fx
        // files
        private EffectParameter lifeParameter;
        private EffectParameter colorParameter;
        private EffectParameter wvpParameter;

        private RenderTarget2D target; // target to draw texture too

        private Color fireColor1 = Color.Orange;
        private Color fireColor2 = Color.Red;

        private Color Color1 = Color.Orange;
        private Color Color2 = Color.Red;

        private int nextToEmit = 0; // this tracks the next breath particle to emit

        #endregion

        #region Particle Setup

        #region ParticleStaticData
        //static data for the Radius Particle

        private const int RadiusParticleSize = 348;

        /// <summary>
        /// A zero spread means every radius particle starts exactly at the emitter point.
        /// </summary>
        private Vector3 RadiusBaseSpread = Vector3.Zero;
        private const float RadiusNegativeAngle = 0f;
        /// <summary>
        /// The rotation covers [0, 2π), so radius particles can leave in any direction.
        /// </summary>
        private const float RadiusPositiveAngle = MathHelper.TwoPi;
        /// <summary>
        /// Only the length matters here: the full circle of rotation picks the direction, and speed
        /// is a random fraction of 8 units per update.
        /// </summary>
        private Vector3 RadiusDirection = Vector3.Down * 8;
        #endregion

        #region ParticleStaticData
        //static data for the Breath Particle

        private const int BreathParticleSize = 96;

        private Vector3 BreathBaseSpread = Vector3.Zero;
        /// <summary>
        /// The breath rotation falls in [-1°, +2°) around the path direction.
        /// </summary>
        private float BreathNegativeAngle = MathHelper.ToRadians(1);
        private float BreathPositiveAngle = MathHelper.ToRadians(2);
        #endregion
        #endregion Particle Setup

        #region Particle Definitions
        /// <summary>
        /// Travels outward from the emitter point at a random speed. On reaching its life distance
        /// it snaps back to the base and picks a new speed and direction, so it loops forever.
        /// </summary>
        private class RadiusParticle2D
        {
            public static int NumPoints = 4; // number of points within the particle

            private VertexPositionColorTexture[] verts; // the actual drawing data
            public short[] indicies =
			{
				 3, 0, 2,
				 1
			};

            private Vector3 position;
            private Color color;
            private float currentLife = 1;
            private float brightness = 1;

            private float size; // size of the particle
            private float halfSize; // half of the particles size

            private Vector3 velocity; // speed of the particle

            private Vector3 basePosition; // where the particle originated from
            private float life; // how long the particle lives for

            private Vector3 positionShift; // how much should our particles be shifted by when they're reset
            private float reductionAngle; // the trail of our flame
            private float additionAngle;
            private Vector3 direction;

            private Effect flameEffect; // effect to pass our color to

            static Random random = new Random(); // random object for getting random values

            #region Constructor
            /// <summary>
            /// Defines a particle
            /// </summary>
            /// <param name="position">position of  the particle</param>
            /// <param name="color">the color of the particle</param>
            /// <param name="size">the size of the particle</param>
            /// <param name="lifeMax">the maximum range that the particle can travel before being beset</param>
            /// <param name="reductionAngle">the trailing angle of the particle</param>
            /// <param name="additionAngle">the angle that the particle can float</param>
            /// <param name="direction">the direction of the particle</param>
            /// <param name="flameEffect">effect to pass the particles color too</param>
            public RadiusParticle2D(Vector3 position, Color color, float size,
                Vector3 positionShift, int lifeMin, int lifeMax, float brightness,
                float reductionAngle, float additionAngle,
                Vector3 direction, Effect flameEffect)
            {
                this.color = color;
                this.size = size;
                halfSize = size / 2;
                this.flameEffect = flameEffect;
                this.life = random.Next(lifeMin, lifeMax);
                this.brightness = brightness;
                this.reductionAngle = reductionAngle;
                this.additionAngle = reductionAngle + additionAngle;
                this.direction = direction;

                // setup our points
                verts = new VertexPositionColorTexture[NumPoints];
                verts[0] = new VertexPositionColorTexture(position, color, Vector2.Zero);
                verts[1] = new VertexPositionColorTexture(new Vector3(position.X + size, position.Y, position.Z), color, new Vector2(1, 0));
                verts[2] = new VertexPositionColorTexture(new Vector3(position.X + size, position.Y + size, position.Z), color, new Vector2(1, 1));
                verts[3] = new VertexPositionColorTexture(new Vector3(position.X, position.Y + size, position.Z), color, new Vector2(0, 1));

                Position = position; // set our position using our new setter
                this.positionShift = positionShift;
                ShiftPosition(positionShift);

                this.ChangeVelocity();
                // The first step is taken at construction, so the particle is already one velocity
                // away from its base.
                Move(velocity);
            }
            #endregion Constructor

            /// <summary>
            /// Passes the particle's projection.
            /// </summary>
            private void SetStartingProjection()
            {
                // get our particle's angle
                float flameAngle = -Helpers.GetAngle(Vector3.Zero, direction) + MathHelper.PiOver2;

                // show the next particle a bit futher down the 
                // track
                Vector3 flameAngleWithPointCount =
                    new Vector3(position.X + life * (float)Math.Sin(flameAngle),
                        position.Y + life * (float)Math.Cos(flameAngle),
                        0);

                Position = Vector3.Lerp(position, flameAngleWithPointCount,
                    random.Next(0, numberOfParticles) / 100f);

                float distanceCovered = Vector3.Distance(position, basePosition);
                currentLife = ((1 - (distanceCovered / life))) * brightness;
            }

            /// <summary>
            /// Shifts the position of the particle.
            /// </summary>
            private void ShiftPosition(Vector3 shiftAmount)
            {
                Position +=
                    new Vector3(random.Next((int)-shiftAmount.X, (int)shiftAmount.X), random.Next((int)-shiftAmount.Y, (int)shiftAmount.Y), random.Next((int)-shiftAmount.Z, (int)shiftAmount.Z));

                basePosition = position;
            }

            /// <summary>
            /// Shifts the position of the particle.
            /// </summary>
            public void ShiftPosition()
            {
                ShiftPosition(positionShift);
            }

            /// <summary>
            /// Shift the position of the particle by a set amount.
            /// </summary>
            /// <param name="delta">The set amount of shift.</param>
            public void Shift(Vector3 delta)
            {
                Move(delta);
                basePosition += delta;
            }

            /// <summary>
            /// The position of our particle.
            /// </summary>
            public Vector3 Position
            {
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
                get { return position; }
            }

            /// <summary>
            /// Color of the particle.
            /// </summary>
            public Color Color
            {
                get { return color; }
                set
                {
                    color = value;

                    // set our vert colors
                    verts[0].Color = color;
                    verts[1].Color = color;
                    verts[2].Color = color;
                    verts[3].Color = color;
                }
            }

            /// <summary>
            /// Velocity of the particle.
            /// </summary>
            public Vector3 Velocity
            {
                set { velocity = value; }
                get { return velocity; }
            }

            /// <summary>
            /// Move the particles using the velocity of the particle.
            /// </summary>
            /// <param name="delta">Magnitude fo the direction.</param>
            public void Move(Vector3 delta)
            {
                Position += delta;
            }

            /// <summary>
            /// Easy access to points.
            /// </summary>
            public VertexPositionColorTexture this[int index]
            {
                get { return verts[index]; }
            }

            /// <summary>
            /// Change the particle's velocity.
            /// </summary>
            public void ChangeVelocity()
            {
                // The speed is a random fraction of the direction's length. A fraction of 0.1 with
                // length 8 moves 0.8 per update and needs 125 updates to cover a life of 100.
                this.velocity = Vector3.Transform(Vector3.Lerp(Vector3.Zero, this.direction, (float)random.NextDouble()), Matrix.CreateRotationZ((float)(-reductionAngle + random.NextDouble() * additionAngle)));
            }

            /// <summary>
            /// Draws the particle using the effect color scheme.
            /// </summary>
            /// <param name="pass">Handles the effect.</param>
            /// <param name="graphics">Draws the particle.</param>
            public void Draw(EffectPass pass, GraphicsDevice graphics)
            {
                flameEffect.Parameters["Color"].SetValue(color.ToVector3());
                flameEffect.Parameters["Life"].SetValue(currentLife);
                pass.Apply();

                graphics.DrawUserIndexedPrimitives(PrimitiveType.TriangleStrip, verts, 0, NumPoints, indicies, 0, 2);
            }

            /// <summary>
            /// Updates the particle.
            /// </summary>
            /// <param name="gameTime">Describles the amount of time passed.</param>
            public void Update(GameTime gameTime)
            {
                #region Particle Movement

                float distanceCovered = Vector3.Distance(position, basePosition);
                currentLife = ((1 - (distanceCovered / life))) * brightness;

                // is our particle complete?
                if (distanceCovered >= life)
                {
                    // After the snap back, the Move below still applies, so the new cycle starts
                    // one step out.
                    Position = basePosition;
                    this.ChangeVelocity();
                }
                #endregion Particle Movement

                Move(velocity); // move our particle using the velocity
            }
        }

        /// <summary>
        /// Travels along the breath path at the full direction speed. On reaching its life distance
        /// it returns to the base with the same velocity. Its start is scattered along the track,
        /// so the stream is full from the first frame.
        /// </summary>
        private class BreathParticle2D
        {
            public static int NumPoints = 4; // number of points within the particle

            private VertexPositionColorTexture[] verts; // the actual drawing data
            public short[] indicies =
			{
				 3, 0, 2,
				 1
			};

            private Vector3 position;
            private Color color;
            private float currentLife = 1;
            private float brightness = 1;

            private float size; // size of the particle
            private float halfSize; // half of the particles size

            private Vector3 velocity; // speed of the particle

            private Vector3 basePosition; // where the particle originated from
            private float life; // how long the particle lives for

            private Vector3 positionShift; // how much should our particles be shifted by when they're reset
            private float reductionAngle; // the trail of our flame
            private float additionAngle;
            private Vector3 direction;

            private Effect flameEffect; // effect to pass our color to

            static Random random = new Random(); // random object for getting random values

            #region Constructor
            /// <summary>
            /// Defines a particle
            /// </summary>
            /// <param name="position">position of  the particle</param>
            /// <param name="color">the color of the particle</param>
            /// <param name="size">the size of the particle</param>
            /// <param name="lifeMax">the maximum range that the particle can travel before being beset</param>
            /// <param name="reductionAngle">the trailing angle of the particle</param>
            /// <param name="additionAngle">the angle that the particle can float</param>
            /// <param name="direction">the direction of the particle</param>
            /// <param name="flameEffect">effect to pass the particles color too</param>
            public BreathParticle2D(Vector3 position, Color color, float size,
                Vector3 positionShift, int lifeMin, int lifeMax, float brightness,
                float reductionAngle, float additionAngle,
                Vector3 direction, Effect flameEffect)
            {
                this.color = color;
                this.size = size;
                halfSize = size / 2;
                this.flameEffect = flameEffect;
                this.life = random.Next(lifeMin, lifeMax);
                this.brightness = brightness;
                this.reductionAngle = reductionAngle;
                this.additionAngle = reductionAngle + additionAngle;
                this.direction = direction;

                // setup our points
                verts = new VertexPositionColorTexture[NumPoints];
                verts[0] = new VertexPositionColorTexture(position, color, Vector2.Zero);
                verts[1] = new VertexPositionColorTexture(new Vector3(position.X + size, position.Y, position.Z), color, new Vector2(1, 0));
                verts[2] = new VertexPositionColorTexture(new Vector3(position.X + size, position.Y + size, position.Z), color, new Vector2(1, 1));
                verts[3] = new VertexPositionColorTexture(new Vector3(position.X, position.Y + size, position.Z), color, new Vector2(0, 1));

                Position = position; // set our position using our new setter
                this.positionShift = positionShift;
                ShiftPosition(positionShift);

                this.ChangeVelocity();
                // Must follow ShiftPosition, because the scatter is measured from basePosition.
                SetStartingProjection();
            }
            #endregion Constructor

            /// <summary>
            /// Passes the particle's projection.
            /// </summary>
            private void SetStartingProjection()
            {
                // get our particle's angle
                float flameAngle = -Helpers.GetAngle(Vector3.Zero, direction) + MathHelper.PiOver2;

                // show the next particle a bit futher down the 
                // track
                Vector3 flameAngleWithPointCount =
                    new Vector3(position.X + life * (float)Math.Sin(flameAngle),
                        position.Y + life * (float)Math.Cos(flameAngle),
                        0);

                // With Z at 0 the end lies exactly life units from the base. A fraction of 0.5
                // puts the particle halfway along with a Life value of 0.5 × brightness.
                Position = Vector3.Lerp(position, flameAngleWithPointCount,
                    random.Next(0, numberOfParticles) / 100f);

                float distanceCovered = Vector3.Distance(position, basePosition);
                currentLife = ((1 - (distanceCovered / life))) * brightness;
            }

            /// <summary>
            /// Shifts the position of the particle.
            /// </summary>
            private void ShiftPosition(Vector3 shiftAmount)
            {
                Position +=
                    new Vector3(random.Next((int)-shiftAmount.X, (int)shiftAmount.X), random.Next((int)-shiftAmount.Y, (int)shiftAmount.Y), random.Next((int)-shiftAmount.Z, (int)shiftAmount.Z));

                basePosition = position;
            }

            /// <summary>
            /// Shifts the position of the particle.
            /// </summary>
            public void ShiftPosition()
            {
                ShiftPosition(positionShift);
            }

            /// <summary>
            /// Shift the position of the particle by a set amount.
            /// </summary>
            /// <param name="delta">The set amount of shift.</param>
            public void Shift(Vector3 delta)
            {
                Move(delta);
                basePosition += delta;
            }

            /// <summary>
            /// The position of our particle.
            /// </summary>
            public Vector3 Position
            {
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
                get { return position; }
            }

            /// <summary>
            /// Color of the particle.
            /// </summary>
            public Color Color
            {
                get { return color; }
                set
                {
                    color = value;

                    // set our vert colors
                    verts[0].Color = color;
                    verts[1].Color = color;
                    verts[2].Color = color;
                    verts[3].Color = color;
                }
            }

            /// <summary>
            /// Velocity of the particle.
            /// </summary>
            public Vector3 Velocity
            {
                set { velocity = value; }
                get { return velocity; }
            }

            /// <summary>
            /// Move the particles using the velocity of the particle.
            /// </summary>
            /// <param name="delta">Magnitude fo the direction.</param>
            public void Move(Vector3 delta)
            {
                Position += delta;
            }

            /// <summary>
            /// Easy access to points.
            /// </summary>
            public VertexPositionColorTexture this[int index]
            {
                get { return verts[index]; }
            }

            /// <summary>
            /// Change the particle's velocity.
            /// </summary>
            public void ChangeVelocity()
            {
                // The full direction length is used here, unlike the radius particle, so every
                // breath particle moves at the same speed.
                this.velocity = Vector3.Transform(this.direction, Matrix.CreateRotationZ((float)(-reductionAngle + random.NextDouble() * additionAngle)));
            }

            /// <summary>
            /// Draws the particle using the effect color scheme.
            /// </summary>
            /// <param name="pass">Handles the effect.</param>
            /// <param name="graphics">Draws the particle.</param>
            public void Draw(EffectPass pass, GraphicsDevice graphics)
            {
                flameEffect.Parameters["Color"].SetValue(color.ToVector3());
                flameEffect.Parameters["Life"].SetValue(currentLife);
                pass.Apply();

                graphics.DrawUserIndexedPrimitives(PrimitiveType.TriangleStrip, verts, 0, NumPoints, indicies, 0, 2);
            }

            /// <summary>
            /// Updates the particle.
            /// </summary>
            /// <param name="gameTime">Describles the amount of time passed.</param>
            public void Update(GameTime gameTime)
            {
                #region Particle Movement

                float distanceCovered = Vector3.Distance(position, basePosition);
                currentLife = ((1 - (distanceCovered / life))) * brightness;

                // is our particle complete?
                if (distanceCovered >= life)
                {
                    // The velocity is kept, so the particle replays the same line.
                    Position = basePosition;
                }

                #endregion Particle Movement

                Move(velocity); // move our particle using the velocity
            }
        }
        #endregion Particle Definitions

        #region Properties

        /// <summary>
        /// The currently active technique in the effect.
        /// </summary>
        public string CurrentTechnique
        {
            get { return flameEffect.CurrentTechnique.Name; }
            set { flameEffect.CurrentTechnique = flameEffect.Techniques[value]; }
        }

        /// <summary>
        /// Controls the life allowed for each particle.
        /// </summary>
        public float Life
        {
            get { return lifeParameter.GetValueSingle(); }
            set { lifeParameter.SetValue(value); }
        }

        /// <summary>
        /// WVP being used for each particle. This contains its position.
        /// </summary>
        public Matrix WVPMatrix
        {
            get { return wvpParameter.GetValueMatrix(); }
            set { wvpParameter.SetValue(value); }
        }

        /// <summary>
        /// Changes the color of each of the particles.
        /// </summary>
        public Color ColorParameter
        {
            get { return new Color(colorParameter.GetValueVector3()); }
            set { colorParameter.SetValue(value.ToVector3()); }
        }

        #endregion Properties

        #region Constructors and Destructor

        /// <summary>
        /// Standard constructor.
        /// </summary>
        /// <param name="game">XNA Game.</param>
        /// <param name="id">Targets the user specified game id.</param>
        /// <param name="position">Targets the user specified game position.</param>
        public FireBreath(Game game, String id, Vector3 position, int RadiusMinHeight, int RadiusMaxHeight, Vector3 breathStartingPosition)
            : base(id, position)
        {
            // The effect, texture, render target and both particle lists are all built once here
            // and reused for the emitter's lifetime.
            try
            {
                // setup data defaults
                graphics = game.GraphicsDevice;

                // set up graphics effects
                flameEffect = game.Content.Load<Effect>(effectAsset).Clone();
                colorTexture = game.Content.Load<Texture2D>(colorTextureAsset);
                flameEffect.Parameters["ColorTexture"].SetValue(colorTexture);

                // set up our world view matrix using screen coords.
                wvpParameter = flameEffect.Parameters["WvpXf"];
                // Always maps pixel coordinates, with y growing downward, over the viewport size
                // at construction time.
                wvpParameter.SetValue(
                    Matrix.Identity *
                    Matrix.CreateLookAt(
                    new Vector3(0, 0, 1),
                    Vector3.Zero,
                    Vector3.Up) *
                    Matrix.CreateOrthographicOffCenter(0,
                        (float)game.GraphicsDevice.Viewport.Width,
                        (float)game.GraphicsDevice.Viewport.Height, 0,
                        0, 1)
                );

                // set up base effect parameters.
                lifeParameter = flameEffect.Parameters["Life"];
                lifeParameter.SetValue(life);
                colorParameter = flameEffect.Parameters["Color"];

                // apply technique
                flameEffect.CurrentTechnique = flameEffect.Techniques[technique];
                flameEffect.CurrentTechnique.Passes[0].Apply();

                // the objects particle values
                numParticles = numberOfParticles;

                // The path runs from the breath start to the emitter point.
                Path breathPath = new Path("BreathPath", new Vector3[] { breathStartingPosition, position });
                Vector3 direction = Vector3.Up;
                // Scaling by 8 makes the breath direction 8 units long. A rotation of 0 gives (8,
                // 0, 0).
                Matrix breathMatrix = Matrix.CreateScale(8) * Matrix.CreateRotationZ(breathPath.GetAngle(1));
                // The truncated length is passed as both bounds, so every breath particle's life
                // equals it exactly. Points 150 apart give a life of 150. Coincident points give a
                // life of 0, and such a particle snaps back on every update.
                float sizeOfBreath = (breathPath[0] - breathPath[1]).Length();
                direction = Vector3.Transform(Vector3.Right, breathMatrix);

                // setup a new render target
                target = new RenderTarget2D(Component.Game.GraphicsDevice,
                    Component.Game.GraphicsDevice.PresentationParameters.BackBufferWidth,
                    Component.Game.GraphicsDevice.PresentationParameters.BackBufferHeight,
                    false, SurfaceFormat.Color, DepthFormat.Depth24,
                    0, RenderTargetUsage.DiscardContents);

                // setup the particle system
                particles = new List<RadiusParticle2D>();
                breathParticles = new List<BreathParticle2D>();
                for (int i = 0; i < numParticles; i++)
                {
                    // color
                    Color c;
                    // Radius particle i and breath particle i share the same colour.
                    if (i % 2 == 0)
                        c = fireColor1;
                    else
                        c = fireColor2;

                    // create and add the particle
                    RadiusParticle2D radiusParticle = new RadiusParticle2D(position, c, 
                        RadiusParticleSize, RadiusBaseSpread, RadiusMinHeight, RadiusMaxHeight, 1f, RadiusNegativeAngle, RadiusPositiveAngle, RadiusDirection, flameEffect);

                    particles.Add(radiusParticle);

                    // create and add the breath particle
                    BreathParticle2D breathParticle = new BreathParticle2D(breathStartingPosition, c,
                        BreathParticleSize, BreathBaseSpread, (int)sizeOfBreath, (int)sizeOfBreath, 1f, BreathNegativeAngle, BreathPositiveAngle, direction, flameEffect);

                    breathParticles.Add(breathParticle);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion Constructors and Destructor

        public override void Dispose()
        {
            // Both resources were created by this instance, so disposing them leaves the cached
            // content asset untouched.
            if (target != null)
                target.Dispose();
            if (flameEffect != null)
                flameEffect.Dispose();

            base.Dispose();
        }

        #region General Methods

        /// <summary>
        /// Moves all particles by a set amount.
        /// </summary>
        /// <param name="amount">The amount we want to shift our particles by.</param>
        public void Move(Vector3 amount)
        {
            // Bases move with the particles, so both loops carry on around the new spot without
            // restarting.
            foreach (RadiusParticle2D p in particles)
                p.Shift(amount);

            foreach (BreathParticle2D b in breathParticles)
                b.Shift(amount);
        }

        #region Drawing

        /// <summary>
        /// Draws each of the particles.
        /// </summary>
        /// <param name="gameTime">Time passed since last call.</param>
        /// <callby>
        /// Screen
        /// </callby>
        public override void Draw(GameTime gameTime)
        {
            // There is no Dead check, so the fire always draws. Within each pass the radius
            // particles are drawn after the breath particles.
            for (int i = 0; i < flameEffect.CurrentTechnique.Passes.Count; ++i)
            {
                foreach (BreathParticle2D b in breathParticles)
                    b.Draw(flameEffect.CurrentTechnique.Passes[i], graphics);

                foreach (RadiusParticle2D p in particles)
                    p.Draw(flameEffect.CurrentTechnique.Passes[i], graphics);
            }
        }

        /// <summary>
        /// Draws the particles onto a 2D texture.
        /// </summary>
        /// <param name="texture">2D texture to draw onto.</param>
        /// <param name="gameTime">Time passed since last call.</param>
        public void DrawTexture(ref Texture2D texture, GameTime gameTime)
        {
            // set the render target to the screen, draw, and save the target onto 
            // a texture
            Component.Game.GraphicsDevice.SetRenderTarget(target);
            // The target is cleared each call, so the texture holds only this frame's particles.
            // The texture handed back is the target itself, so the next call replaces its
            // contents.
            Component.Game.GraphicsDevice.Clear(Color.Transparent);
            Draw(gameTime);
            Component.Game.GraphicsDevice.SetRenderTarget(null);
            texture = target;

            ResetDevice();
            // These device states are set after ResetDevice, so later drawing starts from opaque
            // blending and default depth testing.
            Component.Game.GraphicsDevice.BlendState = BlendState.Opaque;
            Component.Game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }

        #endregion Drawing

        /// <summary>
        /// Updates each of the particles.
        /// </summary>
        /// <param name="gameTime">Time passed since last call.</param>
        /// <callby>
        /// Screen
        /// </callby>
        public override void Update(GameTime gameTime)
        {
            // Both lists hold numParticles entries because the constructor fills them together.
            // Movement is per call, not scaled by elapsed time.
            for (int i = 0; i < numParticles; i++)
            {
                particles[i].Update(gameTime);
                breathParticles[i].Update(gameTime);
            }

            base.Update(gameTime);
        }

        #endregion General Methods
    }
}
