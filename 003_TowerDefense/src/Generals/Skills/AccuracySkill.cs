using System;

namespace Tower_Defense.Generals.Skills
{
    public class AccuracySkill : Skill
    {
        private const float Modifier = 0.01f;

        public AccuracySkill() : base("Accuracy", 1, "Increases Weakness Bonuses For Archers") { }

        public override string GetValueDescription()
        {
            string modeString = description + "\nCurrent Level:\n";
            modeString += "+" + (GetModifier() * 100) + "% Weakness Damage\n";
            if (value < MaxSkill)
                modeString += "Next Level:\n+" + (GetModifier(value + 1) * 100) + "% Weakness Damage\n";
            return modeString;
        }

        //return a fraction
        public override float GetModifier()
        {
            return (float)Math.Round(value * Modifier, 2);
        }

        //return a fraction
        public override float GetModifier(int value)
        {
            return (float)Math.Round(value * Modifier, 2);
        }
    }
}
