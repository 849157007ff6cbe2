/*
 * Declares four stat names: Speed, Damage, AttackSpeed and AttackRadius.
 */
namespace Tower_Defense.Units
{
    public enum Stats
    {
        Speed,
        Damage,
        AttackSpeed,
        AttackRadius
    }
}
