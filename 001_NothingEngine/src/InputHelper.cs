using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Linq;

namespace NothingEngine
{
		/// <summary>
		/// Keeps the current and previous frame's keyboard, mouse and four game pads. Single-frame
		/// checks compare the two, so Update must run once per frame before any check.
		/// </summary>
		public class InputHelper
		{
				const float mouseDragDeadZone = 8f;
				KeyboardState oldKeyboardState;
				KeyboardState keyboardState;
				PlayerIndex? currentPlayer = null;
				public MouseState mouseState;
				public MouseState oldMouseState;
				public bool InTypingMode = false;
				Dictionary <PlayerIndex, SignedInGamer> gamers = new Dictionary <PlayerIndex, SignedInGamer> ();
				bool gamerSignInAsked = false;
				bool showingSignIn = false;
				GamePadData oldGamePads = new GamePadData ();
				GamePadData gamePads = new GamePadData ();
				public Dictionary <string, string> KeyConvert;
				bool wasDrag = false;
				public bool UsingController = true;

				/// <summary>
				/// Each given state seeds the matching field. The mouse pair is taken only when
				/// both mouse states are given; otherwise both stay at their defaults. The first
				/// Update shifts these seeds into the old states.
				/// </summary>
				public InputHelper (KeyboardState? keyboardState, MouseState? mouseState, KeyboardState? oldKeyboardState, MouseState? oldMouseState, string cursorAsset)
				{
		
						if (oldKeyboardState != null)
						{
								this.oldKeyboardState = oldKeyboardState.Value;
						}
						if (keyboardState != null)
						{
								this.keyboardState = keyboardState.Value;
						}
						if (mouseState != null && oldMouseState != null)
						{
								this.mouseState = mouseState.Value;
								this.oldMouseState = oldMouseState.Value;
						}
			
						Component.AddService <InputHelper> (this);
						
						// Setting gamers to null so if you set currentPlayer it will ask for signin
						gamers = new Dictionary<PlayerIndex, SignedInGamer> ();
						// The getters CurrentPlayer and CurrentGamer index this dictionary
						// directly. A dictionary later set through CurrentGamers must hold all
						// four players, or those lookups throw KeyNotFoundException.
						gamers.Add (PlayerIndex.One, null);
						gamers.Add (PlayerIndex.Two, null);
						gamers.Add (PlayerIndex.Three, null);
						gamers.Add (PlayerIndex.Four, null);

						initKeys ();
						SetupAltCursotMap ();
				}

				/// <summary>
				/// Keys are Keys.ToString() names. An "S" prefix holds the shifted character. Type
				/// ignores keys missing from this map. With shift and no "S" entry it upper-cases
				/// the plain value: shift+A gives "A", shift+D1 gives "!", and shift+NumPad1 stays
				/// "1".
				/// </summary>
				void initKeys ()
				{
			
						KeyConvert = new Dictionary<string, string> ();
						KeyConvert.Add ("D1", "1");
						KeyConvert.Add ("D2", "2");
						KeyConvert.Add ("D3", "3");
						KeyConvert.Add ("D4", "4");
						KeyConvert.Add ("D5", "5");
						KeyConvert.Add ("D6", "6");
						KeyConvert.Add ("D7", "7");
						KeyConvert.Add ("D8", "8");
						KeyConvert.Add ("D9", "9");
						KeyConvert.Add ("D0", "0");
			
						KeyConvert.Add ("SD1", "!");
						KeyConvert.Add ("SD2", "@");
						KeyConvert.Add ("SD3", "#");
						KeyConvert.Add ("SD4", "$");
						KeyConvert.Add ("SD5", "%");
						KeyConvert.Add ("SD6", "^");
						KeyConvert.Add ("SD7", "&");
						KeyConvert.Add ("SD8", "*");
						KeyConvert.Add ("SD9", "(");
						KeyConvert.Add ("SD0", ")");
			
						KeyConvert.Add ("NumPad1", "1");
						KeyConvert.Add ("NumPad2", "2");
						KeyConvert.Add ("NumPad3", "3");
						KeyConvert.Add ("NumPad4", "4");
						KeyConvert.Add ("NumPad5", "5");
						KeyConvert.Add ("NumPad6", "6");
						KeyConvert.Add ("NumPad7", "7");
						KeyConvert.Add ("NumPad8", "8");
						KeyConvert.Add ("NumPad9", "9");
						KeyConvert.Add ("NumPad0", "0");
			
						KeyConvert.Add ("Space", " ");
						KeyConvert.Add ("A", "a");
						KeyConvert.Add ("B", "b");
						KeyConvert.Add ("C", "c");
						KeyConvert.Add ("D", "d");
						KeyConvert.Add ("E", "e");
						KeyConvert.Add ("F", "f");
						KeyConvert.Add ("G", "g");
						KeyConvert.Add ("H", "h");
						KeyConvert.Add ("I", "i");
						KeyConvert.Add ("J", "j");
						KeyConvert.Add ("K", "k");
						KeyConvert.Add ("L", "l");
						KeyConvert.Add ("M", "m");
						KeyConvert.Add ("N", "n");
						KeyConvert.Add ("O", "o");
						KeyConvert.Add ("P", "p");
						KeyConvert.Add ("Q", "q");
						KeyConvert.Add ("R", "r");
						KeyConvert.Add ("S", "s");
						KeyConvert.Add ("T", "t");
						KeyConvert.Add ("U", "u");
						KeyConvert.Add ("V", "v");
						KeyConvert.Add ("W", "w");
						KeyConvert.Add ("X", "x");
						KeyConvert.Add ("Y", "y");
						KeyConvert.Add ("Z", "z");
						// Back maps to an empty string only so it passes Type's lookup. Type
						// deletes a character for it instead of appending.
						KeyConvert.Add ("Back", "");
						KeyConvert.Add ("OemPeriod", ".");
			
						KeyConvert.Add ("OemPlus", "=");
						KeyConvert.Add ("SOemPlus", "+");
			
						KeyConvert.Add ("OemOpenBrackets", "[");
						KeyConvert.Add ("OemCloseBrackets", "]");
			
						KeyConvert.Add ("OemQuotes", "'");
						KeyConvert.Add ("SOemQuotes", "\"");
						KeyConvert.Add ("OemMinus", "-");
						KeyConvert.Add ("SOemMinus", "_");
						KeyConvert.Add ("OemSemicolon", ";");
						KeyConvert.Add ("OemComma", ",");
						KeyConvert.Add ("OemPipe", "\\");
				}

				// The Current Player
				public PlayerIndex? CurrentPlayer {
						get {
								return currentPlayer;
						}
						// showingSignIn is cleared on every set. The sign-in guide opens at most
						// once until null is assigned. It opens only if that player's gamer is
						// null and the guide is not already visible. ShowSignIn asks for one pane
						// and does not require online profiles.
						set {
								showingSignIn = false;
								if (value != null) {
										currentPlayer = value;
										if (gamers [value.Value] == null && !Guide.IsVisible && !gamerSignInAsked) {
												gamerSignInAsked = true;
												showingSignIn = true;
												Guide.ShowSignIn (1, false);
										}
								} else {
										// Assigning null resets the sign-in flags, so the next
										// player assignment may open the guide again.
										gamerSignInAsked = false;
										showingSignIn = false;
								}
						}
				}

				public Dictionary<PlayerIndex, SignedInGamer> CurrentGamers {
						get {
								return gamers;
						}
						set {
								gamers = value;
						}
				}

				/// <summary>
				/// Null when no player is set. Otherwise it returns the stored entry, which stays
				/// null until something fills it.
				/// </summary>
				public SignedInGamer CurrentGamer {
						get {
								if (currentPlayer.HasValue) {
										return gamers [currentPlayer.Value];
								}
								return null;
						}
				}

				public bool WasDrag {
						get {
								return wasDrag;
						}
				}

				/// <summary>
				/// Old states are copied before new ones are read. Calling Update twice in one
				/// frame makes old equal new, and every single-frame check then returns false.
				/// </summary>
				public void Update (GameTime gameTime)
				{
						if (gamePads != null) {
								oldGamePads [PlayerIndex.One] = gamePads [PlayerIndex.One];
								oldGamePads [PlayerIndex.Two] = gamePads [PlayerIndex.Two];
								oldGamePads [PlayerIndex.Three] = gamePads [PlayerIndex.Three];
								oldGamePads [PlayerIndex.Four] = gamePads [PlayerIndex.Four];

								gamePads [PlayerIndex.One] = GamePad.GetState (PlayerIndex.One);
								gamePads [PlayerIndex.Two] = GamePad.GetState (PlayerIndex.Two);
								gamePads [PlayerIndex.Three] = GamePad.GetState (PlayerIndex.Three);
								gamePads [PlayerIndex.Four] = GamePad.GetState (PlayerIndex.Four);
						}
                
						oldKeyboardState = keyboardState;
						keyboardState = Keyboard.GetState ();

						oldMouseState = mouseState;
						mouseState = Mouse.GetState ();
				}

				// Functions for input
		
				/// <summary>
				/// Checks the button state for the current player
				/// </summary>
				/// <param name="button">Button.</param>
				/// <param name="theState">The State.</param>
				public bool CheckButton (Buttons button, ButtonState theState)
				{
						// Level check, not an edge check. In typing mode, or with no current
						// player, both Pressed and Released return false.
						if (!InTypingMode && currentPlayer.HasValue) {
								switch (theState) {
								case ButtonState.Pressed:
										{
										
												GamePadState state = gamePads [currentPlayer.Value];
												return state.IsButtonDown (button);
										}
								case ButtonState.Released:
										return gamePads [currentPlayer.Value].IsButtonUp (button);
								}
						}
						return false;
				}

				/// <summary>
				/// Checks the button state for a specific player
				/// </summary>
				/// <param name="player">Player.</param>
				/// <param name="button">Button.</param>
				/// <param name="theState">The State.</param>
				public bool CheckButton (PlayerIndex player, Buttons button, ButtonState theState)
				{
						// Uses only the given player and works with no current player set.
						if (!InTypingMode) {
								switch (theState) {
								case ButtonState.Pressed:
										{
										
												GamePadState state = gamePads [player];
												return state.IsButtonDown (button);
										}
								case ButtonState.Released:
										return gamePads [player].IsButtonUp (button);
								}
						}
						return false;
				}

				/// <summary>
				/// Checks the current key on the keyboard
				/// </summary>
				/// <param name="key">Key.</param>
				/// <param name="theState">The State.</param>
				public bool CheckKey (Keys key, KeyState theState)
				{
						// Level check. Unlike CheckKeyboardState it ignores the alternate cursor
						// map, so Keys.Left does not also match Keys.A here.
						if (!InTypingMode) {
								switch (theState) {
								case KeyState.Down:
										return keyboardState.IsKeyDown (key);
								case KeyState.Up:
										return keyboardState.IsKeyUp (key);
								}
						}
						return false;
				}

				/// <summary>
				/// Checks if any of open of the buttons in the array are in the button state for current player regardless of which button. 
				/// </summary>
				/// <param name="buttons">The array of buttons to check</param>
				/// <param name="theState">The State the buttons are suppose to be in</param>
				public bool CheckMultipleButtonStates (Buttons[] buttons, ButtonState theState)
				{
						// Buttons are tested in array order and the first match wins. An empty
						// array returns false.
						foreach (Buttons button in buttons) {
								if (CheckGamePadButtonState (button, theState)) {
										return true;
								}
						}
						return false;
				}

				/// <summary>
				/// Checks if any of open of the buttons in the array are in the button state for any player regardless of which button. 
				/// </summary>
				/// <param name="buttons">The array of buttons to check</param>
				/// <param name="theState">The State the buttons are suppose to be in</param>
				public bool AllPlayerCheckMultipleButtonStates (Buttons[] buttons, ButtonState theState)
				{
						foreach (Buttons button in buttons) {
								if (AllPlayerCheckGamePadButtonState (button, theState)) {
										return true;
								}
						}
						return false;
				}

				/// <summary>
				/// Checks if any of open of the buttons in the array are in the button state for current player regardless of which button. 
				/// Returns the button that was in the proper state.
				/// </summary>
				/// <param name="buttons">The array of buttons to check</param>
				/// <param name="theState">The State the buttons are suppose to be in</param>
				/// <param name="pressedButton">The button that was in the proper state</param>
				public bool CheckMultipleButtonStates (Buttons[] buttons, ButtonState theState, out Buttons pressedButton)
				{
						foreach (Buttons button in buttons) {
								if (CheckGamePadButtonState (button, theState)) {
										pressedButton = button;
										return true;
								}
						}
						// The out value means nothing when the method returns false. Callers must
						// test the return value first.
						pressedButton = default (Buttons);
						return false;
				}

				/// <summary>
				/// Checks if any of open of the buttons in the array are in the button state for any player regardless of which button. 
				/// Returns the button that was in the proper state.
				/// </summary>
				/// <param name="buttons">The array of buttons to check</param>
				/// <param name="theState">The State the buttons are suppose to be in</param>
				/// <param name="pressedButton">The button that was in the proper state</param>
				public bool AllPlayerCheckMultipleButtonStates (Buttons[] buttons, ButtonState theState, out Buttons pressedButton)
				{
						foreach (Buttons button in buttons) {
								if (AllPlayerCheckGamePadButtonState (button, theState)) {
										pressedButton = button;
										return true;
								}
						}
						pressedButton = default (Buttons);
						return false;
				}
		
				/// <summary>
				/// Checks if any of open of the keys in the array are in the key state for current player regardless of which key. 
				/// Returns the key that was in the proper state.
				/// </summary>
				/// <param name="buttons">The array of Keys to check</param>
				/// <param name="theState">The State the keys are suppose to be in</param>
				/// <param name="pressedKey">The key that was in the proper state</param>
				public bool CheckMultipleKeyStates (Keys[] keys, KeyState theState, out Keys pressedKey)
				{
						foreach (Keys key in keys) {
								if (CheckKeyboardState (key, theState)) {
										pressedKey = key;
										return true;
								}
						}
						// Keys.None is returned as the key when nothing matches.
						pressedKey = Keys.None;
						return false;
				}

				/// <summary>
				/// Checks if any of open of the Keys in the array are in the button state for current player regardless of Keys. 
				/// </summary>
				/// <param name="buttons">The array of Keys to check</param>
				/// <param name="theState">The State the buttons are suppose to be in</param>
				public bool CheckMultipleKeyStates (Keys[] keys, KeyState theState)
				{
						foreach (Keys key in keys) {
								if (CheckKeyboardState (key, theState)) {
										return true;
								}
						}
						return false;
				}

				/// <summary>
				/// Checks the button state for the current player for a specific button (Current player is based on who started the game).
				/// This only works if the button is in the proper state for only a single frame
				/// </summary>
				/// <param name="button">Button.</param>
				/// <param name="theState">The State.</param>
				public bool CheckGamePadButtonState (Buttons button, ButtonState theState)
				{
						// True only on the frame the state changes. A button held down reports
						// Pressed once, then false on later frames.
						if (!InTypingMode && currentPlayer.HasValue && oldGamePads != null && gamePads != null) {
								switch (theState) {
								case ButtonState.Pressed:
										{
												GamePadState oldState = oldGamePads [currentPlayer.Value];
												if (oldState.IsButtonUp (button)) {
														GamePadState state = gamePads [currentPlayer.Value];
														return state.IsButtonDown (button);
												} else {
														return false;
												}
										}
								case ButtonState.Released:
										{
									
												GamePadState oldState = oldGamePads [currentPlayer.Value];
												if (oldState.IsButtonDown (button)) {
														return gamePads [currentPlayer.Value].IsButtonUp (button);
												} else {
														return false;
												}
										}
								}
						}
						return false;
				}

				/// <summary>
				/// Checks the button state for a specific player for a specific button.
				/// This only works if the button is in the proper state for only a single frame
				/// </summary>
				/// <param name="button">Button.</param>
				/// <param name="theState">The State.</param>
				public bool CheckGamePadButtonState (PlayerIndex currentPlayer, Buttons button, ButtonState theState)
				{
						// The currentPlayer parameter hides the field. This overload reads only
						// the given pad and needs no current player.
						if (!InTypingMode && oldGamePads != null && gamePads != null) {
								switch (theState) {
								case ButtonState.Pressed:
										{
												GamePadState oldState = oldGamePads [currentPlayer];
												if (oldState.IsButtonUp (button)) {
														GamePadState state = gamePads [currentPlayer];
														return state.IsButtonDown (button);
												} else {
														return false;
												}
										}
								case ButtonState.Released:
										{
									
												GamePadState oldState = oldGamePads [currentPlayer];
												if (oldState.IsButtonDown (button)) {
														return gamePads [currentPlayer].IsButtonUp (button);
												} else {
														return false;
												}
										}
								}
						}
						return false;
				}

				/// <summary>
				/// Sets the player to the player that pressed the button. Called while on the menu mode.
				/// </summary>
				/// <param name="button">Button to check.</param>
				/// <param name="theState">The State the button is suppose to be in</param>
				public bool SetPlayer (Buttons button, ButtonState theState)
				{
						// Pads are tested from One to Four. If several players press on the same
						// frame, the lowest index becomes the current player.
						if (CheckGamePadButtonState (PlayerIndex.One, button, theState)) {
								UsingController = true;
								CurrentPlayer = PlayerIndex.One;
								// The CurrentPlayer setter may have just set showingSignIn.
								// SetPlayer clears it again, so the flag is false whenever this
								// returns true.
								if (showingSignIn) {
										showingSignIn = false;
								}
								return true;
						} else if (CheckGamePadButtonState (PlayerIndex.Two, button, theState)) {
								UsingController = true;
								CurrentPlayer = PlayerIndex.Two;
								if (showingSignIn) {
										showingSignIn = false;
								}
								return true;
						} else if (CheckGamePadButtonState (PlayerIndex.Three, button, theState)) {
								UsingController = true;
								CurrentPlayer = PlayerIndex.Three;
								if (showingSignIn) {
										showingSignIn = false;
								}
								return true;
						} else if (CheckGamePadButtonState (PlayerIndex.Four, button, theState)) {
								UsingController = true;
								CurrentPlayer = PlayerIndex.Four;
								if (showingSignIn) {
										showingSignIn = false;
								}
								return true;
						}
						return false;
				}

				/// <summary>
				/// On a single frame, checks the button state for all players (does not set the player).
				/// </summary>
				/// <param name="button">Button to check.</param>
				/// <param name="theState">The State the button is suppose to be in</param>
				public bool AllPlayerCheckGamePadButtonState (Buttons button, ButtonState theState)
				{
						// Same order as SetPlayer, but the current player is left unchanged.
						if (CheckGamePadButtonState (PlayerIndex.One, button, theState)) {
								return true;
						} else if (CheckGamePadButtonState (PlayerIndex.Two, button, theState)) {
								return true;
						} else if (CheckGamePadButtonState (PlayerIndex.Three, button, theState)) {
								return true;
						} else if (CheckGamePadButtonState (PlayerIndex.Four, button, theState)) {
								return true;
						}
						return false;
				}

				Dictionary<Keys, Keys> altCursorMap;

				/// <summary>
				/// The map is one-way. Asking for an arrow key also accepts its W/A/S/D key, but
				/// asking for Keys.W does not accept Keys.Up.
				/// </summary>
				void SetupAltCursotMap ()
				{
						
						altCursorMap = new Dictionary<Keys, Keys> ();
						
						altCursorMap.Add (Keys.Left, Keys.A);
						altCursorMap.Add (Keys.Up, Keys.W);
						altCursorMap.Add (Keys.Down, Keys.S);
						altCursorMap.Add (Keys.Right, Keys.D);
			
				}

				/// <summary>
				/// Checks the keyboard state for a specific key.  This only works if the button is in the proper state for only a single frame.
				/// </summary>
				/// <param name="key">Key to check.</param>
				/// <param name="state">The State the key is suppose to be in</param>
				public bool CheckKeyboardState (Keys key, KeyState state)
				{
						if (!InTypingMode) {
								switch (state) {
								case KeyState.Down:
										{
												// The arrow key and its letter are tested
												// separately. Pressing W while Up is already held
												// still reports Up as newly down.
												if (!altCursorMap.Keys.Contains (key)) {
							
														return
														(oldKeyboardState.IsKeyUp (key) && keyboardState.IsKeyDown (key));
												} else {
														return
														(oldKeyboardState.IsKeyUp (key) && keyboardState.IsKeyDown (key))
							
												|| (oldKeyboardState.IsKeyUp (altCursorMap [key]) 
														&& keyboardState.IsKeyDown (altCursorMap [key]));
												}
										}
								case KeyState.Up:
										if (!altCursorMap.Keys.Contains (key)) {
												return
						
												(oldKeyboardState.IsKeyDown (key) && keyboardState.IsKeyUp (key));
										} else {
												return
												(oldKeyboardState.IsKeyDown (key) && keyboardState.IsKeyUp (key))
						
										|| (oldKeyboardState.IsKeyDown (altCursorMap [key]) 
												&& keyboardState.IsKeyUp (altCursorMap [key]));
										}
								}
						}
						return false;
				}

				/// <summary>
				/// Checks the keyboard state for a specific key.  This only works if the button is in the proper state for only a single frame.
				/// This one can also ignore if it is in typing mode or not
				/// </summary>
				/// <param name="key">Key to check.</param>
				/// <param name="state">The State the key is suppose to be in</param>
				public bool CheckKeyboardState (Keys key, KeyState state, bool ignoreTyping)
				{
						// ignoreTyping lets a caller read key edges while InTypingMode is on.
						if (!InTypingMode || ignoreTyping) {
								switch (state) {
								case KeyState.Down:
										{
												if (!altCursorMap.Keys.Contains (key)) {
							
														return
														(oldKeyboardState.IsKeyUp (key) && keyboardState.IsKeyDown (key));
												} else {
														return
														(oldKeyboardState.IsKeyUp (key) && keyboardState.IsKeyDown (key))
							
												|| (oldKeyboardState.IsKeyUp (altCursorMap [key]) 
														&& keyboardState.IsKeyDown (altCursorMap [key]));
												}
										}
								case KeyState.Up:
										if (!altCursorMap.Keys.Contains (key)) {
												return
						
												(oldKeyboardState.IsKeyDown (key) && keyboardState.IsKeyUp (key));
										} else {
												return
												(oldKeyboardState.IsKeyDown (key) && keyboardState.IsKeyUp (key))
						
										|| (oldKeyboardState.IsKeyDown (altCursorMap [key]) 
												&& keyboardState.IsKeyUp (altCursorMap [key]));
										}
								}
						}
						return false;
				}

				/// <summary>
				/// Checks the mouses left button state. This works for a single frame
				/// </summary>
				/// <param name="state">The State the button is suppose to be in</param>
				public bool CheckMouseLeftButtonState (ButtonState state)
				{
						// The mouse checks do not consult InTypingMode.
						switch (state) {
						case ButtonState.Pressed:
								return (oldMouseState.LeftButton == ButtonState.Released && mouseState.LeftButton == ButtonState.Pressed);
						case ButtonState.Released:
								return (oldMouseState.LeftButton == ButtonState.Pressed && mouseState.LeftButton == ButtonState.Released);
						}
						return false;
				}

				/// <summary>
				/// Checks the mouses right button state. This works for a single frame
				/// </summary>
				/// <param name="state">The State the button is suppose to be in</param>
				public bool CheckMouseRightButtonState (ButtonState state)
				{
						switch (state) {
						case ButtonState.Pressed:
								return (oldMouseState.RightButton == ButtonState.Released && mouseState.RightButton == ButtonState.Pressed);
						case ButtonState.Released:
								return (oldMouseState.RightButton == ButtonState.Pressed && mouseState.RightButton == ButtonState.Released);
						}
						return false;
				}

				/// <summary>
				/// Checks the mouses middle button state. This works for a single frame
				/// </summary>
				/// <param name="state">The State the button is suppose to be in</param>
				public bool CheckMouseMiddleButtonState (ButtonState state)
				{
						switch (state) {
						case ButtonState.Pressed:
								return (oldMouseState.MiddleButton == ButtonState.Released && mouseState.MiddleButton == ButtonState.Pressed);
						case ButtonState.Released:
								return (oldMouseState.MiddleButton == ButtonState.Pressed && mouseState.MiddleButton == ButtonState.Released);
						}
						return false;
				}

				/// <summary>
				/// Use this to clear the previous input if necessary
				/// </summary>
				public void Clear ()
				{
						// Resets only the current pad and keyboard states; the old states and the
						// mouse stay. Later in the same frame, a key held in the previous frame
						// reads as released. The next Update makes the cleared state the old one,
						// so a key still held reads as newly pressed.
						gamePads [PlayerIndex.One] = new GamePadState ();
						gamePads [PlayerIndex.Two] = new GamePadState ();
						gamePads [PlayerIndex.Three] = new GamePadState ();
						gamePads [PlayerIndex.Four] = new GamePadState ();
						keyboardState = new KeyboardState ();
				}

				public GamePadState CurrentPlayerState {
						get { 
								if (currentPlayer != null) {
										return gamePads [currentPlayer.Value];
								}
								// Falls back to player one's pad when no player is set.
								return gamePads [PlayerIndex.One];
						}
				}
		
				/// <summary>
				/// Appends only keys that became down this frame, so held keys never repeat. Keys
				/// pressed together are appended in GetPressedKeys order. InTypingMode is not
				/// checked here.
				/// </summary>
				public void Type (ref string theString)
				{
						
						Keys[] keys = keyboardState.GetPressedKeys ();
						Keys[] oldKeys = oldKeyboardState.GetPressedKeys ();
						
						foreach (Keys key in keys) {
								if (KeyConvert.ContainsKey (key.ToString ())
					&& !oldKeys.Contains (key)) {
										if (key != Keys.Back) {
												// Shift is read from the current frame only. Shift
												// keys have no map entry, so they add nothing
												// themselves.
												if (keys.Contains (Keys.LeftShift) || keys.Contains (Keys.RightShift)) {
														if (KeyConvert.ContainsKey ("S" + key.ToString ())) {
																theString += KeyConvert ["S" + key.ToString ()];
														} else {
																theString += KeyConvert [key.ToString ()].ToUpper ();
														}
											
												} else {
														theString += KeyConvert [key.ToString ()];
												}
										} else if (key == Keys.Back && theString.Length > 0) {
												// Backspace on an empty string leaves it unchanged.
												theString = theString.Substring (0, theString.Length - 1);
									
										}
								}
						}
			
			
				}
		}
}
