/*
 * Builds and runs the main menu: a background panel and a vertical stack of buttons, walked with
 * the d-pad, thumbstick or arrow keys and activated through button or key events. Initialize
 * creates four buttons, or five in trial mode with an unlock button before exit, and centers the
 * stack. Update keeps the highlight on selectedButton, skips disabled buttons and handles escape
 * and X. ButtonSelected dispatches on objectID to the StateMachine, the marketplace or Game.Exit.
 * UnlockGame and LockGame rebuild the array and re-center it when the trial state changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using NothingEngine;
using NothingEngine.Objects;
using NothingEngine.Interfaces;
using NothingEngine.Scenes;
using NothingEngine.Managers;
using Tower_Defense.State_Machine;
using NothingEngine.User_Interface;

namespace Tower_Defense.Scenes
{
    /// <summary>
    /// The main menu of the game
    /// </summary>
    public class MenuScene : Scene
    {
        InputHelper inputHelper;
        StateMachine stateMachine;
        /// <summary>
        /// Overwritten in Initialize with 4 or 5 and changed by UnlockGame and LockGame; the
        /// wrap-around in Increment and Decrement uses it, so it must match buttons.Length.
        /// </summary>
        int NumberOfButtons = 3;
        Button[] buttons;
        /// <summary>
        /// Starts different from selectedButton, which is 0, so the first Update clears the
        /// highlight on index 1 and highlights index 0.
        /// </summary>
        int lastSelectedButton = 1;
        int selectedButton;

        /// <summary>
        /// Set only when an unlock button exists, at a trial start or in LockGame. UnlockGame
        /// queues it for removal but keeps the reference, so LockGame reuses it instead of building
        /// a new one.
        /// </summary>
        Button UnlockGameButton;

        /// <summary>
        /// Y is the top margin of the first button before centering; X is added to the panel
        /// center.
        /// </summary>
        Vector3 buttonOffset = new Vector3(0, 60, 0);
        Vector2 buttonScale = new Vector2(1f, 1f);
        /// <summary>
        /// Applied only to the options button; all other buttons use buttonScale.
        /// </summary>
        Vector2 optionButtonScale = new Vector2(0.7f, 0.7f);

        const string MenuPanel = @"Backgrounds\Main Menu";

        const string ContinueInactiveAssest = @"User Interface\Menu Buttons\Continue Game Inactive";
        const string ContinueSelectedAssest = @"User Interface\Menu Buttons\Continue Game Selected";
        const string ExitInactiveAssest = @"User Interface\Menu Buttons\Exit Game Inactive";
        const string ExitSelectedAssest = @"User Interface\Menu Buttons\Exit Game Selected";
        const string NewInactiveAssest = @"User Interface\Menu Buttons\New Game Inactive";
        const string NewSelectedAssest = @"User Interface\Menu Buttons\New Game Selected";

        const string HowToPlayInactiveAsset = @"User Interface\Menu Buttons\How To Play Inactive";
        const string HowToPlaySelectedAsset = @"User Interface\Menu Buttons\How To Play Selected";

        const string UnlockFullGameInactiveAsset = @"User Interface\Menu Buttons\Unlock Full Game Inactive";
        const string UnlockFullGameSelectedAsset = @"User Interface\Menu Buttons\Unlock Full Game Selected";

        const string OptionsInactiveAsset = @"User Interface\Menu Buttons\HelpAndOptions Inactive";
        const string OptionsSelectedAsset = @"User Interface\Menu Buttons\HelpAndOptions Selected";

        Sprite2D menuPanel;

        /// <summary>
        /// Pressing either entry moves the selection; both arrays are checked together through
        /// CheckMultipleButtonStates.
        /// </summary>
        Buttons[] downButtons = { Buttons.DPadDown, Buttons.LeftThumbstickDown };
        Buttons[] upButtons = { Buttons.DPadUp, Buttons.LeftThumbstickUp };

        bool isStarting = true;
        bool wasInTrialMode = true;

        public MenuScene(string id)
            : base(id)
        {
        }

        public MenuScene(string id, Vector3? position, Vector3? velocity, Scene parentScene)
            : base(id, position, velocity, parentScene)
        {

        }

        public override void Initialize()
        {
            //get services
            stateMachine = GetService<StateMachine>();
            inputHelper = GetService<InputHelper>();

            var arial = GetService<FontManager>()["Arial"];

            Vector3 panelCenter = new Vector3(Game.GraphicsDevice.Viewport.Width / 2,
                Game.GraphicsDevice.Viewport.Height / 2, 0);
            menuPanel = new Sprite2D("menuPanel", panelCenter, new Point(Game.GraphicsDevice.Viewport.Width, Game.GraphicsDevice.Viewport.Height),
                0, MenuPanel, ReferencePoint.Center, Color.White);
            ChildObjects.Add(menuPanel);

            // Trial mode adds an unlock slot, so the array holds new game, continue, options,
            // unlock and exit; the full game leaves unlock out.
            if (Guide.IsTrialMode)
            {
                NumberOfButtons = 5;
            }
            else
            {
                NumberOfButtons = 4;
            }

            buttons = new Button[NumberOfButtons];


            //set up buttons
            Vector3 buttonPos = new Vector3(panelCenter.X + buttonOffset.X, buttonOffset.Y, buttonOffset.Z);
            // Every button is top-centered on the panel's X, and each later one starts 4 pixels
            // below the bottom of the previous one's image.
            buttons[(int)MenuButtons.NewGameButton] = new Button("NewGameButton", buttonPos, NewInactiveAssest, NewSelectedAssest,
                NewSelectedAssest, Buttons.A, Keys.Enter);
            buttons[(int)MenuButtons.NewGameButton].Scale = buttonScale;
            buttons[(int)MenuButtons.NewGameButton].ReferencePoint = ReferencePoint.TopCenter;
            buttons[(int)MenuButtons.NewGameButton].buttonEvent += ButtonPressed;
            buttons[(int)MenuButtons.NewGameButton].keyEvent += KeyPressed;
            buttons[(int)MenuButtons.NewGameButton].LeftMouseButton = Buttons.A;

            buttonPos.Y += buttons[(int)MenuButtons.NewGameButton].ImageSize.Y + 4;
            buttons[(int)MenuButtons.ContinueGameButton] = new Button("ContinueGameButton", buttonPos, ContinueInactiveAssest,
                ContinueSelectedAssest, ContinueSelectedAssest, Buttons.A, Keys.Enter);
            buttons[(int)MenuButtons.ContinueGameButton].Scale = buttonScale;
            buttons[(int)MenuButtons.ContinueGameButton].ReferencePoint = ReferencePoint.TopCenter;
            buttons[(int)MenuButtons.ContinueGameButton].buttonEvent += ButtonPressed;
            buttons[(int)MenuButtons.ContinueGameButton].keyEvent += KeyPressed;
            // Continue is usable only when save files exist and the game is not a trial;
            // UpdateContinueGameState applies the same rule later.
            buttons[(int)MenuButtons.ContinueGameButton].Enabled = SaveLoadScene.savefilesexist() && !Guide.IsTrialMode;
            buttons[(int)MenuButtons.ContinueGameButton].LeftMouseButton = Buttons.A;

            buttonPos.Y += buttons[(int)MenuButtons.ContinueGameButton].ImageSize.Y + 4;
            buttons[(int)MenuButtons.OptionsButton] = new Button("OptionsButton", buttonPos, OptionsInactiveAsset,
                OptionsSelectedAsset, OptionsSelectedAsset, Buttons.A, Keys.Enter);
            buttons[(int)MenuButtons.OptionsButton].Scale = optionButtonScale;
            buttons[(int)MenuButtons.OptionsButton].ReferencePoint = ReferencePoint.TopCenter;
            buttons[(int)MenuButtons.OptionsButton].buttonEvent += ButtonPressed;
            buttons[(int)MenuButtons.OptionsButton].keyEvent += KeyPressed;
            buttons[(int)MenuButtons.OptionsButton].LeftMouseButton = Buttons.A;

            if (Guide.IsTrialMode)
            {
                buttonPos.Y += buttons[(int)MenuButtons.OptionsButton].ImageSize.Y + 4;
                buttons[(int)MenuButtons.UnlockFullGameButton] = new Button("UnlockFullGameButton", buttonPos, UnlockFullGameInactiveAsset,
                    UnlockFullGameSelectedAsset, UnlockFullGameSelectedAsset, Buttons.A, Keys.Enter);
                buttons[(int)MenuButtons.UnlockFullGameButton].Scale = buttonScale;
                buttons[(int)MenuButtons.UnlockFullGameButton].ReferencePoint = ReferencePoint.TopCenter;
                buttons[(int)MenuButtons.UnlockFullGameButton].buttonEvent += ButtonPressed;
                buttons[(int)MenuButtons.UnlockFullGameButton].keyEvent += KeyPressed;
                buttons[(int)MenuButtons.UnlockFullGameButton].LeftMouseButton = Buttons.A;

                // Kept as a field so later updates can toggle or remove the unlock button without
                // knowing its index.
                UnlockGameButton = buttons[(int)MenuButtons.UnlockFullGameButton];

                //if we are able to purchase content then we will buy the full version
                if (inputHelper.CurrentGamer != null && inputHelper.CurrentGamer.Privileges.AllowPurchaseContent)
                {
                    buttons[(int)MenuButtons.UnlockFullGameButton].Enabled = true;
                }
                else
                {
                    //we need to have the button here so that the options screen works out correctly
                    buttons[(int)MenuButtons.UnlockFullGameButton].Enabled = false;
                }
            }

            // Index NumberOfButtons - 2 is the button just before the exit slot, the unlock button
            // in trial mode, so exit always stacks below the last placed button and fills the last
            // array slot.
            buttonPos.Y += buttons[NumberOfButtons - 2].ImageSize.Y + 4;
            buttons[NumberOfButtons - 1] = new Button("ExitGameButton", buttonPos, ExitInactiveAssest, ExitSelectedAssest,
                ExitSelectedAssest, Buttons.A, Keys.Enter);
            buttons[NumberOfButtons - 1].Scale = buttonScale;
            buttons[NumberOfButtons - 1].ReferencePoint = ReferencePoint.TopCenter;
            buttons[NumberOfButtons - 1].buttonEvent += ButtonPressed;
            buttons[NumberOfButtons - 1].keyEvent += KeyPressed;
            buttons[NumberOfButtons - 1].LeftMouseButton = Buttons.A;

            
            //center the buttons
            int buttonHeight = 0;
            // Sum of every image height plus its 4-pixel gap; four 50-pixel buttons give 216.
            foreach (Button button in buttons)
            {
                buttonHeight += (int)button.ImageSize.Y + 4;
            }

            // Shift that centers the stack: a 720-high viewport with 216 pixels of buttons gives
            // 252, moving the first button from Y 60 to 312, so the 60-pixel offset stays on top
            // of the centering.
            int center = (Game.GraphicsDevice.Viewport.Height - buttonHeight) / 2;
            foreach (Button button in buttons)
            {
                button.Position += new Vector3(0, center, 0);
            }

            ChildObjects.AddRange(buttons);
        }

        /// <summary>
        /// Re-applies the Initialize rule for the continue button: enabled only when save files
        /// exist and the game is not a trial.
        /// </summary>
        public void UpdateContinueGameState()
        {
            buttons[(int)MenuButtons.ContinueGameButton].Enabled = SaveLoadScene.savefilesexist() && !Guide.IsTrialMode;
        }
        /// <summary>
        /// Does nothing if no unlock button exists; otherwise enables it only when a signed-in
        /// gamer may purchase content.
        /// </summary>
        public void UpdateUnlockGameButton()
        {
            if (UnlockGameButton != null)
            {
                if (inputHelper.CurrentGamer != null && inputHelper.CurrentGamer.Privileges.AllowPurchaseContent)
                {
                    UnlockGameButton.Enabled = true;
                }
                else
                {
                    UnlockGameButton.Enabled = false;
                }
            }
        }
        /// <summary>
        /// Removes the unlock button once the full game is unlocked. It resets the selection to the
        /// first button and queues the unlock button in ChildrenToRemove. The other buttons go into
        /// an array one shorter, with exit in the unlock slot, and the stack is re-centered from
        /// its new height.
        /// </summary>
        public void UnlockGame()
        {
            buttons[(int)lastSelectedButton].isSelected = false;
            // Setting lastSelectedButton here as well as selectedButton leaves Update's sync block
            // nothing to change, so the highlight stays on the first button.
            lastSelectedButton = 0;
            
            buttons[(int)lastSelectedButton].isSelected = true;
            ChildrenToRemove.Add(UnlockGameButton);

            Button[] newbuttons = new Button[buttons.Count() - 1];
            newbuttons[(int)MenuButtons.NewGameButton] = buttons[(int)MenuButtons.NewGameButton];
            newbuttons[(int)MenuButtons.NewGameButton].isSelected = true;

            selectedButton = (int)MenuButtons.NewGameButton;
            // Keeps the wrap-around in Increment and Decrement inside the shorter array.
            NumberOfButtons--;

            newbuttons[(int)MenuButtons.ContinueGameButton] = buttons[(int)MenuButtons.ContinueGameButton];
            // No trial check here, unlike Initialize, so existing saves are enough to enable
            // continue.
            newbuttons[(int)MenuButtons.ContinueGameButton].Enabled = SaveLoadScene.savefilesexist();
            newbuttons[(int)MenuButtons.OptionsButton] = buttons[(int)MenuButtons.OptionsButton];
            //the exit button takes the place of the unlock button
            newbuttons[(int)MenuButtons.UnlockFullGameButton] = buttons[(int)MenuButtons.ExitGameButton];

            // Pulls exit up to sit 4 pixels below options, closing the gap left by the removed
            // unlock button.
            newbuttons[(int)MenuButtons.UnlockFullGameButton].Position = new Vector3(newbuttons[(int)MenuButtons.UnlockFullGameButton].Position.X,
                newbuttons[(int)MenuButtons.OptionsButton].Position.Y + newbuttons[(int)MenuButtons.OptionsButton].ImageSize.Y + 4,
                newbuttons[(int)MenuButtons.UnlockFullGameButton].Position.Z);

            // Height from the top of new game to the bottom of exit. topToBottom is the margin
            // that centers it: 720 - 212 gives 2 x 254. New game then goes at topToBottom plus the
            // 60-pixel offset, and each later button 4 pixels below the one before.
            float totalButtonHeight = newbuttons[(int)MenuButtons.UnlockFullGameButton].Position.Y + newbuttons[(int)MenuButtons.UnlockFullGameButton].ImageSize.Y -
                newbuttons[(int)MenuButtons.NewGameButton].Position.Y;
            float topToBottom = (Game.GraphicsDevice.Viewport.Height - totalButtonHeight) / 2;

            //line up the buttons
            newbuttons[(int)MenuButtons.NewGameButton].Position = new Vector3(newbuttons[(int)MenuButtons.NewGameButton].Position.X,
                topToBottom + buttonOffset.Y, newbuttons[(int)MenuButtons.NewGameButton].Position.Z);

            newbuttons[(int)MenuButtons.ContinueGameButton].Position = new Vector3(newbuttons[(int)MenuButtons.ContinueGameButton].Position.X,
                newbuttons[(int)MenuButtons.NewGameButton].Position.Y + newbuttons[(int)MenuButtons.NewGameButton].ImageSize.Y + 4,
                newbuttons[(int)MenuButtons.ContinueGameButton].Position.Z);

            newbuttons[(int)MenuButtons.OptionsButton].Position = new Vector3(newbuttons[(int)MenuButtons.OptionsButton].Position.X,
                newbuttons[(int)MenuButtons.ContinueGameButton].Position.Y + newbuttons[(int)MenuButtons.ContinueGameButton].ImageSize.Y + 4,
                newbuttons[(int)MenuButtons.OptionsButton].Position.Z);

            // Repeats the exit placement now that options has moved.
            newbuttons[(int)MenuButtons.UnlockFullGameButton].Position = new Vector3(newbuttons[(int)MenuButtons.UnlockFullGameButton].Position.X,
                newbuttons[(int)MenuButtons.OptionsButton].Position.Y + newbuttons[(int)MenuButtons.OptionsButton].ImageSize.Y + 4,
                newbuttons[(int)MenuButtons.UnlockFullGameButton].Position.Z);
            
            // The array is swapped only after every move, and selection indexes in Update are then
            // checked against the new length.
            buttons = newbuttons;
        }
        /// <summary>
        /// Reverses UnlockGame. The array grows by one and continue is disabled. Exit moves to the
        /// last slot behind a new or reused unlock button, the unlock button rejoins the scene, and
        /// the stack is re-centered the same way. Exit is read from the unlock index, so this
        /// expects the layout UnlockGame leaves.
        /// </summary>
        public void LockGame()
        {
            buttons[(int)lastSelectedButton].isSelected = false;
            lastSelectedButton = 0;
            buttons[(int)lastSelectedButton].isSelected = true;

            Button[] newbuttons = new Button[buttons.Count() + 1];
            newbuttons[(int)MenuButtons.NewGameButton] = buttons[(int)MenuButtons.NewGameButton];
            newbuttons[(int)MenuButtons.NewGameButton].isSelected = true;

            selectedButton = (int)MenuButtons.NewGameButton;
            NumberOfButtons = NumberOfButtons + 1;

            newbuttons[(int)MenuButtons.ContinueGameButton] = buttons[(int)MenuButtons.ContinueGameButton];
            // Continue is always disabled while the game is locked, whatever save files exist.
            newbuttons[(int)MenuButtons.ContinueGameButton].Enabled = false;
            newbuttons[(int)MenuButtons.OptionsButton] = buttons[(int)MenuButtons.OptionsButton];
            //the exit button moves down behind the unlock button
            newbuttons[(int)MenuButtons.ExitGameButton] = buttons[(int)MenuButtons.UnlockFullGameButton];

            //new unlock button if it doesnt exist
            if (UnlockGameButton == null)
            {
                // A new unlock button starts at exit's current position; both are placed again by
                // the chain below.
                newbuttons[(int)MenuButtons.UnlockFullGameButton] = new Button("UnlockFullGameButton", newbuttons[(int)MenuButtons.ExitGameButton].Position,
                    UnlockFullGameInactiveAsset,
                    UnlockFullGameSelectedAsset, UnlockFullGameSelectedAsset, Buttons.A, Keys.Enter);
                newbuttons[(int)MenuButtons.UnlockFullGameButton].Scale = buttonScale;
                newbuttons[(int)MenuButtons.UnlockFullGameButton].ReferencePoint = ReferencePoint.TopCenter;
                newbuttons[(int)MenuButtons.UnlockFullGameButton].buttonEvent += ButtonPressed;
                newbuttons[(int)MenuButtons.UnlockFullGameButton].keyEvent += KeyPressed;
                newbuttons[(int)MenuButtons.UnlockFullGameButton].LeftMouseButton = Buttons.A;
                UnlockGameButton = newbuttons[(int)MenuButtons.UnlockFullGameButton];
            }
            else
            {
                newbuttons[(int)MenuButtons.UnlockFullGameButton] = UnlockGameButton;
            }

            // Provisional position; the final one is set at the end of the re-centering chain.
            newbuttons[(int)MenuButtons.ExitGameButton].Position = new Vector3(newbuttons[(int)MenuButtons.ExitGameButton].Position.X,
                newbuttons[(int)MenuButtons.UnlockFullGameButton].Position.Y + newbuttons[(int)MenuButtons.UnlockFullGameButton].ImageSize.Y + 4,
                newbuttons[(int)MenuButtons.ExitGameButton].Position.Z);
            // Puts the unlock button into the scene through AddObject, whether it was just created
            // or reused.
            AddObject(UnlockGameButton);
            

            
            // Same purchase-privilege rule as UpdateUnlockGameButton.
            if (inputHelper.CurrentGamer != null && inputHelper.CurrentGamer.Privileges.AllowPurchaseContent)
            {
                newbuttons[(int)MenuButtons.UnlockFullGameButton].Enabled = true;
            }
            else
            {
                newbuttons[(int)MenuButtons.UnlockFullGameButton].Enabled = false;
            }

            // Same centering as in UnlockGame, but measured down to exit, which now sits below the
            // unlock button.
            float totalButtonHeight = newbuttons[(int)MenuButtons.ExitGameButton].Position.Y + newbuttons[(int)MenuButtons.ExitGameButton].ImageSize.Y -
                newbuttons[(int)MenuButtons.NewGameButton].Position.Y;
            float topToBottom = (Game.GraphicsDevice.Viewport.Height - totalButtonHeight) / 2;

            //line up the buttons
            newbuttons[(int)MenuButtons.NewGameButton].Position = new Vector3(newbuttons[(int)MenuButtons.NewGameButton].Position.X,
                topToBottom + buttonOffset.Y, newbuttons[(int)MenuButtons.NewGameButton].Position.Z);

            newbuttons[(int)MenuButtons.ContinueGameButton].Position = new Vector3(newbuttons[(int)MenuButtons.ContinueGameButton].Position.X,
                newbuttons[(int)MenuButtons.NewGameButton].Position.Y + newbuttons[(int)MenuButtons.NewGameButton].ImageSize.Y + 4,
                newbuttons[(int)MenuButtons.ContinueGameButton].Position.Z);

            newbuttons[(int)MenuButtons.OptionsButton].Position = new Vector3(newbuttons[(int)MenuButtons.OptionsButton].Position.X,
                newbuttons[(int)MenuButtons.ContinueGameButton].Position.Y + newbuttons[(int)MenuButtons.ContinueGameButton].ImageSize.Y + 4,
                newbuttons[(int)MenuButtons.OptionsButton].Position.Z);

            newbuttons[(int)MenuButtons.UnlockFullGameButton].Position = new Vector3(newbuttons[(int)MenuButtons.UnlockFullGameButton].Position.X,
                newbuttons[(int)MenuButtons.OptionsButton].Position.Y + newbuttons[(int)MenuButtons.OptionsButton].ImageSize.Y + 4,
                newbuttons[(int)MenuButtons.UnlockFullGameButton].Position.Z);

            newbuttons[(int)MenuButtons.ExitGameButton].Position = new Vector3(newbuttons[(int)MenuButtons.ExitGameButton].Position.X,
                newbuttons[(int)MenuButtons.UnlockFullGameButton].Position.Y + newbuttons[(int)MenuButtons.UnlockFullGameButton].ImageSize.Y + 4,
                newbuttons[(int)MenuButtons.ExitGameButton].Position.Z);
            
            buttons = newbuttons;
        }

        /// <summary>
        /// Button press call
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="button"></param>
        private void ButtonPressed(object sender, Buttons button)
        {
            // The pressed gamepad button is ignored; every press goes through the same dispatch as
            // key presses.
            ButtonSelected(sender);
        }

        /// <summary>
        /// Call from the button either from key, or mouse
        /// </summary>
        /// <param name="sender"></param>
        private void ButtonSelected(object sender)
        {
            Button selected = (Button)sender;
            // Dispatch compares objectID with the IDs passed to the Button constructors, so
            // renaming a button's ID drops its action without an error.
            if (selected.objectID == "NewGameButton")
            {
                stateMachine.NewGame();
            }
            else if (selected.objectID == "ContinueGameButton")
            {
                // The load scene needs a storage device. Without one, SetStorageDevice is asked
                // for it and given JumpToLoad as the callback that switches to Load.
                if (stateMachine.StorageDeviceSet)
                {
                    stateMachine.CurrentScene = StateMachine.Scenes.Load;
                }
                else
                {
                    //set a storage device first before we go to the load sreen.
                    stateMachine.SetStorageDevice(JumpToLoad);
                }
            }
            else if (selected.objectID == "HowToPlayButton")
            {
                stateMachine.CurrentScene = StateMachine.Scenes.HowToPlay;
            }
            else if (selected.objectID == "UnlockFullGameButton")
            {
                // The marketplace opens only while the guide is closed; inputHelper.CurrentPlayer
                // must have a value, because .Value is read.
                if (!Guide.IsVisible)
                {
                    Guide.ShowMarketplace(inputHelper.CurrentPlayer.Value);
                }
            }
            else if (selected.objectID == "ExitGameButton")
            {
                // In trial mode with purchase rights, exit goes to the BuyItNow scene instead of
                // quitting; a trial without rights, or the full game, exits.
                if (Guide.IsTrialMode)
                {
                    if (inputHelper.CurrentGamer != null && inputHelper.CurrentGamer.Privileges.AllowPurchaseContent)
                    {
                        stateMachine.CurrentScene = StateMachine.Scenes.BuyItNow;
                    }
                    else
                    {
                        Game.Exit();
                    }
                }
                else
                {
                    Game.Exit();
                }
            }
            else if (selected.objectID == "OptionsButton")
            {
                stateMachine.CurrentScene = StateMachine.Scenes.HelpAndOptions;
            }
            return;
        }

        /// <summary>
        /// Callback handed to SetStorageDevice; switches to the load screen.
        /// </summary>
        void JumpToLoad(Object sender, EventArgs e)
        {
            stateMachine.CurrentScene = StateMachine.Scenes.Load;
        }

        /// <summary>
        /// Function for the keyboard delegate.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="key"></param>
        private void KeyPressed(object sender, Keys key)
        {
            // Same as ButtonPressed: the key itself is ignored.
            ButtonSelected(sender);
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = GetService<SpriteBatch>();
            spriteBatch.Begin();

            base.Draw(gameTime);

            spriteBatch.End();
        }

        private void DecrementSelectedButton()
        {
            // Wraps to the last index, so with four buttons 0 becomes 3.
            if (selectedButton - 1 >= 0)
            {
                selectedButton--;
            }
            else
            {
                selectedButton = NumberOfButtons - 1;
            }
        }

        private void IncrementSelectButton()
        {
            // Wraps to 0, so with four buttons 3 becomes 0.
            if (selectedButton + 1 < NumberOfButtons)
            {
                selectedButton++;
            }
            else
            {
                selectedButton = 0;
            }
        }

        public override void Update(GameTime gameTime)
        {
            // While the guide is shown nothing here runs, base.Update included, so menu input and
            // the children pause.
            if (!Guide.IsVisible)
            {
                //start background
                if (GetService<AudioManager>().Background == null ||
                    (GetService<AudioManager>().Background != null && GetService<AudioManager>().Background.Name != "Nobility"))
                {
                    // Starts the Nobility cue from the Backgrounds sound bank whenever nothing or
                    // another track is playing, so coming back to the menu brings back its music.
                    GetService<AudioManager>().StartBackground(@"Content\Backgrounds.xsb", "Nobility", AudioStopOptions.AsAuthored);
                }

                // The highlight follows selectedButton one frame late, because the input handling
                // below changes selectedButton after this block.
                if (lastSelectedButton != selectedButton)
                {
                    buttons[lastSelectedButton].isSelected = false;
                    buttons[selectedButton].isSelected = true;
                    lastSelectedButton = selectedButton;
                }

                if (inputHelper.CheckMultipleButtonStates(upButtons, ButtonState.Pressed) ||
                    inputHelper.CheckKeyboardState(Keys.Up, KeyState.Down))
                {
                    DecrementSelectedButton();
                    // Keeps stepping past disabled buttons, such as continue without saves,
                    // wrapping at the ends of the array.
                    while (!buttons[selectedButton].Enabled)
                    {
                        DecrementSelectedButton();
                    }
                }
                if (inputHelper.CheckMultipleButtonStates(downButtons, ButtonState.Pressed) ||
                    inputHelper.CheckKeyboardState(Keys.Down, KeyState.Down))
                {
                    IncrementSelectButton();
                    while (!buttons[selectedButton].Enabled)
                    {
                        IncrementSelectButton();
                    }
                }

                // Only turns the button on: once a gamer with purchase rights appears it becomes
                // enabled, but a loss of rights is not applied here. UpdateUnlockGameButton
                // handles both.
                if (UnlockGameButton != null)
                {
                    if (inputHelper.CurrentGamer != null && UnlockGameButton.Enabled == false)
                    {
                        UnlockGameButton.Enabled = inputHelper.CurrentGamer.Privileges.AllowPurchaseContent;
                    }
                }

                if (inputHelper.CheckKeyboardState(Keys.Escape, KeyState.Down))
                {
                    // Escape returns to the splash scene.
                    GetService<StateMachine>().CurrentScene = StateMachine.Scenes.Splash;
                }
                if (inputHelper.CheckGamePadButtonState(Buttons.X, ButtonState.Pressed))
                {
                    // X on the gamepad calls stateMachine.DestroyOptions.
                    stateMachine.DestroyOptions();
                }

                base.Update(gameTime);
            }
        }
    }
}
