/*
 * Builds and runs a menu scene with a full-screen background and four stacked buttons for options,
 * how to play, bestiary and back, and moves through them with the gamepad or the arrow keys.
 * Initialize lays the buttons out top to bottom, then shifts the whole column down to centre it,
 * and hooks every button's gamepad and keyboard events to one handler. That handler picks the next
 * scene through the state machine service by the button's object ID. Update keeps the highlighted
 * button in step with the selected index and wraps the selection around the ends of the list,
 * skipping disabled buttons.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using NothingEngine.Objects;
using NothingEngine.User_Interface;
using Tower_Defense.State_Machine;
using NothingEngine;
using System.Xml.Serialization;


namespace Tower_Defense.Scenes
{
    public class HelpAndOptionsScene : NothingEngine.Scenes.Scene
    {
        const string MenuPanel = "Backgrounds\\HelpAndOptions Page";

        const string BackInactiveAsset = "User Interface\\Menu Buttons\\Back Inactive";
        const string BackSelectedAsset = "User Interface\\Menu Buttons\\Back Selected";

        const string BestiaryInactiveAsset = "User Interface\\Menu Buttons\\Bestiary Inactive";
        const string BestiarySelectedAsset = "User Interface\\Menu Buttons\\Bestiary Selected";

        const string HowToPlayInactiveAsset = "User Interface\\Menu Buttons\\How To Play Inactive";
        const string HowToPlaySelectedAsset = "User Interface\\Menu Buttons\\How To Play Selected";

        const string OptionsInactiveAsset = "User Interface\\Menu Buttons\\Options Inactive";
        const string OptionsSelectedAsset = "User Interface\\Menu Buttons\\Options Selected";

        InputHelper inputHelper;

        private Sprite2D menuPanel;
        StateMachine stateMachine;

        Button[] buttons;
        int NumberOfButtons = 4;
        /// <summary>
        /// Index of the button the player has moved to; Update keeps it within 0 to NumberOfButtons
        /// - 1.
        /// </summary>
        private int selectedButton = 0;
        /// <summary>
        /// Starts different from selectedButton, so the first Update highlights button 0 and clears
        /// button 1.
        /// </summary>
        private int lastSelectedButton = 1;

        /// <summary>
        /// The first button starts at the panel's centre X plus this X, and at this Y, before the
        /// centring shift is added.
        /// </summary>
        private Vector3 buttonOffset = new Vector3(0, 60, 0);

        private Vector2 buttonScale = new Vector2(1f, 1f);
        /// <summary>
        /// The options button is drawn at 70 percent size; the others keep full size.
        /// </summary>
        private Vector2 optionButtonScale = new Vector2(.7f, .7f);

        /// <summary>
        /// Either the D-pad or the left stick moves the selection.
        /// </summary>
        Buttons[] downButtons = new Buttons[] { Buttons.DPadDown, Buttons.LeftThumbstickDown };
        Buttons[] upButtons = new Buttons[] { Buttons.DPadUp, Buttons.LeftThumbstickUp };

        public HelpAndOptionsScene(string id) : base (id) {}

        public HelpAndOptionsScene(string id, Vector3? position, Vector3? velocity, NothingEngine.Scenes.Scene parentScene)
            : base(id, position, velocity, parentScene) { }

        public override void Initialize()
        {
            // Both services are looked up once here and kept for Update and the press handlers.
            stateMachine = Component.GetService<StateMachine>();
            inputHelper = Component.GetService<InputHelper>();

            // Centre of the viewport; the background sprite is anchored there by its middle and
            // sized to the full viewport.
            Vector3 panelPosition = new Vector3(NothingEngine.Component.Game.GraphicsDevice.Viewport.Width / 2, NothingEngine.Component.Game.GraphicsDevice.Viewport.Height / 2, 0);
            float viewportHeight = NothingEngine.Component.Game.GraphicsDevice.Viewport.Width / NothingEngine.Component.Game.GraphicsDevice.Viewport.AspectRatio;

            menuPanel = new Sprite2D("menuPanel",
                                            panelPosition,
                                            new Point(NothingEngine.Component.Game.GraphicsDevice.Viewport.Width, NothingEngine.Component.Game.GraphicsDevice.Viewport.Height),
                                            0f,
                                            MenuPanel,
                                            NothingEngine.ReferencePoint.MiddleCenter,
                                            Color.White);

            ChildObjects.Add(menuPanel);

            buttons = new Button[NumberOfButtons];

            Vector3 pos = new Vector3((panelPosition.X + buttonOffset.X), buttonOffset.Y, buttonOffset.Z);

            // Every button takes A and Enter as its press triggers and routes both its gamepad and
            // key events to handlers that end in ButtonSelected. The object ID given here is what
            // ButtonSelected matches on.
            buttons[0] = new Button("OptionsButton",
                                                  pos,
                                                  OptionsInactiveAsset,
                                                  OptionsSelectedAsset,
                                                  OptionsSelectedAsset,
                                                  Buttons.A,
                                                  Keys.Enter);
            buttons[0].Scale = optionButtonScale;
            buttons[0].ReferencePoint = ReferencePoint.UpperCenter;
            buttons[0].buttonEvent = new NothingEngine.buttoneventdelegate(ButtonPressed);
            buttons[0].keyEvent = new NothingEngine.keyeventdelegate(KeyPressed);
            buttons[0].LeftMouseButton = Buttons.A;

            // The next button goes directly below, with a 4-pixel gap, measured from the upper
            // centre anchor set above.
            pos.Y += (buttons[0].ImageSize.Y + 4);

            buttons[1] = new Button("HowToPlayButton",
                                                  pos,
                                                  HowToPlayInactiveAsset,
                                                  HowToPlaySelectedAsset,
                                                  HowToPlaySelectedAsset,
                                                  Buttons.A,
                                                  Keys.Enter);
            buttons[1].Scale = buttonScale;
            buttons[1].ReferencePoint = ReferencePoint.UpperCenter;
            buttons[1].buttonEvent = new NothingEngine.buttoneventdelegate(ButtonPressed);
            buttons[1].keyEvent = new NothingEngine.keyeventdelegate(KeyPressed);
            buttons[1].LeftMouseButton = Buttons.A;
            
            pos.Y += (buttons[1].ImageSize.Y + 4);

            buttons[2] = new Button("BestiaryButton",
                                                  pos,
                                                  BestiaryInactiveAsset,
                                                  BestiarySelectedAsset,
                                                  BestiarySelectedAsset,
                                                  Buttons.A,
                                                  Keys.Enter);
            buttons[2].Scale = buttonScale;
            buttons[2].ReferencePoint = ReferencePoint.UpperCenter;
            buttons[2].buttonEvent = new NothingEngine.buttoneventdelegate(ButtonPressed);
            buttons[2].keyEvent = new NothingEngine.keyeventdelegate(KeyPressed);
            buttons[2].LeftMouseButton = Buttons.A;
            
            pos.Y += (buttons[2].ImageSize.Y + 4);

            buttons[3] = new Button("BackButton",
                                                                pos,
                                                                BackInactiveAsset,
                                                                BackSelectedAsset,
                                                                BackSelectedAsset,
                                                                Buttons.A,
                                                                Keys.Enter);
            buttons[3].Scale = buttonScale;
            buttons[3].ReferencePoint = ReferencePoint.UpperCenter;
            buttons[3].buttonEvent = new NothingEngine.buttoneventdelegate(ButtonPressed);
            buttons[3].keyEvent = new NothingEngine.keyeventdelegate(KeyPressed);
            buttons[3].LeftMouseButton = Buttons.A;

            //center the entire group of buttons veritcally
            int groupHeight = 0;
            // Sums each image height plus the same 4-pixel gap, so the total includes a trailing
            // gap after the back button.
            foreach (Button button in buttons)
            {
                groupHeight += ((int)button.ImageSize.Y + 4);
            }

            // Half the space left over; integer division drops an odd pixel. Example: a viewport
            // 720 high and four images 100 high give groupHeight 416 and an offset of 152, putting
            // the first button at 60 + 152 = 212.
            int buttonOffsetForVerticalCenter = (NothingEngine.Component.Game.GraphicsDevice.Viewport.Height - groupHeight) / 2;
            foreach (Button button in buttons)
            {
                button.Position += new Vector3(0, buttonOffsetForVerticalCenter, 0);
            }

            ChildObjects.AddRange(buttons);
        }

        /// <summary>
        /// Gamepad press handler; the pressed button value is ignored and the sender decides the
        /// action.
        /// </summary>
        private void ButtonPressed(object sender, Buttons button)
        {
            ButtonSelected(sender);
        }

        /// <summary>
        /// Picks the target by the sender's object ID. The sender must be a Button or the cast
        /// throws, and an ID matching none of the four does nothing. Back goes through
        /// JumpToLastMenu instead of naming a fixed scene.
        /// </summary>
        private void ButtonSelected(object sender)
        {
            Button b = (Button)sender;
            if (b.objectID == "OptionsButton")
            {
                stateMachine.CurrentScene = Tower_Defense.State_Machine.StateMachine.Scenes.Options;
            }
            else if(b.objectID == "BestiaryButton")
            {
                stateMachine.CurrentScene = Tower_Defense.State_Machine.StateMachine.Scenes.Bestiary;
            }
            else if (b.objectID == "HowToPlayButton")
            {
                stateMachine.CurrentScene = Tower_Defense.State_Machine.StateMachine.Scenes.HowToPlay;
            }
            else if (b.objectID == "BackButton")
            {
                stateMachine.JumpToLastMenu();
            }
        }

        /// <summary>
        /// Keyboard counterpart of ButtonPressed; the key value is likewise ignored.
        /// </summary>
        private void KeyPressed(object sender, Keys key)
        {	
            ButtonSelected(sender);
        }

        public override void Draw(GameTime gameTime)
        {
            // Opens one sprite batch around the base draw, so the panel and buttons all draw
            // inside the same Begin and End pair.
            SpriteBatch spriteBatch = Component.GetService<SpriteBatch>();
            spriteBatch.Begin();
            base.Draw(gameTime);
            spriteBatch.End();
        }

        private void DecrementSelectedButton()
        {
            // Wraps from the first button to the last: 0 goes to 3.
            if (selectedButton - 1 >= 0)
                selectedButton--;
            else
                selectedButton = NumberOfButtons - 1;
        }

        private void IncrementSelectButton()
        {
            // Wraps from the last button to the first: 3 goes to 0.
            if (selectedButton + 1 < NumberOfButtons)
                selectedButton++;
            else
                selectedButton = 0;
        }

        public override void Update(GameTime gameTime)
        {
            // While the system guide overlay is open, the scene ignores input and skips the base
            // update entirely.
            if (Guide.IsVisible)
                return;

            // Moves the highlight from the previously shown button to the current one. A selection
            // changed further down is shown on the next Update.
            if (lastSelectedButton != selectedButton)
            {
                buttons[lastSelectedButton].isSelected = false;
                buttons[selectedButton].isSelected = true;
                lastSelectedButton = selectedButton;
            }

            // Up and down are both checked in the same frame, so pressing both moves up and then
            // back down.
            if (inputHelper.CheckMultipleButtonStates(upButtons, ButtonState.Pressed) ||
                inputHelper.CheckKeyboardState(Keys.Up, KeyState.Down))
            {
                DecrementSelectedButton();
                // Keeps stepping past disabled buttons; this needs at least one enabled button for
                // the loop to end.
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
            // Escape acts like the back button.
            if (inputHelper.CheckKeyboardState(Keys.Escape, KeyState.Down))
            {
                NothingEngine.Component.GetService<StateMachine>().JumpToLastMenu();
            }
            
            // Runs last, so the child buttons update after the selection has changed.
            base.Update(gameTime);
        }

    }
}
