/*
 * Runs the pause menu: a full-screen panel with a vertical column of six buttons, where the
 * selection moves with the D-pad, the left thumbstick or the arrow keys and wraps at both ends.
 * Each activation arrives through the button events and goes to ButtonSelected, which switches the
 * state machine's current scene. Main Menu and Quit first open a yes/no message box. While that
 * box is shown it replaces the menu's update and is drawn over it, and its answer comes back in
 * AskedYesNoQuestion. In trial mode, Save and Load open Guide prompts to buy or sign in; the
 * button that started a purchase is kept so UnlockGame can carry on to Save or Load. Choosing a
 * storage device is asynchronous, and JumpToSave and JumpToLoad act as its callbacks.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using NothingEngine;
using NothingEngine.Scenes;
using NothingEngine.Objects;
using NothingEngine.User_Interface;
using NothingEngine.Managers;
using NothingEngine.Particles;

using Tower_Defense.State_Machine;
using MessageBox = NothingEngine.User_Interface.MessageBox;

namespace Tower_Defense.Scenes
{
    /// <summary>
    /// Scene for the pause menu. Its fields are protected, so a derived scene can reach the
    /// buttons, the selection index and the message box state.
    /// </summary>
    public class PauseScene : Scene
    {
        #region Consts

        /// <summary>
        /// Size of the buttons array and the wrap point for selection in Update. Indices run from
        /// top to bottom: 0 Resume, 1 Upgrade or Quit, 2 Save, 3 Load, 4 Help and Options, 5 Main
        /// Menu.
        /// </summary>
        protected const int NumberOfButtons = 6;

        private const string PausePanel = @"Backgrounds\Paused Page";

        private const string EquipmentInactiveAsset = @"User Interface\Menu Buttons\Training Inactive";
        private const string EquipmentSelectedAsset = @"User Interface\Menu Buttons\Training Selected";

        private const string LoadInactiveAsset = @"User Interface\Menu Buttons\Load Inactive";
        private const string LoadSelectedAsset = @"User Interface\Menu Buttons\Load Selected";

        private const string MainMenuInactiveAsset = @"User Interface\Menu Buttons\Main Menu Inactive";
        private const string MainMenuSelectedAsset = @"User Interface\Menu Buttons\Main Menu Selected";

        private const string ResumeInactiveAsset = @"User Interface\Menu Buttons\Resume Inactive";
        private const string ResumeSelectedAsset = @"User Interface\Menu Buttons\Resume Selected";

        private const string SaveInactiveAsset = @"User Interface\Menu Buttons\Save Inactive";
        private const string SaveSelectedAsset = @"User Interface\Menu Buttons\Save Selected";

        private const string QuitButtonInactiveAsset = @"User Interface\Menu Buttons\Quit Inactive";
        private const string QuitButtonSelectedAsset = @"User Interface\Menu Buttons\Quit Selected";

        private const string YesButtonInactiveAsset = @"User Interface\Menu Buttons\Yes Inactive";
        private const string YesButtonActiveAsset = @"User Interface\Menu Buttons\Yes Selected";

        private const string NoButtonInactiveAsset = @"User Interface\Menu Buttons\No Inactive";
        private const string NoButtonActiveAsset = @"User Interface\Menu Buttons\No Selected";

        private const string HelpAndOptionsInactiveAsset = @"User Interface\Menu Buttons\HelpAndOptions Inactive";
        private const string HelpAndOptionsSelectedAsset = @"User Interface\Menu Buttons\HelpAndOptions Selected";

        /// <summary>
        /// Background texture for the confirmation box, which is used for both the Main Menu and
        /// the Quit confirmations.
        /// </summary>
        private const string messageBoxBackgroundAsset = @"Backgrounds\SavePanelBackground";
        private const string messageBoxText = "All Unsaved Data Will Be Lost\nAre You Sure?";

        /// <summary>
        /// Spacing handed to the MessageBox constructor along with the yes/no sprites.
        /// </summary>
        private const int MessageBoxButtonPadding = 16;
        #endregion

        
        /// <summary>
        /// Only Y is used. It is the 20-unit gap between stacked buttons, and it also moves the
        /// Save button 20 units down from the screen centre.
        /// </summary>
        protected Vector3 buttonOffset = new Vector3(0, 20, 0);

        protected InputHelper inputHelper;
        protected StateMachine stateMachine;

        protected Sprite2D pausePanel;
        protected Button[] buttons;

        /// <summary>
        /// Either entry counts as "up" when passed to CheckMultipleButtonStates together with the
        /// Up arrow key.
        /// </summary>
        protected Buttons[] upButtons = new Buttons[] { Buttons.DPadUp, Buttons.LeftThumbstickUp };
        protected Buttons[] downButtons = new Buttons[] { Buttons.DPadDown, Buttons.LeftThumbstickDown };

        /// <summary>
        /// Index into buttons of the highlighted entry. Update keeps it between 0 and
        /// NumberOfButtons - 1 by wrapping.
        /// </summary>
        protected int selectedButton;
        /// <summary>
        /// Holds -1 until the first Update, so that no button is un-highlighted before one has been
        /// highlighted.
        /// </summary>
        protected int lastSelectedButton = -1;

        /// <summary>
        /// Applied only to the Help and Options button. SetUpgradeEnabledState sets button 1 back
        /// to Vector2.One.
        /// </summary>
        protected Vector2 helpAndOptionsScale = new Vector2(.6f, .6f);

        protected MessageBox messageBox;
        /// <summary>
        /// While true, Update sends input only to messageBox and Draw adds the box on top of the
        /// menu.
        /// </summary>
        protected bool displayMessageBox;
        /// <summary>
        /// The button that opened the confirmation. AskedYesNoQuestion compares it with buttons[5]
        /// to choose Main Menu over Quit.
        /// </summary>
        protected Button messageBoxButton;

        /// <summary>
        /// Set from the Guide callback's async state when a purchase starts, and read by UnlockGame
        /// to resume Save or Load.
        /// </summary>
        protected Button gameBoughtFromButton;

        /// <summary>
        /// Both constructors pass straight to Initialize, so InputHelper and StateMachine must
        /// already be registered as services when the scene is built.
        /// </summary>
        public PauseScene(string id, bool enableUpgrade) : base(id)
        {
            Initialize(enableUpgrade);
        }

        public PauseScene(string id, Vector3? position, Vector3? velocity, Scene parentScene, bool enableUpgrade) : base(id, position, velocity, parentScene)
        {
            Initialize(enableUpgrade);
        }

        /// <summary>
        /// Lays out the column around Save, which sits at the screen centre plus buttonOffset.
        /// Upgrade and Resume are stacked above it by subtracting each image height plus 20. Load,
        /// Help and Options, and Main Menu go below it by adding the same amount. For example, with
        /// a 720-high viewport and 60-high images, Save sits at y 380, Upgrade at 300, Resume at
        /// 220 and Load at 460. Button 1 starts as Upgrade, and SetUpgradeEnabledState can swap it
        /// later.
        /// </summary>
        public void Initialize(bool enableUpgrade)
        {
            Vector3 mainMenuButtonPosition, loadButtonPosition, helpAndOptionsButtonPosition, saveButtonPosition, resumeButtonPosition, upgradeButtonPosition;

            float aspectRatio = Game.GraphicsDevice.Viewport.AspectRatio;

            inputHelper = Component.GetService<InputHelper>();
            stateMachine = Component.GetService<StateMachine>();

            // The panel is centred on the viewport and stretched to its full width and height.
            pausePanel = new Sprite2D("pausePanel", new Vector3(Game.GraphicsDevice.Viewport.Width / 2, Game.GraphicsDevice.Viewport.Height / 2, 0f), new Point(Game.GraphicsDevice.Viewport.Width, Game.GraphicsDevice.Viewport.Height), 0f, PausePanel, ReferencePoint.Center, Color.White);
            ChildObjects.Add(pausePanel);

            Vector3 menuComponentButtonsPosition = new Vector3(Game.GraphicsDevice.Viewport.Width / 2, Game.GraphicsDevice.Viewport.Height / 2, 0f);



            //Create the buttons
            buttons = new Button[NumberOfButtons];
            //Save
            buttons[2] = new Button("SaveGameButton", menuComponentButtonsPosition + buttonOffset, SaveInactiveAsset, SaveSelectedAsset, SaveSelectedAsset, Buttons.A, Keys.Enter);
            // Both the pad event and the key event of every button end in ButtonSelected, so
            // mouse, pad and keyboard share one dispatch.
            buttons[2].buttonEvent += new buttoneventdelegate(ButtonPressed);
            buttons[2].keyEvent += new keyeventdelegate(KeyPressed);
            buttons[2].LeftMouseButton = Buttons.A;
            // Derived from Save's position and image height. Save must be created first because
            // the upgrade and resume positions are chained from it.
            saveButtonPosition = buttons[2].Position - new Vector3(0, buttons[2].ImageSize.Y + buttonOffset.Y, 0);
            //Upgrade Menu
            buttons[1] = new Button("UpgradeStatsButton", saveButtonPosition, EquipmentInactiveAsset, EquipmentSelectedAsset, EquipmentSelectedAsset, Buttons.A, Keys.Enter);
            buttons[1].buttonEvent += new buttoneventdelegate(ButtonPressed);
            buttons[1].keyEvent += new keyeventdelegate(KeyPressed);
            buttons[1].LeftMouseButton = Buttons.A;
            upgradeButtonPosition = buttons[1].Position - new Vector3(0, buttons[1].ImageSize.Y + buttonOffset.Y, 0);
            //Resume
            buttons[0] = new Button("ResumeGameButton", upgradeButtonPosition, ResumeInactiveAsset, ResumeSelectedAsset, ResumeSelectedAsset, Buttons.A, Keys.Enter);
            buttons[0].buttonEvent += new buttoneventdelegate(ButtonPressed);
            buttons[0].keyEvent += new keyeventdelegate(KeyPressed);
            buttons[0].LeftMouseButton = Buttons.A;
            resumeButtonPosition = buttons[0].Position - new Vector3(0, buttons[0].ImageSize.Y + buttonOffset.Y, 0);
            //Load
            loadButtonPosition = buttons[2].Position + new Vector3(0, buttons[2].ImageSize.Y + buttonOffset.Y, 0);
            buttons[3] = new Button("LoadGameButton", loadButtonPosition, LoadInactiveAsset, LoadSelectedAsset, LoadSelectedAsset, Buttons.A, Keys.Enter);
            buttons[3].buttonEvent += new buttoneventdelegate(ButtonPressed);
            buttons[3].keyEvent += new keyeventdelegate(KeyPressed);
            buttons[3].LeftMouseButton = Buttons.A;
            //Help and Options
            helpAndOptionsButtonPosition = buttons[3].Position + new Vector3(0, buttons[3].ImageSize.Y + buttonOffset.Y, 0);
            // The Help and Options button gets a smaller scale right after it is constructed.
            buttons[4] = new Button("HelpAndOptions", helpAndOptionsButtonPosition, HelpAndOptionsInactiveAsset, HelpAndOptionsSelectedAsset, HelpAndOptionsSelectedAsset, Buttons.A, Keys.Enter);
            buttons[4].Scale = helpAndOptionsScale;
            buttons[4].buttonEvent += new buttoneventdelegate(ButtonPressed);
            buttons[4].keyEvent += new keyeventdelegate(KeyPressed);
            buttons[4].LeftMouseButton = Buttons.A;
            //Main Menu
            mainMenuButtonPosition = buttons[4].Position + new Vector3(0, buttons[4].ImageSize.Y + buttonOffset.Y, 0);
            buttons[5] = new Button("ExitGameButton", mainMenuButtonPosition, MainMenuInactiveAsset, MainMenuSelectedAsset, MainMenuSelectedAsset, Buttons.A, Keys.Enter);
            buttons[5].buttonEvent += new buttoneventdelegate(ButtonPressed);
            buttons[5].keyEvent += new keyeventdelegate(KeyPressed);
            buttons[5].LeftMouseButton = Buttons.A;

            //Build Message Box
            //Buttons
            Sprite2D[] inactiveButtons = new Sprite2D[2];
            inactiveButtons[0] = new Sprite2D("yesButtonInactive", YesButtonInactiveAsset);
            inactiveButtons[1] = new Sprite2D("noButtonInactive", NoButtonInactiveAsset);

            Sprite2D[] selectedButtons = new Sprite2D[2];
            selectedButtons[0] = new Sprite2D("yesButtonActive", YesButtonActiveAsset);
            selectedButtons[1] = new Sprite2D("noButtonActive", NoButtonActiveAsset);

            // Index 0 of each sprite array is Yes and index 1 is No. The chosen index is passed to
            // AskedYesNoQuestion as an int.
            messageBox = new MessageBox(Game.Content.Load<Texture2D>(messageBoxBackgroundAsset), inactiveButtons, selectedButtons, messageBoxText, new messageboxbuttonpressdelegate(AskedYesNoQuestion), Color.White, Color.Black, MessageBoxButtonPadding);

            // The buttons are added after the panel, so the panel comes first in the child list.
            ChildObjects.AddRange(buttons);
        }

        /// <summary>
        /// Any answer closes the box. On Yes from Main Menu, the battle is stopped and control
        /// jumps to the menu. On Yes from the other opener, which is the Quit form of button 1, the
        /// battle is stopped, the player's experience and gold go back to the Game scene's starting
        /// values, effect sounds stop at once, and control goes to the map. This requires a "Game"
        /// entry in SceneList that is a GameScene.
        /// </summary>
        private void AskedYesNoQuestion(object sender, int button)
        {
            if (button == (int)MessageBoxButtons.Yes)
            {
                if (messageBoxButton == buttons[5])
                {
                    //Main Menu
                    stateMachine.BattleRunning = false;
                    JumpToMenu();
                }
                else
                {
                    //Quit
                    stateMachine.BattleRunning = false;

                    // Undoes the battle's earnings by restoring the values the Game scene recorded
                    // at its start.
                    stateMachine.Player.CurrentExpTotal = ((GameScene)Component.GetService<SceneManager>().SceneList["Game"]).StartingExp;
                    stateMachine.Player.Gold = ((GameScene)Component.GetService<SceneManager>().SceneList["Game"]).StartingGold;

                    Component.GetService<AudioManager>().StopCatagory("Effects", AudioStopOptions.Immediate);
                    JumpToMap();
                }
                // Runs on both Yes paths. On the Main Menu path JumpToMenu has already run it
                // once.
                stateMachine.ResetUnlockablesCooldowns();
            }
            displayMessageBox = false;
        }

        /// <summary>
        /// Turns button 1 into either Upgrade or Quit by reloading its three textures and setting
        /// objectID, which ButtonSelected checks to pick the action. The two sets of textures can
        /// differ in size. So each source rectangle is reset to cover the whole new image, the
        /// reference point is set to centre, and the scale is set to 1.
        /// </summary>
        public void SetUpgradeEnabledState(bool enable)
        {
            if (enable)
            {
                //Equipment
                buttons[1].InactiveImage.Image = Game.Content.Load<Texture2D>(EquipmentInactiveAsset);
                buttons[1].ActiveImage.Image = Game.Content.Load<Texture2D>(EquipmentSelectedAsset);
                buttons[1].SelectedImage.Image = Game.Content.Load<Texture2D>(EquipmentSelectedAsset);

                buttons[1].objectID = "UpgradeStatsButton";
            }
            else
            {
                //Quit
                buttons[1].InactiveImage.Image = Game.Content.Load<Texture2D>(QuitButtonInactiveAsset);
                buttons[1].ActiveImage.Image = Game.Content.Load<Texture2D>(QuitButtonSelectedAsset);
                buttons[1].SelectedImage.Image = Game.Content.Load<Texture2D>(QuitButtonSelectedAsset);

                buttons[1].objectID = "QuitButton";
            }

            buttons[1].InactiveImage.SourceRectangle = new Rectangle(0, 0, buttons[1].InactiveImage.Image.Width, buttons[1].InactiveImage.Image.Height);
            buttons[1].ActiveImage.SourceRectangle = new Rectangle(0, 0, buttons[1].ActiveImage.Image.Width, buttons[1].ActiveImage.Image.Height);
            buttons[1].SelectedImage.SourceRectangle = new Rectangle(0, 0, buttons[1].SelectedImage.Image.Width, buttons[1].SelectedImage.Image.Height);

            buttons[1].InactiveImage.ReferencePoint = ReferencePoint.Center;
            buttons[1].ActiveImage.ReferencePoint = ReferencePoint.Center;
            buttons[1].SelectedImage.ReferencePoint = ReferencePoint.Center;

            buttons[1].Scale = Vector2.One;
        }

        /// <summary>
        /// Casts sender to Button, so these handlers are meant only for the Button events hooked up
        /// in Initialize.
        /// </summary>
        protected void ButtonPressed(object sender, Buttons button)
        {
            ButtonSelected((Button)sender);
        }

        protected void KeyPressed(object sender, Keys key)
        {
            ButtonSelected((Button)sender);
        }

        /// <summary>
        /// Picks the action by matching sender against the buttons array. Resume goes back in the
        /// state machine. Upgrade opens the upgrade scene. Quit and Main Menu open the confirmation
        /// box. Help and Options opens its scene. Save and Load either open their scene or first
        /// ask for a storage device.
        /// </summary>
        protected void ButtonSelected(Button sender)
        {
            if (sender == buttons[0])
            {
                stateMachine.Back();
            }
            else if (sender == buttons[1])
            {
                // The button is matched by its objectID string, so it must match the value set in
                // SetUpgradeEnabledState exactly.
                if (buttons[1].objectID == "UpgradeStatsButton")
                {
                    stateMachine.CurrentScene = StateMachine.Scenes.Upgrade;
                }
                else
                {
                    messageBoxButton = buttons[1];
                    displayMessageBox = true;
                }
            }
            else if (sender == buttons[2])
            {
                // Outside trial mode, saving needs a storage device. If none is set, the choice is
                // requested, and JumpToSave continues once it completes.
                if (!Guide.IsTrialMode)
                {
                    if (stateMachine.StorageDeviceSet)
                    {
                        stateMachine.CurrentScene = StateMachine.Scenes.Save;
                    }
                    else
                    {
                        stateMachine.SetStorageDevice(new EventHandler(JumpToSave));
                    }
                }
                else if (!Guide.IsVisible)
                {
                    // Players who may purchase content get a Buy prompt; everyone else is offered
                    // sign-in. sender goes as the async state so the callback knows which button
                    // asked.
                    if (inputHelper.CurrentGamer != null && inputHelper.CurrentGamer.Privileges.AllowPurchaseContent)
                    {
                        Guide.BeginShowMessageBox("Unlock The Full Game", "Saving Is Disabled During Trial Mode", new string[] { "Buy Full Game Now", "Cancel" }, (int)MessageBoxButtons.Yes, MessageBoxIcon.Alert, FinishedUnlockQuestion, sender);
                    }
                    else
                    {
                        Guide.BeginShowMessageBox("Unlock The Full Game", "Saving is disabled during trial mode.  Would you like to sign in now to unlock the full game?", new string[] { "Sign In Now", "Cancel" }, (int)MessageBoxButtons.Yes, MessageBoxIcon.Alert, FinishedNoPrivilidgesQuestion, sender);
                    }
                }
            }
            else if (sender == buttons[3])
            {
                // Same flow as Save, ending in the Load scene or JumpToLoad.
                if (!Guide.IsTrialMode)
                {
                    if (stateMachine.StorageDeviceSet)
                    {
                        stateMachine.CurrentScene = StateMachine.Scenes.Load;
                    }
                    else
                    {
                        stateMachine.SetStorageDevice(new EventHandler(JumpToLoad));
                    }
                }
                else if (!Guide.IsVisible)
                {
                    if (inputHelper.CurrentGamer != null && inputHelper.CurrentGamer.Privileges.AllowPurchaseContent)
                    {
                        Guide.BeginShowMessageBox("Unlock The Full Game", "Loading Is Disabled During Trial Mode", new string[] { "Buy Full Game Now", "Cancel" }, (int)MessageBoxButtons.Yes, MessageBoxIcon.Alert, FinishedUnlockQuestion, sender);
                    }
                    else
                    {
                        Guide.BeginShowMessageBox("Unlock The Full Game", "Loading Is Disabled During Trial Mode.   Would you like to sign in now to unlock the full game?", new string[] { "Sign In", "Cancel" }, (int)MessageBoxButtons.Yes, MessageBoxIcon.Alert, FinishedNoPrivilidgesQuestion, sender);
                    }
                }
            }
            else if (sender == buttons[4])
            {
                stateMachine.CurrentScene = StateMachine.Scenes.HelpAndOptions;
            }
            else if (sender == buttons[5])
            {
                //MainMenu
                messageBoxButton = buttons[5];
                displayMessageBox = true;
            }
        }

        /// <summary>
        /// Clears all particle emitters and unlockable cooldowns before switching to the main menu
        /// scene.
        /// </summary>
        private void JumpToMenu()
        {
            Component.GetService<ParticleEngine>().ClearEmitters();

            stateMachine.ResetUnlockablesCooldowns();

            stateMachine.CurrentScene = StateMachine.Scenes.Menu;
        }

        /// <summary>
        /// Clears the particle emitters before switching to the map.
        /// </summary>
        private void JumpToMap()
        {
            Component.GetService<ParticleEngine>().ClearEmitters();
            stateMachine.CurrentScene = StateMachine.Scenes.Map;
        }

        #region Guide Methods

        /// <summary>
        /// Guide callback for the sign-in prompt. EndShowMessageBox gives the chosen index, or null
        /// if the box was dismissed, and null never equals Yes. The loops spin until the Guide has
        /// closed before the next Guide screen is requested. After sign-in is shown, the
        /// marketplace opens only if the current gamer may buy content.
        /// </summary>
        private void FinishedNoPrivilidgesQuestion(IAsyncResult result)
        {
            int? answer = Guide.EndShowMessageBox(result);

            if (answer == (int)MessageBoxButtons.Yes)
            {
                while (Guide.IsVisible) { }

                Guide.ShowSignIn(1, true);

                if (inputHelper.CurrentGamer != null && inputHelper.CurrentGamer.Privileges.AllowPurchaseContent)
                {
                    gameBoughtFromButton = (Button)result.AsyncState;
                    while (Guide.IsVisible) { }
                    Guide.ShowMarketplace(inputHelper.CurrentPlayer.Value);
                }
            }
        }

        /// <summary>
        /// Guide callback for the Buy prompt. On Yes it records the asking button from AsyncState,
        /// waits for the Guide to close, then opens the marketplace for the current player.
        /// </summary>
        private void FinishedUnlockQuestion(IAsyncResult result)
        {
            int? answer = Guide.EndShowMessageBox(result);

            if (answer == (int)MessageBoxButtons.Yes)
            {
                gameBoughtFromButton = (Button)result.AsyncState;
                while (Guide.IsVisible) { }
                Guide.ShowMarketplace(inputHelper.CurrentPlayer.Value);
            }
        }

        /// <summary>
        /// Continues after a purchase. Nothing happens if no purchase was started here. If Save
        /// started it, control goes to Save; any other recorded button goes to Load. A missing
        /// storage device is requested first, as in ButtonSelected.
        /// </summary>
        public void UnlockGame()
        {
            if (gameBoughtFromButton != null)
            {
                if (gameBoughtFromButton == buttons[2])
                {
                    if (stateMachine.StorageDeviceSet)
                    {
                        stateMachine.CurrentScene = StateMachine.Scenes.Save;
                    }
                    else
                    {
                        stateMachine.SetStorageDevice(new EventHandler(JumpToSave));
                    }


                }
                else
                {
                    if (stateMachine.StorageDeviceSet)
                    {
                        stateMachine.CurrentScene = StateMachine.Scenes.Load;
                    }
                    else
                    {
                        stateMachine.SetStorageDevice(new EventHandler(JumpToLoad));
                    }
                }
            }
        }

        /// <summary>
        /// Storage callback. It checks StorageDeviceSet again because the request may end without a
        /// device, and in that case it stays on the pause menu.
        /// </summary>
        private void JumpToSave(object sender, EventArgs e)
        {
            if (stateMachine.StorageDeviceSet)
            {
                stateMachine.CurrentScene = StateMachine.Scenes.Save;
            }
        }

        private void JumpToLoad(object sender, EventArgs e)
        {
            if (stateMachine.StorageDeviceSet)
            {
                stateMachine.CurrentScene = StateMachine.Scenes.Load;
            }
        }

        #endregion

        /// <summary>
        /// One Begin/End pair wraps the children and the message box, and the box is drawn after
        /// base so it appears on top of the menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = Component.GetService<SpriteBatch>();

            spriteBatch.Begin();

            base.Draw(gameTime);

            if (displayMessageBox)
            {
                messageBox.Draw(gameTime);
            }

            spriteBatch.End();
        }

        /// <summary>
        /// With the message box open, only the box is updated, so menu navigation, Escape and the
        /// buttons are frozen. Otherwise, any index change from the last frame moves the highlight.
        /// Up and down then change the index, and the change becomes visible on the next Update.
        /// For example, Up at index 0 goes to 5 and Down at 5 goes to 0.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (!displayMessageBox)
            {
                if (lastSelectedButton != selectedButton)
                {
                    if (lastSelectedButton != -1)
                    {
                        buttons[lastSelectedButton].isSelected = false;
                    }

                    buttons[selectedButton].isSelected = true;
                    lastSelectedButton = selectedButton;
                }

                //Up Button pressed
                if ((inputHelper.CheckMultipleButtonStates(upButtons, ButtonState.Pressed)) || inputHelper.CheckKeyboardState(Keys.Up, KeyState.Down))
                {
                    if (selectedButton - 1 >= 0)
                        selectedButton--;
                    else
                        selectedButton = NumberOfButtons -1;
                }

                //Down Button Pressed
                if ((inputHelper.CheckMultipleButtonStates(downButtons, ButtonState.Pressed)) || inputHelper.CheckKeyboardState(Keys.Down, KeyState.Down))
                {
                    if (selectedButton + 1 < NumberOfButtons)
                        selectedButton++;
                    else
                        selectedButton = 0;
                }

                //Back Pressed
                if (inputHelper.CheckKeyboardState(Keys.Escape, KeyState.Down))
                {
                    // Escape leaves the pause menu the same way Resume does.
                    stateMachine.Back();
                }

                base.Update(gameTime);
                // Set after base.Update on every frame in which the menu itself is active.
                stateMachine.CancelEnabled = true;
            }
            else
            {
                messageBox.Update(gameTime);
            }
        }
    }
}
