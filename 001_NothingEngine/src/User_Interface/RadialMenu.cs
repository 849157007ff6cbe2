using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using NothingEngine.Managers;

namespace NothingEngine.User_Interface
{
    /// <summary>
    /// A shield with four rings of buttons around it, one ring in each quarter: up, right, down and left, in the
    /// order the rings are given. Closed, a press of a direction (d-pad, or the arrow keys and W A S D) opens it
    /// on the ring of that quarter. Open, a direction makes its ring the active one, and pressing the direction of
    /// the active ring again steps clockwise to its next button; the left stick points straight at a button. The
    /// selected button handles its own press; when its press event fires the menu closes. Disabling the menu
    /// (IsEnabled = false) closes and hides it.
    /// </summary>
    public class RadialMenu : GameBase
    {
        #region Fields
        /// <summary>
        /// Stick deflections shorter than this are ignored, so a resting or drifting stick never
        /// changes the selection.
        /// </summary>
        private const float StickThreshold = 0.5f;
        /// <summary>
        /// Pixels between the shield's outer radius and the nearest edge of a button.
        /// </summary>
        private const int ButtonGap = 8;

        private static string soundBank;
        private static string callUpCue;
        private static string selectionChangedCue;

        //Up, right, down, left: the angle each ring's quarter is centred on.
        private static readonly float[] ringAngles = new float[] { -MathHelper.PiOver2, 0f, MathHelper.PiOver2, MathHelper.Pi };
        /// <summary>
        /// Indexed like ringAngles, so a ring number is also an index into these two tables.
        /// </summary>
        private static readonly Buttons[] ringButtons = new Buttons[] { Buttons.DPadUp, Buttons.DPadRight, Buttons.DPadDown, Buttons.DPadLeft };
        private static readonly Keys[] ringKeys = new Keys[] { Keys.Up, Keys.Right, Keys.Down, Keys.Left };

        private Objects.Sprite2D shield;
        private Objects.Sprite2D selector;
        private Objects.Sprite2D mask;
        private Button[][] rings;
        /// <summary>
        /// The last selected index of each ring, so returning to a ring or reopening the menu lands
        /// on the same button. Every ring starts at 0.
        /// </summary>
        private int[] ringSelection = new int[4];
        /// <summary>
        /// -1 until a first button is selected; afterwards it keeps the last ring even while
        /// closed.
        /// </summary>
        private int activeRing = -1;
        private Button selectedButton;

        private bool isEnabled;
        private bool isVisible;
        private Point radialMenuSize;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a closed radial menu.
        /// </summary>
        /// <param name="id">Name of the menu</param>
        /// <param name="position">Centre of the shield on the screen</param>
        /// <param name="shield">Image in the middle of the menu</param>
        /// <param name="selector">Image turned about its reference point (placed on the centre) to point at the selected button</param>
        /// <param name="mask">Image laid on the active quarter of the shield, turned about its reference point (placed on the centre)</param>
        /// <param name="upButtons">Ring of buttons in the upper quarter</param>
        /// <param name="rightButtons">Ring of buttons in the right quarter</param>
        /// <param name="downButtons">Ring of buttons in the lower quarter</param>
        /// <param name="leftButtons">Ring of buttons in the left quarter</param>
        public RadialMenu(string id, Vector3 position, Objects.Sprite2D shield, Objects.Sprite2D selector, Objects.Sprite2D mask,
            Button[] upButtons, Button[] rightButtons, Button[] downButtons, Button[] leftButtons)
            : base(id, position, Vector3.Zero)
        {
            this.shield = shield;
            this.selector = selector;
            this.mask = mask;
            // A missing ring becomes an empty array, so later loops and Length checks need no null
            // test.
            rings = new Button[][] { upButtons ?? new Button[0], rightButtons ?? new Button[0],
                downButtons ?? new Button[0], leftButtons ?? new Button[0] };

            foreach (Button[] ring in rings)
            {
                foreach (Button button in ring)
                {
                    button.ReferencePoint = ReferencePoint.Center;
                    button.isSelected = false;
                    // Only a button that already has a handler gets the closing handler, which is
                    // added after its own. A button with none will not close the menu.
                    if (button.buttonEvent != null)
                    {
                        button.buttonEvent += ButtonPressed;
                    }
                    if (button.keyEvent != null)
                    {
                        button.keyEvent += KeyPressed;
                    }
                }
            }

            // The shield's own size is the starting layout size.
            radialMenuSize = shield.Size;
            LayOut();
        }
        #endregion

        #region Properties
        /// <summary>
        /// True while the menu is open and takes input. Setting it true opens and shows the menu (playing the
        /// call-up cue); setting it false closes and hides it.
        /// </summary>
        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                // Only a change from closed to open selects or plays the cue. Setting true twice
                // plays nothing.
                if (value && !isEnabled)
                {
                    // First opening with no selection: the first ring with buttons, clockwise from
                    // up. With every ring empty the menu still opens, but with nothing selected.
                    if (activeRing < 0)
                    {
                        int ring = FindRingWithButtons(0);
                        if (ring >= 0)
                        {
                            Select(ring, ringSelection[ring]);
                        }
                    }
                    PlayCue(callUpCue);
                }
                // Visibility follows every write here; IsVisible can change it afterwards on its
                // own.
                isEnabled = value;
                isVisible = value;
            }
        }

        /// <summary>
        /// True while the menu is drawn.
        /// </summary>
        public bool IsVisible
        {
            get { return isVisible; }
            set { isVisible = value; }
        }

        /// <summary>
        /// Centre of the shield; the rings are laid out around it.
        /// </summary>
        public override Vector3 Position
        {
            get { return position; }
            set
            {
                position = value;
                LayOut();
            }
        }

        /// <summary>
        /// Size of the shield; the rings are laid out just outside it.
        /// </summary>
        public Point RadialMenuSize
        {
            get { return radialMenuSize; }
            set
            {
                radialMenuSize = value;
                LayOut();
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sets the sound bank and cues the menus play: one when a menu opens, one when its selection changes.
        /// </summary>
        public static void SetupAudio(string userInterfaceSoundBank, string callUpCueName, string selectionChangedCueName)
        {
            soundBank = userInterfaceSoundBank;
            callUpCue = callUpCueName;
            selectionChangedCue = selectionChangedCueName;
        }

        private static void PlayCue(string cue)
        {
            AudioManager audioManager = Component.GetService<AudioManager>();
            if (audioManager != null && !string.IsNullOrEmpty(soundBank) && !string.IsNullOrEmpty(cue))
            {
                audioManager.PlaySound(soundBank, cue, null);
            }
        }

        /// <summary>
        /// Any press of a ring button closes the menu. The selection is kept for the next opening.
        /// </summary>
        private void ButtonPressed(object sender, Buttons button)
        {
            IsEnabled = false;
        }

        private void KeyPressed(object sender, Keys key)
        {
            IsEnabled = false;
        }

        /// <summary>
        /// The angle (clockwise from the right) of a button: a ring's buttons share out its quarter evenly.
        /// </summary>
        private float GetButtonAngle(int ring, int index)
        {
            // Never called for an empty ring, since every caller loops over the ring's own
            // buttons. Example: the right ring (0) with two buttons gives share = π/4, then -π/8
            // and +π/8. One button in the up ring sits at -π/2.
            float share = MathHelper.PiOver2 / rings[ring].Length;
            return ringAngles[ring] - MathHelper.PiOver4 + (index + 0.5f) * share;
        }

        private void LayOut()
        {
            shield.Position = position;
            shield.Size = radialMenuSize;
            mask.Position = position;
            // Half the shield in each dimension, so the mask covers one quarter.
            mask.Size = new Point(radialMenuSize.X / 2, radialMenuSize.Y / 2);
            selector.Position = position;

            // The larger half-dimension, so the rings clear a shield that is not square.
            float shieldRadius = Math.Max(radialMenuSize.X, radialMenuSize.Y) / 2f;
            for (int ring = 0; ring < rings.Length; ring++)
            {
                for (int index = 0; index < rings[ring].Length; index++)
                {
                    Vector2 size = rings[ring][index].ImageSize;
                    // Example: a 200×200 shield and a 40×32 button give 100 + 8 + 20 = 128.
                    float radius = shieldRadius + ButtonGap + Math.Max(size.X, size.Y) / 2f;
                    float angle = GetButtonAngle(ring, index);
                    rings[ring][index].Position = position + new Vector3((float)Math.Cos(angle) * radius, (float)Math.Sin(angle) * radius, 0f);
                }
            }
        }

        /// <summary>
        /// Searches clockwise from firstRing, wrapping around. Example: from 3 (left) with only the
        /// up ring filled, 3 then 0 are tried, and 0 is returned. Returns -1 when every ring is
        /// empty.
        /// </summary>
        private int FindRingWithButtons(int firstRing)
        {
            for (int i = 0; i < rings.Length; i++)
            {
                int ring = (firstRing + i) % rings.Length;
                if (rings[ring].Length > 0)
                {
                    return ring;
                }
            }
            return -1;
        }

        /// <summary>
        /// Selects a button, turning the selector to it and the mask to its ring. Returns false if it was selected already.
        /// </summary>
        private bool Select(int ring, int index)
        {
            Button button = rings[ring][index];
            // A repeated selection changes nothing, so no selection cue plays.
            if (button == selectedButton)
            {
                return false;
            }
            if (selectedButton != null)
            {
                selectedButton.isSelected = false;
            }
            selectedButton = button;
            selectedButton.isSelected = true;
            activeRing = ring;
            // Remembered so that coming back to this ring restores this button.
            ringSelection[ring] = index;

            //The selector's body lies on the far side of its reference point; the mask's diagonal runs out of its reference point.
            selector.Rotation = GetButtonAngle(ring, index) + MathHelper.Pi;
            mask.Rotation = ringAngles[ring] - MathHelper.PiOver4;
            return true;
        }

        /// <summary>
        /// The ring whose direction was pressed this frame, or -1.
        /// </summary>
        private int GetPressedDirection(InputHelper inputHelper)
        {
            // Rings are tried in order up, right, down, left, so with several directions held the
            // first one wins.
            for (int ring = 0; ring < rings.Length; ring++)
            {
                if (inputHelper.CheckGamePadButtonState(ringButtons[ring], ButtonState.Pressed) ||
                    inputHelper.CheckKeyboardState(ringKeys[ring], KeyState.Down))
                {
                    return ring;
                }
            }
            return -1;
        }

        /// <summary>
        /// Selects the button nearest the angle the left stick points at. Returns true if the selection changed.
        /// </summary>
        private bool PointAt(Vector2 stick)
        {
            //The stick's y runs up, the screen's down.
            float stickAngle = (float)Math.Atan2(-stick.Y, stick.X);
            int nearestRing = -1, nearestIndex = -1;
            float nearestDistance = float.MaxValue;
            for (int ring = 0; ring < rings.Length; ring++)
            {
                for (int index = 0; index < rings[ring].Length; index++)
                {
                    // WrapAngle keeps the difference within ±π, so buttons on either side of the
                    // left-hand seam compare correctly. A button at π − 0.1 and a stick at −π +
                    // 0.1 are 0.2 apart, not 2π − 0.2. The strict < gives ties to the earlier ring
                    // and index.
                    float distance = Math.Abs(MathHelper.WrapAngle(GetButtonAngle(ring, index) - stickAngle));
                    if (distance < nearestDistance)
                    {
                        nearestDistance = distance;
                        nearestRing = ring;
                        nearestIndex = index;
                    }
                }
            }
            // With every ring empty nothing is found and nothing is selected.
            return nearestRing >= 0 && Select(nearestRing, nearestIndex);
        }
        #endregion

        #region GameBase Overrides
        public override void Update(GameTime gameTime)
        {
            InputHelper inputHelper = Component.GetService<InputHelper>();
            int direction = GetPressedDirection(inputHelper);

            // While closed, buttons are not updated, so their presses cannot fire. Only a
            // direction opens the menu.
            if (!isEnabled)
            {
                if (direction >= 0)
                {
                    int ring = FindRingWithButtons(direction);
                    if (ring >= 0)
                    {
                        // Selected before IsEnabled is set, so the setter finds activeRing set and
                        // keeps this ring instead of picking its own. The return means the opening
                        // press is not also taken as a step.
                        Select(ring, ringSelection[ring]);
                        IsEnabled = true;
                    }
                }
                return;
            }

            bool selectionChanged = false;
            // A direction whose ring is empty is ignored here, and the stick is read instead.
            if (direction >= 0 && rings[direction].Length > 0)
            {
                int index = ringSelection[direction];
                if (direction == activeRing)
                {
                    // Wraps: with three buttons, index 2 steps to 0. A one-button ring reselects
                    // itself, so no cue plays.
                    index = (index + 1) % rings[direction].Length;
                }
                selectionChanged = Select(direction, index);
            }
            else
            {
                // Only read in frames with no direction press.
                Vector2 stick = inputHelper.CurrentPlayerState.ThumbSticks.Left;
                if (stick.Length() >= StickThreshold)
                {
                    selectionChanged = PointAt(stick);
                }
            }
            if (selectionChanged)
            {
                PlayCue(selectionChangedCue);
            }

            // Buttons update after the selection settles, so they see this frame's isSelected. A
            // press here can close the menu in the middle of the loop.
            foreach (Button[] ring in rings)
            {
                foreach (Button button in ring)
                {
                    button.Update(gameTime);
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (!isVisible)
            {
                return;
            }

            // Back to front: shield, mask, selector, then the buttons on top.
            shield.Draw(gameTime);
            if (activeRing >= 0)
            {
                mask.Draw(gameTime);
            }
            if (selectedButton != null)
            {
                selector.Draw(gameTime);
            }
            foreach (Button[] ring in rings)
            {
                foreach (Button button in ring)
                {
                    button.Draw(gameTime);
                }
            }
        }

        /// <summary>
        /// The menu disposes the sprites and buttons it was given.
        /// </summary>
        public override void Dispose()
        {
            shield.Dispose();
            selector.Dispose();
            mask.Dispose();
            foreach (Button[] ring in rings)
            {
                foreach (Button button in ring)
                {
                    button.Dispose();
                }
            }
            selectedButton = null;
            base.Dispose();
        }
        #endregion
    }
}
