/*
 * Full-screen scene that shows a single panel image. On its first update it pauses the "Effects"
 * audio category and starts a background track. After that it polls input each frame: A or Enter
 * opens the marketplace for the current player, and B or Escape exits the game. Initialize must
 * run before Update, because Update reads the input helper that Initialize fetches.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using NothingEngine.Managers;
using NothingEngine;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NothingEngine.Objects;
using Microsoft.Xna.Framework.GamerServices;
using Tower_Defense.State_Machine;
using Tower_Defense.Battles;
using Tower_Defense.User_Interface;
using NothingEngine.User_Interface;
using NothingEngine.Scenes;
using NothingEngine.Interfaces;

namespace Tower_Defense.Scenes
{
    public class BuyItNowScene : Scene
    {
        private const String IntroPanel = "User Interface\\Buy It Now";
        private InputHelper inputHelper;

        private Sprite2D introPanel;
        bool isStarting = true;

        public BuyItNowScene(String id)
            : base(id)
        {

        }
        public BuyItNowScene(String id, Vector3? position, Vector3? velocity, Scene parentScene) : base(id, position, velocity, parentScene)
        {

        }

        public override void Initialize()
        {
            inputHelper = Component.GetService<InputHelper>();
            // Crops the panel to the viewport's shape at 720 pixels high, taking the right-hand
            // part of a 1280-wide image. Example: a 16:9 viewport gives width 1280 and source X 0,
            // while a 4:3 viewport gives width 960 and source X 320.
            int width = (int)(720 * Component.Game.GraphicsDevice.Viewport.AspectRatio);
            // The sprite is centred on the viewport and sized to fill it, so the cropped region is
            // stretched to the whole screen.
            introPanel = new Sprite2D("gameOverPanel", new Vector3(Component.Game.GraphicsDevice.Viewport.Width / 2, Component.Game.GraphicsDevice.Viewport.Height / 2, 0.0f), new Point(Component.Game.GraphicsDevice.Viewport.Width,Component.Game.GraphicsDevice.Viewport.Height), new Rectangle(1280-width, 0, width, 720), 0.0f, SpriteEffects.None,IntroPanel, ReferencePoint.Center, Color.White);
            ChildObjects.Add(introPanel);
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = Component.GetService<SpriteBatch>();
            // Child objects, including the panel, draw during base.Draw, so that call has to sit
            // between Begin and End.
            spriteBatch.Begin();

            base.Draw(gameTime);

            spriteBatch.End();
        }

        public override void Update(GameTime gameTime)
        {
            // One-time start-up: the flag is cleared at once, so the pause and the background
            // start do not repeat each frame.
            if(isStarting)
            {
                Component.GetService<AudioManager>().PauseCatagory("Effects");
                Component.GetService<AudioManager>().StartBackground("Content\\Backgrounds.xsb", "Nobility", AudioStopOptions.AsAuthored);
                isStarting = false;
            }

            if (inputHelper.CheckGamePadButtonState(Buttons.A, ButtonState.Pressed) ||
                    inputHelper.CheckKeyboardState(Keys.Enter, KeyState.Down))
            {
                // The marketplace is only shown when the Guide is not already visible, so a held
                // button does not try to open it again while it is up.
                if (!Guide.IsVisible)
                {
                    // CurrentPlayer is cast directly to PlayerIndex, so its value must be a valid
                    // player index.
                    Guide.ShowMarketplace((PlayerIndex)inputHelper.CurrentPlayer);
                }
            }

            if (inputHelper.CheckGamePadButtonState(Buttons.B, ButtonState.Pressed) ||
                    inputHelper.CheckKeyboardState(Keys.Escape, KeyState.Down))
            {
                // Exits the whole game, not just this scene.
                Component.Game.Exit();
            }

            
        }



    }
}
