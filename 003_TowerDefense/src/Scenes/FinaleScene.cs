/*
 * Shows a full-screen outro image and waits for the player to continue. The first Update pauses
 * effect sounds and starts the background track. After that, Start on a gamepad or Enter on the
 * keyboard switches the state machine to the credits scene.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NothingEngine;
using NothingEngine.Managers;
using NothingEngine.Objects;
using NothingEngine.Pathing;
using NothingEngine.Scenes;

using Tower_Defense.State_Machine;
using Tower_Defense.Objects;
using Tower_Defense.Units;
using Tower_Defense.Generals;

namespace Tower_Defense.Scenes
{
    public class FinaleScene : Scene
    {
        private InputHelper inputHelper;
        private const string OutroPanel = "User Interface\\Outro Page";
        
        private Sprite2D outroPanel;
        private bool isStarting = true;

        public FinaleScene(String id)
            : base(id)
        {
        }

        public FinaleScene(String id, Vector3? position, Vector3? velocity, Scene parentScene)
            : base(id, position, velocity, parentScene)
        {
        }

        public override void Initialize()
        {
            inputHelper = Component.GetService<InputHelper>();

            // Gives the width of the source crop at height 720 that matches the viewport's aspect
            // ratio. At 16:9 it is 1280, so the crop is the whole 1280x720 image; at 4:3 it is
            // 960, so the crop starts at x=320 and keeps the rightmost 960 columns.
            int PanelSize = (int)(720f * Game.GraphicsDevice.Viewport.AspectRatio);
            // Centered on the viewport through MiddleCenter and stretched to the viewport's full
            // size, so the cropped source fills the screen.
            outroPanel = new Sprite2D("gameOverPanel",
                new Vector3(Game.GraphicsDevice.Viewport.Width / 2, Game.GraphicsDevice.Viewport.Height / 2, 0),
                new Point(Game.GraphicsDevice.Viewport.Width, Game.GraphicsDevice.Viewport.Height),
                new Rectangle(1280 - PanelSize, 0, PanelSize, 720),
                0f, SpriteEffects.None, OutroPanel, ReferencePoint.MiddleCenter, Color.White
                );

            ChildObjects.Add(outroPanel);
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = Component.GetService<SpriteBatch>();
            // Begin and End wrap base.Draw so all child sprites draw within this one batch.
            spriteBatch.Begin();
            
            //children get drawn here
            base.Draw(gameTime);

            spriteBatch.End();
        }

        public override void Update(GameTime gameTime)
        {
            // The flag limits the audio setup to the first Update after the scene starts.
            if (isStarting)
            {
                Component.GetService<AudioManager>().PauseCatagory("Effects");
                Component.GetService<AudioManager>().StartBackground("Content\\Backgrounds.xsb", "Nobility", AudioStopOptions.AsAuthored);
                isStarting = false;
            }
            
            // Checked on every frame; either input is enough to leave the scene.
            if (inputHelper.CheckGamePadButtonState(Buttons.Start, ButtonState.Pressed) ||
                (inputHelper.CheckKeyboardState(Keys.Enter, KeyState.Down)))
            {
                Component.GetService<StateMachine>().CurrentScene = StateMachine.Scenes.Credits;

            }
        }

        
    }
}
