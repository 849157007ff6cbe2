/*
 * Drives a radial menu of four rings with two buttons each, using faked keyboard input. It checks
 * that a direction opens its ring, that holding it steps through the ring, and that clicking the
 * selected button closes the menu. The constructor fakes no key, builds the buttons with empty
 * click handlers and centres a 400 by 400 menu at (640,360). Every sprite comes from Bare, so
 * nothing here is drawn.
 */
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using NothingEngine;
using NothingEngine.Objects;
using NothingEngine.User_Interface;
using Xunit;

namespace KnightsOfJadora.Tests.Engine
{
    public class RadialMenuTests
    {
        private Button[][] rings = new Button[4][];
        private RadialMenu menu;

        public RadialMenuTests()
        {
            Assert.NotNull(TestGame.Game);
            Press(Keys.None);
            for (int ring = 0; ring < 4; ring++)
            {
                rings[ring] = new Button[2];
                for (int i = 0; i < 2; i++)
                {
                    // Each button has three bare sprites and answers gamepad A or Enter. An empty
                    // buttonEvent means a click does nothing beyond what the menu itself does.
                    rings[ring][i] = new Button("button" + ring + i, Vector3.Zero, new[] { Bare(), Bare(), Bare() }, Buttons.A, Keys.Enter);
                    rings[ring][i].buttonEvent = delegate { };
                }
            }
            menu = new RadialMenu("radialMenu", new Vector3(640, 360, 0), Bare(), Bare(), Bare(),
                rings[0], rings[1], rings[2], rings[3]);
            menu.RadialMenuSize = new Point(400, 400);
        }

        [Fact]
        public void ADirectionOpensItsRingAndPressingItAgainStepsThroughTheRing()
        {
            menu.Update(new GameTime());
            Assert.False(menu.IsEnabled || menu.IsVisible);

            // Right opens ring 1 and selects its first button. Both buttons lie right of the
            // centre, further out in x than in y.
            Press(Keys.Right);
            menu.Update(new GameTime());
            Assert.True(menu.IsEnabled && menu.IsVisible);
            Assert.True(rings[1][0].isSelected);
            Assert.All(rings[1], button => Assert.True(button.Position.X - 640 > System.Math.Abs(button.Position.Y - 360)));

            // A further Update with Right still held steps to the ring's second button and
            // deselects the first.
            menu.Update(new GameTime());
            Assert.True(rings[1][1].isSelected);
            Assert.False(rings[1][0].isSelected);

            // W switches to ring 0, above the centre, selects its first button and clears the
            // selection in ring 1.
            Press(Keys.W);
            menu.Update(new GameTime());
            Assert.True(rings[0][0].isSelected);
            Assert.False(rings[1][1].isSelected);
            Assert.All(rings[0], button => Assert.True(360 - button.Position.Y > System.Math.Abs(button.Position.X - 640)));

            // Disabling the menu also hides it.
            menu.IsEnabled = false;
            Assert.False(menu.IsVisible);
        }

        [Fact]
        public void PressingTheSelectedButtonClosesTheMenu()
        {
            Press(Keys.Down);
            menu.Update(new GameTime());
            Assert.True(rings[2][0].isSelected);

            rings[2][0].Click(Buttons.A);
            Assert.False(menu.IsEnabled || menu.IsVisible);
        }

        /// <summary>
        /// A sprite with no texture: the menu lays it out but these tests never draw it.
        /// </summary>
        private static Sprite2D Bare()
        {
            // GetUninitializedObject makes a Sprite2D without running any constructor, so no
            // texture or content is loaded and every field keeps its default value.
            return (Sprite2D)RuntimeHelpers.GetUninitializedObject(typeof(Sprite2D));
        }

        private static void Press(Keys key)
        {
            new InputHelper(new KeyboardState(key), null, new KeyboardState(), null, null);
        }
    }
}
