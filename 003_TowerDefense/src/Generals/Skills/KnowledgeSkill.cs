/*
 * Describes a skill that cuts the gold cost of special abilities by 2% per level. It reports the
 * current level's reduction and, below the maximum level, the next level's reduction.
 */
using System;
using Tower_Defense.Unlockables;

namespace Tower_Defense.Generals.Skills
{
    public class KnowledgeSkill : Skill
    {
        /// <summary>
        /// Each level subtracts 0.02, so level 3 gives 0.06, which is shown as a 6% reduction.
        /// </summary>
        private const float Modifier = .02f;  //2% reduction per level 
        public KnowledgeSkill()
            : base("Knowledge", 1, "Reduces Special Ability Cost")
        { }

        public override string GetValueDescription()
        {
            string valueDescription = Description + "\nCurrent Level:\n";

            // Multiplies by 100 to turn the fraction into a percent for display.
            valueDescription += "-" + (GetModifier()) * 100 + "% Gold\n";

            if (value < MaxSkill)
                valueDescription += "Next Level:\n-" + GetModifier(value + 1) * 100 + "% Gold\n";

            return valueDescription;

        }

        public override float GetModifier()
        {
            // Rounds to two decimals after scaling, so level 5 returns 0.1.
            return (float)Math.Round(value * Modifier, 2);
        }

        /// <summary>
        /// The parameter hides the field, so this computes any level's reduction, not only the
        /// current one.
        /// </summary>
        public override float GetModifier(int value)
        {
            return (float)Math.Round(value * Modifier, 2);
        }
    }
}
