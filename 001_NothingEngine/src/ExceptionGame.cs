/*
 * A stand-alone game that reports an exception. The constructor builds the message and writes it
 * to standard error. LoadContent loads one compiled font from the content's Fonts folder. Draw
 * clears the screen to the background colour and prints the message. Update quits on Escape or on
 * the first pad's Back button.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace NothingEngine
{
    /// <summary>
    /// Shows the exception that stopped a game, in the given colours, until the window is closed or Escape or Back is pressed.
    /// </summary>
    public class ExceptionGame : Game
    {
        #region Fields
        private GraphicsDeviceManager graphics;
        private SpriteBatch spriteBatch;
        private SpriteFont font;
        private string message;
        private Color background;
        private Color foreground;
        #endregion Fields

        #region Constructors
        public ExceptionGame(string gameName, Exception exception, Color background, Color foreground)
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            Window.Title = gameName + " - Error";
            this.background = background;
            this.foreground = foreground;
            // The message also goes to standard error, so the report survives even when no font
            // loads and nothing is drawn.
            message = gameName + " has stopped.\n\n" + Helpers.BuildErrorMessage(exception);
            System.Console.Error.WriteLine(message);
        }
        #endregion Constructors

        #region Methods
        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            // The path is built from the executable's directory, so the lookup does not depend on
            // the working directory.
            string fonts = Path.Combine(AppContext.BaseDirectory, Content.RootDirectory, "Fonts");
            if (Directory.Exists(fonts))
            {
                // Takes whichever .xnb file the listing yields first, then stops; with no Fonts
                // folder or no file, font stays null.
                foreach (string file in Directory.GetFiles(fonts, "*.xnb"))
                {
                    font = Content.Load<SpriteFont>("Fonts/" + Path.GetFileNameWithoutExtension(file));
                    break;
                }
            }
        }

        protected override void Update(GameTime gameTime)
        {
            if (Keyboard.GetState().IsKeyDown(Keys.Escape) || GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
            {
                Exit();
            }
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(background);
            // With no font, only the background colour shows, and the message stays on standard
            // error.
            if (font != null)
            {
                spriteBatch.Begin();
                spriteBatch.DrawString(font, message, new Vector2(40, 40), foreground);
                spriteBatch.End();
            }
            base.Draw(gameTime);
        }
        #endregion Methods
    }
}
