/*
 * Melee halberdier unit whose attack depends on whether its general holds the
 * "DivineLanceUnlockable" item in either slot. The constructor sets stats and the attack-animation
 * origins, and reads the unlock flag from the general's slots. Clone copies the unit, recomputes
 * the unlock flag and builds modifiedDamage as a copy of DamageType with 2 extra damage. Attack
 * either applies modifiedDamage directly (when unlocked) or delegates to the base attack. Both
 * paths pass the Richard player's Duty skill.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

using NothingEngine;
using NothingEngine.Interfaces;
using NothingEngine.Pathing;
using NothingEngine.Objects;
using NothingEngine.Managers;

using Tower_Defense.Battles;
using Tower_Defense.Generals;
using Tower_Defense.Objects;
using Tower_Defense.State_Machine;

namespace Tower_Defense.Units
{
    public class Lancer : RichardUnit
    {
        private const string animationCollectionAsset = "Units\\Paladin\\Halbertier\\Halbertier";
        private const string iconAsset = "Units\\Paladin\\Halbertier\\Halbertier Icon Pose";

        private const string swordsSoundBank = "Content\\swords.xsb";
        private const string swordCueName = "sword";

        private bool haschargebonus;
        private bool divinelanceunlocked;

        private Cue attackCue;
        /// <summary>
        /// Assigned only in Clone, so the unlocked attack path relies on the unit being a clone.
        /// </summary>
        private DamageType modifiedDamage;
        public Lancer(string id, General general, Grid grid)
            : this(id, Game.Content.Load<AnimationCollection>(animationCollectionAsset), Game.Content.Load<Texture2D>(iconAsset), general, grid)
        {
        }

        public Lancer(string id, AnimationCollection animation, Texture2D icon, General general, Grid grid)
            : base(id, "Halberdier", animation, icon, grid)
        {
            maxAttackRadius = 2;
            maxAttackSpeed = 6;
            maxDamage = 6;
            maxSpeed = 3;
            costMultiplier = 2;
            BaseAttackRadius = 2;
            BaseAttackSpeed = 3;
            BaseDamageType = new DamageType(new string[] { "shock" }, 3);
            BaseSpeed = 3;
            unlocked = false;
            animation[this.AttackAnimationName].millisecondsPerFrame = animationTime;

            #region Origin Inits
            // Origin used when the sprite is mirrored.
            flippedAttackingOrigin = new Vector2(162, 159);
            // The unmirrored origin comes from the attack animation's explicit origin if it has
            // one. Otherwise it is derived from the animation's reference point and first cell.
            if (animation[this.AttackAnimationName].origin != null)
            {
                nonflippedAttackingOrigin = animation[this.AttackAnimationName].origin.Value;
            }
            else
            {
                nonflippedAttackingOrigin = Sprite2D.GetOrigin(animation[this.AttackAnimationName].referencePoint, animation[this.AttackAnimationName].cells[0]);
            }
            StandingAnimationName = "Attacking";
            // The standing pose uses the attack animation with the mirrored origin, matching
            // SetDefaultFacing.
            StandingOrigin = flippedAttackingOrigin;
            #endregion
            this.general = general;
            // The unlock flag is true when either general slot holds an object whose objectID is
            // "DivineLanceUnlockable"; an empty slot counts as not unlocked.
            this.divinelanceunlocked = (general.Slot1 != null && general.Slot1.objectID == "DivineLanceUnlockable") || (general.Slot2 != null && general.Slot2.objectID == "DivineLanceUnlockable");
        }

        public override void SetDefaultFacing()
        {
            // The default facing is horizontally mirrored, and the origin is swapped with it so
            // the sprite stays anchored.
            this.unitAnimation.SpriteEffects = SpriteEffects.FlipHorizontally;
            this.unitAnimation.Origin = flippedAttackingOrigin;
        }


        public override int Attack(Monster target)
        {
            if (divinelanceunlocked)
            {
                RunAttackAnimation();
                Component.GetService<AudioManager>().PlaySound(swordsSoundBank, swordCueName, unitAnimation, ref attackCue);
                // With the unlock, the unit plays its animation and sound itself and returns
                // whatever target.Damage reports for the boosted damage.
                return target.Damage(modifiedDamage, 1f, Component.GetService<StateMachine>().Player.Richard.Skills["Duty"]);
            }
            else
            {
                Component.GetService<AudioManager>().PlaySound(swordsSoundBank, swordCueName, unitAnimation, ref attackCue);
                return base.Attack(target, Component.GetService<StateMachine>().Player.Richard.Skills["Duty"]);
            }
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

        public override Monster FindTarget()
        {
            // Targets the first monster in range, as the monster manager orders them.
            return monsterManager.FindFirstMonsterInRange(this);
        }

        /// <summary>
        /// The unlock flag is re-read from the general's current slots, so each clone reflects the
        /// slots at clone time. For example, a DamageType of 3 gives a modifiedDamage of 5.
        /// </summary>
        public override Unit Clone(bool cloneIcon, bool resetAnimation)
        {
            Unit clone = base.Clone(cloneIcon, resetAnimation);
            ((Lancer)clone).divinelanceunlocked = (general.Slot1 != null && general.Slot1.objectID == "DivineLanceUnlockable") || (general.Slot2 != null && general.Slot2.objectID == "DivineLanceUnlockable");
            ((Lancer)clone).modifiedDamage = DamageType.Clone();
            ((Lancer)clone).modifiedDamage.damage += 2;
            return clone;
        }
    }
}
