/*
 * A victory panel that puts a parchment sprite in the middle of the screen and stacks a title, the
 * results text and, when the battle offers an unlockable, a line saying whether it was earned. If
 * it was earned, a slot panel for the item follows. Each element is placed from the bottom of the
 * one above, plus lineSpacing. Update calls the supplied doneEvent when the input helper reports
 * A, B or Start pressed, or Enter or Escape down. Draw renders the parchment first and the labels
 * on top of it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NothingEngine;
using NothingEngine.Objects;
using NothingEngine.User_Interface;
using Microsoft.Xna.Framework.Input;
using Tower_Defense.Unlockables;

namespace Tower_Defense.User_Interface
{
    public class BattleWonResults : Sprite2D
    {
        #region constants & readonly
        private const string BackgroungAsset = "Backgrounds\\Parchment Background";

        private const string TitleText = "Victory!";
        /// <summary>
        /// The panel size is passed to the base sprite. Half its height, 175, sets how far the
        /// title sits above the centre.
        /// </summary>
        private static Point ResultsSize = new Point(500, 350);
        private const float padding = 16f;
        private const float lineSpacing = 4f;
        #endregion

        #region properties
        private Color titleColor = Color.Black;
        private InputHelper inputHelper;

        private Label title;
        private Vector2 titleScale = new Vector2(1f);

        private Label result;
        private Vector2 resultScale = new Vector2(1f);
        private Color resultColor = Color.Black;

        private Label unlockableResult;
        private Vector2 unlockableResultScale = new Vector2(1f);
        private Color unlockableResultColor = Color.Black;

        private UnlockableSlotPanel unlockablePanel;

        private EventHandler doneEvent;
        #endregion

        private Buttons[] doneButtons = new Buttons[] 
        {
            Buttons.A,
            Buttons.B,
            Buttons.Start,
        };
        private Keys[] doneKeys = new Keys[] 
        {
            Keys.Enter,
            Keys.Escape,
        };

        /// <summary>
        /// The title top sits padding below the panel's top edge: on a 720-pixel-high viewport that
        /// is 360 - 175 + 16 = 201. If hasUnlockable is false, neither the unlock line nor the
        /// panel is created. If it is true and unlockable is null, only the "No" line appears.
        /// </summary>
        public BattleWonResults(string resutlsText, bool hasUnlockable, Unlockable unlockable, string type, EventHandler doneEvent)
            : base("BattleWonResults", new Vector3(), BattleWonResults.ResultsSize, 0.0f, SpriteEffects.None, BackgroungAsset, ReferencePoint.MiddleCenter, Color.White)
        {
            //set position centered
            Position = new Vector3(Component.Game.GraphicsDevice.Viewport.Width / 2, Component.Game.GraphicsDevice.Viewport.Height / 2, 0);
            //titlelabel
            title = new Label(
                Component.Game.FontManager["Pescadero"],
                TitleText,
                new Vector3(this.Position.X, this.Position.Y - (this.size.Y / 2) + padding, 0),
                ReferencePoint.TopCenter,
                titleColor);
            title.Scale = titleScale;

            //result label with # of stars
            result = new Label(
                Component.Game.FontManager["Pescadero"],
                resutlsText,
                new Vector3(this.Position.X, this.title.Position.Y + this.title.Size.Y + lineSpacing, 0),
                ReferencePoint.TopCenter,
                resultColor);
            result.Scale = resultScale;

            //line stating whether the unlockable was earned, yes or no

            if (hasUnlockable)
            {
                // For example, type "Tower" gives "Tower Unlocked: Yes" or "Tower Unlocked: No".
                string text = type + " Unlocked: ";
                if (unlockable != null)
                {
                    text += "Yes";
                }
                else
                {
                    text += "No";
                }

                unlockableResult = new Label(
                    Component.Game.FontManager["Pescadero"],
                    text,
                    this.result.Position + new Vector3(0, result.Size.Y + lineSpacing, 0),
                    ReferencePoint.TopCenter,
                    unlockableResultColor);
                unlockableResult.Scale = unlockableResultScale;

                // panel showing the unlocked item below the unlock line
                if (unlockable != null)
                {
                    unlockablePanel = new UnlockableSlotPanel(
                        "UnlockablePanel",
                        new Vector3(),
                        0,
                        unlockable,
                        Buttons.A,
                        Keys.A);
                    // Offsets x from the result label's centre line by half the slot image width
                    // and places the panel just below the unlock line.
                    unlockablePanel.Position = new Vector3(this.result.Position.X - unlockablePanel.ActiveImage.Size.X / 2, this.unlockableResult.Position.Y + unlockableResult.Size.Y + lineSpacing, 0);
                }
            }


            inputHelper = Component.GetService<InputHelper>();

            //hook up the doneEvent to the event firing
            this.doneEvent = doneEvent;
        }

        #region updating
        public override void Update(GameTime gameTime)
        {
            if (inputHelper.CheckMultipleButtonStates(doneButtons, ButtonState.Pressed))
            {
                // doneEvent is called without a null check, so the constructor's caller must pass
                // a handler.
                doneEvent(this, new EventArgs());
            }
            else if (inputHelper.CheckMultipleKeyStates(doneKeys, KeyState.Down))
            {
                doneEvent(this, new EventArgs());
            }
        }

        #endregion

        #region drawing
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            title.Draw(gameTime);
            result.Draw(gameTime);
            // Both optional elements are null when there is no unlockable line or no earned item,
            // so they are drawn only when they exist.
            if (unlockableResult != null)
            {
                unlockableResult.Draw(gameTime);
            }
            if (unlockablePanel != null)
            {
                unlockablePanel.Draw(gameTime);
            }
        }
        #endregion
    }
}
