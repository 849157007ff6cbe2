using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace NothingEngine.Threading
{
    /// <summary>
    /// Runs timed pieces of work on the game's update: each runs after its delay, once or again after every delay,
    /// until it is killed.
    /// </summary>
    public class ThreadManager : GameBaseComponent
    {
        #region Fields
        /// <summary>
        /// One piece of work. A nextRun below zero means not yet scheduled. The first Update that
        /// sees it sets nextRun to that update's time plus delay, so the delay counts from that
        /// update, not from AddThread.
        /// </summary>
        private class GameWork
        {
            public ThreadCodeDelegate code;
            public double delay;
            public double nextRun = -1;
            public bool runOnce;
        }

        private Dictionary<int, GameWork> threads = new Dictionary<int, GameWork>();
        private int threadCount;
        #endregion Fields

        #region Constructors
        public ThreadManager()
            : base("ThreadManager")
        {
            // Constructing it is enough to have Update called each frame and to register it as the
            // ThreadManager service. Component.Game must already be set.
            Component.Game.Components.Add(this);
            Component.AddService<ThreadManager>(this);
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// How many threads have been added; the next thread gets this number as its id.
        /// </summary>
        public int ThreadCount
        {
            get { return threadCount; }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Adds work that runs after delay milliseconds, once or every delay milliseconds. Returns its id.
        /// </summary>
        public int AddThread(ThreadCodeDelegate code, int delay, bool runOnce)
        {
            GameWork work = new GameWork();
            work.code = code;
            work.delay = delay;
            work.runOnce = runOnce;
            lock (threads)
            {
                // Ids come from a counter that only grows, so a killed id is never handed out
                // again.
                threads.Add(threadCount, work);
                return threadCount++;
            }
        }

        /// <summary>
        /// As AddThread(code, delay, runOnce); the processor affinity is the Xbox hardware thread, and all work runs on the
        /// game's own thread here.
        /// </summary>
        public int AddThread(ThreadCodeDelegate code, int delay, int processorAffinity, bool runOnce)
        {
            return AddThread(code, delay, runOnce);
        }

        /// <summary>
        /// Stops the work with the id.
        /// </summary>
        public void KillThread(int id)
        {
            lock (threads)
            {
                // Removing an unknown or already killed id does nothing.
                threads.Remove(id);
            }
        }

        public override void Update(GameTime gameTime)
        {
            double now = gameTime.TotalGameTime.TotalMilliseconds;
            // Due work is collected under the lock and run after it is released. This lets running
            // work add or kill threads without changing the dictionary while it is enumerated.
            // Work added during this update is first looked at next update.
            List<KeyValuePair<int, GameWork>> due = new List<KeyValuePair<int, GameWork>>();
            lock (threads)
            {
                foreach (KeyValuePair<int, GameWork> pair in threads)
                {
                    if (pair.Value.nextRun < 0)
                    {
                        pair.Value.nextRun = now + pair.Value.delay;
                    }
                    // With a delay of 0, work is due in the same update that schedules it.
                    if (now >= pair.Value.nextRun)
                    {
                        due.Add(pair);
                    }
                }
            }
            foreach (KeyValuePair<int, GameWork> pair in due)
            {
                lock (threads)
                {
                    // work killed by work that ran before it in this update does not run
                    if (!threads.ContainsKey(pair.Key))
                    {
                        continue;
                    }
                }
                // Once-only work is removed before its code runs, so it is gone even if the code
                // throws.
                if (pair.Value.runOnce)
                {
                    KillThread(pair.Key);
                }
                else
                {
                    // The next run counts from this update, not from the missed due time, so at
                    // most one run happens per update. Example: delay 100, due at 1000, update at
                    // 1030 gives a next run at 1130.
                    pair.Value.nextRun = now + pair.Value.delay;
                }
                pair.Value.code(gameTime);
            }
            base.Update(gameTime);
        }
        #endregion Methods
    }
}
