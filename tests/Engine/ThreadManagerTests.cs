/*
 * Hand-made game times drive a ThreadManager to check three things: delayed work runs once its
 * delay has passed, repeating work runs again only after another full delay, and killed work stops
 * running. The delegates record the total game time they ran at, and that log is compared with the
 * expected order of runs.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using NothingEngine.Threading;
using Xunit;

namespace KnightsOfJadora.Tests.Engine
{
    public class ThreadManagerTests
    {
        /// <summary>
        /// The total time is the given milliseconds and each frame is 16 ms long; the recorded runs
        /// name this total.
        /// </summary>
        private static GameTime At(int milliseconds)
        {
            return new GameTime(TimeSpan.FromMilliseconds(milliseconds), TimeSpan.FromMilliseconds(16));
        }

        [Fact]
        public void WorkRunsAfterItsDelayOnceOrRepeatedlyUntilKilled()
        {
            Assert.NotNull(TestGame.Game);
            ThreadManager manager = new ThreadManager();
            List<string> runs = new List<string>();
            int once = manager.AddThread(delegate (GameTime t) { runs.Add("once@" + t.TotalGameTime.TotalMilliseconds); }, 100, true);
            int repeat = manager.AddThread(delegate (GameTime t) { runs.Add("repeat@" + t.TotalGameTime.TotalMilliseconds); }, 50, 4, false);

            // Ids are handed out one after another, and ThreadCount counts up to the last id
            // given.
            Assert.Equal(once + 1, repeat);
            Assert.Equal(repeat + 1, manager.ThreadCount);

            // Trace: at 60 only the 50 ms work is due. At 100 the 100 ms work runs, but the
            // repeating work waits because only 40 ms have passed since its run at 60. At 200 the
            // repeating work runs again.
            manager.Update(At(0));
            manager.Update(At(60));
            manager.Update(At(100));
            manager.Update(At(200));
            manager.KillThread(repeat);
            // After the kill, nothing runs at 300, although 100 ms have passed since the last
            // repeat.
            manager.Update(At(300));

            Assert.Equal(new[] { "repeat@60", "once@100", "repeat@200" }, runs);
        }
    }
}
