using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NothingEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KnightsOfJadora.Tests
{
    /// <summary>
    /// The one engine game of the test run, with its graphics device, the game's content folder and its fonts: MonoGame
    /// allows one Game per process here.
    /// </summary>
    public static class TestGame
    {
        private static NothingGame game;

        public static NothingGame Game
        {
            get
            {
                if (game == null)
                {
                    // SDL and OpenAL read these when the game is created, so they are set first:
                    // SDL then opens its window without a display and OpenAL uses no sound device.
                    System.Environment.SetEnvironmentVariable("SDL_VIDEODRIVER", "offscreen");
                    System.Environment.SetEnvironmentVariable("ALSOFT_DRIVERS", "null");
                    game = new NothingGame(true, false);
                    new GraphicsDeviceManager(game);
                    game.Content.RootDirectory = "Content";
                    // Runs initialisation once, so the graphics device and the services exist
                    // before the first test uses them.
                    game.RunOneFrame();
                }
                Component.SetGame(game);
                return game;
            }
        }

        /// <summary>
        /// The picture of the size that the draw makes on a transparent ground, through the SpriteBatch service.
        /// </summary>
        public static Color[] Drawn(int width, int height, Action<GameTime> draw)
        {
            GraphicsDevice device = Game.GraphicsDevice;
            SpriteBatch spriteBatch = Component.GetService<SpriteBatch>();
            using (RenderTarget2D target = new RenderTarget2D(device, width, height))
            {
                device.SetRenderTarget(target);
                device.Clear(Color.Transparent);
                spriteBatch.Begin();
                draw(new GameTime());
                spriteBatch.End();
                // Unbinds the target before GetData reads it and before the using block disposes
                // it.
                device.SetRenderTarget(null);
                Color[] drawn = new Color[width * height];
                target.GetData(drawn);
                return drawn;
            }
        }
    }
}
