/*
 * Base for Richard's units: each attack, damage type and attack speed is adjusted by Richard's
 * skills, looked up on every call through the StateMachine service's player. Skill changes
 * therefore take effect on the next attack without rebuilding the unit.
 */
using NothingEngine.Objects;
using Microsoft.Xna.Framework.Graphics;
using Tower_Defense.Battles;
using Tower_Defense.Generals;
using Tower_Defense.Objects;
using NothingEngine;

namespace Tower_Defense.Units
{
    public class RichardUnit : Unit
    {
        protected const float SwordOfMightDamage = 2.0f;

        protected float damageModifier;

        public RichardUnit(string id, string name, AnimationCollection animation, Texture2D icon, Grid grid)
            : base(id, name, animation, icon, grid)
        {

        }

        public override int Attack(Monster target)
        {
            RunAttackAnimation();
            return target.Damage(DamageType, 1, Component.GetService<State_Machine.StateMachine>().Player.Richard.Skills["Duty"]);
        }

        public override DamageType DamageType
        {
            get
            {
                // Works on a clone of the base DamageType and replaces only its damage with the
                // virtual Damage property, so a subclass's Damage override reaches every attack
                // made with DamageType.
                DamageType newType = base.DamageType.Clone();
                newType.damage = Damage;
                return newType;
            }
        }

        public override float AttackSpeed
        {
            get
            {
                return base.AttackSpeed + Component.GetService<State_Machine.StateMachine>().Player.Richard.Skills["Discipline"].GetModifier();
            }
        }

    }
}
