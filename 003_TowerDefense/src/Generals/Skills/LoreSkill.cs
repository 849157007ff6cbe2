/*
 * Skill that turns its level into a weakness-damage bonus of level times 0.01, rounded to two
 * decimals, and formats the current and next-level bonus for display.
 */
using System;

namespace Tower_Defense.Generals.Skills
{
    /// <summary>
    /// Increases Weakness Percentages
    /// </summary>
    public class LoreSkill : Skill
    {
        private const float Modifier = .01f;

        public LoreSkill()
            : base("Lore", 1, "Increases Weakness Bonuses For Mages")
        {

        }

        public override string GetValueDescription()
        {
            string valueDescription = Description + "\n" + "Current Level:\n";
            valueDescription += "+" + (GetModifier() * 100) + "% Weakness Damage\n";

            if (value < MaxSkill)
            {
                valueDescription += "Next Level:\n" + "+" + (GetModifier(value + 1) * 100) + "% Weakness Damage\n";
            }
            return valueDescription;
        }

        public override float GetModifier()
        {
            // Rounding to two decimals keeps the product in whole percent steps, e.g. level 3
            // gives 0.03, shown as about +3%; the overload below does the same for a given level.
            return (float)Math.Round(value * Modifier,2);
        }

        public override float GetModifier(int value)
        {
            return (float)Math.Round(value * Modifier,2);
        }
    }
}
