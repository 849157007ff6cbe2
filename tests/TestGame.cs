using Microsoft.Xna.Framework;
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
                    System.Environment.SetEnvironmentVariable("SDL_VIDEODRIVER", "offscreen");
                    System.Environment.SetEnvironmentVariable("ALSOFT_DRIVERS", "null");
                    game = new NothingGame(true, false);
                    new GraphicsDeviceManager(game);
                    game.Content.RootDirectory = "Content";
                    game.RunOneFrame();
                }
                Component.SetGame(game);
                return game;
            }
        }
    }
}
