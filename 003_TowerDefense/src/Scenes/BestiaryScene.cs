/*
 * Shows the bestiary as pages in the shared ImageViewer service and hands control back to the
 * state machine when the player backs out. Initialize loads the image list asset into the viewer
 * and restarts at the first image. Update turns the viewer on the first time it finds it hidden.
 * The B button hides the viewer, and Escape or Back both hide it and call StateMachine.Back. Draw
 * renders the current image inside its own sprite batch pass, after the base scene draws.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NothingEngine;
using NothingEngine.Objects;
using NothingEngine.Scenes;
using NothingEngine.User_Interface;
using Tower_Defense.State_Machine;
using NothingEngine.User_Interface.DataTypes;

namespace Tower_Defense.Scenes
{
	public class BestiaryScene : Scene
	{
		#region Fields

		private static InputHelper inputHelper = Component.GetService<InputHelper>();
		private const string ImageListAsset = "User Interface\\Bestiary\\BestiaryImageList";
		private SpriteBatch spriteBatch = Component.GetService<SpriteBatch>();
		private Keys[] backKeys = new Keys[] {Keys.Escape, Keys.Back};

		#endregion

		#region Constructors

		public BestiaryScene(string id): base(id){}

		public BestiaryScene(String id, Vector3? position, Vector3? velocity, Scene parentScene) : 
			base(id, position, velocity, parentScene){}

		#endregion

		#region Initialization

		public override void Initialize()
		{
			// Replaces the viewer's image data every time the scene initialises, so it always
			// starts on image 0 of this list.
			Component.GetService<ImageViewer>().ImageData = Component.Game.Content.Load<ImageViewerData>(ImageListAsset);
			Component.GetService<ImageViewer>().CurrentImageIndex = 0;

			// Checked first so the control display is not enabled twice on a viewer that already
			// shows it.
			if(!Component.GetService<ImageViewer>().DisplayControls)
			{
				Component.GetService<ImageViewer>().EnableControlDisplay(50,ImageViewer.GlobalReference.GameSpace, NothingEngine.ReferencePoint.BottomLeftCorner);
			}

			base.Initialize();
		}

		private void ButtonPress(object sender, Buttons button)
		{
			BackPressed();
		}

		private void KeyPress(object sender, Keys key)
		{
			BackPressed();
		}

		private void BackPressed()
		{
			//Remove Image Viewer
			Component.GetService<ImageViewer>().Enabled = false;
			Component.GetService<ImageViewer>().Visible = false;
			Component.GetService<StateMachine>().Back();
		}

		#endregion

		#region XNA Overrides

		public override void Dispose()
		{
			// The viewer is a shared service, so its loaded content is released when this scene
			// goes away.
			Component.GetService<ImageViewer>().UnloadContent();
			base.Dispose();
		}

		public override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);

			spriteBatch.Begin();

			// Drawn after base.Draw so the image appears over the scene's own objects.
			Component.GetService<ImageViewer>().CurrentImage.Draw(gameTime);

			spriteBatch.End();
		}

		public override void Update(GameTime gameTime)
		{
			// The frame that re-enables the viewer returns early, so back input is not read until
			// the next Update.
			if(!Component.GetService<ImageViewer>().Visible)
			{
				Component.GetService<ImageViewer>().Enabled = true;
				Component.GetService<ImageViewer>().Visible = true;
				return;
			}
			
			if(inputHelper.CheckGamePadButtonState(Buttons.B, ButtonState.Pressed))
			{
				//Remove Image Viewer
				Component.GetService<ImageViewer>().Enabled = false;
				Component.GetService<ImageViewer>().Visible = false;
			}
			else if(inputHelper.CheckMultipleKeyStates(backKeys, KeyState.Down))
			{				
				//Remove Image Viewer
				Component.GetService<ImageViewer>().Enabled = false;
				Component.GetService<ImageViewer>().Visible = false;
				Component.GetService<StateMachine>().Back();
			}
		}

		#endregion
	}
}
