/*
 * Full-screen page for upgrading a general, made of a row of unlockable slot panels, a
 * GeneralUpgradePanel holding the current general's skills, and a wrapped text info panel
 * describing the highlighted item. Every selectable item lives in one buttons list, slots first
 * and skills after them. The navigation and swap code treats indices 0–3 as slots and 4 onward as
 * the current general's three skills. Pressing a slot opens SelectUnlockableDialog, which takes
 * over Update until its selected or cancelled event closes it. One GeneralUpgradePanel is cached
 * per general name, and Modified reports whether any of them changed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NothingEngine;
using NothingEngine.Managers;
using NothingEngine.Objects;
using NothingEngine.User_Interface;
using Tower_Defense.State_Machine;
using Tower_Defense.Generals;
using System.Linq;
using Tower_Defense.Unlockables;
using Tower_Defense.Generals.Skills;

namespace Tower_Defense.User_Interface
{
    public class GeneralUpgradePage : Sprite2D
    {
        #region Constants

        private const string backgroundAsset = "Backgrounds\\Upgrade Generals Page";
        /// <summary>
        /// Horizontal pixel gap between neighbouring slot panels.
        /// </summary>
        private const int UnlockableSlotPadding = 4;
        /// <summary>
        /// Also centres the panel: for a 1280-pixel viewport its x is 640 - 563 = 77.
        /// </summary>
        private const int GeneralPanelWidth = 1126;

        #endregion

        #region Fields

        private InputHelper inputHelper;

        private StateMachine stateMachine;

        private SelectUnlockableDialog unlockableSelection;

        /// <summary>
        /// While true, Update feeds input only to the dialog and Draw overlays it on the page.
        /// </summary>
        private bool showUnlockableSelection;

        /// <summary>
        /// Keyed by General.Name, so switching back to a general reuses its panel along with any
        /// edits it holds.
        /// </summary>
        private Dictionary<string, GeneralUpgradePanel> generalUpgradePanels = new Dictionary<string, GeneralUpgradePanel>();

        #region Static Labels

        Label pageTitleLabel;
        Color pageTitleColor = Color.Black;

        Vector3 UnlockableSlot1Position;

        #endregion

        #region UI Elements

        Vector3 GeneralPanelPosition;

        List<UnlockableSlotPanel> unlockableSlots;

        GeneralUpgradePanel generalUpgradePanel;

        Label infoPanel;
        Vector3 infoPanelPosition = new Vector3(343, 484, 1);
        SpriteFont infoPanelFont;
        Color infoPanelColor = Color.White;

        #endregion

        List<Button> buttons;
        /// <summary>
        /// Index of the highlighted entry in buttons: 0–3 is a slot, 4 or above is a skill.
        /// </summary>
        int currentButtonIndex;
        /// <summary>
        /// Slot last reached with left or right. Moving down past the last skill, or up from the
        /// first skill, returns the highlight there.
        /// </summary>
        int lastSlotIndex;

        /// <summary>
        /// Each direction accepts either the D-pad or the left thumbstick.
        /// </summary>
        Buttons[] upButtons = { Buttons.DPadUp, Buttons.LeftThumbstickUp };
        Buttons[] downButtons = { Buttons.DPadDown, Buttons.LeftThumbstickDown };
        Buttons[] leftButtons = { Buttons.DPadLeft, Buttons.LeftThumbstickLeft };
        Buttons[] rightButtons = { Buttons.DPadRight, Buttons.LeftThumbstickRight };

        private UnlockableSlotPanel selectedPanel;

        private General currentGeneral;

        #endregion

        #region Initialization

        /// <summary>
        /// Order matters here. GeneralPanelPosition must be set before CurrentGeneral, because the
        /// setter builds the panel at that position. CurrentGeneral is also assigned while buttons
        /// is still null, so the setter only creates and caches the panel, and Initialize then
        /// builds buttons from it.
        /// </summary>
        public GeneralUpgradePage(string id, General startingGeneral)
            : base(id, backgroundAsset, false)
        {
            Position = new Vector3(Component.Game.GraphicsDevice.Viewport.Width / 2, Component.Game.GraphicsDevice.Viewport.Height / 2, 1);

            this.UnlockableSlot1Position = new Vector3(Component.GetService<TitleSafeArea>().SafeArea.X / 2, 65, 0);

            this.GeneralPanelPosition = new Vector3((Component.Game.GraphicsDevice.Viewport.Width / 2) - (GeneralPanelWidth / 2), 246, 0);

            inputHelper = Component.GetService<InputHelper>();

            stateMachine = Component.GetService<StateMachine>();

            CurrentGeneral = startingGeneral;

            Initialize();
        }

        private void Initialize()
        {
            infoPanelFont = Component.GetService<FontManager>()["KootneyNormal22"];
            SpriteFont headerFont = Component.GetService<FontManager>()["KootneyBold22"];
            
            int centerX = Component.Game.GraphicsDevice.Viewport.Width / 2;
            int centerY = Component.Game.GraphicsDevice.Viewport.Height / 2;

            pageTitleLabel = new Label(headerFont, "Upgrade Generals", new Vector3(centerX, Component.GetService<TitleSafeArea>().SafeArea.Y / 2, 0), ReferencePoint.AlignCenter, pageTitleColor);

            unlockableSelection = new SelectUnlockableDialog(new Vector3(centerX, centerY, 0), new EventHandler(UnlockableSelected), new EventHandler(UnlockabaleSelectionCancelled));

            unlockableSlots = new List<UnlockableSlotPanel>();
            unlockableSlots.Add(new UnlockableSlotPanel("unlockableSlot1", UnlockableSlot1Position, 1, stateMachine.Player.UnlockableSlots[0], Buttons.A, Keys.Enter));
            unlockableSlots[0].buttonEvent = new buttoneventdelegate(buttonevent);
            this.unlockableSlots[0].keyEvent = new keyeventdelegate(this.keyevent);
            unlockableSlots[0].LeftMouseButton = Buttons.A;

            // Each later slot sits to the right of the previous one by that slot's image width
            // plus 4 pixels. For example, a 200-pixel image puts slot 2 at the first slot's x +
            // 204.
            for (int slotIndex = 1; slotIndex < stateMachine.Player.UnlockableSlots.Count(); slotIndex++)
            {
                Vector3 slotPosition = unlockableSlots[slotIndex - 1].Position;
                slotPosition += new Vector3(unlockableSlots[slotIndex - 1].SelectedImage.Size.X + UnlockableSlotPadding, 0, 0);

                unlockableSlots.Add(new UnlockableSlotPanel("unlockableSlot" + (slotIndex + 1), slotPosition, slotIndex + 1, stateMachine.Player.UnlockableSlots[slotIndex], Buttons.A, Keys.Enter));
                unlockableSlots[slotIndex].buttonEvent = new buttoneventdelegate(buttonevent);
                this.unlockableSlots[slotIndex].keyEvent = new keyeventdelegate(this.keyevent);
                unlockableSlots[slotIndex].LeftMouseButton = Buttons.A;
            }

            buttons = new List<Button>();
            // Slots go first and skills after them; all index arithmetic in this class depends on
            // this order.
            buttons.AddRange(unlockableSlots.ToArray());
            buttons.AddRange(generalUpgradePanel.Skills);

            // currentButtonIndex is still 0 here, so the first slot starts highlighted.
            buttons[currentButtonIndex].isSelected = true;

            infoPanel = new Label(infoPanelFont, "Info Panel", generalUpgradePanel.InfoPanelPosition, ReferencePoint.Zero, infoPanelColor);
            this.SetInfoPanelText(buttons[currentButtonIndex].Tag.ToString());
        }

        #endregion

        #region Properties

        public General CurrentGeneral
        {
            get
            {
                return currentGeneral;
            }
            set
            {
                this.currentGeneral = value;

                // A general seen for the first time gets a new panel and a cache entry. If a panel
                // was already shown, the previous general's skills at indices 4–6 are dropped, and
                // their highlight is cleared first if one of them was selected.
                if (!generalUpgradePanels.ContainsKey(currentGeneral.Name))
                {
                    generalUpgradePanels.Add(currentGeneral.Name, new GeneralUpgradePanel("GeneralUpgradePanel", this.GeneralPanelPosition, currentGeneral, GeneralPanelWidth, new EventHandler(UpdateInfoPanel)));

                    if (generalUpgradePanel != null)
                    {
                        if (currentButtonIndex > 3)
                        {
                            buttons[currentButtonIndex].isSelected = false;
                        }
                        buttons.RemoveRange(4, 3);
                    }

                    generalUpgradePanel = generalUpgradePanels[currentGeneral.Name];
                }
                else
                {
                    // For a cached general, the same three skill entries are swapped out before
                    // reusing its stored panel.
                    if (currentButtonIndex > 3)
                    {
                        buttons[currentButtonIndex].isSelected = false;
                    }
                    buttons.RemoveRange(4, 3);

                    generalUpgradePanel = generalUpgradePanels[currentGeneral.Name];
                }

                // The new general's skills are re-added from index 4. A highlighted skill index
                // therefore stays highlighted on the skill at the same position, and the info text
                // is refreshed.
                if (this.buttons != null)
                {
                    buttons.AddRange(generalUpgradePanel.Skills);

                    if (currentButtonIndex > 3)
                    {
                        buttons[currentButtonIndex].isSelected = true;
                    }

                    this.SetInfoPanelText(buttons[currentButtonIndex].Tag.ToString());
                }
            }
        }

        public bool Modified
        {
            get
            {
                // Includes generals no longer on screen, because every cached panel is checked.
                bool modified = false;

                foreach (GeneralUpgradePanel generalUpgradePanel in generalUpgradePanels.Values)
                {
                    if (generalUpgradePanel.Modified)
                    {
                        modified = true;
                    }
                }

                return modified;
            }
        }

        public bool ShowUnlockableSelection
        {
            get { return showUnlockableSelection; }
        }

        #endregion

        #region Menu Action Methods

        private void UpdateInfoPanel(object sender, EventArgs e)
        {
            Type t = sender.GetType();

            // Exact type comparison, so only SkillInfoPanel senders change the info text.
            if (t == typeof(SkillInfoPanel))
            {
                SetInfoPanelText(((SkillInfoPanel)sender).Tag.ToString());
            }
        }

        /// <summary>
        /// Closes the dialog in every case, but ignores an unlockable that already sits in a slot,
        /// so none is placed twice. Otherwise it goes into the first empty slot or the pressed
        /// slot, whichever has the lower index. Example: pressing slot 3 while slot 2 is empty
        /// fills slot 2. Player data and the slot panel are both written so they stay in step.
        /// </summary>
        private void UnlockableSelected(object sender, EventArgs e)
        {
            showUnlockableSelection = false;
            UnlockableSlotPanel selectedUnlockable = (UnlockableSlotPanel)sender;

            if (!this.unlockableAlreadySet(selectedUnlockable))
            {
                // SlotNumber is 1-based, so subtract one to get the list index.
                int selectedPanelIndex = selectedPanel.SlotNumber - 1;

                for (int index = 0; index < stateMachine.Player.UnlockableSlots.Count(); index++)
                {
                    if (stateMachine.Player.UnlockableSlots[index] == null || index == selectedPanelIndex)
                    {
                        selectedPanelIndex = index;
                        break;
                    }
                }

                stateMachine.Player.UnlockableSlots[selectedPanelIndex] = selectedUnlockable.Unlockable;
                unlockableSlots[selectedPanelIndex].Unlockable = selectedUnlockable.Unlockable;

                this.SetInfoPanelText(selectedUnlockable.Tag.ToString());
            }
        }

        private bool unlockableAlreadySet(UnlockableSlotPanel unlockable)
        {
            // Compares by reference against the first four slots. The null checks keep empty slots
            // from matching a selection whose Unlockable is null.
            return (unlockableSlots[0].Unlockable != null && unlockableSlots[0].Unlockable == unlockable.Unlockable) ||
                (unlockableSlots[1].Unlockable != null && unlockableSlots[1].Unlockable == unlockable.Unlockable) ||
                (unlockableSlots[2].Unlockable != null && unlockableSlots[2].Unlockable == unlockable.Unlockable) ||
                (unlockableSlots[3].Unlockable != null && unlockableSlots[3].Unlockable == unlockable.Unlockable);
        }

        private void UnlockabaleSelectionCancelled(object sender, EventArgs e)
        {
            showUnlockableSelection = false;
        }

        #endregion

        #region Event Handlers

        public void buttonevent(object sender, Microsoft.Xna.Framework.Input.Buttons button)
        {
            this.ButtonPressed(sender);
        }

        public void keyevent(object sender, Microsoft.Xna.Framework.Input.Keys key)
        {
            this.ButtonPressed(sender);
        }

        /// <summary>
        /// Gamepad and keyboard presses both end here. It remembers which slot was pressed for
        /// UnlockableSelected and opens the dialog.
        /// </summary>
        public void ButtonPressed(object sender)
        {
            this.selectedPanel = (UnlockableSlotPanel)sender;

            showUnlockableSelection = true;
        }

        #endregion

        #region Update / Draw

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            this.pageTitleLabel.Draw(gameTime);

            foreach (UnlockableSlotPanel unlockableSlot in unlockableSlots)
            {
                unlockableSlot.Draw(gameTime);
            }

            this.generalUpgradePanel.Draw(gameTime);

            infoPanel.Draw(gameTime);

            // The dialog is drawn last so it appears over the rest of the page.
            if (showUnlockableSelection)
            {
                unlockableSelection.Draw(gameTime);
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Modal behaviour: while the dialog is open, navigation, slot presses and the general
            // panel are all frozen.
            if (!showUnlockableSelection)
            {
                foreach (UnlockableSlotPanel unlockableSlot in unlockableSlots)
                {
                    unlockableSlot.Update(gameTime);
                }

                this.UpdateButtonSelection();

                infoPanel.Update(gameTime);

                generalUpgradePanel.Update(gameTime);
            }
            else
            {
                unlockableSelection.Update(gameTime);
            }
        }

        #endregion

        #region Helper Methods

        private void SetInfoPanelText(string text)
        {
            // Wraps to the current general panel's info rectangle, so it needs generalUpgradePanel
            // to be set.
            infoPanel.Text = Helpers.WrapText(text, infoPanel.Font, generalUpgradePanel.InfoPanelRect);
        }

        /// <summary>
        /// Down moves from a slot to the first skill, from a skill to the next one, and from the
        /// last skill back to lastSlotIndex. Up mirrors this: from a slot to the last skill, down
        /// the skill list, and from index 4 back to lastSlotIndex. Left and right act only while a
        /// slot is highlighted, wrap between 0 and 3, and record lastSlotIndex. Example: right from
        /// 0 gives 1, then down gives 4, 5, 6, and the next down returns to 1.
        /// </summary>
        private void UpdateButtonSelection()
        {
            if (inputHelper.CheckMultipleButtonStates(downButtons, ButtonState.Pressed) || inputHelper.CheckKeyboardState(Keys.Down, KeyState.Down))
            {
                buttons[currentButtonIndex].isSelected = false;

                if (currentButtonIndex < 4)
                {
                    currentButtonIndex = 4;
                }
                else if (currentButtonIndex < buttons.Count - 1)
                {
                    currentButtonIndex += 1;
                }
                else
                {
                    currentButtonIndex = lastSlotIndex;
                }

                buttons[currentButtonIndex].isSelected = true;

                this.SetInfoPanelText(buttons[currentButtonIndex].Tag.ToString());
            }

            if (inputHelper.CheckMultipleButtonStates(upButtons, ButtonState.Pressed) || inputHelper.CheckKeyboardState(Keys.Up, KeyState.Down))
            {
                buttons[currentButtonIndex].isSelected = false;

                if (currentButtonIndex < 4)
                {
                    currentButtonIndex = buttons.Count - 1;
                }
                else if (currentButtonIndex > 4)
                {
                    currentButtonIndex -= 1;
                }
                else
                {
                    currentButtonIndex = lastSlotIndex;
                }

                buttons[currentButtonIndex].isSelected = true;

                this.SetInfoPanelText(buttons[currentButtonIndex].Tag.ToString());
            }

            if (inputHelper.CheckMultipleButtonStates(leftButtons, ButtonState.Pressed) || inputHelper.CheckKeyboardState(Keys.Left, KeyState.Down))
            {
                if (currentButtonIndex < 4)
                {
                    buttons[currentButtonIndex].isSelected = false;

                    if (currentButtonIndex == 0)
                    {
                        currentButtonIndex = 3;
                    }
                    else
                    {
                        currentButtonIndex -= 1;
                    }

                    buttons[currentButtonIndex].isSelected = true;

                    this.lastSlotIndex = currentButtonIndex;

                    this.SetInfoPanelText(buttons[currentButtonIndex].Tag.ToString());
                }
            }

            if (inputHelper.CheckMultipleButtonStates(rightButtons, ButtonState.Pressed) || inputHelper.CheckKeyboardState(Keys.Right, KeyState.Down))
            {
                if (currentButtonIndex < 4)
                {
                    buttons[currentButtonIndex].isSelected = false;

                    if (currentButtonIndex == 3)
                    {
                        currentButtonIndex = 0;
                    }
                    else
                    {
                        currentButtonIndex += 1;
                    }

                    buttons[currentButtonIndex].isSelected = true;

                    this.lastSlotIndex = currentButtonIndex;

                    this.SetInfoPanelText(buttons[currentButtonIndex].Tag.ToString());
                }
            }
        }

        #endregion
    }
}
