using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using NothingEngine;
using Tower_Defense;
using Tower_Defense.State_Machine;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("KnightsOfJadora.Tests.GameFlow.StartTestsFirst", "GameFlow")]

namespace KnightsOfJadora.Tests.GameFlow
{
    /// <summary>
    /// The one real Game1 of the test run, made as Program.Main makes it but driven frame by frame from the test
    /// (Game.RunOneFrame), and played on the keyboard: keys are held in MonoGame's own list of keys down, the list its SDL
    /// event loop fills at run time and Keyboard.GetState reads, so the game's InputHelper sees them as real key presses.
    /// RunOneFrame polls no SDL events, so the window stays active, as the platform makes it before the first frame, and
    /// Game1 reads its input.
    /// </summary>
    public static class PlayedGame
    {
        private static Game1 game;
        /// <summary>
        /// The very list MonoGame's Keyboard holds, so a key added here is what Keyboard.GetState
        /// reads on the next frame.
        /// </summary>
        private static List<Keys> keysDown;
        /// <summary>
        /// Null while no test holds a pad.
        /// </summary>
        private static GamePadState? padHeld;

        /// <summary>
        /// SDL and OpenAL read the process environment, which Environment.SetEnvironmentVariable leaves unchanged here.
        /// </summary>
        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        /// <summary>
        /// The game, made with no window or sound card and a fresh storage folder, after its first frame.
        /// </summary>
        public static Game1 Game
        {
            get
            {
                if (game == null)
                {
                    // A fresh folder each run keeps saves of earlier runs out of the file counts
                    // and save names the tests expect. It is deleted only at process exit, since
                    // the one game lives for the whole run.
                    string storage = Path.Combine(Path.GetTempPath(), "jadora-" + Guid.NewGuid().ToString("N"));
                    // Set before Game1 is made, so SDL and OpenAL start with the offscreen video
                    // and null audio drivers.
                    setenv("SDL_VIDEODRIVER", "offscreen", 1);
                    setenv("ALSOFT_DRIVERS", "null", 1);
                    // Only managed code reads this one, so the managed setter is enough.
                    Environment.SetEnvironmentVariable("XNA_STORAGE_ROOT", storage);
                    AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
                    {
                        if (Directory.Exists(storage))
                        {
                            Directory.Delete(storage, true);
                        }
                    };

                    game = new Game1();
                    // A private MonoGame field: if it is renamed, GetField returns null and
                    // GetValue throws here.
                    FieldInfo keys = typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static);
                    keysDown = (List<Keys>)keys.GetValue(null);
                    // Added before the first frame so it is initialized and updated with the other
                    // components.
                    game.Components.Add(new PadHolder(game));
                    game.RunOneFrame();
                }
                return game;
            }
        }

        /// <summary>
        /// The scene the state machine shows.
        /// </summary>
        public static StateMachine.Scenes CurrentScene
        {
            get { return Game.Services.GetService<StateMachine>().CurrentScene; }
        }

        /// <summary>
        /// Runs the frames; only the last is drawn.
        /// </summary>
        public static void RunFrames(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                Frame(i == frames - 1);
            }
        }

        /// <summary>
        /// Runs frames until the state machine shows the scene (after its fade, if it takes one), then draws a frame of it;
        /// false if the scene does not come within the frame limit.
        /// </summary>
        public static bool RunUntil(StateMachine.Scenes scene, int frameLimit = 1000)
        {
            // At most frameLimit undrawn frames; the drawn frame after them runs even when the
            // scene never came.
            for (int i = 0; i < frameLimit && CurrentScene != scene; i++)
            {
                Frame(false);
            }
            Frame(true);
            return CurrentScene == scene;
        }

        /// <summary>
        /// Holds the key down for a frame, then lets it go for a frame.
        /// </summary>
        public static void Press(Keys key)
        {
            // Makes the game, and with it keysDown, before the first press.
            _ = Game;
            keysDown.Add(key);
            Frame(false);
            // The key is released between presses, so the same key pressed twice reads as two
            // presses.
            keysDown.Remove(key);
            Frame(true);
        }

        /// <summary>
        /// Holds the first player's pad in the state for a frame, then lets it go for a frame.
        /// </summary>
        public static void Press(GamePadState pad)
        {
            _ = Game;
            padHeld = pad;
            Frame(false);
            padHeld = null;
            Frame(true);
        }

        /// <summary>
        /// One update, and a draw if asked, a millisecond or more after the last frame. Few frames are drawn: MonoGame waits
        /// for the renderer at each texture it loads, and the software renderer would then draw every frame of a fade.
        /// </summary>
        private static void Frame(bool draw)
        {
            Thread.Sleep(1);
            if (!draw)
            {
                Game.SuppressDraw();
            }
            Game.RunOneFrame();
        }

        /// <summary>
        /// No pad is plugged in here: while a test holds one, this component, updated before the scenes, puts its state
        /// where the game's InputHelper has just read the first player's pad, so the scenes see it as that pad's input.
        /// </summary>
        private class PadHolder : GameComponent
        {
            private static readonly FieldInfo gamePads = typeof(InputHelper).GetField("gamePads", BindingFlags.Instance | BindingFlags.NonPublic);

            public PadHolder(Game game) : base(game)
            {
                UpdateOrder = int.MinValue;
            }

            public override void Update(GameTime gameTime)
            {
                // No pad state is written while none is held or before InputHelper is a service.
                if (padHeld.HasValue && Component.GetService<InputHelper>() != null)
                {
                    ((GamePadData)gamePads.GetValue(Component.GetService<InputHelper>()))[PlayerIndex.One] = padHeld.Value;
                }
            }
        }
    }

    /// <summary>
    /// Runs StartTests first, while the shared game is still at its start; the other classes after it, by name.
    /// </summary>
    public class StartTestsFirst : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            // StartTests checks the Logo-to-Splash start, which only the first use of the game
            // shows; sorting the rest by name keeps their order fixed.
            return testCollections.OrderBy(c => c.DisplayName.EndsWith("." + nameof(StartTests)) ? 0 : 1).ThenBy(c => c.DisplayName);
        }
    }
}
