/*
 * Drives an ImageViewer with faked keyboard input. It checks page turning over three pages,
 * clamping of the page index, and that UnloadContent disables and hides the viewer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using NothingEngine;
using NothingEngine.User_Interface;
using NothingEngine.User_Interface.DataTypes;
using Xunit;

namespace KnightsOfJadora.Tests.Engine
{
    public class ImageViewerTests
    {
        [Fact]
        public void LeftAndRightTurnThePagesAndStopAtTheEnds()
        {
            // Creating the viewer registers it as the ImageViewer service and leaves it disabled
            // and hidden.
            ImageViewer viewer = new ImageViewer("imageViewer");
            Assert.Same(viewer, Component.GetService<ImageViewer>());
            Assert.False(viewer.Enabled || viewer.Visible);

            ImageViewerData pages = new ImageViewerData();
            foreach (string page in new[] { "Page 1", "Page 2", "Page 3" })
            {
                pages.ContentFiles.Add(new ContentFile { Location = page });
            }
            viewer.ImageData = pages;

            // Left on page 0 stays at 0, and Right and D each step forward. Right on the last page
            // stays at 2, and Left steps back to 1.
            Assert.Equal(0, PressAndUpdate(viewer, Keys.Left));
            Assert.Equal(1, PressAndUpdate(viewer, Keys.Right));
            Assert.Equal(2, PressAndUpdate(viewer, Keys.D));
            Assert.Equal(2, PressAndUpdate(viewer, Keys.Right));
            Assert.Equal(1, PressAndUpdate(viewer, Keys.Left));

            // Assigning the data again returns to page 0. An index past the end, 9, is clamped to
            // the last page, 2.
            viewer.ImageData = pages;
            Assert.Equal(0, viewer.CurrentImageIndex);
            viewer.CurrentImageIndex = 9;
            Assert.Equal(2, viewer.CurrentImageIndex);

            viewer.Enabled = viewer.Visible = true;
            viewer.UnloadContent();
            Assert.False(viewer.Enabled || viewer.Visible);

            TestGame.Game.Components.Remove(viewer);
            viewer.Dispose();
        }

        /// <summary>
        /// Makes a new InputHelper with the key down in the first keyboard state and nothing in the
        /// second. The viewer is expected to read that input on the Update that follows.
        /// </summary>
        private static int PressAndUpdate(ImageViewer viewer, Keys key)
        {
            new InputHelper(new KeyboardState(key), null, new KeyboardState(), null, null);
            viewer.Update(new GameTime());
            return viewer.CurrentImageIndex;
        }

        public ImageViewerTests()
        {
            Assert.NotNull(TestGame.Game);
        }
    }
}
