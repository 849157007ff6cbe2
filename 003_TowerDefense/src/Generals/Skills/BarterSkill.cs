/*
 * Skill that lowers gold cost by 2% per level, starting at level 1, and reports its current and
 * next-level reductions as percentages.
 */
using System;


namespace Tower_Defense.Generals.Skills
{
    /// <summary>
    /// Reduces troop placement cost
    /// </summary>
    public class BarterSkill : Skill
    {

        private const float Modifier = .02f;

        #region Construction

        public BarterSkill() : base("Barter", 1, "Reduces Troop Placement Cost") { }

        #endregion

        #region Public Methods

        public override string GetValueDescription()
        {
            string returnvalue = this.Description + "\n" + "Current Level:" + "\n";
            returnvalue += "-" + ((GetModifier()*100) ) + "% Gold" + "\n";

            // The next-level line is left out once the level reaches MaxSkill.
            if (value < this.MaxSkill)
                returnvalue += "Next Level:" + "\n-" + ((GetModifier(value + 1) * 100)) + "% Gold" + "\n";
            
            return returnvalue;
        }

        /// <summary>
        /// Returns the gold reduction percent
        /// </summary>
        public override float GetModifier()
        {
            // Rounded to two decimals; level 3 gives 0.06 and level 10 gives 0.2.
            return (float)Math.Round(this.value * Modifier,2);
        }

        public override float GetModifier(int value)
        {
            return (float)Math.Round(value * Modifier, 2);
        }
        #endregion
    }
}
