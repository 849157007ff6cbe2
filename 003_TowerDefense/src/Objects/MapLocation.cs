/*
 * Represents one clickable place on the campaign map: a button, plus a mission marker sprite drawn
 * above it when work is pending. Button and key clicks are passed on through the public delegates,
 * with this MapLocation as the sender. UpdateStatus asks the "BattleUnlocked" and "BattleComplete"
 * scripts about each battle ID. It updates the player's location report and sets hasMission, which
 * Draw uses to decide whether to show the marker. Each Update places the button at kingdomPosition
 * plus locationButtonPosition, so moving the kingdom map moves every location with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NothingEngine;
using NothingEngine.Objects;
using NothingEngine.Scripting;
using NothingEngine.User_Interface;
using Tower_Defense.State_Machine;
using Tower_Defense.Unlockables;
using Component = NothingEngine.Component;

namespace Tower_Defense.Objects
{
	public class MapLocation : GameBase
	{
		#region Fields

		Button locationButton;
		Sprite2D missionMarker;
		bool hasMission;
		string leaderName;
		string locationName;
		string[] battleConditions;
		string[] battleIDs;
		int bestGoldEarned;
		Vector3 kingdomPosition;
		Vector3 locationButtonPosition;
		Vector3 mapMarkerOffset;
		/// <summary>
		/// Negative padding moves the marker down. With a button image 80 tall, the Y offset
		/// becomes -(40 + -60) = +20 before the marker origin is subtracted.
		/// </summary>
		float mapMarkerPadding = -60;

		/// <summary>
		/// Invoked with this MapLocation, not the inner button, so handlers can tell which location
		/// was clicked.
		/// </summary>
		public NothingEngine.buttoneventdelegate LocationClickedButtonEvent;
		public NothingEngine.keyeventdelegate LocationClickedKeyEvent;

		#endregion

		#region Constructors

		public MapLocation(): base(string.Empty, Vector3.Zero, Vector3.Zero){}


		public MapLocation(string id, ref Vector3 position, ref Vector3 kingdomPosition, bool hasMission, string leaderName, string locationName, string[] battleConditions, string[] battleIDs, int bestGoldEarned, 
			string missionMarkerName, string buttonInactiveName, string buttonActiveName, string buttonSelectedName): base(id, position, Vector3.Zero)
		{
			this.hasMission = hasMission;
			this.leaderName = leaderName;
			this.locationName = locationName;
			this.battleConditions = battleConditions;
			this.battleIDs = battleIDs;
			this.bestGoldEarned = bestGoldEarned;

			locationButton = new Button(id + "locationButton", position, buttonInactiveName, buttonActiveName, buttonSelectedName, Buttons.A, Keys.Enter);
			locationButton.buttonEvent = ButtonClicked;
			locationButton.keyEvent = KeyClicked;
			locationButton.DisabledColor = Color.Gray;

			missionMarker = new Sprite2D(id + "missionMarker", missionMarkerName);
			// Centres the marker horizontally over the button and sits it one marker height above
			// it. For example, a 100-wide button and a 40-wide marker give an X offset of 30.
			// Update overwrites this with the button position plus mapMarkerOffset.
			missionMarker.Position = position + new Vector3(locationButton.ImageSize.X/2 - missionMarker.Size.X/2, -missionMarker.Size.Y, 0);

			locationButtonPosition = position;
			this.kingdomPosition = kingdomPosition;

			mapMarkerOffset = new Vector3(0, -(locationButton.ImageSize.Y / 2 + mapMarkerPadding), 0) - new Vector3(missionMarker.Origin, 0);
		}

		/// <summary>
		/// This overload takes textures directly and starts with no mission, no gold record and a
		/// zero kingdom position. Because the base position is zero here, the button and marker
		/// start at the origin until Position or Update moves them.
		/// </summary>
		public MapLocation(string id, string leaderName, string locationName, string[] battleConditions, string[] battleIDs, Texture2D missionMarkerImage, Texture2D buttonInactiveImage,
			Texture2D buttonActiveImage, Texture2D buttonSelectedImage) : base(id, Vector3.Zero, Vector3.Zero)
		{
			hasMission = false;
			this.leaderName = leaderName;
			this.locationName = locationName;
			this.battleConditions = battleConditions;
			this.battleIDs = battleIDs;
			bestGoldEarned = 0;

			locationButton = new Button(id + "locationButton", Vector3.Zero, new Sprite2D(id + "locationButtonInactive", buttonInactiveImage),
				new Sprite2D(id + "locationButtonActive", buttonActiveImage), new Sprite2D(id + "locationButtonSelected", buttonSelectedImage), Buttons.A, Keys.Enter);
			locationButton.buttonEvent = ButtonClicked;
			locationButton.keyEvent = KeyClicked;
			locationButton.DisabledColor = Color.Gray;

			missionMarker = new Sprite2D(id + "missionMarker", missionMarkerImage);
			missionMarker.Position = position + new Vector3(locationButton.ImageSize.X / 2 - missionMarker.Size.X / 2, -missionMarker.Size.Y, 0);

			locationButtonPosition = position;
			kingdomPosition = Vector3.Zero;

			mapMarkerOffset = new Vector3(0, -(locationButton.ImageSize.Y/2 + mapMarkerPadding), 0) - new Vector3(missionMarker.Origin, 0);
		}

		#endregion

		void ButtonClicked(object sender, Buttons button)
		{
			// Does nothing if no handler is attached.
			if(LocationClickedButtonEvent != null)
			{
				LocationClickedButtonEvent(this, button);
			}
		}

		void KeyClicked(object sender, Keys key)
		{
			if(LocationClickedKeyEvent != null)
			{
				LocationClickedKeyEvent(this, key);
			}
		}

		/// <summary>
		/// Passes the game reference on to both child objects, since MapLocation owns them.
		/// </summary>
		public void SetGame()
		{
			missionMarker.SetGame();
			locationButton.SetGame();


		}

		#region Accessors and Mutators

		/// <summary>
		/// Reads the scale from the button only. Setting it scales the button and the marker
		/// together.
		/// </summary>
		public Vector2 Scale
		{
			get
			{
				return locationButton.Scale;
			}
			set
			{
				locationButton.Scale = value;
				missionMarker.Scale = value;
			}
		}

		/// <summary>
		/// Update the mission marker based on battle unlock status. Returns list of new battles made available
		/// </summary>
		/// <returns>List of new battles made available</returns>
		public List<String> UpdateStatus()
		{
			// Cleared first so the result reflects only the current script answers.
			hasMission = false;

			ScriptManager sm = Component.GetService<ScriptManager>();
			StateMachine stateMachine = Component.GetService<StateMachine>();

			List<string> newBattles = new List<string>();

			for(int i = 0; i < battleIDs.Count();i++)
			{
				// For each unlocked battle, the gold reward is recomputed from the monster list
				// and recorded in this location's report, whether or not the battle is already
				// complete.
				if((bool)((ScriptData)sm["BattleUnlocked"].Execute(battleIDs[i])).Data)
				{
					stateMachine.Player.LocationReports[LocationName].UpdateGoldKnownAbout(battleIDs[i],
						stateMachine.BattleInfoList[battleIDs[i]].CalculateGoldReward(stateMachine.MonsterList));
					if(!(bool)((ScriptData)sm["BattleComplete"].Execute(battleIDs[i])).Data)
					{
						// An incomplete battle always raises the marker. It is reported as new
						// only if its ID is not yet in the player's Hooksread list.
						if(!stateMachine.Player.Hooksread.Contains(battleIDs[i]))
						{
							newBattles.Add(battleIDs[i]);
						}
						hasMission = true;
					}
				}
			}
			return newBattles;
		}

		/// <summary>
		/// Differs from HasMission: this is true as soon as any battle is unlocked, even if every
		/// unlocked battle is already complete.
		/// </summary>
		public bool HasActiveMissions
		{
			get
			{
				ScriptManager sm = Component.GetService<ScriptManager>();
				for(int i = 0; i < battleIDs.Count(); i++)
				{
					if((bool)((ScriptData)sm["BattleUnlocked"].Execute(battleIDs[i])).Data)
					{
						return true;
					}
				}
				return false;
			}
		}

		public override Vector3 Position
		{
			get
			{
				return base.Position;
			}
			set
			{
				base.Position = value;
				locationButton.Position = value;
				// Recomputes the marker with the centred-above formula. The next Update still
				// resets both positions from kingdomPosition and locationButtonPosition.
				missionMarker.Position = position + new Vector3(locationButton.ImageSize.X / 2 - missionMarker.Size.X / 2, -missionMarker.Size.Y, 0);
			}
		}

		public Vector3 KingdomMapPosition
		{
			get
			{
				return kingdomPosition;
			}
			set
			{
				kingdomPosition = value;
			}
		}

		public Vector3 LocationButtonPosition
		{
			get
			{
				return locationButtonPosition;
			}
			set
			{
				locationButtonPosition = value;
			}
		}

		public Button LocationButton
		{
			get
			{
				return locationButton;
			}
		}

		public Sprite2D MissionMarker
		{
			get
			{
				return missionMarker;
			}
		}

		public string LeaderName
		{
			get
			{
				return leaderName;
			}
			set
			{
				leaderName = value;
			}
		}

		public string LocationName
		{
			get
			{
				return locationName;
			}
			set
			{
				locationName = value;
			}
		}

		public string[] BattleConditions
		{
			get
			{
				return battleConditions;
			}
			set
			{
				battleConditions = value;
			}
		}

		public string[] BattleIDs
		{
			get
			{
				return battleIDs;
			}
			set
			{
				battleIDs = value;
			}
		}

		public bool HasMission
		{
			get
			{
				return hasMission;
			}
			set
			{
				hasMission = value;
			}
		}

		#endregion

		public void UpdateBoundingBoxes() { }

		#region XNA Overrides

		public override void Update(GameTime gameTime)
		{
			locationButton.Position = kingdomPosition + locationButtonPosition;
			// The marker follows the button each frame at the fixed offset computed in the
			// constructor.
			missionMarker.Position = locationButton.Position + mapMarkerOffset;
			// Only the button is updated, because the marker is a static sprite.
			locationButton.Update(gameTime);
		}

		public override void Draw(GameTime gameTime)
		{
			locationButton.Draw(gameTime);

			if(hasMission)
			{
				missionMarker.Draw(gameTime);
			}
		}

		#endregion

	}
}
