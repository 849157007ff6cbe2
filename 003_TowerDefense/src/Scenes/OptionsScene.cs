/*
 * Builds an options screen with a music panel, an effects panel, a restore-defaults button and a
 * save button, stacked top to bottom under a heading. Initialize seeds each panel from the
 * StateMachine's Options by multiplying the stored level by maxLevel, and it wires the input
 * events of the panels and buttons to the handlers below. Every step change writes the level back
 * to Options and sends both volumes to the AudioManager at once, so the player hears a change
 * before saving. Update moves a single selection through the buttons list with wraparound and then
 * updates the four controls. Draw renders the background and heading as child objects, then draws
 * the controls in a second sprite batch.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NothingEngine;
using NothingEngine.Objects;
using NothingEngine.Particles;
using NothingEngine.Interfaces;
using NothingEngine.Managers;
using NothingEngine.Scenes;
using NothingEngine.User_Interface;
using Tower_Defense.Objects;
using Tower_Defense.User_Interface;
using Tower_Defense.Generals;
using Tower_Defense.Units;
using Tower_Defense.Scenes;
using Tower_Defense.State_Machine;
using Tower_Defense.Unlockables;
using Point = Microsoft.Xna.Framework.Point;

namespace Tower_Defense.Scenes
{
    public class OptionsScene : Scene
    {
        // Settings
        const string IntroPanel = "Backgrounds\\Parchment Background";

        const string headingText = "Options";
        const string headingFontName = "HeaderFont";

        const string musicLevelText = "Music Level";
        const string musicLevelFontName = "HeaderFont";
        const string effectsLevelText = "Effects Level";
        const string effectsLevelFontName = "HeaderFont";

        const int minLevel = 1;
        /// <summary>
        /// maxLevel is both the top panel step and the divisor that turns a step into the stored
        /// level: step 7 is stored as 0.7, and a stored 0.5 opens as step 5.
        /// </summary>
        const int maxLevel = 10;
        const int progressBarHeight = 40;
        const int progressBarSpacing = 4;
        const int progressBarBaseWidth = 10;
        const int progressBarWidthPerStep = 9;

        const string SetValueAsset = "User Interface\\Stat Points\\largepointbroken";
        const string UnSetValueAsset = "User Interface\\Stat Points\\largepointunbroken";

        const string SaveInactiveAsset = "User Interface\\Menu Buttons\\Save Inactive";
        const string SaveSelectedAsset = "User Interface\\Menu Buttons\\Save Selected";
        const string RestoreDefaultsInactiveAsset = "User Interface\\Menu Buttons\\Restore Defaults Inactive";
        const string RestoreDefaultsSelectedAsset = "User Interface\\Menu Buttons\\Restore Defaults Selected";

        /// <summary>
        /// startingPadding is the gap between the heading and the first panel; standardPadding is
        /// the gap between each later control and the one above it.
        /// </summary>
        const float startingPadding = 16;
        const float standardPadding = 4;

        //Control Data
        InputHelper inputHelper;
        Color headingColor = Color.Black;
        Vector2 headingScale = new Vector2(2f, 2f);
        Color musicLevelColor = Color.Black;
        Vector2 musicLevelScale = new Vector2(1.5f, 1.5f);
        Color effectsLevelColor = Color.Black;
        Vector2 effectsLevelScale = new Vector2(1.5f, 1.5f);
        Vector3 progressBarOffset = new Vector3(207, 7, 0);
        Color progressBarBorderColor = Color.Black;
        Color progressBarCellColor = Color.White;
        Color progressBarTextColor = Color.Black;
        Vector2 buttonScale = new Vector2(.75f, .75f);
        Sprite2D introPanel;
        Label heading;
        OptionPanel musicLevelPanel, effectsPanel;
        Button SaveButton;
        Button RestoreDefaultsButton;
        /// <summary>
        /// Holds the four selectable controls in up/down navigation order; Update keeps isSelected
        /// set on the entry at currentButtonIndex and clears it on the entry it leaves.
        /// </summary>
        List<Button> buttons;
        int currentButtonIndex = 0;

        // Input setting
        Buttons[] upButtons = new Buttons[] { Buttons.DPadUp, Buttons.LeftThumbstickUp, };
        Buttons[] downButtons = new Buttons[] { Buttons.DPadDown, Buttons.LeftThumbstickDown, };
        /// <summary>
        /// Both OptionPanels receive this set as the gamepad buttons they report, and
        /// PanelButtonPressed splits it into decrement (left, X) and increment (right, A).
        /// </summary>
        Buttons[] panelButtons = new Buttons[] { Buttons.A, Buttons.X, Buttons.DPadLeft, Buttons.DPadRight, Buttons.LeftThumbstickLeft, Buttons.LeftThumbstickRight, };
        /// <summary>
        /// Keyboard counterpart of panelButtons, handled by PanelKeyPressed.
        /// </summary>
        Keys[] panelKeys = new Keys[] { Keys.Left, Keys.Right };

        // Constructors
        public OptionsScene(string id)
            : base(id)
        {
        }

        public OptionsScene(string id, Vector3? position, Vector3? velocity, Scene parentScene)
            : base(id, position, velocity, parentScene)
        {
        }

        public override void Initialize()
        {
            // Update reads inputHelper every frame, so Initialize must run before the first
            // Update.
            inputHelper = Component.GetService<InputHelper>();

            // Crops a right-aligned slice of a 1280x720 background that matches the viewport's
            // aspect ratio, then stretches it over the whole viewport; at 4:3 the width is 960 and
            // the source rectangle starts at x 320, and at 16:9 it covers the full 1280.
            int width = (int)(720 * Component.Game.GraphicsDevice.Viewport.AspectRatio);
            introPanel = new Sprite2D("OptionsPanel", new Vector3(Component.Game.GraphicsDevice.Viewport.Width / 2, Component.Game.GraphicsDevice.Viewport.Height / 2, 1), new Point(Component.Game.GraphicsDevice.Viewport.Width, Component.Game.GraphicsDevice.Viewport.Height), new Rectangle(1280 - width, 0, width, 720), 0f, SpriteEffects.None, IntroPanel, ReferencePoint.MiddleCenter, Color.White);
            heading = new Label(Component.Game.FontManager[headingFontName], headingText,
              new Vector3(Component.GetService<TitleSafeArea>().SafeArea.Center.X, Component.GetService<TitleSafeArea>().SafeArea.Top, 0), ReferencePoint.TopCenter, headingColor);
            heading.Scale = headingScale;

            buttons = new List<Button>();
            // Placed at the safe area's left edge, startingPadding below the heading's bottom; the
            // initial step truncates the stored level times 10 to an int.
            musicLevelPanel = new OptionPanel("MusicPanel", new Vector3(Component.GetService<TitleSafeArea>().SafeArea.X, heading.Position.Y + heading.Size.Y + startingPadding, 0), musicLevelText, (int)(Component.GetService<StateMachine>().Options.MusicLevel * maxLevel), panelButtons, panelKeys);
            musicLevelPanel.buttonEvent = PanelButtonPressed;
            musicLevelPanel.keyEvent = PanelKeyPressed;
            buttons.Add(musicLevelPanel);
            // Stacked under the music panel by that panel's InactiveImage height plus
            // standardPadding; later controls use the same rule.
            effectsPanel = new OptionPanel("EffectsPanel", new Vector3(musicLevelPanel.Position.X, musicLevelPanel.Position.Y + musicLevelPanel.InactiveImage.Size.Y + standardPadding, 0), effectsLevelText, (int)(Component.GetService<StateMachine>().Options.EffectsLevel * maxLevel), panelButtons, panelKeys);
            effectsPanel.buttonEvent = PanelButtonPressed;
            effectsPanel.keyEvent = PanelKeyPressed;
            // Maps the mouse buttons to A and X, which PanelButtonPressed treats as increment and
            // decrement.
            effectsPanel.LeftMouseButton = Buttons.A;
            effectsPanel.RightMouseButton = Buttons.X;
            buttons.Add(effectsPanel);
            // Both buttons answer to A and Enter, so AcceptPressed picks the action only by
            // comparing the sender.
            RestoreDefaultsButton = new Button("RestoreDefaultsButton", new Vector3(effectsPanel.Position.X, effectsPanel.Position.Y + effectsPanel.InactiveImage.Size.Y + standardPadding, 0), RestoreDefaultsInactiveAsset, RestoreDefaultsSelectedAsset, RestoreDefaultsSelectedAsset, Buttons.A, Keys.Enter);
            RestoreDefaultsButton.Scale = buttonScale;
            RestoreDefaultsButton.ReferencePoint = ReferencePoint.TopLeft;
            RestoreDefaultsButton.buttonEvent = ButtonPressed;
            RestoreDefaultsButton.keyEvent = KeyPressed;
            RestoreDefaultsButton.LeftMouseButton = Buttons.A;
            buttons.Add(RestoreDefaultsButton);

            SaveButton = new Button("SaveButton", new Vector3(RestoreDefaultsButton.Position.X, RestoreDefaultsButton.Position.Y + RestoreDefaultsButton.InactiveImage.Size.Y + standardPadding, 0), SaveInactiveAsset, SaveSelectedAsset, SaveSelectedAsset, Buttons.A, Keys.Enter);
            SaveButton.Scale = buttonScale;
            SaveButton.ReferencePoint = ReferencePoint.TopLeft;
            SaveButton.buttonEvent = ButtonPressed;
            SaveButton.keyEvent = KeyPressed;
            SaveButton.LeftMouseButton = Buttons.A;
            buttons.Add(SaveButton);

            // The first entry, the music panel, starts selected.
            buttons[currentButtonIndex].isSelected = true;
            // Only the background and heading become children drawn by base.Draw; the panels and
            // buttons are drawn and updated explicitly in Draw and Update.
            ChildObjects.Add(introPanel);
            ChildObjects.Add(heading);
        }

        // Handlers
        void PanelButtonPressed(object sender, Buttons button)
        {
            // Any other reported button does nothing.
            if (button == Buttons.DPadLeft || button == Buttons.LeftThumbstickLeft || button == Buttons.X)
            {
                DecrementPanel(sender);
            }
            else if (button == Buttons.DPadRight || button == Buttons.LeftThumbstickRight || button == Buttons.A)
            {
                IncrementPanel(sender);
            }
        }

        void PanelKeyPressed(object sender, Keys key)
        {
            // Two separate checks, but Left and Right are distinct keys, so a call runs at most
            // one of them.
            if (key == Keys.Left)
            {
                DecrementPanel(sender);
            }
            if (key == Keys.Right)
            {
                IncrementPanel(sender);
            }
        }

        void IncrementPanel(object sender)
        {
            if (sender == musicLevelPanel)
            {
                musicLevelPanel.Value += 1;
                // Upper clamp: step 10 plus one gives 11, which is cut back to 10 and stored as
                // 1.0.
                if (musicLevelPanel.Value > maxLevel)
                {
                    musicLevelPanel.Value = maxLevel;
                }
                // The float cast avoids integer division, under which step 7 divided by 10 would
                // store 0 instead of 0.7.
                Component.GetService<StateMachine>().Options.MusicLevel = (float)musicLevelPanel.Value / maxLevel;
            }
            else if (sender == effectsPanel)
            {
                effectsPanel.Value += 1;
                if (effectsPanel.Value > maxLevel)
                {
                    effectsPanel.Value = maxLevel;
                }
                Component.GetService<StateMachine>().Options.EffectsLevel = (float)effectsPanel.Value / maxLevel;
            }
            // Both audio categories are sent again after every step, whichever panel changed.
            UpdateAudioSettings();
        }

        void UpdateAudioSettings()
        {
            Component.GetService<AudioManager>().SetCatagoryVolume("Music", Component.GetService<StateMachine>().Options.MusicLevel);
            Component.GetService<AudioManager>().SetCatagoryVolume("Effects", Component.GetService<StateMachine>().Options.EffectsLevel);
        }

        void DecrementPanel(object sender)
        {
            if (sender == musicLevelPanel)
            {
                musicLevelPanel.Value -= 1;
                // Lower clamp at 0, so the lowest stored level is 0.0.
                if (musicLevelPanel.Value < 0)
                {
                    musicLevelPanel.Value = 0;
                }
                Component.GetService<StateMachine>().Options.MusicLevel = (float)musicLevelPanel.Value / maxLevel;
            }
            else if (sender == effectsPanel)
            {
                effectsPanel.Value -= 1;
                if (effectsPanel.Value < 0)
                {
                    effectsPanel.Value = 0;
                }
                Component.GetService<StateMachine>().Options.EffectsLevel = (float)effectsPanel.Value / maxLevel;
            }
            UpdateAudioSettings();
        }

        void ButtonPressed(object sender, Buttons button)
        {
            if (button == Buttons.A)
            {
                AcceptPressed(sender);
            }
        }

        void KeyPressed(object sender, Keys key)
        {
            if (key == Keys.Enter)
            {
                AcceptPressed(sender);
            }
        }

        void AcceptPressed(object sender)
        {
            // Compares the sender by reference against the two stored buttons; panels and any
            // other sender fall through.
            if (sender == SaveButton)
            {
                Save();
            }
            else if (sender == RestoreDefaultsButton)
            {
                RestoreDefaults();
            }
        }

        void Save()
        {
            // Options are persisted before leaving, and the scene then returns to the previous
            // one.
            Component.GetService<StateMachine>().SaveOptions();
            Component.GetService<StateMachine>().JumpToLastScene();
        }

        void RestoreDefaults()
        {
            // A fresh OptionsData supplies the defaults; the panels are synced to it, it is saved
            // at once and the audio is updated, but unlike Save the scene stays open.
            Component.GetService<StateMachine>().Options = new OptionsData();
            musicLevelPanel.Value = (int)(Component.GetService<StateMachine>().Options.MusicLevel * maxLevel);
            effectsPanel.Value = (int)(Component.GetService<StateMachine>().Options.EffectsLevel * maxLevel);
            Component.GetService<StateMachine>().SaveOptions();
            UpdateAudioSettings();
        }

        //Rendering
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = Component.GetService<SpriteBatch>();
            // First pass: children (background and heading) with default batch settings.
            spriteBatch.Begin();
                base.Draw(gameTime);
            spriteBatch.End();
            // Immediate mode draws each control as soon as it is issued, so the order below is the
            // drawing order; NonPremultiplied blends these textures as straight alpha.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
            musicLevelPanel.Draw(gameTime);
            effectsPanel.Draw(gameTime);
            SaveButton.Draw(gameTime);
            RestoreDefaultsButton.Draw(gameTime);
            
            spriteBatch.End();
        }

        //Logic
        public override void Update(GameTime gameTime)
        {
            //Check to see if the player wants to move up or down
            if (inputHelper.CheckMultipleButtonStates(upButtons, ButtonState.Pressed) ||
              inputHelper.CheckKeyboardState(Keys.Up, KeyState.Down))
            {
                // Moving up from index 0 wraps to the last entry, the save button; moving down
                // from the last entry wraps to index 0.
                buttons[currentButtonIndex].isSelected = false;
                currentButtonIndex--;
                if (currentButtonIndex < 0)
                {
                    currentButtonIndex = buttons.Count - 1;
                }
                buttons[currentButtonIndex].isSelected = true;
            }
            // Up and down are tested independently, so if both are active in one frame the
            // selection moves back to where it started.
            if (inputHelper.CheckMultipleButtonStates(downButtons, ButtonState.Pressed) ||
              inputHelper.CheckKeyboardState(Keys.Down, KeyState.Down))
            {
                buttons[currentButtonIndex].isSelected = false;
                currentButtonIndex++;
                if (currentButtonIndex >= buttons.Count)
                {
                    currentButtonIndex = 0;
                }
                buttons[currentButtonIndex].isSelected = true;
            }
            // Leaves through Back; this path does not call SaveOptions, although any level changes
            // have already been written to Options and to the audio.
            if (inputHelper.CheckKeyboardState(Keys.Escape, KeyState.Down))
            {
                Component.GetService<StateMachine>().Back();
            }

            // The controls update after navigation, so they see the selection chosen in this
            // frame.
            SaveButton.Update(gameTime);
            RestoreDefaultsButton.Update(gameTime);
            musicLevelPanel.Update(gameTime);
            effectsPanel.Update(gameTime);

        }
    }
}
