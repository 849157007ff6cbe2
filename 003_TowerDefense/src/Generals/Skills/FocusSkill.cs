/*
 * A skill whose bonus is one point of magic damage per three levels above the first. The modifier
 * is floor((level - 1) / 3), so levels 1–3 give 0, levels 4–6 give 1 and level 7 gives 2. The
 * description shows the current bonus and, while the level is below MaxSkill, the bonus at the
 * next level.
 */
using System;

namespace Tower_Defense.Generals.Skills
{
    public class FocusSkill : Skill
    {
        private const int Reduction = 1;
        private const float Modifier = 3f;

        public FocusSkill()
            : base("Focus", 1, "Increases Magic Potency For Mages")
        {
        }

        public override string GetValueDescription()
        {
            string valueDescription = description + "\nCurrent Level:\n";
            valueDescription = valueDescription + "+" + GetModifier().ToString() + " Magic Damage\n";
            if (value < MaxSkill)
            {
                valueDescription = valueDescription + "Next Level:\n+" + GetModifier(value + 1).ToString() + " Magic Damage\n";
            }
            return valueDescription;
        }

        public override float GetModifier()
        {
            return (int)Math.Floor((value - Reduction) / Modifier);
        }

        public override float GetModifier(int value)
        {
            return (int)Math.Floor((value - Reduction) / Modifier);
        }
    }
}
