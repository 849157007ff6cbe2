using System;

using Microsoft.Xna.Framework;

namespace Tower_Defense.Generals.Skills
{
    public class DisciplineSkill:Skill
    {
        /// <summary>
        /// The reduction amount.
        /// </summary>
        private const int Reduction = 1;

        /// <summary>
        /// The number of skill levels per bonus attack.
        /// </summary>
        private const float Modifier = 3f;
        
        public DisciplineSkill()
            : base("Discipline", 1, "Increases Attack Speed For Paladin Units")
        {

        }

        /// <summary>
        /// The bonus is shown as whole attacks, not as a percentage.
        /// </summary>
        public override string GetValueDescription()
        {
            // Returns a string representation of how the skill modifies the target stat
            string valueDescription = this.description + "\nCurrent Level:\n";
            valueDescription += "+" + GetModifier().ToString() + " Attack(s)\n";

            // If the skill is not maxed out, we include an extra 
            // line that displays what it will be after its next level
            if (this.value < this.MaxSkill)
            {
                valueDescription += "Next Level:\n+" + GetModifier(value + 1).ToString() + " Attack(s)\n";
            }
            return valueDescription;
        }

        /// <summary>
        /// One bonus attack per three levels above the first. For example, levels 1 to 3 give 0,
        /// level 4 gives 1 and level 7 gives 2, while level 0 would give -1.
        /// </summary>
        public override float GetModifier()
        {
            // the number of skill levels above one; subtracting one ensures that at skill level 1 there is no bonus
            return (int)Math.Floor((value - Reduction) / Modifier);
        }

        public override float GetModifier(int value)
        {
            // the number of skill levels above one; subtracting one ensures that at skill level 1 there is no bonus
            return (int)Math.Floor((value - Reduction) / Modifier);
        }
    }
}
