/*
 * Draws progress bars into a 40 by 10 picture through TestGame.Drawn with a one-pixel white
 * texture, then checks single pixels. The pixels run row by row, 40 to a row. Index 25 is column
 * 25 of the top row, and 5 × 40 + 34 is column 34 of row 5.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NothingEngine;
using NothingEngine.Objects;
using NothingEngine.User_Interface;
using Xunit;

namespace KnightsOfJadora.Tests.Engine
{
    /// <summary>
    /// The progress bars drawn on the test game's graphics device into a small picture.
    /// </summary>
    public class ProgressBarTests : IDisposable
    {
        private GraphicsDevice device;
        private Texture2D pixel;

        public ProgressBarTests()
        {
            device = TestGame.Game.GraphicsDevice;
            Component.AddService<SpriteBatch>(new SpriteBatch(device));
            pixel = new Texture2D(device, 1, 1);
            pixel.SetData(new[] { Color.White });
        }

        public void Dispose()
        {
            pixel.Dispose();
        }

        [Fact]
        public void TheShadowMovesWithItsOffset()
        {
            ProgressBar bar = new ProgressBar("bar", new Rectangle(0, 0, 10, 10), pixel, 0, 1, 1);
            bar.ShadowColor = Color.Red;
            bar.ShadowOffset = new Point(20, 0);

            Color[] drawn = Draw(bar.Draw);
            // The 10 by 10 bar covers columns 0–9. Shifted 20 to the right, its red shadow covers
            // columns 20–29, so column 25 holds only the shadow.
            Assert.Equal(Color.Red, drawn[25]);
        }

        [Fact]
        public void ASegmentedBarFullBeyondItsMaximumDrawsItsSegmentsFull()
        {
            SegmentedProgressBar bar = new SegmentedProgressBar("segments", Vector3.Zero, null, 10, 2, 8, 0, 0, 3, 0,
                Color.Black, Color.Green, Color.Black);
            new Sprite2D("spriteBatch", pixel).SetGame();
            // The test treats 5 as beyond the bar's maximum. The pixel at column 34, row 5 must
            // show the full colour, green.
            bar.Value = 5;

            Color[] drawn = Draw(bar.Draw);
            Assert.Equal(Color.Green, drawn[5 * 40 + 34]);
        }

        private Color[] Draw(Action<GameTime> draw)
        {
            return TestGame.Drawn(40, 10, draw);
        }
    }
}
