/*
 * Plain container for a unit's name, movement and attack stats, damage type and unlock flag; the
 * constructor starts it empty, zeroed and locked.
 */
using NothingEngine.Objects;

namespace Tower_Defense.State_Machine
{
    public class UnitData
    {
        public string name;
        public float speed;
        public DamageType damageType;
        public float attackSpeed;
        public float attackRadius;
        public bool unlocked;

        public UnitData()
        {
            name = "";
            speed = 0;
            damageType = new DamageType();
            attackSpeed = 0;
            attackRadius = 0;
            unlocked = false;
        }
    }
}
