/*
 * Draws particle emitters and a lightning bolt on the shared test game's graphics device and
 * checks the colours of the pixels they leave. The constructor registers a WidescreenViewport
 * service and creates a thread manager, a particle engine built on it and a render target the size
 * of the back buffer. Dispose releases the target and removes the engine and the thread manager
 * from the game's components. Most tests render through Draw, which binds the target, clears it,
 * runs the draw delegate and reads the pixels back. The flame test instead reads the textures the
 * emitters draw into.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using NothingEngine;
using NothingEngine.Lightning;
using NothingEngine.Particles;
using NothingEngine.Threading;
using Xunit;

namespace KnightsOfJadora.Tests.Engine
{
    /// <summary>
    /// The effects Shaders\Particle and Shaders\LightningDraw drawn through the emitters and the lightning engine, with the
    /// arguments the game gives them, on the test game's graphics device.
    /// </summary>
    public class EffectsTests : IDisposable
    {
        private GraphicsDevice device;
        private RenderTarget2D target;
        private ThreadManager threadManager;
        private ParticleEngine particleEngine;

        public EffectsTests()
        {
            device = TestGame.Game.GraphicsDevice;
            // The service is registered from the device's current viewport before any engine or
            // emitter below is created.
            Component.AddService<WidescreenViewport>(new WidescreenViewport(device.Viewport));
            threadManager = new ThreadManager();
            particleEngine = new ParticleEngine(null, null, threadManager);
            // Matching the back buffer size means pixel indices run row by row, BackBufferWidth to
            // a row. Depth24 gives the target its own depth buffer.
            target = new RenderTarget2D(device, device.PresentationParameters.BackBufferWidth,
                device.PresentationParameters.BackBufferHeight, false, SurfaceFormat.Color, DepthFormat.Depth24);
        }

        public void Dispose()
        {
            target.Dispose();
            // xUnit makes a new instance of this class for each test, so each test makes new
            // engines. Removing these two keeps the shared game from holding on to the previous
            // test's engines.
            Component.Game.Components.Remove(particleEngine);
            Component.Game.Components.Remove(threadManager);
        }

        [Fact]
        public void TheFireballTheCannonsExplosionAndArticBlastsSnowDrawInTheirColours()
        {
            // The fireball flies from (200,200) to (600,300). At least one pixel must be strongly
            // red with blue under half its red, for example R = 200 and B < 100.
            FireballEmitter fireball = new FireballEmitter("MageFireball", true, .5f, 1, delegate { });
            fireball.Start(new Vector3(200, 200, 0), new Vector3(600, 300, 0));
            Color[] drawn = Draw(fireball.Draw);
            Assert.Contains(drawn, c => c.R > 64 && c.B < c.R / 2);

            // The start and end colours are both white, so the check accepts only grey pixels (R =
            // G = B) brighter than 16.
            CustomExplosion explosion = new CustomExplosion(Component.Game, "explosion", "Units\\cannonball", Vector3.Zero,
                true, 1.0f, "Addition", 10, 24, 50, 50, Vector3.Zero, Color.White,
                Color.White, 0, MathHelper.TwoPi, new Vector3(0, -2, 0));
            explosion.Start(new Vector3(400, 240, 0));
            Assert.Contains(Draw(explosion.Draw), c => c.R > 16 && c.R == c.G && c.G == c.B);

            // The snow is added to the particle engine and drawn through DrawParticles, not by the
            // emitter itself. Its start is at the right edge, halfway down, and its direction is
            // Vector3.Left.
            particleEngine.AddEmitter(new SnowEmitter(Component.Game, "SnowEmitter",
                new Vector3(device.Viewport.Width, device.Viewport.Height / 2, 0),
                true, .750f, "AdditionNoZ", 1000, 24,
                device.Viewport.Width,
                new Vector3(0, device.Viewport.Height / 2, 0),
                Color.LightBlue, Color.LightBlue, 0, 0, Vector3.Left, 2, 4, 10f));
            drawn = Draw(particleEngine.DrawParticles);
            // More than a tenth of the target must be bluish. On an 800 by 480 target that is more
            // than 38,400 pixels. Light blue has more blue than red, so no pixel may end with red
            // above blue.
            Assert.True(drawn.Count(c => c.B > 64) > drawn.Length / 10);
            Assert.All(drawn, c => Assert.True(c.B >= c.R));
        }

        [Fact]
        public void LitOilsFlamesAndTheDragonsBreathDrawOrangeAndRedIntoTheirTextures()
        {
            FlameEmitter2Color flames = new FlameEmitter2Color(Component.Game, "FlameEmitter", new Vector3(400, 240, 1),
                true, 1f, "Addition", 75, 48, 50, new Vector3(20, 30, 0), Color.Orange, Color.Red,
                MathHelper.PiOver2 / 8, MathHelper.PiOver4 / 2, Vector3.Down);
            FireBreath breath = new FireBreath(Component.Game, "DragonBreath", new Vector3(600, 240, 0), 80, 320,
                new Vector3(1250, 170, 0));
            // Both textures start null and are passed by ref. The checks below expect each one
            // back as a drawn texture.
            Texture2D flameTexture = null, breathTexture = null;
            flames.DrawTexture(ref flameTexture, new GameTime());
            breath.DrawTexture(ref breathTexture, new GameTime());

            foreach (Texture2D texture in new[] { flameTexture, breathTexture })
            {
                Color[] drawn = new Color[texture.Width * texture.Height];
                texture.GetData(drawn);
                // Each texture needs a deep red pixel (green under an eighth of red) and an orange
                // one (green over a quarter of red). Neither Orange nor Red has any blue, so every
                // blue channel must be 0.
                Assert.Contains(drawn, c => c.R > 64 && c.G < c.R / 8);
                Assert.Contains(drawn, c => c.R > 64 && c.G > c.R / 4);
                Assert.All(drawn, c => Assert.Equal(0, c.B));
            }
            flames.Dispose();
            breath.Dispose();
        }

        [Fact]
        public void AnEmitterThatCannotBeMadeFailsWhereItIsMadeNotLater()
        {
            // 80 and 320 are given here in reverse order, and the constructor itself must throw.
            Assert.Throws<ArgumentOutOfRangeException>(() => new FireBreath(Component.Game, "DragonBreath",
                new Vector3(600, 240, 0), 320, 80, new Vector3(1250, 170, 0)));
            // A content name that cannot be loaded must throw ContentLoadException from the
            // constructor.
            Assert.Throws<ContentLoadException>(() => new CustomExplosion(Component.Game, "explosion", "Units\\nocannonball",
                Vector3.Zero, true, 1.0f, "Addition", 10, 24, 50, 50, Vector3.Zero, Color.White,
                Color.White, 0, MathHelper.TwoPi, new Vector3(0, -2, 0)));
            // An unknown technique name must fail during construction; any exception type is
            // accepted.
            Assert.ThrowsAny<Exception>(() => new FlameEmitter2ColorNoChaos(Component.Game, "FlameEmitter", new Vector3(400, 240, 1),
                true, 1f, "NoSuchTechnique", 75, 48, 20, 50, new Vector3(20, 30, 0), Color.Orange, Color.Red,
                MathHelper.PiOver2 / 8, MathHelper.PiOver4 / 2, Vector3.Down));
        }

        [Fact]
        public void AncientLightningStrikesBoltsDrawOverWhatIsAlreadyDrawn()
        {
            SpriteBatch spriteBatch = new SpriteBatch(device);
            // The SpriteBatch service is registered before the lightning engine is created.
            Component.AddService<SpriteBatch>(spriteBatch);
            LightningEngine lightningEngine = new LightningEngine(true);
            Rectangle displayRect = new Rectangle(0, 0, device.Viewport.Width, device.Viewport.Height);
            // A glowless bolt runs from (420,0) down to (400,400). It gets one 16 ms update before
            // it is drawn.
            lightningEngine.AddBolt(1500, displayRect, true, new Vector3(420, 0, 0), new Point(2, 2),
                new Vector3(400, 400, 0), new Point(2, 2), LightningDescriptor.DefaultNoGlow);
            lightningEngine.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16)));

            // A dark grey clear lets the test tell the bolt is drawn over existing pixels. The
            // top-left corner keeps the background, while bolt pixels are bright in red and blue.
            Color background = new Color(20, 20, 20);
            Color[] drawn = Draw(gameTime => lightningEngine.DrawBolt(gameTime), background);
            Assert.Equal(background, drawn[0]);
            Assert.Contains(drawn, c => c.R > 128 && c.B > 128);
            // Rows 40, 80, … 320 must each hold a pixel bluer than the background, so the bolt
            // covers its whole vertical run toward y = 400.
            for (int y = 40; y < 360; y += 40)
            {
                Assert.Contains(drawn.Skip(y * target.Width).Take(target.Width), c => c.B > background.B);
            }
            Component.Game.Components.Remove(lightningEngine);
            lightningEngine.Dispose();
        }

        /// <summary>
        /// Binds the target and clears it to the background, which defaults to transparent black.
        /// Runs the draw with an empty GameTime, then unbinds the target before GetData, because a
        /// render target still set on the device cannot be read. Returns the pixels row by row,
        /// target.Width to a row.
        /// </summary>
        private Color[] Draw(Action<GameTime> draw, Color background = default(Color))
        {
            device.SetRenderTarget(target);
            device.Clear(background);
            draw(new GameTime());
            device.SetRenderTarget(null);
            Color[] drawn = new Color[target.Width * target.Height];
            target.GetData(drawn);
            return drawn;
        }
    }
}
