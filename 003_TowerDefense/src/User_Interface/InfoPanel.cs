/*
 * A side panel for one map location that shows its name, its leader, the gold earned against the
 * gold known about, the unlockable awarded by its battles, and the status of each unlocked
 * mission. SetLocation builds the labels for a location and works out where the panel sits next to
 * it. Setting Visible then runs UpdateInfo, which places the panel, keeps it inside the title-safe
 * area vertically, and stacks the labels from top to bottom with a moving cursor. SetLocation must
 * come before Visible is first set, because UpdateInfo uses the labels it creates. Draw paints
 * everything only while the panel is visible, and Update does nothing.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Tower_Defense.Objects;
using Tower_Defense.DataTypes;
using Tower_Defense.State_Machine;
using NothingEngine;
using NothingEngine.Scripting;
using NothingEngine.Objects;
using NothingEngine.Managers;
using NothingEngine.User_Interface;

namespace Tower_Defense.User_Interface
{
	/// <summary>
	/// Displays information on the side of the selected map location.
	/// </summary>
	public class InfoPanel : Sprite2D
	{
		#region Fields

		/// <summary>
		/// Icon shown in place of an unlockable the player does not own.
		/// </summary>
		private const string lockedIconAsset = "User Interface\\LockedIcon";

		private const int kerning = 0;
		/// <summary>
		/// Gap in pixels between the location and the panel's edge.
		/// </summary>
		private const int spacerSize = 4;
		/// <summary>
		/// Margin from the panel's edges, and the gap between stacked rows.
		/// </summary>
		private const int padding = 8;
		private const float borderPadding = 200;

		private bool visible;
		private MapLocation location;
		private Vector3 offset;

		private Label nameLabel;
		private Label leaderLabel;
		private Label goldLabel;
		private Label unlockableLabel;
		private Label unlockableDescriptionLabel;
		private Label missionLabel;
		/// <summary>
		/// Parallel to missionCompleteStatusLabels: the same index holds the name and the status of
		/// one mission, and Draw and UpdateInfo walk both by that index.
		/// </summary>
		private List<Label> missionCompleteLabels;
		private List<Label> missionCompleteStatusLabels;
		/// <summary>
		/// Half the panel wide; its height is the total height of all mission-name labels, which
		/// UpdateInfo compares with the space left.
		/// </summary>
		private Rectangle missionCompleteLabelsRectangle;

		private Color nameColor = Color.Yellow;
		private Color leaderColor = Color.Yellow;
		private Color totalGoldColor = Color.Yellow;
		private Color unlockableLabelColor = Color.Yellow;
		private Color missionStatusColor = Color.Yellow;
		private Color disabledColor = new Color(0.5f, 0.5f, 0.5f, 1);
		private SpriteFont textFont;

		private StateMachine stateMachine;
		private ScriptManager scriptManager;

		private Sprite2D unlockableIcon;
		private Point unlockableIconSize = new Point(64, 64);
		private Rectangle unlockableDescriptionRectangle;
		private Sprite2D lockedIcon;

		/// <summary>
		/// Layout cursor: the Y position where the next row of labels goes.
		/// </summary>
		private Vector3 nextPosition;
		private Color backgroundColor = new Color(1, 1, 1, 0.75f);

		#endregion



		#region Initialization

		/// <summary>
		/// Constructor
		/// </summary>
		public InfoPanel() : base("InfoPanel", Component.Game.Content.Load<Texture2D>("Kingdom Map\\info panel"))
		{
			Size = new Point(375, 500);
			Color = backgroundColor;

			location = new MapLocation();
			offset = new Vector3();

			textFont = Component.GetService<FontManager>()["InfoPanelFont"];
			stateMachine = Component.GetService<StateMachine>();
			scriptManager = Component.GetService<ScriptManager>();

			lockedIcon = new Sprite2D("lockedIcon", lockedIconAsset);
		}

		#endregion



		#region Methods

		/// <summary>
		/// Sets the current location we are describing.
		/// </summary>
		/// <param name="Location">
		/// <see>
		///		<cref>Location</cref>
		/// </see>
		/// </param>
		/// <param name="offset">the offset of our location we are describing</param>
		/// <param name="rp">ReferencePoint for the info panel to be placed</param>
		public void SetLocation(ref MapLocation Location, Vector2 offset, ReferencePoint rp)
		{
			this.location = Location;

			// For CenterRight the panel's centre is pushed right by half its width plus the
			// spacer; a 375-wide panel with offset X 30 gives 30 + 187 + 4 = 221. CenterLeft
			// mirrors this by negating both components. Any other reference point keeps the offset
			// from the previous call.
			switch (rp)
			{
				case ReferencePoint.CenterRight:
					this.offset.X = offset.X + Size.X / 2 + spacerSize;
					this.offset.Y = offset.Y;
					this.offset.Z = 0;

					break;
				case ReferencePoint.CenterLeft:
					this.offset.X = -offset.X - Size.X / 2 - spacerSize;
					this.offset.Y = -offset.Y;
					this.offset.Z = 0;

					break;
			}

			nameLabel = new Label(textFont, location.LocationName, new Vector3(), ReferencePoint.TopMiddle, nameColor);
			nameLabel.Underlined = true;

			leaderLabel = new Label(textFont, location.LeaderName, new Vector3(), ReferencePoint.TopMiddle, leaderColor);

			// LocationReports is indexed by the location name, so a report must exist for every
			// location shown.
			string goldString = "Gold Earned: " + stateMachine.Player.LocationReports[location.LocationName].GoldEarned;
			goldString += "/" + stateMachine.Player.LocationReports[location.LocationName].GoldKnownAbout;
			goldLabel = new Label(textFont, goldString, new Vector3(), ReferencePoint.TopLeft, totalGoldColor);

			unlockableLabel = new Label(textFont, "Special Ability: ", new Vector3(), ReferencePoint.TopLeft, unlockableLabelColor);
			unlockableLabel.Underlined = true;

			BattleCollection battleList = Component.GetService<BattleCollection>();

			// Cleared so that a location with no unlockable hides the icon and description instead
			// of showing the previous location's.
			unlockableIcon = null;

			// Each battle that names an unlockable overwrites the icon and labels, so the last
			// such battle in BattleIDs decides what is shown; empty battle IDs are skipped.
			foreach (string battle in Location.BattleIDs)
			{
				if (!String.IsNullOrEmpty(battle))
				{
					if (!String.IsNullOrEmpty(battleList.Battles[battle].BattleData.UnlockableId))
					{
						Unlockables.Unlockable unlockable = stateMachine.GetUnlockable(battleList.Battles[battle].BattleData.UnlockableId);
						// The heading text becomes the unlockable's type, such as Equipment or
						// Special Ability.
						unlockableLabel.Text = unlockable.Type;
						if (stateMachine.Player.Unlockables.Contains(unlockable))
						{
							unlockableIcon = unlockable.Icon;
						}
						else
						{
							unlockableIcon = lockedIcon;
						}
						
						// These settings change the sprite that was picked, which is the
						// unlockable's own Icon object or the shared locked icon.
						unlockableIcon.ReferencePoint = ReferencePoint.TopRight;
						unlockableIcon.Color = Color.White;
						unlockableIcon.Size = unlockableIconSize;
						
						// Space beside the 64-pixel icon: for a 375-wide panel the width is 375 -
						// 64 - 16 = 295, and the height is the icon's height minus the heading
						// label's.
						unlockableDescriptionRectangle = new Rectangle(0, 0,
							destinationrectangle.Width - unlockableIcon.Size.X - padding * 2,
							(int)(unlockableIcon.Size.Y - unlockableLabel.Size.Y));
						// The text shown here is the unlockable's name, wrapped to fit the
						// rectangle beside the icon.
						unlockableDescriptionLabel = new Label(textFont,
							Helpers.WrapText(unlockable.Name, textFont, unlockableDescriptionRectangle), new Vector3(),
							ReferencePoint.TopLeft, unlockableLabelColor);
					}
				}
			}

			missionLabel = new Label(textFont, "Missions:", new Vector3(), ReferencePoint.TopLeft, missionStatusColor);
			missionLabel.Underlined = true;

			missionCompleteLabels = new List<Label>();
			missionCompleteStatusLabels = new List<Label>();
			missionCompleteLabelsRectangle = new Rectangle(0, 0, Size.X / 2, 0);
			foreach (string battle in Location.BattleIDs)
			{
				// Only battles for which the BattleUnlocked script returns true are listed; its
				// result is cast straight to bool.
				if ((bool)((ScriptData)scriptManager["BattleUnlocked"].Execute(battle)).Data)
				{
					string missionName = Helpers.WrapText(battleList.Battles[battle].BattleData.MissionName + ":",
						textFont, new Rectangle(0, 0, Size.X / 2, Size.Y));
					if (stateMachine.Player.MissionsCompleted.Contains(battle))
					{
						missionCompleteStatusLabels.Add(new Label(textFont, "Completed",
							new Vector3(), ReferencePoint.CenterLeft, missionStatusColor));
					}
					else
					{
						missionCompleteStatusLabels.Add(new Label(textFont, "Available", new Vector3(),
							ReferencePoint.CenterLeft, missionStatusColor));
					}

					var label = new Label(textFont, missionName, new Vector3(), ReferencePoint.TopLeft, missionStatusColor);
					// The heights are added up so that UpdateInfo can tell whether the whole
					// mission column fits.
					missionCompleteLabelsRectangle.Height += (int)label.Size.Y;
					missionCompleteLabels.Add(label);
				}
			}
		}

		#endregion



		#region Properties

		public bool Visible
		{
			get
			{
				return visible;
			}
			set
			{
				visible = value;
				// The layout runs on every change, hiding included, and it reads the labels built
				// by SetLocation.
				UpdateInfo();
			}
		}

		#endregion



		#region Overridden Methods

		/// <summary>
		/// Draws the current sprite, and all its components.
		/// </summary>
		/// <param name="gameTime">Snapshot of the current timing values.</param>
		public override void Draw(GameTime gameTime)
		{
			if (visible)
			{
				base.Draw(gameTime);

				nameLabel.Draw(gameTime);
				leaderLabel.Draw(gameTime);
				goldLabel.Draw(gameTime);
				unlockableLabel.Draw(gameTime);
				// A null icon means no unlockable was found, so the description label may be
				// missing or left over from an earlier location.
				if (unlockableIcon != null)
				{
					unlockableDescriptionLabel.Draw(gameTime);
					unlockableIcon.Draw(gameTime);
				}

				missionLabel.Draw(gameTime);
				for (int i = 0; i < missionCompleteLabels.Count; i++)
				{
					missionCompleteLabels[i].Draw(gameTime);
					missionCompleteStatusLabels[i].Draw(gameTime);
				}
			}
		}

		/// <summary>
		/// Updates the current sprite.
		/// </summary>
		/// <param name="gameTime">Snapshot of the current timing values.</param>
		public override void Update(GameTime gameTime)
		{
		}

		private void UpdateInfo()
		{
			// Starts from the location's button shifted by the offset that SetLocation computed.
			Position = location.LocationButton.Position + offset;

			// yTop
			if (Position.Y - Size.Y / 2 < Component.GetService<TitleSafeArea>().SafeArea.Y + padding)
			{
				Position = new Vector3(Position.X, Component.GetService<TitleSafeArea>().SafeArea.Y + padding + Size.Y / 2, Position.Z);
			}
			// yBottom
			else if (Position.Y + Size.Y / 2 > Component.GetService<TitleSafeArea>().SafeArea.Bottom - padding)
			{
				Position = new Vector3(Position.X, Component.GetService<TitleSafeArea>().SafeArea.Bottom - padding - Size.Y / 2, Position.Z);
			}

			// destinationrectangle.X is used as the panel's centre here, because the left column
			// below is placed at X minus half the width plus padding.
			nameLabel.Position = new Vector3(destinationrectangle.X, boundingbox.Y + padding, 0);

			// Each row sits one font line plus padding below the row above.
			leaderLabel.Position = nameLabel.Position + new Vector3(0, nameLabel.Font.LineSpacing + padding, 0);
			goldLabel.Position = new Vector3(destinationrectangle.X - destinationrectangle.Width / 2 + padding, leaderLabel.Position.Y + leaderLabel.Font.LineSpacing + padding, 0);
			unlockableLabel.Position = goldLabel.Position + new Vector3(0, goldLabel.Font.LineSpacing + padding, 0);

			if (unlockableIcon != null)
			{
				// The icon is drawn from its top-right corner, so this pins it to the panel's
				// right edge minus padding, level with the heading.
				unlockableIcon.Position = new Vector3(destinationrectangle.X + destinationrectangle.Width / 2 - padding, unlockableLabel.Position.Y, 0);
				
				unlockableDescriptionLabel.Position = unlockableLabel.Position + new Vector3(0, goldLabel.Font.LineSpacing + padding, 0);

				// The mission heading goes below whichever is taller: the description text, or the
				// part of the icon that reaches below the heading.
				nextPosition = unlockableDescriptionLabel.Position + new Vector3(0, Math.Max(unlockableDescriptionLabel.Size.Y,
					unlockableIcon.Size.Y - unlockableLabel.Size.Y) + padding, 0);
				
			}
			else
			{
				nextPosition = unlockableLabel.Position + new Vector3(0, unlockableLabel.Font.LineSpacing + padding, 0);
			}

			missionLabel.Position = nextPosition;
			nextPosition = missionLabel.Position + new Vector3(0, missionLabel.Font.LineSpacing + padding, 0);

			// Height from the cursor to the panel's bottom edge, which the mission rows must fit
			// into.
			Rectangle remainingSpace = new Rectangle(0, 0, Size.X / 2,
				(int)(position.Y + Size.Y / 2 - nextPosition.Y));
			for (int i = 0; i < missionCompleteLabels.Count; i++)
			{
				missionCompleteLabels[i].Position = nextPosition;
				// When the summed mission heights are more than this space, every mission label is
				// rescaled from the total block to the remaining space.
				if (missionCompleteLabelsRectangle.Height > remainingSpace.Height)
				{
					missionCompleteLabels[i].Scale = Helpers.GetScaleMaintainAspect(missionCompleteLabelsRectangle,
						remainingSpace, MajorDirection.Vertical);
				}
				// The status goes in the right half, centred vertically on its mission name.
				missionCompleteStatusLabels[i].Position = nextPosition + new Vector3(Size.X / 2, missionCompleteLabels[i].Size.Y / 2, 0);
				// Moves down by each label's own height, so names that wrap onto several lines
				// push later rows further down.
				nextPosition += new Vector3(0, missionCompleteLabels[i].Size.Y, 0);
			}
		}

		#endregion
	}
}
