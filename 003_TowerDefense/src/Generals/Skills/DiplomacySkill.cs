/*
 * Skill whose modifier is its level times 0.05, and whose description shows the gold-loss
 * reduction for the current level and, below the cap, for the next level.
 */
namespace Tower_Defense.Generals.Skills
{
    /// <summary>
    /// Reduces Gold Loss When An Enemy Escapes
    /// </summary>
    public class DiplomacySkill : Skill
    {
        private const float Modifier = .05f;

        public DiplomacySkill()
            : base("Diplomacy", 1, "Reduces The Gold Loss When An Enemy Escapes")
        {

        }

        public override string GetValueDescription()
        {
            string valueDescription = Description + "\n" + "Current Level:\n";
            // At level 2 the modifier is 0.1, shown as roughly -10% Gold.
            valueDescription += "-" + (GetModifier() * 100) + "% Gold\n";

            if (value < MaxSkill)
            {
                // Skipped at MaxSkill so no level beyond the cap is shown.
                valueDescription += "Next Level:\n" + "-" + (GetModifier(value + 1) * 100) + "% Gold\n";
            }
            return valueDescription;
        }

        public override float GetModifier()
        {
            return value * Modifier;
        }

        public override float GetModifier(int value)
        {
            return value * Modifier;
        }
    }
}
