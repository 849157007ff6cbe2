using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NothingEngine.Effects;

namespace NothingEngine.Lightning
{
    /// <summary>
    /// Holds the active bolts, updates and expires them in Update, and queues them for drawing in
    /// DrawBolt. Draw is not overridden, so DrawBolt must be called by its owner each frame.
    /// </summary>
    public class LightningEngine : DrawableGameBaseComponent
    {
        /// <summary>
        /// Constructs a new lightning engine component that adds it to the current components and builds bolts on top of previous drawn material.
        /// </summary>
        /// <param name="useScreenCoords">When true, sets up world, view and orthographic projection matrices for screen coordinates.</param>
        public LightningEngine(bool useScreenCoords)
            : base("LightningEngine")
        {
            // The engine registers itself as a service and as a game component, so Update runs
            // each frame once it is built.
            Component.AddService<LightningEngine>(this);
            Game.Components.Add(this);


            if (useScreenCoords)
            {
                view = Matrix.CreateLookAt(new Vector3(0, 0, 1), new Vector3(0, 0, 0), new Vector3(0, 1, 0));
                // Twenty pixels make one world unit, and the view is centred on the origin. Width
                // and Height are ints, so the divide truncates: an 810 by 600 viewport gives a 40
                // by 30 view.
                projection = Matrix.CreateOrthographic(Game.GraphicsDevice.Viewport.Width / 20, Game.GraphicsDevice.Viewport.Height / 20, 0.01f, 50);
                world = Matrix.Identity;
            }

            spriteBatch = Component.GetService<SpriteBatch>();
            lightningDrawEffect = new LightningDrawEffect();
            // The glow covers the whole back buffer, whatever area the bolt uses.
            postProcessGlowEffect = new PostProcessGlow(Game.GraphicsDevice.PresentationParameters.BackBufferWidth, Game.GraphicsDevice.PresentationParameters.BackBufferHeight, spriteBatch);
        }

        /// <summary>
        /// Adds a new lightining bolt object, can only be used before the draw method and before player interactivity.
        /// This method assumes that all variables are already translated beforehand.
        /// </summary>
        /// <param name="runtimeinmills">Lifetime of the bolt in milliseconds; zero or less keeps it alive.</param>
        /// <param name="displayrect">Display rectangle of the bolt.</param>
        public void AddBolt(float runtimeinmills, Rectangle displayrect)
        {

            // All bolts share the engine's one draw effect and one glow.
            LightningBolt bolt = new LightningBolt(lightningDrawEffect, postProcessGlowEffect);
            // Point.Zero means the bolt's ends never move.
            LightningBoltDescription description = new LightningBoltDescription(bolt, runtimeinmills, displayrect, Point.Zero, Point.Zero);
            lightningBolts.Add(description);
        }

        public void AddBolt(float runtimeinmills, Rectangle displayrect, LightningDescriptor descriptor)
        {
            // Both ends sit at the world origin.
            LightningBolt bolt = new LightningBolt(new Vector3(), new Vector3(), descriptor, lightningDrawEffect, postProcessGlowEffect);
            LightningBoltDescription description = new LightningBoltDescription(bolt, runtimeinmills, displayrect, Point.Zero, Point.Zero);
            lightningBolts.Add(description);
        }

        public void AddBolt(float runtimeinmills, Rectangle displayrect, bool translateFromScreenCoords, Vector3 startPoint, Point startingRandom, Vector3 endPoint, Point endingRandom, LightningDescriptor descriptor)
        {
            if (translateFromScreenCoords)
            {
                // The same mapping as the projection uses: the origin moves to the viewport
                // centre, y flips, and 20 pixels make a unit. On 800 by 600, pixel (500, 100)
                // becomes (5, 10). Z is left as given.
                startPoint.X = (startPoint.X - Game.GraphicsDevice.Viewport.Width / 2f) / 20;
                startPoint.Y = (Game.GraphicsDevice.Viewport.Height / 2f - startPoint.Y) / 20;

                endPoint.X = (endPoint.X - Game.GraphicsDevice.Viewport.Width / 2f) / 20;
                endPoint.Y = (Game.GraphicsDevice.Viewport.Height / 2f - endPoint.Y) / 20;

            }
            LightningBolt bolt = new LightningBolt(startPoint, endPoint, descriptor, lightningDrawEffect, postProcessGlowEffect);
            // The random ranges are added to world positions in Update, so they are in world units
            // even when the points came in as pixels.
            LightningBoltDescription description = new LightningBoltDescription(bolt, runtimeinmills, displayrect, startingRandom, endingRandom);
            lightningBolts.Add(description);
        }

        /// <summary>
        /// Clears all instances of the LightningBolt class from the LightningEngine instance.
        /// </summary>
        public void Clear()
        {
            // This only queues the bolts. They are removed and disposed at the next Update, so a
            // DrawBolt before then still draws them.
            boltstoremove.AddRange(lightningBolts);
        }

        public override void Update(GameTime gameTime)
        {

            // Expired bolts are only collected here, because the list cannot change while it is
            // enumerated.
            foreach (LightningBoltDescription description in lightningBolts)
            {
                description.Update(gameTime, random);
                // A lifetime of zero or less never expires; such a bolt stays until Clear.
                if (description.RunTimeInMilliseconds > 0 && description.CurrentRuntime >= description.RunTimeInMilliseconds)
                {
                    boltstoremove.Add(description);
                }
            }
            // Each queued bolt is removed, then disposed. Its slot is nulled and the queue
            // cleared, so no disposed bolt is held.
            for (int i = 0; i < boltstoremove.Count; i++)
            {
                lightningBolts.Remove(boltstoremove[i]);
                boltstoremove[i].Dispose();
                boltstoremove[i] = null;
            }
            boltstoremove.Clear();
        }

        /// <summary>
        /// Calls each lightning bolt to flush all rendering calls and draw the lightning bolts.
        /// </summary>
        public void DrawBolt(GameTime gameTime)
        {
            // The glow queues its draws on this batch, so the batch must be begun before any bolt
            // and ended after all of them. BackToFront orders the queued draws by depth at End.
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
            foreach (LightningBoltDescription description in lightningBolts)
            {
                description.GenerateTexture(gameTime, world, view, projection);
            }

            spriteBatch.End();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing == true)
            {
                lightningDrawEffect.Dispose();
                for (int i = 0; i < lightningBolts.Count; i++)
                {
                    lightningBolts[i].Dispose();
                }
                lightningBolts.Clear();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sprite batch object that makes rendering calls, taken from the game's services.
        /// </summary>
        private SpriteBatch spriteBatch;
        LightningDrawEffect lightningDrawEffect;
        PostProcessGlow postProcessGlowEffect;
        /// <summary>
        /// Holds the values of the current view of the game, these values are used for texture generation and for the offscreen target objects.
        /// </summary>
        private Matrix world;
        private Matrix view;
        private Matrix projection;

        /// <summary>
        /// One generator shared by every engine and bolt, seeded once.
        /// </summary>
        private static Random random = new Random();

        //Active bolts and bolts waiting to be removed.
        List<LightningBoltDescription> lightningBolts = new List<LightningBoltDescription>();
        List<LightningBoltDescription> boltstoremove = new List<LightningBoltDescription>();

        /// <summary>
        /// Describes the state of randomization of the Lightning Bolt source, destination, and perhaps other positions in later versions.
        /// </summary>
        [Flags]
        public enum RandomizedDirection { None = 0, X = 1, Y = 2 }

        /// <summary>
        /// Pairs a bolt with its lifetime and endpoint jitter. It keeps the unjittered ends as the
        /// base for every frame.
        /// </summary>
        private class LightningBoltDescription : IDisposable
        {
            private SpriteBatch spriteBatch;
            private LightningBolt bolt;
            private Rectangle displayRect;
            private double runlengthinmills = 0;
            private double currentruntime = 0;
            private Point startingRandom;
            private Point endingRandom;
            private Vector3 baseStart;
            private Vector3 baseEnd;

            public LightningBoltDescription(LightningBolt bolt, double runlengthinmills, Rectangle displayRect, Point startingRandom, Point endingRandom)
            {
                this.bolt = bolt;
                this.runlengthinmills = runlengthinmills;
                spriteBatch = Component.GetService<SpriteBatch>();
                this.displayRect = displayRect;
                this.startingRandom = startingRandom;
                this.endingRandom = endingRandom;

                // The ends are taken once here. Each frame's offset is applied to them afresh, so
                // offsets never build up.
                baseStart = bolt.Source;
                baseEnd = bolt.Destination;
            }
            /// <summary>
            /// Seconds become milliseconds: 2 gives 2000.0. AddBolt passes a float, which picks the
            /// double overload, not this one.
            /// </summary>
            public LightningBoltDescription(LightningBolt bolt, int runlengthinseconds, Rectangle displayRect, Point startingRandom, Point endingRandom) :
                this(bolt, runlengthinseconds * 1000.0, displayRect, startingRandom, endingRandom)
            {
            }

            public void Update(GameTime gameTime, Random random)
            {

                // Time advances before the bolt updates, so expiry is checked against this frame's
                // total.
                currentruntime += gameTime.ElapsedGameTime.TotalMilliseconds;
                // Next is upper-exclusive and the halves truncate. A range of 4 gives offsets
                // -2..1, 0 or 1 gives none, and a negative range throws.
                bolt.Source = baseStart + new Vector3((float)random.Next(-startingRandom.X / 2, startingRandom.X / 2), (float)random.Next(-startingRandom.Y / 2, startingRandom.Y / 2), 0);
                bolt.Destination = baseEnd + new Vector3((float)random.Next(-endingRandom.X / 2, endingRandom.X / 2), (float)random.Next(-endingRandom.Y / 2, endingRandom.Y / 2), 0);
                bolt.Update(gameTime);

            }

            public void Draw(GameTime gameTime)
            {

            }

            public void GenerateTexture(GameTime gameTime, Matrix world, Matrix view, Matrix projection)
            {
                bolt.GenerateTexture(gameTime, world, view, projection);
            }

            public double RunTimeInMilliseconds
            {
                get
                {
                    return runlengthinmills;
                }
            }

            public double CurrentRuntime
            {
                get
                {
                    return currentruntime;
                }
            }

            public void Dispose()
            {
                bolt.Dispose();
            }
        }
    }
}
