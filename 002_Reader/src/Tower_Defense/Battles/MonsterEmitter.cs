/*
 * Stores how many monsters to release and picks a random release count from a range set by Max and
 * Variance.
 */
using System;

namespace Tower_Defense.Battles
{
    public class MonsterEmitter
    {
        #region Variables

        static Random randomNumber = new Random();
        public int Max;
        public int Variance;
        public float Step;

        #endregion

        #region Constructors

        public MonsterEmitter()
            : this(0, 0, 0.0f)
        {

        }

        public MonsterEmitter(int max, int variance, float step)
        {
            this.Max = max;
            this.Variance = variance;
            this.Step = step;
        }

        #endregion

        public int ReleaseNumber()
        {
            // The upper bound of Next is exclusive, so Max 10 and Variance 3 give a value from 7
            // to 10 inclusive.
            return randomNumber.Next(Max - Variance, Max + 1);
        }
    }
}
