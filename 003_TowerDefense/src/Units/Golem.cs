/*
 * Golem mage unit: its constructors load its animation and icon, set its base and maximum stats,
 * and keep the general it belongs to, which the Cost getter checks for an equipped robe unlockable
 * to discount the price. In battle it targets the closest monster in range, runs its attack
 * animation and sound, and damages the target with its damage type, passing the Focus skill's
 * modifier and the Lore skill of the player's Njal. Dispose stops and frees the attack sound cue
 * before the base cleanup.
 */
using System;
using NothingEngine;
using NothingEngine.Objects;

using Tower_Defense.Battles;

using Microsoft.Xna.Framework.Graphics;
using NothingEngine.Pathing;
using Tower_Defense.Objects;
using Tower_Defense.Generals;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using NothingEngine.Managers;
using Tower_Defense.State_Machine;

namespace Tower_Defense.Units
{
    public class Golem : NjalUnit
    {

        private const string animationCollectionAsset = @"Units\Mages\Golem\Good Golem";
 
        private const string iconAsset = @"Units\Mages\Golem\Golem Icon";


        private const string golemSoundBank = @"Content\golem.xsb";
        private const string golemCueName = "golem";

        /// <summary>
        /// Passed by ref to the AudioManager in Attack, which can set it; stopped and released in
        /// Dispose.
        /// </summary>
        private Cue attackCue;

        public Golem(string id, General general, Grid grid)
            : this(id, Game.Content.Load<AnimationCollection>(animationCollectionAsset), Game.Content.Load<Texture2D>(iconAsset),
            general, grid)
        { }

        public Golem(string id, AnimationCollection animation, Texture2D icon, General general, Grid grid)
            : base(id, "Golem", animation, icon, grid)
        {
            maxAttackRadius = 1f;
            maxAttackSpeed = 4f;
            maxDamage = 10f;
            maxSpeed = 3f;
            costMultiplier = 3;
            BaseAttackRadius = 1f;
            BaseAttackSpeed = 2f;
            BaseDamageType = new DamageType(new string[] { "magic", "bash" }, 6);
            BaseSpeed = 3f;
            unlocked = false;
            // Standing uses the attack animation, so an idle golem shows its attack frames.
            StandingAnimationName = AttackAnimationName;
            this.general = general;
        }

        public override int Cost
        {
            get
            {
                // && binds tighter than ||, so the discount applies when either slot is non-null
                // and holds the same object the StateMachine returns for that name.
                if (general.Slot1 != null && general.Slot1 == Component.GetService<StateMachine>().GetUnlockable("EberonsRobeUnlockable") ||
                    general.Slot2 != null && general.Slot2 == Component.GetService<StateMachine>().GetUnlockable("EberonsRobeUnlockable"))
                {
                    // Rounded up: with a base cost of 45 and a reduction of 0.1, 45 - 4.5 = 40.5
                    // becomes 41.
                    return (int)Math.Ceiling(base.Cost - (base.Cost * Unlockables.EberonsRobeUnlockable.costReduction));
                }
                else
                {
                    return base.Cost;
                }
            }
        }

        public override void SetDefaultFacing()
        {
            unitAnimation.SpriteEffects = SpriteEffects.FlipHorizontally;
        }

        public override Monster FindTarget()
        {
            return monsterManager.FindClosestMonsterInRange(this);
        }

        public override int Attack(Monster target)
        {
            RunAttackAnimation();
            Component.GetService<AudioManager>().PlaySound(golemSoundBank, golemCueName, unitAnimation, ref attackCue);
            return target.Damage(DamageType, Component.GetService<StateMachine>().Player.Njal.Skills["Focus"].GetModifier(),
                Component.GetService<StateMachine>().Player.Njal.Skills["Lore"]);
        }

        public override void Dispose()
        {
            if (attackCue != null)
            {
                attackCue.Stop(AudioStopOptions.Immediate);
                attackCue.Dispose();
                attackCue = null;
            }

            base.Dispose();
        }
    }
}
