/*
 * Skill whose modifier grows by 0.01 per level and is rounded to two decimal places, so level 3
 * gives 0.03. The description lists this value as a percentage for the current level and also
 * shows the next level while the level is below MaxSkill.
 */
using System;

namespace Tower_Defense.Generals.Skills
{
    public class AccuracySkill : Skill
    {
        private const float Modifier = 0.01f;

        public AccuracySkill() : base("Accuracy", 1, "Increases Weakness Bonuses For Archers") { }

        public override string GetValueDescription()
        {
            string valueDescription = description + "\nCurrent Level:\n";
            valueDescription += "+" + (GetModifier() * 100) + "% Weakness Damage\n";
            if (value < MaxSkill)
                valueDescription += "Next Level:\n+" + (GetModifier(value + 1) * 100) + "% Weakness Damage\n";
            return valueDescription;
        }

        //return a fraction
        public override float GetModifier()
        {
            return (float)Math.Round(value * Modifier, 2);
        }

        //return a fraction
        public override float GetModifier(int value)
        {
            // Uses the level passed in rather than the current one, which lets the description
            // preview value + 1.
            return (float)Math.Round(value * Modifier, 2);
        }
    }
}
