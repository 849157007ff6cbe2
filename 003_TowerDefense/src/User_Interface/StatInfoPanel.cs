/*
 * A selectable panel for one general stat: a button whose background carries a bold name label and
 * a segmented point bar. The constructor lays the label and bar out relative to the panel's
 * top-left corner. It records the starting value, so Modified can later tell whether the shown
 * value differs from it. Value reads and writes the bar, and Draw paints the background, then the
 * label, then the bar, so the text and points sit on top.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NothingEngine;
using NothingEngine.Objects;
using NothingEngine.Managers;
using NothingEngine.User_Interface;
using NothingEngine.Scenes;
using Tower_Defense.Generals;

namespace Tower_Defense.User_Interface
{
	#region Stat Info Panel
	public class StatInfoPanel : Button
	{
		#region Stat Info Panel Fields

		private const string BackgroundAsset = "User Interface\\StatInfoPanelBackground";
		private const string SelectedBackgroundAsset = "User Interface\\StatInfoPanelBackground";
		private const string SetValueAsset = "User Interface\\Stat Points\\pointbroken";
		private const string UnSetValueAsset = "User Interface\\Stat Points\\pointunbroken";

		/// <summary>
		/// A and X on a gamepad, or Enter and Back on a keyboard, all activate the panel.
		/// </summary>
		private static Buttons[] buttons = new Buttons[] { Buttons.A, Buttons.X };
		private static Keys[] keys = new Keys[] { Keys.Enter, Keys.Back };

		/// <summary>
		/// Horizontal pixel offset of the name label from the panel's left edge.
		/// </summary>
		private const int nameXOffset = 135;
		private const int progressBarHeight = 36;
		private const int progressBarSpacing = 2;
		private const int progressBarBaseWidth = 20;
		private const int progressBarWidthPerStep = 0;

		private Label nameLabel;
		private SegmentedProgressBar valueBar;

		private Color nameColor = Color.Black;
		/// <summary>
		/// The bar starts 139 pixels right of the panel and 4 down, just past the label column.
		/// </summary>
		private Vector3 valueBarOffset = new Vector3(139, 4, 0);
		private Color progressBarBorderColor = Color.Black;
		private Color progressBarCellColor = Color.White;
		private Color progressBarTextColor = Color.Black;
		private Color selectedColor = Color.Green;

        private bool modified;
        /// <summary>
        /// The value captured at construction. Modified compares against it, and it never changes
        /// after that.
        /// </summary>
        private int baseValue;

		#endregion

		#region Constructor

		public StatInfoPanel(String id, Vector3 position, String statName, int minValue, int maxValue, int currentValue)
			: base(
				id,
				position,
				BackgroundAsset,
				BackgroundAsset,
				BackgroundAsset,
				buttons,
				keys
				)
		{
			ReferencePoint = NothingEngine.ReferencePoint.TopLeftCorner;
			SelectedImageColor = selectedColor;
			// The label sits at X + 135. It is vertically centred on the selected background
			// image, because the label uses a CenterLeft reference point.
			Vector3 namePosition = new Vector3(position.X + nameXOffset, position.Y + selectedImage.Size.Y / 2, position.Z);
			SpriteFont labelFont = Component.GetService<FontManager>()["KootneyBold18"];
			nameLabel = new Label(labelFont, statName + ":", namePosition, NothingEngine.ReferencePoint.CenterLeft, nameColor);

            baseValue = currentValue;

			// The bar receives the min, max and starting value as given, with textures for set and
			// unset points.
			valueBar = new SegmentedProgressBar(
				id + "ProgressBar", 
				position + valueBarOffset, 
				null, 
				progressBarHeight,
				progressBarSpacing,
				progressBarBaseWidth,
				progressBarWidthPerStep,
				minValue,
				maxValue,
				currentValue,
				progressBarBorderColor,
				progressBarCellColor,
				progressBarTextColor,
				Component.Game.Content.Load<Texture2D>(SetValueAsset),
				Component.Game.Content.Load<Texture2D>(UnSetValueAsset),
				NothingEngine.ReferencePoint.TopLeftCorner
				);

			// Clicking the panel plays no click sound.
			ClickAudioEnabled = false;
		}

		#endregion

		#region Event Subscription

		private void ButtonPress(Object sender, Buttons button)
		{
			buttonEvent(this, button);
		}

		private void KeyPress(object sender, Keys key)
		{
			keyEvent(this, key);
		}

		#endregion

		#region Boolean Properties

		public bool Modified
		{
			get
			{
				return modified;
			}
		}

		#endregion

		#region Properties

		public int Value
		{
			get
			{
				return valueBar.Value;
			}
			set
			{
                // Compared with the construction value, not the previous one. With a base of 3,
                // setting 5 marks the panel modified, and setting 3 again clears it.
                modified = (value != baseValue);
				valueBar.Value = value;
			}
		}

		#endregion

        #region XNA Overrides

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);
		}

		public override void Draw(GameTime gameTime)
		{
			base.Draw(gameTime);
			nameLabel.Draw(gameTime);
			valueBar.Draw(gameTime);
		}

        #endregion

	}
	#endregion
}
