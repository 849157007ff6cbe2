/*
 * Shows a series of how-to-play images through the shared ImageViewer service and leaves on back
 * input. Initialize loads the image list and turns on the viewer's controls. Update shows and
 * enables the viewer whenever it is hidden, then watches for gamepad B, which hides it, or
 * Escape/Back, which hides it and jumps to the last scene. Draw renders the viewer's current image
 * in its own sprite batch pass. Dispose unloads the viewer's content. ButtonPress and KeyPress
 * both route to BackPressed, which hides the viewer and calls the state machine's Back.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NothingEngine;
using NothingEngine.Scenes;
using NothingEngine.User_Interface;
using NothingEngine.User_Interface.DataTypes;
using Tower_Defense.State_Machine;

namespace Tower_Defense.Scenes
{
    public class HowToPlayScene : Scene
    {
        #region Fields
        private const string ImageListAsset = "User Interface\\HowToPlay\\HowToPlayImageList";
        /// <summary>
        /// Either key counts as back; the whole set goes to one CheckMultipleKeyStates call in
        /// Update.
        /// </summary>
        private Keys[] backKeys = new Keys[] { Keys.Escape, Keys.Back };
        /// <summary>
        /// Static, so the helper is resolved once when the class is first used and shared by every
        /// instance.
        /// </summary>
        private static InputHelper inputHelper = Component.GetService<InputHelper>();
        private SpriteBatch spriteBatch = Component.GetService<SpriteBatch>();
        #endregion

        #region Constructors
        public HowToPlayScene(string id)
            : base(id)
        { }

        public HowToPlayScene(string id, Vector3? position, Vector3? velocity, Scene parentScene)
            : base(id, position, velocity, parentScene)
        { }
        #endregion

        #region Methods
        #region IInitializable Members
        public override void Initialize()
        {
            //Load how to play image data.
            Component.GetService<ImageViewer>().ImageData = Component.Game.Content.Load<ImageViewerData>(ImageListAsset);

            //If controls are not displayed, enable them with these defaults.
            if (!Component.GetService<ImageViewer>().DisplayControls)
                Component.GetService<ImageViewer>().EnableControlDisplay(50, ImageViewer.GlobalReference.Viewport,
                    ReferencePoint.BottomCenter);

            // Runs after the image data is loaded, so the viewer is set up before base
            // initialization.
            base.Initialize();
        }
        #endregion

        #region GameBase Overrides
        private void ButtonPress(object sender, Buttons button)
        {
            BackPressed();
        }

        private void KeyPress(object sender, Keys key)
        {
            BackPressed();
        }

        /// <summary>
        /// Hides and disables the viewer before calling the state machine's Back.
        /// </summary>
        private void BackPressed()
        {
            //Hide the image viewer and go back.
            Component.GetService<ImageViewer>().Enabled = false;
            Component.GetService<ImageViewer>().Visible = false;

            Component.GetService<StateMachine>().Back();
        }
        #endregion

        #region Scene Overrides
        public override void Dispose()
        {
            // Releases what the shared viewer loaded; Initialize loads its image list again on the
            // next visit.
            Component.GetService<ImageViewer>().UnloadContent();

            base.Dispose();
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            // This separate Begin/End pass comes after base.Draw, so the image is drawn after
            // whatever the base draws.
            spriteBatch.Begin();

            Component.GetService<ImageViewer>().CurrentImage.Draw(gameTime);

            spriteBatch.End();
        }

        public override void Update(GameTime gameTime)
        {
            // The viewer starts hidden and is hidden again after B, so this branch shows it and
            // returns, skipping the input checks for that frame.
            if (!Component.GetService<ImageViewer>().Visible)
            {
                Component.GetService<ImageViewer>().Enabled = true;
                Component.GetService<ImageViewer>().Visible = true;
                return;
            }

            // B is tested first, so when B and a back key are both down only the B branch runs and
            // no scene jump happens.
            if (inputHelper.CheckGamePadButtonState(Buttons.B, ButtonState.Pressed))
            {
                //Hide the image viewer.
                Component.GetService<ImageViewer>().Enabled = false;
                Component.GetService<ImageViewer>().Visible = false;
            }
            else if (inputHelper.CheckMultipleKeyStates(backKeys, KeyState.Down))
            {
                //Hide the image viewer with the escape or back key and jump to the last scene.
                Component.GetService<ImageViewer>().Enabled = false;
                Component.GetService<ImageViewer>().Visible = false;
                // This path uses JumpToLastScene, while BackPressed uses Back.
                Component.GetService<StateMachine>().JumpToLastScene();
            }
        }
        #endregion
        #endregion
    }
}
