/*
 * A continuous 2D flame. A fixed set of textured quads in two alternating colours streams out from
 * a point along randomly spread directions. Each quad jumps back to its start once it has
 * travelled its random distance, so the effect loops without end. The constructor prepares a
 * private copy of the particle shader with a fixed fire texture and places each particle part-way
 * along its path, so the flame looks established from the first frame. Update and Draw work on
 * every call with no on/off state, and DrawTexture renders the same output into a reusable render
 * target.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace NothingEngine.Particles
{
    public class FlameEmitter2ColorNoChaos : BaseEmitter
    {
        //flame effect resources
        private const string effectAsset = @"Shaders\Particle";
        /// <summary>
        /// Bound once to the shader's ColorTexture parameter in the constructor.
        /// </summary>
        private const string colorTextureAsset = @"Shaders\Textures\fire";

        private Effect flameEffect;
        private Texture2D colorTexture;

        private GraphicsDevice graphics;

        //flame settings
        private int numParticles;
        private List<Particle2D> particles;

        //fire settings
        private int fireHeight;
        private EffectParameter lifeParameter;
        private EffectParameter colorParameter;
        private EffectParameter wvpParameter;

        private RenderTarget2D target;
        
        //fire colour
        private Color fireColor1 = Color.Orange;
        private Color fireColor2 = Color.Red;

        private int nextToEmit;

        public FlameEmitter2ColorNoChaos(Game game,
            String id, Vector3 position, bool useScreenCoords, float life, String technique, int numberOfParticles,
            int particleSize, int minheight, int maxheight, Vector3 baseSpread,
            Color emitterColor1, Color emitterColor2, float negativeAngle, float positiveAngle, Vector3 direction)
            : base(id, position, new Vector3())
        {
            try
            {
                graphics = game.GraphicsDevice;

                // Each emitter works on its own copy, so technique, Life and WVP changes don't
                // reach the effect object returned by the content manager.
                flameEffect = game.Content.Load<Effect>(effectAsset).Clone();

                colorTexture = game.Content.Load<Texture2D>(colorTextureAsset);

                flameEffect.Parameters["ColorTexture"].SetValue(colorTexture);

                wvpParameter = flameEffect.Parameters["WvpXf"];

                if (useScreenCoords)
                {
                    // Maps pixel coordinates to the screen, with x running from 0 to the viewport
                    // width and y from 0 at the top to the viewport height at the bottom.
                    wvpParameter.SetValue(Matrix.Identity *
                        Matrix.CreateLookAt(new Vector3(0, 0, 1), Vector3.Zero, Vector3.Up)
                        * Matrix.CreateOrthographicOffCenter(0, game.GraphicsDevice.Viewport.Width,
                            game.GraphicsDevice.Viewport.Height, 0, 0, 1));
                }

                fireColor1 = emitterColor1;
                fireColor2 = emitterColor2;

                lifeParameter = flameEffect.Parameters["Life"];
                // This same value becomes each particle's brightness, the multiplier on its fade.
                lifeParameter.SetValue(life);

                colorParameter = flameEffect.Parameters["Color"];

                flameEffect.CurrentTechnique = flameEffect.Techniques[technique];
                flameEffect.CurrentTechnique.Passes[0].Apply();
                
                //create list of particles.
                numParticles = numberOfParticles;
                particles = new List<Particle2D>();
                for (int i = 0; i < numParticles; i++)
                {
                    Color flameColor;

                    // With 4 particles, indices 0 and 2 get emitterColor1 and indices 1 and 3 get
                    // emitterColor2.
                    if (i % 2 == 0)
                        flameColor = fireColor1;
                    else
                        flameColor = fireColor2;

                    Particle2D particle = new Particle2D(position, 
                        flameColor, particleSize,
                        baseSpread, minheight, maxheight, life, negativeAngle, positiveAngle, direction, flameEffect);

                    particles.Add(particle);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override void Dispose()
        {
            // Only present after DrawTexture has been called.
            if (target != null)
            {
                target.Dispose();
            }
            base.Dispose();
        }

        public string CurrentTechnique
        {
            get { return flameEffect.CurrentTechnique.Name; }
            set { flameEffect.CurrentTechnique = flameEffect.Techniques[value]; }
        }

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
        /// Draw sets Color and Life per particle, so a value written here lasts only until the next
        /// Draw.
        /// </summary>
        public Color ColorParameter
        {
            get { return new Color(colorParameter.GetValueVector3()); }
            set { colorParameter.SetValue(value.ToVector3()); }
        }

        public void Move(Vector3 amount)
        {
            foreach(Particle2D particle in particles)
            {
                // Shift carries each base point too, so the flame slides without its particles
                // ageing or wrapping early.
                particle.Shift(amount);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Pass-major order: one pass is applied over every particle before the next pass
            // begins.
            for (int i = 0; i < flameEffect.CurrentTechnique.Passes.Count; i++)
            {
                foreach (var part in particles)
                {
                    part.Draw(flameEffect.CurrentTechnique.Passes[i], graphics);
                }
            }
        }

        public void DrawTexture(ref Texture2D texture, GameTime gameTime)
        {
            if (target == null)
            {
                // Made on first use at back-buffer size and then kept. PreserveContents keeps its
                // pixels when the device switches render targets.
                target = new RenderTarget2D(
                    Component.Game.GraphicsDevice,
                    Component.Game.GraphicsDevice.PresentationParameters.BackBufferWidth,
                    Component.Game.GraphicsDevice.PresentationParameters.BackBufferHeight,
                    false,
                    SurfaceFormat.Color,
                    DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
            }
            
            Component.Game.GraphicsDevice.SetRenderTarget(target);
            Component.Game.GraphicsDevice.Clear(new Color(0,0,0,0));

            Draw(gameTime);

            Component.Game.GraphicsDevice.SetRenderTarget(null);

            // RenderTarget2D is a Texture2D, so the caller gets the target itself, and its
            // contents change on the next call.
            texture = target;
            this.ResetDevice();
        }

        public override void Update(GameTime gameTime)
        {
            // There is no dead state: each particle is stepped every frame and wraps on its own.
            for(int i = 0; i < numParticles; i++)
            {
                particles[i].Update(gameTime);
            }

            base.Update(gameTime);
        }

        private class Particle2D
        {
            /// <summary>
            /// Shared by all particles so quads created together draw different values.
            /// </summary>
            private static Random random = new Random();
            public static int NumPoints = 4;

            VertexPositionColorTexture[] verts;
            Vector3 position;
            Color color;
            float size, halfSize;

            Vector3 velocity;
            Vector3 basePosition;
            
            /// <summary>
            /// 32-bit indices in strip order, giving triangles 3-0-2 and 0-2-1 over the quad.
            /// </summary>
            public int[] indicies = new int[] { 3, 0, 2, 1 };

            private float life;
            private float currentLife = 1f;

            private float brightness = 1f;

            private Vector3 positionShift;

            private float reductionAngle, additionAngle;
            private Vector3 direction;

            private Effect flameEffect;

            public Particle2D(Vector3 position, Color color, float size, 
                Vector3 positionShift, 
                int lifeMin, int lifeMax, float brightness, float reductionAngle, float additionAngle, Vector3 direction,
                Effect flameEffect)
            {
                this.color = color;
                this.size = size;
                this.halfSize = size / 2;

                this.flameEffect = flameEffect;

                // The upper bound is exclusive, so the travel distance is an integer from lifeMin
                // to lifeMax-1. A minimum above the maximum throws.
                this.life = random.Next(lifeMin, lifeMax);
                this.brightness = brightness;

                this.reductionAngle = reductionAngle;
                // With 0.2 and 0.2 this is 0.4, so velocity is direction rotated by between -0.2
                // and just under +0.2 radians.
                this.additionAngle = reductionAngle + additionAngle;
                this.direction = direction;
                
                verts = new VertexPositionColorTexture[NumPoints];

                verts[0] = new VertexPositionColorTexture(position, color, Vector2.Zero);
                verts[1] = new VertexPositionColorTexture(new Vector3(position.X + size, position.Y, position.Z),
                    color, new Vector2(1, 0));
                verts[2] = new VertexPositionColorTexture(new Vector3(position.X + size, position.Y + size, position.Z),
                    color, Vector2.One);
                verts[3] = new VertexPositionColorTexture(new Vector3(position.X, position.Y + size, position.Z),
                    color, new Vector2(0, 1));

                // Recentres the quad on position. The setter changes only X and Y, so each vertex
                // keeps the Z laid out above.
                Position = position;

                this.positionShift = positionShift;

                // Must come before SetStartingProjection, because it fixes basePosition, the point
                // that method measures distance from.
                ShiftPosition(positionShift);
                ChangeVelocity();

                SetStartingProjection();
            }


            private void SetStartingProjection()
            {
                // The angle comes from direction through Helpers.GetAngle plus a quarter turn. Its
                // sine feeds X and its cosine feeds Y to build a point life units away.
                float angle = -Helpers.GetAngle(Vector3.Zero, direction) + (float)(Math.PI / 2);

                Vector3 end = new Vector3(position.X + life * (float)Math.Sin(angle), 
                    position.Y + life * (float)Math.Cos(angle), 0);

                // Moves the particle a random 0 to 99 percent of the way toward that point, then
                // sets its fade from the resulting distance. Halfway with brightness 1 gives 0.5.
                Position = Vector3.Lerp(position, end, random.Next(0,100)/100f);
                float distance = Vector3.Distance(position, basePosition);
                currentLife = (1f - distance / life) * brightness;
            }

            private void ShiftPosition(Vector3 shiftAmount)
            {
                Position += new Vector3(
                            (float)random.Next((int)-shiftAmount.X, (int)shiftAmount.X),
                                 (float)random.Next((int)-shiftAmount.Y, (int)shiftAmount.Y),
                                 (float)random.Next((int)-shiftAmount.Z, (int)shiftAmount.Z));

                // Recorded after the random offset, so the offset is not counted as travel.
                basePosition = position;
            }

            public void ShiftPosition()
            {
                ShiftPosition(positionShift);
            }

            public void Shift(Vector3 delta)
            {
                Move(delta);
                // Keeps the travelled distance unchanged while the particle is carried along.
                basePosition += delta;
            }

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

            public void Move(Vector3 delta)
            {
                Position += delta;
            }

            public void ChangeVelocity()
            {
                // Only the constructor calls this, so a particle keeps the same velocity across
                // every wrap.
                velocity = Vector3.Transform(direction, 
                    Matrix.CreateRotationZ((float)(-reductionAngle + random.NextDouble() * additionAngle)));
            }

            public VertexPositionColorTexture this[int index]
            {
                get { return verts[index]; }
            }

            public void Draw(EffectPass pass, GraphicsDevice graphics)
            {
                // Must be set before pass.Apply for this particle's own colour and fade to take
                // effect on the shared effect.
                flameEffect.Parameters["Color"].SetValue(color.ToVector3());
                flameEffect.Parameters["Life"].SetValue(currentLife);
                pass.Apply();
                graphics.DrawUserIndexedPrimitives(PrimitiveType.TriangleStrip, verts, 0, NumPoints, indicies, 0, 2);
            }

            public void Update(GameTime gameTime)
            {
                // Measured before moving. With life 30, brightness 1 and 30 units travelled,
                // currentLife is 0 and the particle snaps to basePosition. It then takes one
                // velocity step, so it restarts one step out from the base.
                float distance = Vector3.Distance(position, basePosition);
                currentLife = (1f - distance / life) * brightness;
                if (distance >= life)
                {
                    Position = basePosition;
                }
                
                Move(velocity);
            }
        }
    }
}
