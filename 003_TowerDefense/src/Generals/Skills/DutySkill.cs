/*
 * Paladin skill named "Duty" whose level, held in value, turns into a weakness-damage bonus of 1%
 * per level, rounded to two decimals. It also builds display text showing the current bonus and,
 * below the cap, the next level's bonus.
 */
#region Using Statements and Assembly References

using System;
using Tower_Defense.Battles;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using NothingEngine;
using Tower_Defense.User_Interface;
using NothingEngine.Managers;
using NothingEngine.User_Interface;
using NothingEngine.Scenes;


#endregion

namespace Tower_Defense.Generals.Skills
{
	public class DutySkill : Skill
	{
        /// <summary>
        /// Fraction added per level: level 3 gives 0.03, shown as "+3% Weakness Damage".
        /// </summary>
        private const float Modifier = 0.01f;

        public DutySkill()
            : base("Duty", 1, "Increases Weakness Bonuses For Paladin Units")
        {
        }

        public override string GetValueDescription()
        {
            string valueDescription = description + "\nCurrent Level:\n";

            valueDescription += "+" + (GetModifier() * 100) + "% Weakness Damage\n";

            // A skill at MaxSkill shows only its current bonus, with no next-level line.
            if (this.value < MaxSkill)
            {
                valueDescription += "Next Level:\n+" + (GetModifier(this.value + 1) * 100) + "% Weakness Damage\n";
            }

            return valueDescription;
        }

        public override float GetModifier()
        {
            // Example: level 7 gives 7 * 0.01 = 0.07 after rounding to two decimals.
            return (float)Math.Round(value * Modifier, 2);
        }

        /// <summary>
        /// Same formula for an arbitrary level; GetValueDescription uses it to preview value + 1.
        /// </summary>
        public override float GetModifier(int value)
        {
            return (float)Math.Round(value * Modifier, 2);
        }
	}
}
