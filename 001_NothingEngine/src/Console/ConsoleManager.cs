using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NothingEngine.Managers;

namespace NothingEngine.Console
{
    /// <summary>
    /// The in-game console: the tilde key opens and closes it; while it is up the keys typed go to its line, and Enter
    /// runs the command named by the line's first word and shows what it returns.
    /// </summary>
    public class ConsoleManager : DrawableGameBaseComponent
    {
        #region Constants
        private const int MaxLines = 12;
        private const string FontName = "Arial";
        #endregion Constants

        #region Fields
        private Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>();
        private List<string> lines = new List<string>();
        private string line = "";
        private SpriteBatch spriteBatch;
        private SpriteFont font;
        private Texture2D pixel;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Makes the console with every command found in the engine and in the assemblies of the given types.
        /// </summary>
        public ConsoleManager(string id, Type[] commandTypes)
            : base(id)
        {
            // The engine assembly is added so its commands are always found, and Distinct scans
            // each assembly once. On a name clash, the command made later replaces the earlier
            // one.
            foreach (Assembly assembly in commandTypes.Select(t => t.Assembly).Concat(new[] { typeof(ConsoleCommand).Assembly }).Distinct())
            {
                foreach (Type t in assembly.GetTypes())
                {
                    // With EmptyTypes this finds only a public parameterless constructor; types
                    // without one are skipped.
                    ConstructorInfo ci = t.GetConstructor(Type.EmptyTypes);
                    if (t.IsSubclassOf(typeof(ConsoleCommand)) && !t.IsAbstract && ci != null)
                    {
                        ConsoleCommand command = (ConsoleCommand)ci.Invoke(new object[] { });
                        commands[command.name] = command;
                    }
                }
            }

            Visible = false;
            // The highest draw order draws the console over everything else.
            DrawOrder = Int32.MaxValue;
            // Both calls go through the running game, so Component.SetGame must have been called.
            Component.Game.Components.Add(this);
            Component.AddService<ConsoleManager>(this);
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// The lines shown: the lines entered and the replies, oldest first.
        /// </summary>
        public IList<string> Lines
        {
            get { return lines.AsReadOnly(); }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Shows text on the console, one line per line of the text.
        /// </summary>
        public void WriteLine(string text)
        {
            lines.AddRange(text.Split('\n'));
            // Only the newest MaxLines are kept: with 10 lines, adding 4 drops the 2 oldest.
            if (lines.Count > MaxLines)
            {
                lines.RemoveRange(0, lines.Count - MaxLines);
            }
        }

        /// <summary>
        /// Runs an entered line: the command whose name is its first word gets the whole line; its reply is shown.
        /// </summary>
        public void Execute(string entered)
        {
            // The entry is echoed even when it is blank or names no command.
            WriteLine("> " + entered);
            string name = entered.Trim().Split(' ')[0];
            if (name.Length == 0)
            {
                return;
            }
            if (!commands.ContainsKey(name))
            {
                WriteLine("Unknown command: " + name);
                return;
            }
            try
            {
                // The command gets the trimmed line including its own name. Its exceptions become
                // an ERROR line instead of stopping the game loop.
                object result = commands[name].Execute(entered.Trim());
                WriteLine(result == null ? "null" : result.ToString());
            }
            catch (Exception e)
            {
                WriteLine("ERROR: " + e.Message);
            }
        }

        protected override void LoadContent()
        {
            // This needs a SpriteBatch service and a FontManager that holds the "Arial" font.
            spriteBatch = Component.GetService<SpriteBatch>();
            font = Component.GetService<FontManager>()[FontName];
            // A 1x1 white pixel, stretched and tinted to draw the backdrop.
            pixel = new Texture2D(GraphicsDevice, 1, 1);
            pixel.SetData(new Color[] { Color.White });
            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
            InputHelper inputHelper = Component.GetService<InputHelper>();
            if (inputHelper != null)
            {
                // Tilde is checked first, so it toggles the console without being typed into the
                // line.
                if (inputHelper.CheckKeyboardState(Keys.OemTilde, KeyState.Down, true))
                {
                    Visible = !Visible;
                    // Keeps the input helper's typing mode in step with whether the console is
                    // shown.
                    inputHelper.InTypingMode = Visible;
                }
                else if (Visible && inputHelper.CheckKeyboardState(Keys.Enter, KeyState.Down, true))
                {
                    Execute(line);
                    line = "";
                }
                else if (Visible)
                {
                    inputHelper.Type(ref line);
                }
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            //made while the game initializes, after its components were initialized: load on the first draw
            if (pixel == null)
            {
                LoadContent();
            }
            // MaxLines rows of history plus the input row: 12 lines at 20 px spacing give 260 px.
            int height = (MaxLines + 1) * font.LineSpacing;
            spriteBatch.Begin();
            spriteBatch.Draw(pixel, new Rectangle(0, 0, GraphicsDevice.Viewport.Width, height), Color.Black * 0.75f);
            for (int i = 0; i < lines.Count; i++)
            {
                spriteBatch.DrawString(font, lines[i], new Vector2(8, i * font.LineSpacing), Color.White);
            }
            spriteBatch.DrawString(font, "> " + line + "_", new Vector2(8, MaxLines * font.LineSpacing), Color.Yellow);
            spriteBatch.End();
            base.Draw(gameTime);
        }
        #endregion Methods
    }
}
