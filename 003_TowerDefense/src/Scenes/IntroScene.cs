/*
 * Shows four full-screen intro pages one at a time, then hands control to the map scene.
 * Initialize fetches the input helper and builds the four page sprites, all with the same
 * screen-centred placement and source crop. Update moves the currentImage index forward whenever
 * Start or Enter/Escape is detected, and Draw renders the sprite matching that index. Initialize
 * must run before Update or Draw, because both use the objects it creates. Leaving the scene
 * resets the index to zero, so the next visit starts again from the first page.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using NothingEngine;
using NothingEngine.Interfaces;
using NothingEngine.Managers;
using NothingEngine.Objects;
using NothingEngine.Scenes;

using Tower_Defense.Objects;
using Tower_Defense.State_Machine;

namespace Tower_Defense.Scenes
{
    public class IntroScene : Scene
    {

        /// <summary>
        /// Content asset paths for the four pages, in display order; page N is loaded by sprite
        /// introPanelN.
        /// </summary>
        private const string IntroPanel = "User Interface\\Intro Page";
        private const string IntroPanel2 = "User Interface\\Intro Page2";
        private const string IntroPanel3 = "User Interface\\Intro Page3";
        private const string IntroPanel4 = "User Interface\\Intro Page4";

        private InputHelper inputHelper;

        private Sprite2D introPanel;
        private Sprite2D introPanel2;
        private Sprite2D introPanel3;
        private Sprite2D introPanel4;

        /// <summary>
        /// Index of the page on screen: 0 to 3, where 3 is the last page.
        /// </summary>
        private int currentImage;

        /// <summary>
        /// Either of these keys advances a page, just as the gamepad Start button does.
        /// </summary>
        Keys[] keyboardKeys = new Keys[] { Keys.Enter, Keys.Escape, };

        public IntroScene(string id)
            : base(id)
        {
        }

        public IntroScene(string id, Vector3? position, Vector3? velocity, Scene parentScene)
            : base(id, position, velocity, parentScene)
        {
        }


        public override void Initialize()
        {
            inputHelper = GetService<InputHelper>();
            
            // Width of a 720-high crop that matches the viewport's aspect ratio. At 16:9 this is
            // about 1280, so the crop below is (0,0,1280,720). At 4:3 it is 960, so the crop is
            // (320,0,960,720), the right-hand 960 columns.
            int width = (int)(720 * Game.GraphicsDevice.Viewport.AspectRatio);

            // Create an instance of the intro panel and set its position so that 
            // it is drawn at the center of the screen
            introPanel = new Sprite2D(
                "introPanel",
                new Vector3(Game.GraphicsDevice.Viewport.Width / 2, Game.GraphicsDevice.Viewport.Height / 2, 0),
                new Point(Game.GraphicsDevice.Viewport.Width, Game.GraphicsDevice.Viewport.Height),
                new Rectangle(1280 - width, 0, width, 720),
                0f,
                SpriteEffects.None,
                IntroPanel,
                ReferencePoint.MiddleCenter,
                Color.White);
            
            // Create an instance of the intro panel and set its position so that 
            // it is drawn at the center of the screen
            introPanel2 = new Sprite2D(
                "introPanel2",
                new Vector3(Game.GraphicsDevice.Viewport.Width / 2, Game.GraphicsDevice.Viewport.Height / 2, 0),
                new Point(Game.GraphicsDevice.Viewport.Width, Game.GraphicsDevice.Viewport.Height),
                new Rectangle(1280 - width, 0, width, 720),
                0f,
                SpriteEffects.None,
                IntroPanel2,
                ReferencePoint.MiddleCenter,
                Color.White);

            // Create an instance of the intro panel and set its position so that 
            // it is drawn at the center of the screen
            introPanel3 = new Sprite2D(
                "introPanel3",
                new Vector3(Game.GraphicsDevice.Viewport.Width / 2, Game.GraphicsDevice.Viewport.Height / 2, 0),
                new Point(Game.GraphicsDevice.Viewport.Width, Game.GraphicsDevice.Viewport.Height),
                new Rectangle(1280 - width, 0, width, 720),
                0f,
                SpriteEffects.None,
                IntroPanel3,
                ReferencePoint.MiddleCenter,
                Color.White);

            // Create an instance of the intro panel and set its position so that 
            // it is drawn at the center of the screen
            introPanel4 = new Sprite2D(
                "introPanel4",
                new Vector3(Game.GraphicsDevice.Viewport.Width / 2, Game.GraphicsDevice.Viewport.Height / 2, 0),
                new Point(Game.GraphicsDevice.Viewport.Width, Game.GraphicsDevice.Viewport.Height),
                new Rectangle(1280 - width, 0, width, 720),
                0f,
                SpriteEffects.None,
                IntroPanel4,
                ReferencePoint.MiddleCenter,
                Color.White);
            // Always start from the first page after initialising.
            currentImage = 0;
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = Component.GetService<SpriteBatch>();

            // Draw everything inside the scene
            spriteBatch.Begin();
            // The base scene's contents are drawn inside the same Begin/End pair as the page, and
            // before it.
            base.Draw(gameTime);
            
            // Any index other than 0, 1 or 2 falls through to the last page.
            if (currentImage == 0)
            {
                introPanel.Draw(gameTime);
            }
            else if (currentImage == 1)
            {
                introPanel2.Draw(gameTime);
            }
            else if (currentImage == 2)
            {
                introPanel3.Draw(gameTime);
            } else
            {
                introPanel4.Draw(gameTime);
            }
            spriteBatch.End();
        }

        public override void Update(GameTime gameTime)
        {
            // The trigger is either the gamepad Start button pressed or any key in keyboardKeys
            // reported down.
            if (inputHelper.CheckGamePadButtonState(Buttons.Start, ButtonState.Pressed) || inputHelper.CheckMultipleKeyStates(keyboardKeys, KeyState.Down))
            {

                if (currentImage == 0)
                {
                    currentImage = 1;
                }
                else if (currentImage == 1)
                {
                    currentImage = 2;
                }
                else if (currentImage == 2)
                {
                    currentImage = 3;
                }
                else
                {
                    // The index is reset before switching scenes, so a return to the intro shows
                    // page one again.
                    currentImage = 0;
                    Component.GetService<StateMachine>().CurrentScene = StateMachine.Scenes.Map;
                }
            }
        }
    }
}
