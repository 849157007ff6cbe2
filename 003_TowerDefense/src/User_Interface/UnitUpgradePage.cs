/*
 * Shows the upgrade page for one general as four unit info panels laid out in a two-by-two grid,
 * with keyboard or gamepad input moving a single selected stat button between them. Setting
 * CurrentGeneral builds the panels for that general the first time and caches them under the
 * general's name, so switching back reuses the same panels and keeps their state. A panel's
 * low-gold event stores the stat that sent it and opens a shared yes/no warning box. While the box
 * is open, only the box is updated, and pressing Yes sends the stored stat to the selected panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NothingEngine;
using NothingEngine.Managers;
using NothingEngine.Objects;
using NothingEngine.User_Interface;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using MessageBox = NothingEngine.User_Interface.MessageBox;

namespace Tower_Defense.User_Interface
{
    public class UnitUpgradePage : Sprite2D
    {
        private const string BackgroundAsset = "Backgrounds\\Upgrade Generals Page";
        /// <summary>
        /// Gap in pixels between the title and the general's name and between the two panel
        /// columns.
        /// </summary>
        private const int padding = 4;
        private InputHelper inputHelper;
        private Generals.General currentGeneral;
        private Label pageTitleLabel;
        private Label generalNameLabel;
        private Vector3 generalNamePosition;
        private SpriteFont generalNameFont;

        private List<UnitInfoPanel> unitInfoPanels;

        private Vector3 unitInfoPanelPosition;
        /// <summary>
        /// 574 is panelWidth 570 plus padding 4, placing panel 1 to the right of panel 0; 261
        /// places panels 2 and 3 one row below.
        /// </summary>
        private Vector3 unit2Offset = new Vector3(574, 0.0f, 0.0f);
        private Vector3 unit3Offset = new Vector3(0.0f, 261, 0.0f);
        private Vector3 unit4Offset = new Vector3(574, 261, 0.0f);

        private Button currentButton;
        /// <summary>
        /// Panel index in the grid, where 0 is top-left, 1 top-right, 2 bottom-left and 3
        /// bottom-right.
        /// </summary>
        private int currentUnitIndex = 0;
        private int currentStatIndex = 0;

        private Color pageTitleColor = Color.Black;
        private Color generalNameColor = Color.DarkRed;

        private Buttons[] downButtons = new Buttons[] { Buttons.DPadDown, Buttons.LeftThumbstickDown };
        private Buttons[] upButtons = new Buttons[] { Buttons.DPadUp, Buttons.LeftThumbstickUp };
        private Buttons[] leftButtons = new Buttons[] { Buttons.DPadLeft, Buttons.LeftThumbstickLeft };
        private Buttons[] rightButtons = new Buttons[] { Buttons.DPadRight, Buttons.LeftThumbstickRight };
        /// <summary>
        /// Panels cached per general name, so two generals with the same full name would share one
        /// set of panels.
        /// </summary>
        private Dictionary<string, List<UnitInfoPanel>> unitInfoPanelsList = new Dictionary<string, List<UnitInfoPanel>>();

        private int panelWidth = 570;

        //warning message elements
        private const string messageBoxBackgroundAsset = "Backgrounds\\SavePanelBackground";
        private const string upgradeStatMessage = "WARNING: This would cause your gold to go\nbelow the safe level for gameplay\nAre you sure?";
        private const string YesInactiveAsset = "User Interface\\Menu Buttons\\Yes Inactive";
        private const string YesSelectedAsset = "User Interface\\Menu Buttons\\Yes Selected";
        private const string NoInactiveAsset = "User Interface\\Menu Buttons\\No Inactive";
        private const string NoSelectedAsset = "User Interface\\Menu Buttons\\No Selected";
        private const int MessageBoxButtonPadding = 16;
        /// <summary>
        /// Static, so one warning box is shared by every page instance and is created only when
        /// none exists.
        /// </summary>
        private static MessageBox goldWarning;
        private bool displayWarningMessage;
        /// <summary>
        /// Holds the sender of the low-gold event until the player answers the warning.
        /// </summary>
        private object statForWarningMessage;

        private string[] yesnocancel = { "Yes", "No" };

        public UnitUpgradePage(string id, Generals.General startingGeneral)
            : base(id, BackgroundAsset, false)
        {
            // Centres the background sprite on the viewport.
            Position = new Vector3(Component.Game.GraphicsDevice.Viewport.Width / 2, Component.Game.GraphicsDevice.Viewport.Height / 2, 1.0f);

            inputHelper = Component.GetService<InputHelper>();
            generalNameFont = Component.GetService<FontManager>()["KootneyBold22"];

            pageTitleLabel = new Label(generalNameFont, "Upgrade Units", new Vector3(Component.Game.GraphicsDevice.Viewport.Width / 2, Component.GetService<TitleSafeArea>().SafeArea.Y / 2, 0.0f), ReferencePoint.Center, pageTitleColor);

            generalNamePosition = new Vector3(Component.Game.GraphicsDevice.Viewport.Width / 2, pageTitleLabel.Position.Y + pageTitleLabel.Size.Y + padding, position.Z);
            // With a viewport 1280 wide this gives 640 - 570 - 2 = 68, so the left column ends 2
            // pixels left of centre and the right column, at 68 + 574 = 642, starts 2 pixels right
            // of it.
            unitInfoPanelPosition = new Vector3(Component.Game.GraphicsDevice.Viewport.Width / 2 - panelWidth - padding / 2, generalNamePosition.Y, 0.0f);
            // Set only after the font and both positions exist, because the setter uses them to
            // build the name label and the panels.
            CurrentGeneral = startingGeneral;

            if (goldWarning == null)
                goldWarning = new MessageBox(Component.Game.Content.Load<Texture2D>(messageBoxBackgroundAsset), new Sprite2D[] { new Sprite2D("yesInactive", YesInactiveAsset), new Sprite2D("noInactive", NoInactiveAsset) },
                    new Sprite2D[] { new Sprite2D("yesSelected", YesSelectedAsset), new Sprite2D("noSelected", NoSelectedAsset) }, upgradeStatMessage, WarningMessageButtonPressed, Color.White, Color.Black, MessageBoxButtonPadding);
        }

        public Generals.General CurrentGeneral
        {
            get { return currentGeneral; }
            set
            {
                currentGeneral = value;
                if (generalNameLabel == null)
                    generalNameLabel = new Label(generalNameFont, currentGeneral.Name, generalNamePosition, ReferencePoint.Center, generalNameColor);
                else
                    generalNameLabel.Text = currentGeneral.Name;

                // ElementAt(0) to ElementAt(3) take the first four units in the dictionary's
                // enumeration order and throw if the general has fewer than four units.
                if (!unitInfoPanelsList.ContainsKey(currentGeneral.Name))
                {
                    unitInfoPanels = new List<UnitInfoPanel>();
                    EventHandler unlockHandler = new EventHandler(HandleUnlock);
                    EventHandler lowGoldHandler = new EventHandler(HandleLowGoldEvent);
                    unitInfoPanels.Add(new UnitInfoPanel("unitInfoPanel1", unitInfoPanelPosition, currentGeneral.Units.Values.ElementAt(0), unlockHandler, lowGoldHandler));
                    unitInfoPanels.Add(new UnitInfoPanel("unitInfoPanel2", unitInfoPanelPosition + unit2Offset, currentGeneral.Units.Values.ElementAt(1), unlockHandler, lowGoldHandler));
                    unitInfoPanels.Add(new UnitInfoPanel("unitInfoPanel3", unitInfoPanelPosition + unit3Offset, currentGeneral.Units.Values.ElementAt(2), unlockHandler, lowGoldHandler));
                    unitInfoPanels.Add(new UnitInfoPanel("unitInfoPanel4", unitInfoPanelPosition + unit4Offset, currentGeneral.Units.Values.ElementAt(3), unlockHandler, lowGoldHandler));
                    unitInfoPanelsList.Add(currentGeneral.Name, unitInfoPanels);
                }
                else
                    unitInfoPanels = unitInfoPanelsList[currentGeneral.Name];
                // Keeps the unit index across a general switch but resets the stat index to 0 if
                // the new panel has fewer stats.
                if (currentStatIndex >= unitInfoPanels[currentUnitIndex].Stats.Count())
                    currentStatIndex = 0;
                UpdateCurrentButton(currentUnitIndex, currentStatIndex);

            }
        }

        public void HandleLowGoldEvent(object sender, EventArgs e)
        {
            statForWarningMessage = sender;
            // Preselects No, so confirming the warning without moving the selection declines the
            // upgrade.
            goldWarning.SelectedButtonIndex = 1;
            displayWarningMessage = true;
        }

        private void WarningMessageButtonPressed(object sender, int buttonNumber)
        {
            // Yes replays the upgrade on the panel currently selected on the page, passing the
            // stat that raised the warning; any answer closes the box.
            if (buttonNumber == 0)
                unitInfoPanelsList[currentGeneral.Name][currentUnitIndex].UpgradeStatButtonPressed(statForWarningMessage);
            displayWarningMessage = false;

        }

        /// <summary>
        /// Checks every cached panel for every general visited, not only the current one.
        /// </summary>
        public bool Modified
        {
            get
            {
                bool modified = false;
                foreach (KeyValuePair<string, List<UnitInfoPanel>> unitInfoPanels in unitInfoPanelsList)
                    foreach (UnitInfoPanel panel in unitInfoPanels.Value)
                        if (panel.Modified)
                            modified = true;
                return modified;
            }
        }

        /// <summary>
        /// Clears the previous selection before marking the new button, so at most one stat button
        /// is selected at a time.
        /// </summary>
        private void UpdateCurrentButton(int unitIndex, int statIndex)
        {
            if (currentButton != null)
                currentButton.isSelected = false;
            currentButton = unitInfoPanels[unitIndex].Stats[statIndex];
            currentButton.isSelected = true;
        }

        /// <summary>
        /// Moves the selection to the button that raised the unlock event, but only once a button
        /// has already been selected.
        /// </summary>
        private void HandleUnlock(object sender, EventArgs e)
        {
            if (currentButton != null)
            {
                currentButton.isSelected = false;
                currentButton = (Button)sender;
                currentButton.isSelected = true;
            }
        }

        /// <summary>
        /// Each direction is checked separately, so several moves can happen in the same update.
        /// </summary>
        private void UpdateButtonSelection()
        {
            if (inputHelper.CheckMultipleButtonStates(downButtons, ButtonState.Pressed) || inputHelper.CheckKeyboardState(Keys.Down, KeyState.Down))
                UpdateDown();
            if (inputHelper.CheckMultipleButtonStates(upButtons, ButtonState.Pressed) || inputHelper.CheckKeyboardState(Keys.Up, KeyState.Down))
                UpdateUp();
            if (inputHelper.CheckMultipleButtonStates(leftButtons, ButtonState.Pressed) || inputHelper.CheckKeyboardState(Keys.Left, KeyState.Down))
                UpdateLeft();
            if (inputHelper.CheckMultipleButtonStates(rightButtons, ButtonState.Pressed) || inputHelper.CheckKeyboardState(Keys.Right, KeyState.Down))
                UpdateRight();
        }

        /// <summary>
        /// Swaps columns within the same row (0 and 1, 2 and 3), so moving off either edge wraps
        /// around; UpdateLeft does the same.
        /// </summary>
        private void UpdateRight()
        {
            switch (currentUnitIndex)
            {
                case 0:
                    currentUnitIndex = 1;
                    break;
                case 1:
                    currentUnitIndex = 0;
                    break;
                case 2:
                    currentUnitIndex = 3;
                    break;
                case 3:
                    currentUnitIndex = 2;
                    break;
            }
            // Example: leaving stat 4 of panel 0 for a panel 1 with three stats resets the
            // selection to stat 0.
            if (currentStatIndex > unitInfoPanels[currentUnitIndex].Stats.Count() - 1)
                currentStatIndex = 0;
            UpdateCurrentButton(currentUnitIndex, currentStatIndex);
        }

        private void UpdateLeft()
        {
            switch (currentUnitIndex)
            {
                case 0:
                    currentUnitIndex = 1;
                    break;
                case 1:
                    currentUnitIndex = 0;
                    break;
                case 2:
                    currentUnitIndex = 3;
                    break;
                case 3:
                    currentUnitIndex = 2;
                    break;
            }
            if (currentStatIndex > unitInfoPanels[currentUnitIndex].Stats.Count() - 1)
                currentStatIndex = 0;
            UpdateCurrentButton(currentUnitIndex, currentStatIndex);
        }

        /// <summary>
        /// Moves up within the panel; above its first stat it jumps to the panel in the other row
        /// of the same column and selects that panel's last stat, so panel 2 stat 0 goes to panel
        /// 0's last stat.
        /// </summary>
        private void UpdateUp()
        {
            currentStatIndex--;
            if (currentStatIndex < 0)
            {
                switch (currentUnitIndex)
                {
                    case 0:
                        currentUnitIndex = 2;
                        break;
                    case 1:
                        currentUnitIndex = 3;
                        break;
                    case 2:
                        currentUnitIndex = 0;
                        break;
                    case 3:
                        currentUnitIndex = 1;
                        break;
                }
                currentStatIndex = unitInfoPanels[currentUnitIndex].Stats.Count() - 1;
            }
            UpdateCurrentButton(currentUnitIndex, currentStatIndex);
        }

        /// <summary>
        /// Moves down within the panel; past its last stat it jumps to the panel in the other row
        /// of the same column and selects its first stat.
        /// </summary>
        private void UpdateDown()
        {
            currentStatIndex++;
            if (currentStatIndex > unitInfoPanels[currentUnitIndex].Stats.Count() - 1)
            {
                switch (currentUnitIndex)
                {
                    case 0:
                        currentUnitIndex = 2;
                        break;
                    case 1:
                        currentUnitIndex = 3;
                        break;
                    case 2:
                        currentUnitIndex = 0;
                        break;
                    case 3:
                        currentUnitIndex = 1;
                        break;
                }
                currentStatIndex = 0;
            }
            UpdateCurrentButton(currentUnitIndex, currentStatIndex);
        }

        public override void Update(GameTime gameTime)
        {
            // While the warning is open, navigation and the panels are frozen and only the message
            // box receives updates.
            if (!displayWarningMessage)
            {
                UpdateButtonSelection();
                foreach (UnitInfoPanel panel in unitInfoPanels)
                    panel.Update(gameTime);
            }
            else
                goldWarning.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            pageTitleLabel.Draw(gameTime);
            generalNameLabel.Draw(gameTime);
            foreach (UnitInfoPanel panel in unitInfoPanels)
                panel.Draw(gameTime);
            // Drawn last so the warning sits on top of the panels.
            if (displayWarningMessage)
                goldWarning.Draw(gameTime);
        }

        /// <summary>
        /// Disposing any page releases the shared box for all pages, and the next page constructed
        /// creates a new one.
        /// </summary>
        public override void Dispose()
        {
            goldWarning.Dispose();
            goldWarning = null;
        }
    }
}
