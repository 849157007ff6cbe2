/*
 * Runs an on-screen timer given 1000 through 90 updates of 16 ms, 1440 ms in all. It checks that
 * the finish delegate ran exactly once, not once per update after the time ran out.
 */
using System;
using Microsoft.Xna.Framework;
using NothingEngine;
using NothingEngine.Objects;
using Xunit;

namespace KnightsOfJadora.Tests.Engine
{
    public class OnScreenTimerTests
    {
        public OnScreenTimerTests()
        {
            Assert.NotNull(TestGame.Game);
        }

        [Fact]
        public void TheTimerSaysItIsDoneOnce()
        {
            int done = 0;
            OnScreenTimer timer = new OnScreenTimer("timer", Vector3.Zero, "User Interface\\Clock\\Clock",
                new Sprite2D("hand", "User Interface\\Clock\\ClockNeedle", ReferencePoint.BottomCenter), Vector3.Zero, 1000,
                delegate { done++; });

            for (int frame = 0; frame < 90; frame++)
            {
                timer.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16)));
            }
            Assert.Equal(1, done);
        }
    }
}
