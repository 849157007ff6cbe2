/*
 * Checks buttons: a key among several pad buttons clicks a selected button, a click with no
 * handler and the setup of an animated button throw nothing, and text is centred on the button and
 * drawn only when a font is set. Each test gets a sprite batch service and a blank 200x40 texture,
 * and it starts with an input state in which no key is held.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NothingEngine;
using NothingEngine.Managers;
using NothingEngine.Objects;
using NothingEngine.User_Interface;
using Xunit;

namespace KnightsOfJadora.Tests.Engine
{
    public class ButtonTests : IDisposable
    {
        private GraphicsDevice device;
        private Texture2D blank;

        public ButtonTests()
        {
            device = TestGame.Game.GraphicsDevice;
            Component.AddService<SpriteBatch>(new SpriteBatch(device));
            // All button images use this texture; the bare button's empty result shows that they
            // add no pixels with alpha above zero.
            blank = new Texture2D(device, 200, 40);
            Press(Keys.None);
        }

        public void Dispose()
        {
            blank.Dispose();
        }

        [Fact]
        public void AButtonOfSeveralPadButtonsAndOneKeyIsClickedByTheKey()
        {
            Press(Keys.Enter);
            Button button = new Button("button", Vector3.Zero, Images(), new[] { Buttons.A, Buttons.Start }, Keys.Enter);
            button.buttonEvent = delegate { };
            Keys clicked = Keys.None;
            button.keyEvent = (sender, key) => clicked = key;
            button.isSelected = true;

            // Enter was pressed before the button was made, and the update hands that key to
            // keyEvent.
            button.Update(new GameTime());
            Assert.Equal(Keys.Enter, clicked);
        }

        [Fact]
        public void ClickingAButtonWithNoPressEventAndSettingUpAnAnimatedButtonAreHarmless()
        {
            // A click with no buttonEvent set must not throw.
            new Button("button", Vector3.Zero, Images(), Buttons.A, Keys.Enter).Click(Buttons.A);

            AnimatedSprite2D images = new AnimatedSprite2D("images", Vector3.Zero, Rectangle.Empty, 0f, SpriteEffects.None,
                blank, ReferencePoint.Center, Color.White, AnimatedSprite2D.CreateAnimationCollection(
                    new[] { "Inactive", "Selected", "Active" }, new[] { Point.Zero, Point.Zero, Point.Zero },
                    new[] { new Point(200, 40), new Point(200, 40), new Point(200, 40) },
                    new[] { new Point(200, 40), new Point(200, 40), new Point(200, 40) }, new[] { 1, 1, 1 },
                    new[] { 10, 10, 10 }, new[] { ReferencePoint.Center, ReferencePoint.Center, ReferencePoint.Center }));
            // The animated images hold Inactive, Selected and Active animations by name; SetGame
            // on such a button must not throw.
            new Button("animated", Vector3.Zero, images, Buttons.A, Keys.Enter).SetGame();
        }

        [Fact]
        public void TextSetThroughThePropertyIsCentredOnTheButtonAndIsNotDrawnWithoutAFont()
        {
            Button button = new Button("button", new Vector3(200, 50, 0), Images(), Buttons.A, Keys.Enter);
            button.SetText(Component.GetService<FontManager>()["Arial"], "I", Color.White, ReferencePoint.Center);
            // The new text replaces "I" and keeps the font and the centring set by SetText.
            button.Text = "Knights of Jadora";

            int[] columns = DrawnColumns(button);
            // The button is at x 200, so the middle of the drawn columns must lie within 4 pixels
            // of it.
            Assert.InRange((columns.Min() + columns.Max()) / 2f, 196f, 204f);

            Button bare = new Button("bare", new Vector3(200, 50, 0), Images(), Buttons.A, Keys.Enter);
            bare.Text = "Knights of Jadora";
            Assert.Empty(DrawnColumns(bare));
        }

        /// <summary>
        /// The columns of a picture of the button in which something was drawn.
        /// </summary>
        private int[] DrawnColumns(Button button)
        {
            Color[] drawn = TestGame.Drawn(400, 100, button.Draw);
            // Pixels come row by row in a 400-wide picture, so index % 400 is the column: index
            // 401 is column 1.
            return Enumerable.Range(0, drawn.Length).Where(i => drawn[i].A > 0).Select(i => i % 400).ToArray();
        }

        private Sprite2D[] Images()
        {
            Sprite2D[] images = new[] { new Sprite2D("inactive", blank), new Sprite2D("active", blank), new Sprite2D("selected", blank) };
            images[0].SetGame();
            return images;
        }

        private static void Press(Keys key)
        {
            // One keyboard state has only the given key down and the other has none.
            new InputHelper(new KeyboardState(key), null, new KeyboardState(), null, null);
        }
    }
}
