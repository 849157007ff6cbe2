/*
 * Runs the kingdom-map screen. The player pans the map with the right stick, steps between city
 * buttons with the d-pad, arrow keys or left stick, holds a trigger or Space to see the whole map,
 * and presses a button on the selected city to start its conversation. Each location's button is
 * wired to the press handlers at start-up. Mission status is recomputed from each location only
 * when `mapDataDirty` is set, and hook conversations may start from that step. While `player` is
 * non-null the conversation gets all updates and drawing. Selection moves on a grid of cell names
 * held by the state machine, and each change starts a two-point flight that pans the map until the
 * city sits at screen center.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NothingEngine;
using NothingEngine.Managers;
using NothingEngine.Objects;
using NothingEngine.Pathing;
using NothingEngine.Scenes;
using NothingEngine.User_Interface;
using Tower_Defense.DataTypes;
using Tower_Defense.Objects;
using Tower_Defense.State_Machine;
using Tower_Defense.User_Interface;

namespace Tower_Defense.Scenes
{
	public class MapScene : Scene
	{
		const string borderAsset = @"Kingdom Map\bordermain";
		const float normalFlightSpeed = 0.5f;
		const float fastFlightSpeed = 1f;
		/// <summary>
		/// Greatest distance allowed between a segment intersection and a location's button for
		/// `CheckIntersection` to accept that location.
		/// </summary>
		const float LocationDistanceThreshold = 400;
		/// <summary>
		/// Compared against the squared stick length, so 0.04 corresponds to a deflection of 0.2.
		/// </summary>
		private const float thumbstickDeadZone = .04f;
		const int numSectors = 4;
		const float radiansPerSector = MathHelper.Pi / (numSectors / 2);   // look to each side of our coordinate system for each sector, each sector is 90 Degrees or Pi / 2 radians

		private const string ConversationPlayerFont = @"BlackChancery";
		private const string leftThumbstickAsset = @"User Interface\Buttons\xboxControllerLeftThumbstick";
		private const string dpadAsset = @"User Interface\Buttons\xboxControllerDPad";
		private const string rightTriggerAsset = @"User Interface\Buttons\xboxControllerRightTrigger";
		private const string xAsset = @"User Interface\Buttons\xboxControllerButtonX";

		private bool isStarting = true;
		InputHelper inputHelper;
		/// <summary>
		/// Divided by 1000 in `MoveMap`, giving at most 6 units of pan per update at full
		/// deflection, not scaled by frame time.
		/// </summary>
		float scrollSpeed = 6000f;
		SpriteBatch spriteBatch;

		KingdomMap kingdomMap;
		MapLocation selectedLocation;
		NothingEngine.Objects.Sprite2D border;
		/// <summary>
		/// Grid cell of the selected city in the state machine's map domain; `SetNewLocation`
		/// rewrites it from the name search after every selection.
		/// </summary>
		Point selectedCityCoords = new Point();

		/// <summary>
		/// True while `flightPath` is being followed; cleared in `UpdateFlyTime` once the map
		/// reaches the path's end point.
		/// </summary>
		bool isFlying;
		Path flightPath;
		float flightSpeed = normalFlightSpeed;
		StateMachine stateMachine;
		/// <summary>
		/// Locations with active missions, rebuilt by `UpdateMapStatus`; used to pick the city
		/// nearest screen center when the right stick is released.
		/// </summary>
		List<MapLocation> activeLocations = new List<MapLocation>();
		InfoPanel infoPanel;
		/// <summary>
		/// Non-null while a conversation runs; `Update` and `Draw` then hand control to it and
		/// freeze map input.
		/// </summary>
		public ConversationPlayer player;
		Rectangle viewportRect;
		/// <summary>
		/// Starts true so the first `Update` computes location status; set again when a
		/// conversation finishes so new missions and hooks are picked up.
		/// </summary>
		bool mapDataDirty = true;
		/// <summary>
		/// True only while the zoom input is held; disables panning, flights, city activation and
		/// the controller hints.
		/// </summary>
		bool mapScaled = false;
		/// <summary>
		/// Lets a left-stick push move the selection only once; it must fall back inside the dead
		/// zone before the next step.
		/// </summary>
		bool stickCentered = true;
		#region User Interface
		NothingEngine.Objects.Sprite2D leftThumbstick;
		NothingEngine.Objects.Sprite2D dpad;
		NothingEngine.Objects.Sprite2D rightTrigger;
		NothingEngine.Objects.Sprite2D xButton;
		Label SelectCityLabel;
		Label ZoomLabel;
		Label TrainingLabel;
		/// <summary>
		/// Applied to the second sprite batch in `Draw`; identity normally, fit-to-screen scale
		/// while zoomed out.
		/// </summary>
		Matrix scaleMatrix = Matrix.Identity;
		bool conversationCancelled = false;
		Point imageSize = new Point(45, 45);
		Point rightTriggerSize = new Point(23, 45);
		#endregion
		/// <summary>
		/// Previous frame's processed right-stick value; only whether it was zero is read, to
		/// detect the release.
		/// </summary>
		Vector2 oldRightStick = Vector2.Zero;
		public MapScene(string id, KingdomMap map)
			: base(id)
		{
			Initialize(map);
		}

		public MapScene(string id, Vector3? position, Vector3? velocity, Scene parentScene, KingdomMap map)
			: base(id, position, velocity, parentScene)
		{
			Initialize(map);
		}

		/// <summary>
		/// Must run before any update because every other method reads the services and
		/// `kingdomMap` set here. The info panel is created before the first `SetNewLocation`,
		/// since that call positions the panel; `MapLocations[0]` requires the map to have at least
		/// one location.
		/// </summary>
		public void Initialize(KingdomMap map)
		{
			spriteBatch = GetService<SpriteBatch>();
			inputHelper = GetService<InputHelper>();
			stateMachine = GetService<StateMachine>();
			viewportRect = new Rectangle(Game.GraphicsDevice.Viewport.X, Game.GraphicsDevice.Viewport.Y, Game.GraphicsDevice.Viewport.Width, Game.GraphicsDevice.Viewport.Height);
			kingdomMap = map;
			ChildObjects.Add(kingdomMap);

			border = new NothingEngine.Objects.Sprite2D("border", borderAsset, new Vector3(Game.GraphicsDevice.Viewport.Width / 2, Game.GraphicsDevice.Viewport.Height / 2, 0), ReferencePoint.Center);

			foreach (MapLocation location in kingdomMap.MapLocations)
			{
				// Every location button reports to the same handlers, which act on
				// `selectedLocation`, not on the button that raised the event.
				location.LocationButton.buttonEvent = Button_Pressed;
				location.LocationButton.keyEvent = Key_Pressed;
				location.LocationButton.LeftMouseButton = Buttons.A;
			}

			infoPanel = new InfoPanel();
			ChildObjects.Add(infoPanel);

			// Selects the first location and starts a flight to center it; `CenterMapOnLocation`
			// uses the fast speed if the map is still at the origin.
			SetNewLocation(kingdomMap.MapLocations[0], true);

			#region Button Initialization
			leftThumbstick = new NothingEngine.Objects.Sprite2D("leftThumbstick", leftThumbstickAsset, ReferencePoint.CenterLeft, false);
			leftThumbstick.Size = imageSize;
			dpad = new NothingEngine.Objects.Sprite2D("dpad", dpadAsset, ReferencePoint.CenterLeft, false);
			dpad.Size = imageSize;
			rightTrigger = new NothingEngine.Objects.Sprite2D("rightTrigger", rightTriggerAsset, ReferencePoint.CenterRight, false);
			rightTrigger.Size = rightTriggerSize;
			xButton = new NothingEngine.Objects.Sprite2D("xbutton", xAsset, ReferencePoint.CenterRight, false);
			xButton.Size = imageSize;
			SelectCityLabel = new Label(GetService<FontManager>()["PescaderoBold"], "Select City", Vector3.Zero, ReferencePoint.BottomLeft, Color.White);
			ZoomLabel = new Label(GetService<FontManager>()["PescaderoBold"], "Zoom", Vector3.Zero, ReferencePoint.BottomRight, Color.White);
			TrainingLabel = new Label(GetService<FontManager>()["PescaderoBold"], "Training", Vector3.Zero, ReferencePoint.BottomLeft, Color.White);
			// Hint layout: labels are anchored by their bottom at 6 px below the safe area, and
			// icons are anchored by their vertical center at half a label height above that, so
			// icons line up with the text.
			float bottom = GetService<TitleSafeArea>().SafeArea.Bottom + 6;
			// Left group: thumbstick at the safe-area left edge, d-pad 4 px after it, label 8 px
			// after both icons.
			float selectStrX = GetService<TitleSafeArea>().SafeArea.Left + leftThumbstick.Size.X + dpad.Size.X + 8;
			float dpadX = GetService<TitleSafeArea>().SafeArea.Left + leftThumbstick.Size.X + 4;
			float centerY = bottom - SelectCityLabel.Size.Y / 2f;
			float right = GetService<TitleSafeArea>().SafeArea.Right;
			// Right group: the Zoom label's right edge sits on the safe-area edge, and the trigger
			// icon's right edge sits 4 px left of the label.
			float zoomStrX = right - ZoomLabel.Size.X - 4f;
			// Center group: the X button and Training label are centered as a pair. With button
			// width w and label width L, the button spans C-(w+L)/2-4 to C-(w+L)/2+w-4 and the
			// label starts at C-(w+L)/2+w, where C is the safe-area center.
			float offset = (xButton.Size.X + TrainingLabel.Size.X) / 2f;
			float center = GetService<TitleSafeArea>().SafeArea.Center.X - offset + xButton.Size.X;

			float trainingStrX = center - 4f;

			leftThumbstick.Position = new Vector3(GetService<TitleSafeArea>().SafeArea.Left, centerY, 0);
			dpad.Position = new Vector3(dpadX, centerY, 0);
			SelectCityLabel.Position = new Vector3(selectStrX, bottom, 0);

			ZoomLabel.Position = new Vector3(right, bottom, 0);
			rightTrigger.Position = new Vector3(zoomStrX, centerY, 0);

			TrainingLabel.Position = new Vector3(center, bottom, 0);
			xButton.Position = new Vector3(trainingStrX, centerY, 0);

			SelectCityLabel.SetDropShadow(new Vector2(2, 2), Color.Black);
			ZoomLabel.SetDropShadow(new Vector2(2, 2), Color.Black);
			TrainingLabel.SetDropShadow(new Vector2(2, 2), Color.Black);
			#endregion
		}

		public Point SelectedCityCoords
		{
			get { return selectedCityCoords; }
			set { selectedCityCoords = value; }
		}
		/// <summary>
		/// Clamps a grid cell into the map domain and then resolves cells marked "U" or "R" to a
		/// neighboring cell; `flip` chooses the direction of that step. For example, (5,3) holding
		/// "U" gives (5,2), or (5,4) with flip set. The step is taken after clamping, so the result
		/// can lie one cell outside the domain.
		/// </summary>
		public Point GetValidCityLocation(int x, int y, bool flip)
		{
			Point location = new Point();
			if (x < 0)
				x = 0;
			if (y < 0)
				y = 0;
			if (x >= StateMachine.MapDomainWidth)
				x = StateMachine.MapDomainWidth - 1;
			if (y >= StateMachine.MapDomainHeight)
				y = StateMachine.MapDomainHeight - 1;
			// String equality on the domain cell; any cell not holding "U" or "R" is returned
			// unchanged after clamping.
			if (stateMachine.KingdomMapDomain[x][y] == "U")
			{		// Right side of image city
				location.X = x;
				if (!flip)
					location.Y = y - 1;
				else
					location.Y = y + 1;
			}
			else if (stateMachine.KingdomMapDomain[x][y] == "R")
			{	// Left Side of image city
				if (!flip)
					location.X = x + 1;
				else
					location.X = x - 1;
				location.Y = y;
			}
			else
			{
				location.X = x;
				location.Y = y;
			}
			return location;
		}

		/// <summary>
		/// Recomputes which locations have active missions and enables only their buttons. Hook
		/// names returned by each location are collected in map order. Hooks with a matching
		/// conversation are queued to play in one `ConversationPlayer`, and the others are recorded
		/// as read right away.
		/// </summary>
		private void UpdateMapStatus(KingdomMap map)
		{
			List<string> hooks = new List<string>();
			activeLocations.Clear();
			foreach (MapLocation location in map.MapLocations)
			{
				hooks.AddRange(location.UpdateStatus());
				if (location.HasActiveMissions)
				{
					activeLocations.Add(location);
					location.LocationButton.Enabled = true;
				}
				else
				{
					location.LocationButton.Enabled = false;
				}
			}
			if (hooks.Count > 0)
			{
				ConversationCollection conversations = GetService<ConversationCollection>();
				var nodes = new List<TowerDefenseConversationNode>();

				foreach (string hookName in hooks)
				{
					// A hook only plays when the collection has an entry under its own name and
					// that conversation contains a child with the same name.
					if (conversations.collection.ContainsKey(hookName))
						nodes.Add((TowerDefenseConversationNode)conversations.collection[hookName].Conversation.FindChild(hookName));
					else
						stateMachine.Player.Hooksread.Add(hookName);
				}
				if (nodes.Count > 0)
				{
					// Cancel stays off until one of the conversation events turns it back on.
					stateMachine.CancelEnabled = false;
					// The player is given every queued node but starts with the first node's
					// conversation ID.
					player = new ConversationPlayer("ConversationPlayer", nodes, ConversationPlayerFont, nodes[0].ConversationID);

					player.ConversationDone += player_ConversationDone;
					player.ConversationCancelled += player_ConversationCancelled;
					infoPanel.Visible = false;
					// Runs one child update with an empty GameTime right after the player is
					// created.
					base.Update(new GameTime());
				}
			}
			// The panel is shown here even when a conversation was just started; `Update` hides it
			// again each frame while `player` is set.
			UpdateInfoPanel();
			infoPanel.Visible = true;
		}

		/// <summary>
		/// Ignored while zoomed out; otherwise it starts the selected city's conversation whichever
		/// button raised it.
		/// </summary>
		void Button_Pressed(object sender, Buttons button)
		{
			if (!mapScaled)
				StartConversation(selectedLocation);
		}

		void Key_Pressed(object sender, Keys key)
		{
			if (!mapScaled)
				StartConversation(selectedLocation);
		}

		/// <summary>
		/// If no conversation is stored under the location's name, nothing starts; `Update` turns
		/// cancel back on in the next frame with no player.
		/// </summary>
		private void StartConversation(MapLocation theLocation)
		{
			stateMachine.CancelEnabled = false;
			ConversationCollection collection = GetService<ConversationCollection>();
			if (collection.collection.ContainsKey(theLocation.LocationName))
			{
				player = new ConversationPlayer("conversationPlayer", (TowerDefenseConversationNode)collection.collection[theLocation.LocationName].Conversation.FindChild(theLocation.LocationName), ConversationPlayerFont);

				player.ConversationDone += player_ConversationDone;
				player.ConversationCancelled += player_ConversationCancelled;
			}
		}

		/// <summary>
		/// A cancelled conversation leaves `mapDataDirty` false, so location status is not
		/// recomputed; the info panel is refreshed directly.
		/// </summary>
		void player_ConversationCancelled(object sender, EventArgs e)
		{
			stateMachine.CancelEnabled = true;
			player = null;
			mapDataDirty = false;
			conversationCancelled = true;
			UpdateInfoPanel();
		}

		/// <summary>
		/// Marks map data dirty so the next `Update` reruns `UpdateMapStatus` and can pick up
		/// missions or hooks unlocked by the conversation.
		/// </summary>
		void player_ConversationDone(object sender, EventArgs e)
		{
			stateMachine.CancelEnabled = true;
			player = null;
			mapDataDirty = true;
		}

		/// <summary>
		/// Draws in two passes. When zoomed out, the map background is first drawn gray and
		/// unscaled as a backdrop. All children are then drawn through `scaleMatrix`, followed by
		/// either the conversation or the controller hints.
		/// </summary>
		public override void Draw(GameTime gameTime)
		{
			Game.GraphicsDevice.BlendState = BlendState.Opaque;
			#region Draw Map
			if (mapScaled)
			{
				spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
				kingdomMap.MapBackground.Color = Color.Gray;
				kingdomMap.MapBackground.Draw(gameTime);
				spriteBatch.End();
			}
			#endregion
			// The scale matrix applies to the map, info panel and hints alike, because they all
			// share this batch.
			spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, null, scaleMatrix);
			base.Draw(gameTime);
			// A running conversation replaces the hints; hints appear only for controller input
			// while not zoomed out.
			if (player != null)
			{
				player.Draw(gameTime);
			}
			else if (inputHelper.UsingController && !mapScaled)
			{
				leftThumbstick.Draw(gameTime);
				dpad.Draw(gameTime);
				SelectCityLabel.Draw(gameTime);
				ZoomLabel.Draw(gameTime);
				rightTrigger.Draw(gameTime);
				xButton.Draw(gameTime);
				TrainingLabel.Draw(gameTime);
			}
			spriteBatch.End();
		}

		public void SelectLocation(string locationName)
		{
			// `Single` throws when no location or more than one location has this name.
			SetNewLocation(kingdomMap.MapLocations.Single(p => p.LocationName == locationName), true);
		}
		/// <summary>
		/// Sets up a flight that places the location's button at viewport center. With a 1280×720
		/// viewport and a button at (900,400), the target is (640-900, 360-400) = (-260,-40) before
		/// clamping.
		/// </summary>
		private void CenterMapOnLocation(MapLocation theLocation)
		{
			Vector3 newLocation = new Vector3(Game.GraphicsDevice.Viewport.Width / 2, Game.GraphicsDevice.Viewport.Height / 2, 0) - theLocation.LocationButtonPosition;
			newLocation.Z = 1;

			kingdomMap.ClampPosition(ref newLocation);

			Vector3 oldLoc = new Vector3(kingdomMap.Position.X, kingdomMap.Position.Y, 1);
			// A map still at the origin, as at start-up or after the zoomed-out view resets it,
			// flies in at double speed.
			if (oldLoc.X == 0 && oldLoc.Y == 0)
				flightSpeed = fastFlightSpeed;
			else
				flightSpeed = normalFlightSpeed;
			// Two-point path from the current position to the clamped target; `UpdateFlyTime`
			// advances along it.
			flightPath = new Path("flightPath", new Vector3[] { oldLoc, newLocation });
			isFlying = true;
		}

		/// <summary>
		/// Returns `nextLocation` only if its place value is greater than the selected one and it
		/// is closer than `distance`, which is then updated; a `distance` of 0 counts as unset.
		/// Otherwise it returns the selected location.
		/// </summary>
		private MapLocation FindNextKingdom(float nextLocationPlace, float selectedLocationPlace, MapLocation nextLocation, ref float distance)
		{
			if (nextLocationPlace > selectedLocationPlace)
			{
				Vector3 nextPos = nextLocation.LocationButtonPosition;
				Vector3 oldPos = selectedLocation.LocationButtonPosition;
				float dist = 0;

				Vector3.Distance(ref nextPos, ref oldPos, out dist);
				if (dist < distance || distance == 0)
				{
					distance = dist;
					return nextLocation;
				}

			}
			return selectedLocation;
		}
		/// <summary>
		/// A null location leaves the selection unchanged, which covers nearest-location searches
		/// over an empty list.
		/// </summary>
		private void SetNewLocation(MapLocation theLocation, bool centerMap)
		{
			if (theLocation != null)
			{
				if (selectedLocation != null)
					selectedLocation.LocationButton.isSelected = false;
				theLocation.LocationButton.isSelected = true;
				selectedLocation = theLocation;
				UpdateInfoPanel();

				if (centerMap)
				{
					infoPanel.Visible = false;
					CenterMapOnLocation(selectedLocation);
				}
				// Overrides any cell that the direction searches stored, using the first grid cell
				// holding this name.
				selectedCityCoords = FindCityCoords(selectedLocation.LocationName);
			}
		}
		/// <summary>
		/// Scans row by row, so the match with the lowest y, then the lowest x, is returned;
		/// (-1,-1) when the name is not in the grid.
		/// </summary>
		private Point FindCityCoords(string locationName)
		{
			for (int y = 0; y < StateMachine.MapDomainHeight; ++y)
			{
				for (int x = 0; x < StateMachine.MapDomainWidth; ++x)
				{
					if (stateMachine.KingdomMapDomain[x][y] == locationName)
						return new Point(x, y);
				}
			}
			return new Point(-1, -1);
		}
		/// <summary>
		/// Needs `selectedLocation` set. The panel is offset by half the selected image width, and
		/// its reference point is chosen by which half of the map background the button lies in.
		/// The town name is stored on the player state here.
		/// </summary>
		private void UpdateInfoPanel()
		{
			Vector2 offset = new Vector2();
			offset.X = selectedLocation.LocationButton.SelectedImage.Size.X / 2;
			ReferencePoint reference;
			// A button at x=300 on a 2000-wide background is in the left half, so CenterRight is
			// used.
			if (selectedLocation.LocationButtonPosition.X < kingdomMap.MapBackground.Size.X / 2)
				reference = ReferencePoint.CenterRight;
			else
				reference = ReferencePoint.CenterLeft;
			infoPanel.SetLocation(ref selectedLocation, offset, reference);
			stateMachine.Player.LastTownName = selectedLocation.LocationName;
			infoPanel.Visible = !mapScaled;
		}
		/// <summary>
		/// Advances the map along the flight path by the elapsed milliseconds, then moves the
		/// path's start to the new position, so each frame measures from where the map now is.
		/// </summary>
		private void UpdateFlyTime(GameTime gameTime)
		{
			kingdomMap.Position = flightPath.GetLocation(flightSpeed, gameTime.ElapsedGameTime.TotalMilliseconds);
			flightPath[0] = kingdomMap.Position;

			// The flight ends only when the position equals the end point exactly; the info panel
			// is shown again then.
			if (isFlying && kingdomMap.Position == flightPath[1])
			{
				isFlying = false;
				infoPanel.Visible = true;
			}
		}
		/// <summary>
		/// Returns true and stores the new distance when `nextLocation` is closer to the selected
		/// button than `distance`, treating 0 as unset.
		/// </summary>
		private bool CheckDistance(ref float distance, MapLocation nextLocation)
		{
			Vector3 newPos = nextLocation.LocationButtonPosition;
			Vector3 oldPos = selectedLocation.LocationButtonPosition;
			float dist = 0;
			Vector3.Distance(ref newPos, ref oldPos, out dist);
			if (dist < distance || distance == 0)
			{
				distance = dist;
				return true;
			}
			return false;
		}
		/// <summary>
		/// Pans the map by the right stick and, when the stick returns to zero, selects the active
		/// location nearest the screen center.
		/// </summary>
		private void MoveMap(GameTime gameTime)
		{
			Vector2 right = inputHelper.CurrentPlayerState.ThumbSticks.Right;
			// X is negated so that pushing right moves the map left; Y is used as read, and this
			// class treats it as map movement too.
			right.X = -right.X;
			if (right != Vector2.Zero)
			{
				infoPanel.Visible = false;
				right *= scrollSpeed / 1000;
				kingdomMap.Position += new Vector3(right, 0);
			}
			// Fires on the single frame where the stick goes from moving to zero, and only with a
			// connected pad.
			if (inputHelper.CurrentPlayerState.IsConnected
				&& oldRightStick != Vector2.Zero
				&& right == Vector2.Zero)
			{
				// Screen center converted to map coordinates: with the map at (-1000,-500) and a
				// 1280×720 viewport at the origin, the point is (1640,860).
				SetNewLocation(SelectClosestLocation(new Vector3(-kingdomMap.Position.X + viewportRect.X + viewportRect.Width / 2, -kingdomMap.Position.Y + viewportRect.Y + viewportRect.Height / 2, 0), activeLocations), true);
			}
			// The scaled, flipped value is stored; only its zero test matters next frame.
			oldRightStick = right;


		}

		/// <summary>
		/// Intersects segment point1–point2 with segment point3–point4 using the parametric form,
		/// where ua and ub are the positions along each segment. For (0,0)–(2,2) and (0,2)–(2,0):
		/// denom=-8, uaRaw=-4, ubRaw=-4, ua=ub=0.5, giving (1,1).
		/// </summary>
		private Vector3 FindIntersect(Vector3 point1, Vector3 point2, Vector3 point3, Vector3 point4)
		{
			float dy21 = point2.Y - point1.Y;
			float dx21 = point2.X - point1.X;
			float dy43 = point4.Y - point3.Y;
			float dx43 = point4.X - point3.X;
			float dy31 = point1.Y - point3.Y;
			float dx31 = point1.X - point3.X;
			float rawDenom = dy43 * dx21 - dx43 * dy21;
			float uaRaw = dx43 * dy31 - dy43 * dx31;
			float ubRaw = dx21 * dy31 - dy21 * dx31;

			// A near-zero denominator means the lines are parallel; (-1,-1,-1) signals that case.
			if (Math.Abs(rawDenom) <= 0.000001f)
			{
				return new Vector3(-1,-1,-1);
			}
			else
			{
				float ua = uaRaw / rawDenom;
				float ub = ubRaw / rawDenom;
				// Both parameters must lie in [0,1] for the crossing to be on both segments rather
				// than on their extensions.
				if (ua >= 0 && ua <= 1 && ub >= 0 && ub <= 1)
				{
					float x = point1.X + (ua * dx21);
					float y = point1.Y + (ua * dy21);
					return new Vector3(x, y, point3.Z);
				}
				else
				{
					// (-2,-2,-2) signals lines that cross outside the segments.
					return new Vector3(-2,-2,-2);
				}
			}
		}

		/// <summary>
		/// Reads one direction from the d-pad or arrow keys, in order down, up, left, right, then
		/// one from the left stick. Each can set `nextLocation` through the direction searches, and
		/// a found location becomes the selection with a centering flight. This runs in the
		/// zoomed-out view too; the flight is then made once zoom is released.
		/// </summary>
		private void CheckForNewMapLocation(GameTime gameTime)
		{
			// Starting value only; the direction searches overwrite it with grid distances.
			float distance = 999999;
			MapLocation nextLocation = null;
			#region Check For D-Pad/Keyboard movement
			if (inputHelper.CheckGamePadButtonState(Buttons.DPadDown, ButtonState.Pressed) || inputHelper.CheckKeyboardState(Keys.Down, KeyState.Down))
			{
				CheckDownForNewMapLocation(ref distance, ref nextLocation);
			}
			else if (inputHelper.CheckGamePadButtonState(Buttons.DPadUp, ButtonState.Pressed) || inputHelper.CheckKeyboardState(Keys.Up, KeyState.Down))
			{
				CheckUpForNewMapLocation(ref distance, ref nextLocation);
			}
			else if (inputHelper.CheckGamePadButtonState(Buttons.DPadLeft, ButtonState.Pressed) || inputHelper.CheckKeyboardState(Keys.Left, KeyState.Down))
			{
				CheckLeftForNewMapLocation(ref distance, ref nextLocation);
			}
			else if (inputHelper.CheckGamePadButtonState(Buttons.DPadRight, ButtonState.Pressed) || inputHelper.CheckKeyboardState(Keys.Right, KeyState.Down))
			{
				CheckRightForNewMapLocation(ref distance, ref nextLocation);
			}
			#endregion
			#region Check Thumb Stick
			// Stick deflection above 0.2 in length counts as a push.
			if (inputHelper.CurrentPlayerState.ThumbSticks.Left.LengthSquared() > thumbstickDeadZone)
			{
				if (stickCentered)
				{
					float angle = Helpers.GetAngle(Vector2.Zero, inputHelper.CurrentPlayerState.ThumbSticks.Left);
					// Snaps the angle to one of four quarter-turns: an angle of 2.0 rad gives
					// round(1.27)=1, then (1+4)%4=1, which is π/2 (up). An angle of -1.7 rad gives
					// -1, then 3, which falls to the down branch. Adding 4 before the modulo keeps
					// negative sector indices positive.
					int converted = ((int)Math.Round(angle / radiansPerSector) + numSectors) % numSectors;
					angle = converted * radiansPerSector;

					// Exact float comparisons hold because each snapped angle is an integer
					// multiple of π/2 computed the same way.
					if (angle == 0)
					{
						CheckRightForNewMapLocation(ref distance, ref nextLocation);
					}
					else if (angle == MathHelper.Pi)
					{
						CheckLeftForNewMapLocation(ref distance, ref nextLocation);
					}
					else if (angle == MathHelper.Pi / 2)
					{
						CheckUpForNewMapLocation(ref distance, ref nextLocation);
					}
					else
					{
						CheckDownForNewMapLocation(ref distance, ref nextLocation);
					}
					// Blocks repeats until the stick re-enters the dead zone.
					stickCentered = false;
				}
			}
			else
			{
				stickCentered = true;
			}
			#endregion

			bool center = true;
			if (nextLocation != null)
				SetNewLocation(nextLocation, center);
		}

		/// <summary>
		/// Tries the cell right of the selected one first and takes it if its button is enabled.
		/// Otherwise it searches every column to the right within rows Y-4 to Y+3 and keeps the
		/// nearest enabled cell by grid distance; on a tie the earlier cell in scan order is kept.
		/// A result also updates `selectedCityCoords`.
		/// </summary>
		private void CheckRightForNewMapLocation(ref float distance, ref MapLocation newLocation)
		{
			MapLocation tempLocation = null;
			#region First test directly to the right
			Point nextPoint = new Point();
			// At the right edge the clamp makes this the current cell, so the current city can be
			// chosen again.
			nextPoint = GetValidCityLocation(selectedCityCoords.X + 1, selectedCityCoords.Y, false);
			// `Single` requires the resolved cell's name to match exactly one location, or it
			// throws.
			tempLocation = kingdomMap.MapLocations.Single(p => p.LocationName == stateMachine.KingdomMapDomain[nextPoint.X][nextPoint.Y]);
			if (tempLocation.LocationButton.Enabled)
			{
				selectedCityCoords = nextPoint;
				newLocation = tempLocation;
			}
			#endregion
			#region Find closest right city
			// The wider search runs only when the direct test found nothing, including nothing
			// from an earlier direction this frame.
			if (newLocation == null && selectedCityCoords.X + 1 < StateMachine.MapDomainWidth)
			{ // test to the right of the selected node if we don't have a match
				Point closestCity = new Point(-1, -1);
				float closestDistance = float.MaxValue;
				for (int x = selectedCityCoords.X + 1; x < StateMachine.MapDomainWidth; ++x)
				{
					// Rows outside the domain are clamped by `GetValidCityLocation`, so edge rows
					// may be tested more than once.
					for (int y = selectedCityCoords.Y - 4; y < selectedCityCoords.Y + 4; ++y)
					{
						Point currentPoint = new Point();
						currentPoint = GetValidCityLocation(x, y, false);

						if (kingdomMap.MapLocations.Single(p => p.LocationName == stateMachine.KingdomMapDomain[currentPoint.X][currentPoint.Y]).LocationButton.Enabled)
						{
							distance = Vector2.Distance(new Vector2(selectedCityCoords.X, selectedCityCoords.Y), new Vector2(currentPoint.X, currentPoint.Y));
							if (distance < closestDistance)
							{
								closestDistance = distance;
								closestCity = currentPoint;
							}
						}
					}
				}
				// (-1,-1) remains only when no enabled cell was found, and the selection is then
				// unchanged.
				if (closestCity.X != -1)
				{
					newLocation = kingdomMap.MapLocations.Single(p => p.LocationName == stateMachine.KingdomMapDomain[closestCity.X][closestCity.Y]);
					selectedCityCoords = closestCity;
				}
			}
			#endregion
		}
		/// <summary>
		/// Mirror of the right search: steps to x-1 with the flip set, then scans columns leftward
		/// to 0 within rows Y-4 to Y+3.
		/// </summary>
		private void CheckLeftForNewMapLocation(ref float distance, ref MapLocation newLocation)
		{
			MapLocation tempLocation = null;
			#region First test directly to the left
			Point nextPoint = new Point();
			nextPoint = GetValidCityLocation(selectedCityCoords.X - 1, selectedCityCoords.Y, true);
			tempLocation = kingdomMap.MapLocations.Single(p => p.LocationName == stateMachine.KingdomMapDomain[nextPoint.X][nextPoint.Y]);
			if (tempLocation.LocationButton.Enabled)
			{
				selectedCityCoords = nextPoint;
				newLocation = tempLocation;
			}
			#endregion
			#region Find closest left city
			// Skipped in column 0, where nothing lies further left.
			if (newLocation == null && selectedCityCoords.X - 1 >= 0)
			{ // test to the left of the selected node if we don't have a match
				Point closestCity = new Point(-1, -1);
				float closestDistance = float.MaxValue;
				for (int x = selectedCityCoords.X - 1; x >= 0; --x)
				{
					for (int y = selectedCityCoords.Y - 4; y < selectedCityCoords.Y + 4; ++y)
					{
						Point currentPoint = new Point();
						currentPoint = GetValidCityLocation(x, y, true);

						if (kingdomMap.MapLocations.Single(p => p.LocationName == stateMachine.KingdomMapDomain[currentPoint.X][currentPoint.Y]).LocationButton.Enabled)
						{
							distance = Vector2.Distance(new Vector2(selectedCityCoords.X, selectedCityCoords.Y), new Vector2(currentPoint.X, currentPoint.Y));
							if (distance < closestDistance)
							{
								closestDistance = distance;
								closestCity = currentPoint;
							}
						}
					}
				}

				if (closestCity.X != -1)
				{
					newLocation = kingdomMap.MapLocations.Single(p => p.LocationName == stateMachine.KingdomMapDomain[closestCity.X][closestCity.Y]);
					selectedCityCoords = closestCity;
				}
			}
			#endregion
		}
		/// <summary>
		/// Vertical version of the search: tests the cell above, then scans rows upward within
		/// columns X-3 to X+2, a six-column window.
		/// </summary>
		private void CheckUpForNewMapLocation(ref float distance, ref MapLocation newLocation)
		{
			MapLocation tempLocation = null;
			#region First test directly above
			Point nextPoint = new Point();
			nextPoint = GetValidCityLocation(selectedCityCoords.X, selectedCityCoords.Y - 1, false);
			tempLocation = kingdomMap.MapLocations.Single(p => p.LocationName == stateMachine.KingdomMapDomain[nextPoint.X][nextPoint.Y]);
			if (tempLocation.LocationButton.Enabled)
			{
				selectedCityCoords = nextPoint;
				newLocation = tempLocation;
			}
			#endregion
			#region Find closest up city
			if (newLocation == null && selectedCityCoords.Y - 1 >= 0)
			{ // test above the selected node if we don't have a match
				Point closestCity = new Point(-1, -1);
				float closestDistance = float.MaxValue;
				for (int y = selectedCityCoords.Y - 1; y >= 0; --y)
				{
					// Columns run from X-3 up to but not including X+3.
					for (int x = selectedCityCoords.X - 3; x < selectedCityCoords.X + 3; ++x)
					{
						Point currentPoint = new Point();
						currentPoint = GetValidCityLocation(x, y, false);

						if (kingdomMap.MapLocations.Single(p => p.LocationName == stateMachine.KingdomMapDomain[currentPoint.X][currentPoint.Y]).LocationButton.Enabled)
						{
							distance = Vector2.Distance(new Vector2(selectedCityCoords.X, selectedCityCoords.Y), new Vector2(currentPoint.X, currentPoint.Y));
							if (distance < closestDistance)
							{

								closestDistance = distance;
								closestCity = currentPoint;
							}
						}
					}
				}

				if (closestCity.X != -1)
				{
					newLocation = kingdomMap.MapLocations.Single(p => p.LocationName == stateMachine.KingdomMapDomain[closestCity.X][closestCity.Y]);
					selectedCityCoords = closestCity;
				}
			}
			#endregion
		}
		/// <summary>
		/// Tests the cell below with the flip set, then scans rows downward to the domain height
		/// within columns X-3 to X+2.
		/// </summary>
		private void CheckDownForNewMapLocation(ref float distance, ref MapLocation newLocation)
		{
			MapLocation tempLocation = null;
			#region First test directly below
			Point nextPoint = new Point();
			// The flip makes a "U" cell resolve one row down rather than up.
			nextPoint = GetValidCityLocation(selectedCityCoords.X, selectedCityCoords.Y + 1, true);
			tempLocation = kingdomMap.MapLocations.Single(p => p.LocationName == stateMachine.KingdomMapDomain[nextPoint.X][nextPoint.Y]);
			if (tempLocation.LocationButton.Enabled)
			{
				selectedCityCoords = nextPoint;
				newLocation = tempLocation;
			}
			#endregion
			#region Find closest down city
			if (newLocation == null && selectedCityCoords.Y + 1 < StateMachine.MapDomainHeight)
			{ // test below the selected node if we don't have a match
				Point closestCity = new Point(-1, -1);
				float closestDistance = float.MaxValue;
				for (int y = selectedCityCoords.Y + 1; y < StateMachine.MapDomainHeight; ++y)
				{
					for (int x = selectedCityCoords.X - 3; x < selectedCityCoords.X + 3; ++x)
					{
						Point currentPoint = new Point();
						currentPoint = GetValidCityLocation(x, y, true);

						if (kingdomMap.MapLocations.Single(p => p.LocationName == stateMachine.KingdomMapDomain[currentPoint.X][currentPoint.Y]).LocationButton.Enabled)
						{
							distance = Vector2.Distance(new Vector2(selectedCityCoords.X, selectedCityCoords.Y), new Vector2(currentPoint.X, currentPoint.Y));
							if (distance < closestDistance)
							{
								closestDistance = distance;
								closestCity = currentPoint;
							}
						}
					}
				}
				if (closestCity.X != -1)
				{
					newLocation = kingdomMap.MapLocations.Single(p => p.LocationName == stateMachine.KingdomMapDomain[closestCity.X][closestCity.Y]);
					selectedCityCoords = closestCity;
				}
			}
			#endregion
		}
		/// <summary>
		/// Picks from the list the location closest to the selected button, updating `distance` and
		/// `newLocation` only when a candidate is strictly closer than the value passed in.
		/// </summary>
		private void SelectClosestLocation(ref float distance, ref MapLocation newLocation, List<MapLocation> closestLocation)
		{
			float dist;
			foreach (MapLocation location in closestLocation)
			{
				dist = Vector3.Distance(selectedLocation.LocationButtonPosition, location.LocationButtonPosition);
				if (dist < distance)
				{
					distance = dist;
					newLocation = location;
				}
			}
		}
		/// <summary>
		/// Linear nearest-point search; returns null for an empty list, and on equal distances the
		/// earlier location wins.
		/// </summary>
		private MapLocation SelectClosestLocation(Vector3 point, List<MapLocation> locations)
		{
			float bestDistance = float.MaxValue;
			MapLocation theChosenOne = null;
			float currentDistance;
			foreach (MapLocation location in locations)
			{
				currentDistance = Vector3.Distance(point, location.LocationButtonPosition);
				if (currentDistance < bestDistance)
				{
					bestDistance = currentDistance;
					theChosenOne = location;
				}
			}
			return theChosenOne;
		}
		/// <summary>
		/// Adds `nextLocation` to the list when the two segments cross and the crossing lies within
		/// `LocationDistanceThreshold` of that location's button.
		/// </summary>
		private void CheckIntersection(List<MapLocation> closestLocation, ref Vector3 startingPoint, ref Vector3 endingPoint, MapLocation nextLocation, ref Vector3 locationStartingPoint, ref Vector3 locationEndingPoint)
		{
			Vector3 intersectionPoint = FindIntersect(startingPoint, endingPoint, locationStartingPoint, locationEndingPoint);
			// Both no-intersection results have X below -1, and this test rejects any result with
			// X of -1 or less.
			if (intersectionPoint.X > -1)
			{
				float distanceFromLocation = Vector3.Distance(intersectionPoint, nextLocation.LocationButtonPosition);
				if (distanceFromLocation < LocationDistanceThreshold)
					closestLocation.Add(nextLocation);
			}
		}
		/// <summary>
		/// While the left trigger or Space is held, each update rebuilds the fit-to-screen matrix
		/// and pins the map at the origin. On release the matrix returns to identity and, if the
		/// map had been zoomed out, a flight back to the selected city starts.
		/// </summary>
		private void UpdateMapScale()
		{
			if (inputHelper.CheckButton(Buttons.LeftTrigger, ButtonState.Pressed) || inputHelper.CheckKey(Keys.Space, KeyState.Down))
			{
				mapScaled = true;

				// Scale that fits the map background's destination rectangle horizontally into the
				// viewport while keeping its aspect ratio.
				Vector3 scale = new Vector3(Helpers.GetScaleMaintainAspect(kingdomMap.MapBackground.DestinationRect, viewportRect, MajorDirection.Horizontal), 1);
				// Shifts the scaled map right by (width-height)/2, which is 280 for a 1280×720
				// viewport.
				scaleMatrix = Matrix.Identity * Matrix.CreateScale(scale) * Matrix.CreateTranslation((viewportRect.Width - viewportRect.Height) / 2, 0, 0);

				// Z is kept at 1, matching the depth used for flight targets.
				kingdomMap.Position = new Vector3(0, 0, 1);
				UpdateInfoPanel();
			}
			else
			{
				scaleMatrix = Matrix.Identity * Matrix.CreateScale(1) * Matrix.CreateTranslation(Vector3.Zero);
				// Starts from the origin, so the flight back uses the fast speed.
				if (mapScaled)
					CenterMapOnLocation(selectedLocation);
				mapScaled = false;
			}
		}
		/// <summary>
		/// Per-frame order: background music check, status refresh if dirty, then either map input
		/// or the conversation. Map input runs pan, flight, selection, zoom, the Pause and Upgrade
		/// scene switches, and child updates, in that order.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			// Restarts the "Nobility" background track whenever a different one is playing.
			if (GetService<AudioManager>().Background.Name != "Nobility")
			{
				GetService<AudioManager>().StartBackground(@"Content\Backgrounds.xsb", "Nobility");
				isStarting = false;
			}
			// Status is rebuilt once per dirty flag, which may create `player` before the branch
			// below.
			if (kingdomMap != null && mapDataDirty)
			{
				UpdateMapStatus(kingdomMap);
				mapDataDirty = false;
			}
			if (player == null)
			{
				#region Move the map based on controller state
				if (!mapScaled)
				{
					MoveMap(gameTime);
					// The flight runs after panning and sets the position from the path, so any
					// stick offset applied this frame is overwritten.
					if (isFlying)
						UpdateFlyTime(gameTime);
				}
				#endregion
				CheckForNewMapLocation(gameTime);
				UpdateMapScale();
				if (inputHelper.CheckKeyboardState(Keys.Escape, KeyState.Down))
				{
					stateMachine.CurrentScene = StateMachine.Scenes.Pause;
				}
				if (inputHelper.CheckGamePadButtonState(Buttons.X, ButtonState.Pressed) || inputHelper.CheckKeyboardState(Keys.X, KeyState.Down))
				{
					stateMachine.CurrentScene = StateMachine.Scenes.Upgrade;
				}
				base.Update(gameTime);
				// Re-enables cancel every frame no conversation is running, which restores it
				// after a conversation start that found nothing.
				stateMachine.CancelEnabled = true;
			}
			else
			{
				// Hiding the panel every frame keeps it hidden behind the conversation even after
				// `UpdateMapStatus` shows it again.
				infoPanel.Visible = false;
				player.Update(gameTime);
			}
		}
	}
}
