/*
 * Skill named Leadership whose modifier rises by one for every three levels above the first. Its
 * description text shows the modifier at the current level and, while below MaxSkill, at the next
 * level.
 */
using System;

namespace Tower_Defense.Generals.Skills
{
    public class LeadershipSkill : Skill
    {
        private const int Reduction = 1;
        private const float Modifier = 3;

        public LeadershipSkill()
            : base("Leadership", 1, "Increases Damage For Archers")
        {

        }

        public override String GetValueDescription()
        {
            String result = description + "\nCurrent Level:\n";
            result += "+" + GetModifier() + " Hitpoint(s)\n";
            if(value < MaxSkill)
            {
                result += "Next Level:\n" + "+" + GetModifier(value + 1) + " Hitpoint(s)\n";
            }
            return result;
        }

        public override float GetModifier()
        {
            // Example: level 1 gives floor(0/3)=0, level 4 gives 1 and level 7 gives 2; the int
            // cast drops any fraction before the value is returned as a float.
            return (int)Math.Floor((value-Reduction) / Modifier);
        }

        public override float GetModifier(int value)
        {
            return (int)Math.Floor((value-Reduction) / Modifier);
        }

    }
}
