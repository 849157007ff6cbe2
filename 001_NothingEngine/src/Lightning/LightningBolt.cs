using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NothingEngine.Effects;

namespace NothingEngine.Lightning
{
    /// <summary>
    /// A lightning bolt from a source to a destination. Its one segment is subdivided by the descriptor's topology: each
    /// pass halves every segment and moves the new middle point sideways at random; JitterAndFork also grows a fork from
    /// the middle point, never on two segments in a row. The main branch keeps the source and the destination as its ends.
    /// The bolt takes a new shape at the descriptor's framerate and is drawn as one quad per segment with the lightning
    /// draw effect: VertexPositionTexture, U along the segment, V across it (0.5 on its centre line); each quad reaches half
    /// its width past both ends of its segment, so that the joints close.
    /// </summary>
    public class LightningBolt : IDisposable
    {
        #region Fields
        private struct Segment
        {
            public Vector3 start;
            public Vector3 end;
            public int level;

            public Segment(Vector3 start, Vector3 end, int level)
            {
                this.start = start;
                this.end = end;
                this.level = level;
            }
        }

        /// <summary>
        /// Each fork level scales width by 0.6, so a level-2 branch is 0.36 of BoltWidth. Fork
        /// angles are in radians and fall on either side at random.
        /// </summary>
        private const float forkWidthScale = 0.6f;
        private const float minForkAngle = 0.25f;
        private const float maxForkAngle = 0.8f;
        /// <summary>
        /// One Random is shared by every bolt. Random is not thread-safe, so shapes must be built
        /// on one thread.
        /// </summary>
        private static Random random = new Random();
        private Vector3 source;
        private Vector3 destination;
        private LightningDescriptor descriptor;
        private LightningDrawEffect effect;
        private PostProcessGlow glow;
        private List<Segment> segments = new List<Segment>();
        private VertexPositionTexture[] vertices = new VertexPositionTexture[0];
        private short[] indices = new short[0];
        private double millsSinceNewShape;
        private RenderTarget2D target;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// A glowing bolt from the origin to the origin, to be placed through Source and Destination.
        /// </summary>
        public LightningBolt(LightningDrawEffect effect, PostProcessGlow glow)
            : this(Vector3.Zero, Vector3.Zero, new LightningDescriptor(), effect, glow)
        {
        }

        /// <summary>
        /// A bolt from source to destination shaped by the descriptor, drawn with the effect and, if it glows, the glow.
        /// </summary>
        public LightningBolt(Vector3 source, Vector3 destination, LightningDescriptor descriptor, LightningDrawEffect effect, PostProcessGlow glow)
        {
            this.source = source;
            this.destination = destination;
            this.descriptor = descriptor;
            this.effect = effect;
            this.glow = glow;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Where the bolt starts; used from its next shape on.
        /// </summary>
        public Vector3 Source
        {
            get { return source; }
            set { source = value; }
        }

        /// <summary>
        /// Where the bolt ends; used from its next shape on.
        /// </summary>
        public Vector3 Destination
        {
            get { return destination; }
            set { destination = value; }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Gives the bolt a new shape when its first is due or when the descriptor's framerate says so.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            millsSinceNewShape += gameTime.ElapsedGameTime.TotalMilliseconds;
            // An AnimationFramerate of 30 gives a threshold of 33.3 ms. A framerate of 0 makes the
            // threshold infinite, leaving only the first shape.
            if (vertices.Length == 0 || millsSinceNewShape >= 1000.0 / descriptor.AnimationFramerate)
            {
                // Resetting to zero drops the leftover time. At 30 fps with 20 ms frames, a new
                // shape appears every 40 ms, not every 33.3 ms.
                millsSinceNewShape = 0;
                Subdivide();
            }
        }

        /// <summary>
        /// Draws the bolt. Without glow it is drawn straight onto the current target, so that what is already drawn stays.
        /// With glow it is drawn into the bolt's own target, the previous targets are set back (a back buffer that discards
        /// its contents is cleared then) and the target is queued with its glow on the begun sprite batch.
        /// </summary>
        public void GenerateTexture(GameTime gameTime, Matrix world, Matrix view, Matrix projection)
        {
            if (vertices.Length == 0)
            {
                Subdivide();
            }
            if (!descriptor.IsGlowEnabled)
            {
                DrawSegments(world, view, projection);
                return;
            }
            GraphicsDevice device = Component.Game.GraphicsDevice;
            if (target == null)
            {
                // Sized to the back buffer once, on the first glowing draw.
                target = new RenderTarget2D(device, device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight);
            }
            RenderTargetBinding[] previousTargets = device.GetRenderTargets();
            device.SetRenderTarget(target);
            device.Clear(Color.Transparent);
            DrawSegments(world, view, projection);
            device.SetRenderTargets(previousTargets);
            glow.Draw(target, descriptor.GlowIntensity);
        }

        /// <summary>
        /// Frees the bolt's target.
        /// </summary>
        public void Dispose()
        {
            if (target != null)
            {
                target.Dispose();
                target = null;
            }
        }

        private void Subdivide()
        {
            segments.Clear();
            segments.Add(new Segment(source, destination, 0));
            foreach (LightningSubdivisionOp op in descriptor.Topology)
            {
                // Each segment yields two halves plus at most one fork.
                List<Segment> halves = new List<Segment>(segments.Count * 3);
                bool forkedLast = false;
                foreach (Segment segment in segments)
                {
                    // Sideways is not normalized, so jitter scales with segment length. A
                    // deviation of 0.2 moves a 100-long segment's middle by up to 20. Each pass
                    // halves the segments, so the jitter shrinks too.
                    Vector3 middle = (segment.start + segment.end) / 2f
                        + Sideways(segment.end - segment.start) * descriptor.JitterDeviation * (float)(random.NextDouble() * 2 - 1);
                    halves.Add(new Segment(segment.start, middle, segment.level));
                    halves.Add(new Segment(middle, segment.end, segment.level));

                    // Forks are themselves split on later passes and can fork again one level
                    // higher.
                    bool fork = op == LightningSubdivisionOp.JitterAndFork && !forkedLast && random.Next(2) == 0;
                    if (fork)
                    {
                        float angle = (minForkAngle + (float)random.NextDouble() * (maxForkAngle - minForkAngle)) * (random.Next(2) == 0 ? -1 : 1);
                        // Rotating about Z keeps the arm in the XY plane, which Sideways assumes.
                        Vector3 arm = Vector3.Transform(middle - segment.start, Matrix.CreateRotationZ(angle)) * descriptor.ForkLengthPercentage;
                        halves.Add(new Segment(middle, middle + arm, segment.level + 1));
                    }
                    forkedLast = fork;
                }
                segments = halves;
            }
            BuildQuads();
        }

        private void BuildQuads()
        {
            // Indices are shorts, so at most 8192 segments fit before they wrap. Each pass can
            // triple the count.
            vertices = new VertexPositionTexture[segments.Count * 4];
            indices = new short[segments.Count * 6];
            for (int i = 0; i < segments.Count; i++)
            {
                Segment segment = segments[i];
                Vector3 side = Sideways(segment.end - segment.start);
                // Normalizing a zero vector would give NaN. A zero-length segment keeps a zero
                // side, and its quad collapses to a point.
                if (side != Vector3.Zero)
                {
                    side.Normalize();
                }
                // Half-width: BoltWidth 10 at level 1 gives 10 * 0.6 / 2 = 3.
                side *= descriptor.BoltWidth * (float)Math.Pow(forkWidthScale, segment.level) / 2f;
                // Turning side once more gives a vector pointing from end back toward start, at
                // the same half-width length.
                Vector3 back = Sideways(side);

                vertices[i * 4] = new VertexPositionTexture(segment.start + back - side, new Vector2(0, 0));
                vertices[i * 4 + 1] = new VertexPositionTexture(segment.start + back + side, new Vector2(0, 1));
                vertices[i * 4 + 2] = new VertexPositionTexture(segment.end - back - side, new Vector2(1, 0));
                vertices[i * 4 + 3] = new VertexPositionTexture(segment.end - back + side, new Vector2(1, 1));

                short first = (short)(i * 4);
                // Two triangles (0,1,2) and (2,1,3). Culling is off while drawing, so their
                // winding does not matter.
                indices[i * 6] = first;
                indices[i * 6 + 1] = (short)(first + 1);
                indices[i * 6 + 2] = (short)(first + 2);
                indices[i * 6 + 3] = (short)(first + 2);
                indices[i * 6 + 4] = (short)(first + 1);
                indices[i * 6 + 5] = (short)(first + 3);
            }
        }

        private void DrawSegments(Matrix world, Matrix view, Matrix projection)
        {
            GraphicsDevice device = Component.Game.GraphicsDevice;
            // Saved so the caller's states come back after the additive draw without depth
            // testing.
            BlendState blendState = device.BlendState;
            DepthStencilState depthStencilState = device.DepthStencilState;
            RasterizerState rasterizerState = device.RasterizerState;

            effect.World = world;
            effect.View = view;
            effect.Projection = projection;
            effect.StartColor = descriptor.InteriorColor;
            effect.EndColor = descriptor.ExteriorColor;
            effect.FallOffPower = descriptor.FallOffPower;
            device.BlendState = BlendState.Additive;
            device.DepthStencilState = DepthStencilState.None;
            device.RasterizerState = RasterizerState.CullNone;
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, 0, vertices.Length, indices, 0, segments.Count * 2);
            }

            device.BlendState = blendState;
            device.DepthStencilState = depthStencilState;
            device.RasterizerState = rasterizerState;
        }

        /// <summary>
        /// The direction at a right angle to the given one in the screen's plane, as long as the given one is in that plane.
        /// </summary>
        private static Vector3 Sideways(Vector3 direction)
        {
            // Z is dropped, so the result lies in the XY plane.
            return new Vector3(-direction.Y, direction.X, 0);
        }
        #endregion Methods
    }
}
