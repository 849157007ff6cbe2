/*
 * Builds a message box over a 300 by 200 background with three 100 by 40 buttons. It checks the
 * button layout, keyboard movement between rows, and where the message is drawn. The constructor
 * registers a SpriteBatch service and makes the two textures, which Dispose releases. Open fakes
 * the keyboard before creating the box and keeps the plain buttons in the buttons field so tests
 * can read their positions.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NothingEngine;
using NothingEngine.Objects;
using NothingEngine.User_Interface;
using Xunit;
using MessageBox = NothingEngine.User_Interface.MessageBox;

namespace KnightsOfJadora.Tests.Engine
{
    /// <summary>
    /// A message box in the middle of the screen with three buttons, two to a row.
    /// </summary>
    public class MessageBoxTests : IDisposable
    {
        private GraphicsDevice device;
        private Texture2D background, buttonImage;
        private Sprite2D[] buttons;

        public MessageBoxTests()
        {
            device = TestGame.Game.GraphicsDevice;
            Component.AddService<SpriteBatch>(new SpriteBatch(device));
            background = new Texture2D(device, 300, 200);
            buttonImage = new Texture2D(device, 100, 40);
        }

        public void Dispose()
        {
            background.Dispose();
            buttonImage.Dispose();
        }

        [Fact]
        public void TheButtonsFillTheRowsOfTheBoxAndUpAndDownMoveBetweenTheRows()
        {
            MessageBox box = Open(Keys.Down);
            // Buttons 0 and 1 share the top row and button 2 is on a lower row. Every button must
            // lie horizontally inside the box's rectangle.
            Assert.Equal(buttons[0].Position.Y, buttons[1].Position.Y);
            Assert.True(buttons[2].Position.Y > buttons[0].Position.Y);
            Assert.All(buttons, button => Assert.InRange(button.Position.X, (float)box.Rect.Left, (float)(box.Rect.Right - button.Size.X)));
            // Down was held when the box was made, so one Update moves the selection to the lower
            // row, whose only button is index 2.
            box.Update(new GameTime());
            Assert.Equal(2, box.SelectedButtonIndex);

            box = Open(Keys.Up);
            // With Up held and the selection on the lower row, one Update must move it to either
            // button of the top row.
            box.SelectedButtonIndex = 2;
            box.Update(new GameTime());
            Assert.Contains(box.SelectedButtonIndex, new[] { 0, 1 });
        }

        [Fact]
        public void TheMessageIsCentredOnTheBox()
        {
            MessageBox box = Open(Keys.None);
            buttons[0].SetGame();
            Color[] drawn = TestGame.Drawn(device.Viewport.Width, device.Viewport.Height, box.Draw);
            // Collects the column of every pixel with any alpha. The midpoint of the leftmost and
            // rightmost columns must be within 4 pixels of box.Position.X, which the test treats
            // as the box's centre.
            int[] columns = Enumerable.Range(0, drawn.Length).Where(i => drawn[i].A > 0).Select(i => i % device.Viewport.Width).ToArray();
            Assert.InRange((columns.Min() + columns.Max()) / 2f, box.Position.X - 4, box.Position.X + 4);
        }

        /// <summary>
        /// Opens the box with the key down (the box and its buttons read the input of the moment they are made).
        /// </summary>
        private MessageBox Open(Keys key)
        {
            new InputHelper(new KeyboardState(key), null, new KeyboardState(), null, null);
            // Each call makes three new buttons and three selected images from the same texture.
            // It replaces the field, so later checks read the newest box's buttons.
            buttons = Enumerable.Range(0, 3).Select(i => new Sprite2D("button" + i, buttonImage)).ToArray();
            Sprite2D[] selected = Enumerable.Range(0, 3).Select(i => new Sprite2D("selected" + i, buttonImage)).ToArray();
            return new MessageBox(background, buttons, selected, "Game Over", delegate { }, Color.White, Color.White, 4);
        }
    }
}
