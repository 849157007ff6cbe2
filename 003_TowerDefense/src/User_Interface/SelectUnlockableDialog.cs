/*
 * Dialog that lets the player pick one of nine unlockables from a three-by-three grid of slot
 * panels drawn over a background image. The constructor builds a panel for each unlockable,
 * enables only those the player owns, moves the enabled panels to the front of the list and lays
 * the list out row by row, so index i sits in row i / 3 and column i % 3. Update handles cancel,
 * moves the selection with the d-pad, thumbstick or arrow keys between enabled panels, then lets
 * each panel process input; a panel's button or key event is forwarded to the selection handler
 * passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NothingEngine.Objects;

using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using NothingEngine;
using Tower_Defense.State_Machine;

namespace Tower_Defense.User_Interface
{
    public class SelectUnlockableDialog : Sprite2D
    {
        private const string BackgroundAsset = @"Backgrounds\Unlockable Selection Page";

        /// <summary>
        /// Handlers supplied by the owner: the first receives panel presses, the second is raised
        /// on B or Escape.
        /// </summary>
        private EventHandler unlockableSelectedEvent;
        private EventHandler selectionCancelledEvent;

        /// <summary>
        /// Where the first slot sits, before the constructor subtracts the sprite origin.
        /// </summary>
        private Vector3 firstSlotOffset = new Vector3(9, 11, 0);
        /// <summary>
        /// Vector3.Right and Vector3.Up are unit vectors, so slots are one unit apart horizontally
        /// and vertically beyond the panel size.
        /// </summary>
        private Vector3 nextSlotOffset = Vector3.Right;
        private Vector3 newLineOffset = Vector3.Up;

        private List<UnlockableSlotPanel> unlockables;
        private InputHelper inputHelper;

        /// <summary>
        /// Each direction accepts either the d-pad or the left thumbstick.
        /// </summary>
        private Buttons[] downButtons = new Buttons[] { Buttons.DPadDown, Buttons.LeftThumbstickDown };
        private Buttons[] upButtons = new Buttons[] { Buttons.DPadUp, Buttons.LeftThumbstickUp };
        private Buttons[] leftButtons = new Buttons[] { Buttons.DPadLeft, Buttons.LeftThumbstickLeft };
        private Buttons[] rightButtons = new Buttons[] { Buttons.DPadRight, Buttons.LeftThumbstickRight };

        /// <summary>
        /// Index into unlockables of the highlighted panel; it starts at 0, the first panel after
        /// sorting.
        /// </summary>
        private int currentUnlockable;

        public SelectUnlockableDialog(Vector3 position, EventHandler unlockableSelectedEvent, EventHandler selectionCancelledEvent)
            : base("SelectUnlockableDialog", position, Game.Content.Load<Texture2D>(BackgroundAsset), false)
        {
            this.unlockableSelectedEvent = unlockableSelectedEvent;
            this.selectionCancelledEvent = selectionCancelledEvent;
            StateMachine stateMachine = Component.GetService<StateMachine>();

            inputHelper = Component.GetService<InputHelper>();

            // The sprite origin is subtracted from the X and Y of the first-slot offset; Z passes
            // through unchanged.
            Vector3 slotOffset = new Vector3(firstSlotOffset.X - origin.X, firstSlotOffset.Y - origin.Y, firstSlotOffset.Z);

            unlockables = new List<UnlockableSlotPanel>();
            unlockables.Add(new UnlockableSlotPanel("SleepPanel", position + slotOffset, 0, stateMachine.GetUnlockable("SleepUnlockable"), Buttons.A, Keys.Enter));
            // This must be called explicity from here so the images view as "unselected"
            unlockables[0].Enabled = stateMachine.Player.Unlockables.Contains(stateMachine.GetUnlockable("SleepUnlockable"));
            // Steps are measured from the first panel's selected image, e.g. a 100 by 80 image
            // gives steps of 101 across and 81 down.
            Vector3 horizontalOffset = new Vector3(unlockables[0].SelectedImage.Size.X + nextSlotOffset.X, nextSlotOffset.Y, nextSlotOffset.Z);
            Vector3 verticalOffset = new Vector3(newLineOffset.X, unlockables[0].SelectedImage.Size.Y + newLineOffset.Y, newLineOffset.Z);
            // First layout pass, in a fixed order; it is overwritten after sorting.
            unlockables.Add(new UnlockableSlotPanel("AncientThunderStrikePanel", unlockables[0].Position + horizontalOffset, 0, stateMachine.GetUnlockable("AncientThunderStrikeUnlockable"), Buttons.A, Keys.Enter));
            unlockables[1].Enabled = stateMachine.Player.Unlockables.Contains(stateMachine.GetUnlockable("AncientThunderStrikeUnlockable"));
            unlockables.Add(new UnlockableSlotPanel("ArticBlastPanel", unlockables[1].Position + horizontalOffset, 0, stateMachine.GetUnlockable("ArticBlastUnlockable"), Buttons.A, Keys.Enter));
            unlockables[2].Enabled = stateMachine.Player.Unlockables.Contains(stateMachine.GetUnlockable("ArticBlastUnlockable"));
            unlockables.Add(new UnlockableSlotPanel("RangersGuildPanel", unlockables[0].Position + verticalOffset, 0, stateMachine.GetUnlockable("RangersGuildUnlockable"), Buttons.A, Keys.Enter));
            unlockables[3].Enabled = stateMachine.Player.Unlockables.Contains(stateMachine.GetUnlockable("RangersGuildUnlockable"));
            unlockables.Add(new UnlockableSlotPanel("StopTimePanel", unlockables[3].Position + horizontalOffset, 0, stateMachine.GetUnlockable("StopTimeUnlockable"), Buttons.A, Keys.Enter));
            unlockables[4].Enabled = stateMachine.Player.Unlockables.Contains(stateMachine.GetUnlockable("StopTimeUnlockable"));
            unlockables.Add(new UnlockableSlotPanel("SummonDragonPanel", unlockables[4].Position + horizontalOffset, 0, stateMachine.GetUnlockable("SummonDragonUnlockable"), Buttons.A, Keys.Enter));
            unlockables[5].Enabled = stateMachine.Player.Unlockables.Contains(stateMachine.GetUnlockable("SummonDragonUnlockable"));
            // The third row uses the same step as the second, placing it one more row down.
            Vector3 footerOffset = verticalOffset;
            unlockables.Add(new UnlockableSlotPanel("ThievesGuildPanel", unlockables[3].Position + footerOffset, 0, stateMachine.GetUnlockable("ThievesGuildUnlockable"), Buttons.A, Keys.Enter));
            unlockables[6].Enabled = stateMachine.Player.Unlockables.Contains(stateMachine.GetUnlockable("ThievesGuildUnlockable"));
            unlockables.Add(new UnlockableSlotPanel("WizardsGuildPanel", unlockables[6].Position + horizontalOffset, 0, stateMachine.GetUnlockable("WizardsGuildUnlockable"), Buttons.A, Keys.Enter));
            unlockables[7].Enabled = stateMachine.Player.Unlockables.Contains(stateMachine.GetUnlockable("WizardsGuildUnlockable"));
            unlockables.Add(new UnlockableSlotPanel("FightersGuildPanel", unlockables[7].Position + horizontalOffset, 0, stateMachine.GetUnlockable("FightersGuildUnlockable"), Buttons.A, Keys.Enter));
            unlockables[8].Enabled = stateMachine.Player.Unlockables.Contains(stateMachine.GetUnlockable("FightersGuildUnlockable"));

            // order the selections so all the available unlockables on the top rows.
            unlockables = unlockables.OrderByDescending(p => p.Enabled == true).ToList();

            // and reorder the positions
            unlockables[0].Position = position + slotOffset;
            // OrderByDescending is a stable sort, so owned unlockables keep their build order at
            // the front and the rest follow in theirs; positions are then reassigned so list index
            // matches grid cell.
            unlockables[1].Position = unlockables[0].Position + horizontalOffset;
            unlockables[2].Position = unlockables[1].Position + horizontalOffset;
            unlockables[3].Position = unlockables[0].Position + verticalOffset;
            unlockables[4].Position = unlockables[3].Position + horizontalOffset;
            unlockables[5].Position = unlockables[4].Position + horizontalOffset;
            // Row three hangs off row two again, so indices 6 to 8 form the bottom row.
            unlockables[6].Position = unlockables[3].Position + footerOffset;
            unlockables[7].Position = unlockables[6].Position + horizontalOffset;
            unlockables[8].Position = unlockables[7].Position + horizontalOffset;

            // select the first enabled unlockable
            unlockables[currentUnlockable].isSelected = true;
            // Event wiring runs after sorting; if the player owns no unlockable, index 0 was still
            // marked selected above though disabled.
            SetupEvents();

        }

        private void SetupEvents()
        {
            // Every panel reports presses to this dialog, which passes the panel's sender on to
            // the selection handler.
            foreach (UnlockableSlotPanel panel in unlockables)
            {
                panel.buttonEvent = new NothingEngine.buttoneventdelegate(ButtonClick);
                panel.keyEvent = new NothingEngine.keyeventdelegate(KeyClick);
                // Each panel's LeftMouseButton is set to Buttons.A, the same button its press is
                // built with.
                panel.LeftMouseButton = Buttons.A;
            }
        }

        private void ButtonClick(object sender, Buttons button)
        {
            ButtonPressedEvent(sender);
        }

        private void KeyClick(object sender, Keys key)
        {
            ButtonPressedEvent(sender);
        }

        private void ButtonPressedEvent(object sender)
        {
            // Raised with the sender the panel supplied, so the handler receives whatever the
            // panel passes.
            unlockableSelectedEvent(sender, new EventArgs()); 
        }

        private void UpdateSelectedUnlockable()
        {
            // Down adds 3 and, past the last index, wraps with % 3 to the same column of the top
            // row, e.g. 7 becomes 10, then 1.
            if (inputHelper.CheckMultipleButtonStates(downButtons, ButtonState.Pressed) ||
                inputHelper.CheckKeyboardState(Keys.Down, KeyState.Down))
            {
                int nextIndex = currentUnlockable;
                nextIndex += 3;
                if (nextIndex > unlockables.Count - 1)
                {
                    nextIndex %= 3;
                }

                // The highlight moves only onto an enabled panel; otherwise the press is ignored
                // and the selection stays. Enabled panels fill the grid from index 0, so the
                // refused cells are the trailing ones.
                if (unlockables[nextIndex].Enabled)
                {
                    unlockables[currentUnlockable].isSelected = false;
                    currentUnlockable = nextIndex;
                    unlockables[currentUnlockable].isSelected = true;
                }
            }

            if (inputHelper.CheckMultipleButtonStates(upButtons, ButtonState.Pressed) ||
                inputHelper.CheckKeyboardState(Keys.Up, KeyState.Down))
            {
                int nextIndex = currentUnlockable;
                // Up subtracts 3 and adds 9 when negative, e.g. 1 becomes -2, then 7, the same
                // column of the bottom row.
                nextIndex -= 3;
                if (nextIndex < 0)
                {
                    nextIndex += 9;
                }

                if (unlockables[nextIndex].Enabled)
                {
                    unlockables[currentUnlockable].isSelected = false;
                    currentUnlockable = nextIndex;
                    unlockables[currentUnlockable].isSelected = true;
                }
            }

            if (inputHelper.CheckMultipleButtonStates(leftButtons, ButtonState.Pressed) ||
                inputHelper.CheckKeyboardState(Keys.Left, KeyState.Down))
            {
                // Left and right wrap within the current row, e.g. left from 3 goes to 5.
                int nextIndex = subtractIndex(currentUnlockable);

                if (unlockables[nextIndex].Enabled)
                {
                    unlockables[currentUnlockable].isSelected = false;
                    currentUnlockable = nextIndex;
                    unlockables[currentUnlockable].isSelected = true;
                }
            }

            if (inputHelper.CheckMultipleButtonStates(rightButtons, ButtonState.Pressed) ||
                inputHelper.CheckKeyboardState(Keys.Right, KeyState.Down))
            {
                int nextIndex = addIndex(currentUnlockable);

                if (unlockables[nextIndex].Enabled)
                {
                    unlockables[currentUnlockable].isSelected = false;
                    currentUnlockable = nextIndex;
                    unlockables[currentUnlockable].isSelected = true;
                }
            }
        }

        /// <summary>
        /// Steps right within the row of the index: 2 wraps to 0, 5 to 3 and 8 to 6. The middle-row
        /// test reads currentUnlockable, which is the argument at its only call.
        /// </summary>
        private int addIndex(int nextIndex)
        {
            if (nextIndex < 3)
            {
                nextIndex++;
                if (nextIndex > 2)
                {
                    nextIndex = 0;
                }
            }
            else if (currentUnlockable < 6)
            {
                nextIndex++;
                if (nextIndex > 5)
                {
                    nextIndex = 3;
                }
            }
            else
            {
                nextIndex++;
                if (nextIndex > 8)
                {
                    nextIndex = 6;
                }
            }
            return nextIndex;
        }

        /// <summary>
        /// Mirror of addIndex: 0 wraps to 2, 3 to 5 and 6 to 8.
        /// </summary>
        private int subtractIndex(int nextIndex)
        {
            if (nextIndex < 3)
            {
                nextIndex--;
                if (nextIndex < 0)
                {
                    nextIndex = 2;
                }
            }
            else if (nextIndex < 6)
            {
                nextIndex--;
                if (nextIndex < 3)
                {
                    nextIndex = 5;
                }
            }
            else
            {
                nextIndex--;
                if (nextIndex < 6)
                {
                    nextIndex = 8;
                }
            }
            return nextIndex;
        }

        public override void Update(GameTime gameTime)
        {
            // Cancel raises the handler but Update carries on with navigation and panel updates in
            // the same call.
            if (inputHelper.CheckGamePadButtonState(Buttons.B, ButtonState.Pressed) ||
                inputHelper.CheckKeyboardState(Keys.Escape, KeyState.Down))
            {
                selectionCancelledEvent(this, new EventArgs());
            }

            UpdateSelectedUnlockable();

            // Panels update after navigation, so their input handling sees this frame's selection.
            foreach (UnlockableSlotPanel panel in unlockables)
            {
                panel.Update(gameTime);
            }
        }

        public override void  Draw(GameTime gameTime)
        {
            // Background first so the panels draw on top.
            base.Draw(gameTime);

            foreach (UnlockableSlotPanel panel in unlockables)
            {
                panel.Draw(gameTime);
            }
        }
    }
}
