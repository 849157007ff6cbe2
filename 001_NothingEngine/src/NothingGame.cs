/*
 * A Game subclass that registers itself with Component, installs NothingContentManager, and
 * creates a FontManager in Initialize when enabled. The static Run<T> starts a game of type T.
 * Without a debugger attached, an exception escaping that game is caught and shown by an
 * ExceptionGame titled with the shared game name.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using NothingEngine.ContentPipeline;

namespace NothingEngine
{
    public class NothingGame : Game
    {
        /// <summary>
        /// Static so the catch block in Run&lt;T&gt; can read it without an instance. Only the
        /// second constructor sets it, so otherwise it stays empty.
        /// </summary>
        private static string gameName = "";
        bool enableFontManager;
        Managers.FontManager fontManager;
        public Managers.FontManager FontManager
        {
            get 
            {
                return fontManager;
            }
        }

        public NothingGame(bool enableFontManager, bool useFixedTimeStamp)
            : base()
        {
            Component.SetGame(this);

            this.enableFontManager = enableFontManager;
            this.IsFixedTimeStep = useFixedTimeStamp;

            this.Content = new NothingContentManager(Services);
        }
        public NothingGame(string gameName, bool enableFontManager, bool useFixedTimeStamp)
            : base()
        {
            Component.SetGame(this);

            this.enableFontManager = enableFontManager;
            this.IsFixedTimeStep = useFixedTimeStamp;

            this.Content = new NothingContentManager(Services);
            NothingGame.gameName = gameName;
        }

        protected override void Initialize()
        {
            // The font manager exists only after Initialize and only when enabled. Until then
            // FontManager returns null.
            if (enableFontManager)
            {
                fontManager = new Managers.FontManager();
            }

            base.Initialize();
        }

        public void RestartFontManager()
        {
            // Removes whatever service is registered under the FontManager type before building
            // the replacement.
            Component.Game.Services.RemoveService(typeof(Managers.FontManager));

            fontManager = new Managers.FontManager();
        }

        public static void Run<T>() where T : Game, new()
        {
            // Under a debugger there is no catch, so the debugger stops at the original throw.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                using (var g = new T())
                    g.Run();

                return;
            }

            try
            {
                using (var g = new T())
                    g.Run();
            }
            catch (Exception e)
            {
                // The failed game has already been disposed by its using block, and a fresh game
                // reports the exception.
                using (ExceptionGame g = new ExceptionGame(gameName, e, Color.Black, Color.White))
                    g.Run();
            }
        }
    }
}
