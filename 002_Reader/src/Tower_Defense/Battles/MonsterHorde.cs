/*
 * Tracks one horde's release schedule. ReadyToRelease is called repeatedly with the current game
 * time. Every ReleaseInterval milliseconds it draws a batch, sized by the emitter, out of
 * quantityLeft. It then lets that batch out one monster at a time, at most one per Emitter.Step
 * milliseconds. MonsterWave sets WaveStartTime when the wave begins, calls ReadyToRelease on each
 * update and checks HordeComplete to know when the horde is finished.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using NothingEngine.Objects;

namespace Tower_Defense.Battles
{
    public class MonsterHorde
    {
        public string MonsterID;
        public int Quantity;

        public int Duration;
        public int ReleaseInterval;

        public MonsterEmitter Emitter;

        private double lastRelease;
        private double lastAdd;
        /// <summary>
        /// quantityLeft counts monsters not yet drawn into a batch. NumberLeftToRelease counts
        /// monsters already drawn but not yet let out.
        /// </summary>
        private int quantityLeft;
        public int NumberLeftToRelease;

        private double millsBetweenRelease;

        public MonsterHorde()
            : this("", 0, 0, 0, new MonsterEmitter()) { }

        public MonsterHorde(string monsterID,
                            int quantity,
                            int duration,
                            int releaseInterval,
                            int max,
                            int variance,
                            float step)
            : this(monsterID, quantity, duration, releaseInterval, new MonsterEmitter(max, variance, step)) { }

        public MonsterHorde(string monsterID,
            int quantity,
            int duration,
            int releaseInterval,
            MonsterEmitter emitter)
        {
            this.MonsterID = monsterID;
            this.Quantity = quantity;
            // quantityLeft starts at the full Quantity. millsBetweenRelease takes its own copy of
            // the interval, so a later change to ReleaseInterval does not change the timing.
            this.quantityLeft = this.Quantity;
            this.Duration = duration;
            this.Emitter = emitter;
            this.millsBetweenRelease = releaseInterval;
            this.ReleaseInterval = releaseInterval;

        }

        public double WaveStartTime
        {
            set { lastRelease = value; }
        }

        /// <summary>
        /// Determines whether the horde is complete and can be cleared from the basket
        /// </summary>
        public bool HordeComplete
        {
            get { return quantityLeft <= 0 && NumberLeftToRelease == 0; }

        }
        /// <summary>
        /// This flag starts true, so the first call draws a batch right away.
        /// </summary>
        bool readyToRelease = true;
        /// <summary>
        /// Determines if the next monster can be released from the emitter
        /// </summary>
        /// <param name="gameTime"></param>
        /// <returns></returns>
        public bool ReadyToRelease(TimeSpan gameTime)
        {

            //Sets up how many monsters need to be released
            if (readyToRelease && quantityLeft >= 0)
            {
                readyToRelease = false;
                // The emitter's batch size is clamped to between 0 and quantityLeft. For example,
                // with quantityLeft 3 and ReleaseNumber 5, the batch is 3 and quantityLeft drops
                // to 0.
                int releaseNumber = (int)MathHelper.Clamp(Emitter.ReleaseNumber(), 0, quantityLeft);
                NumberLeftToRelease += releaseNumber;
                quantityLeft -= releaseNumber;
                lastRelease = gameTime.TotalMilliseconds;
            }
            else if(gameTime.TotalMilliseconds - lastRelease >= millsBetweenRelease)
            {
                // Once a full interval has passed since the last batch, this call only sets the
                // flag, and the next call draws the batch. For example, with an interval of 2000
                // and a batch at 1000 ms, a call at 3000 ms sets the flag.
                readyToRelease = true;
            }

            //If the game has waited enough time for the next monster to be added to the game
            if (NumberLeftToRelease > 0 && gameTime.TotalMilliseconds - lastAdd >= Emitter.Step)
            {
                // Each true result stands for exactly one monster, and MonsterWave raises its add
                // event once for it.
                lastAdd = gameTime.TotalMilliseconds;
                NumberLeftToRelease--;
                return true;
            }

            return false;
        }

        public MonsterHorde Clone()
        {
            // This is a shallow copy: the clone shares the same Emitter object and carries over
            // the current counters and timers.
            return (MonsterHorde)this.MemberwiseClone();
        }

    }
}
