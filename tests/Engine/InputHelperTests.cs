/*
 * Checks that an InputHelper made with empty keyboard states and no players has no current player
 * and reports the left trigger as not pressed.
 */
using Microsoft.Xna.Framework.Input;
using NothingEngine;
using Xunit;

namespace KnightsOfJadora.Tests.Engine
{
    public class InputHelperTests
    {
        public InputHelperTests()
        {
            Assert.NotNull(TestGame.Game);
        }

        [Fact]
        public void NoButtonOfTheCurrentPlayerIsPressedBeforeAPlayerIsChosen()
        {
            InputHelper inputHelper = new InputHelper(new KeyboardState(), null, new KeyboardState(), null, null);

            Assert.Null(inputHelper.CurrentPlayer);
            Assert.False(inputHelper.CheckButton(Buttons.LeftTrigger, ButtonState.Pressed));
        }
    }
}
