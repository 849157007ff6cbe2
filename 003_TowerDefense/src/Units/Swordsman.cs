/*
 * A melee Richard unit whose constructor loads its animation and icon from content and fixes its
 * stats and caps. It adds a flat bonus to Damage when the "SwordOfMightUnlockable" item sits in
 * either of its general's slots. On each attack it plays a sword sound and hits the target with
 * Richard's "Duty" skill. It targets the closest monster in range, and Dispose stops and releases
 * the sound cue it holds.
 */
namespace Tower_Defense.Units
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Graphics;
    using NothingEngine;
    using NothingEngine.Managers;
    using NothingEngine.Objects;
    using Tower_Defense.Battles;
    using Tower_Defense.Generals;
    using Tower_Defense.Objects;
    using Tower_Defense.State_Machine;

    public class Swordsman : RichardUnit
    {
        private const string animationCollectionAsset = "Units\\Paladin\\Axeman\\Axeman";
        private const string iconAsset = "Units\\Paladin\\Axeman\\Axeman Icon Pose";

        private const double SlashPercent = 0.66;
        private const string swordsSoundBankName = @"Content\swords.xsb";
        private const string swordCueName = @"sword";
        /// <summary>
        /// Filled in by the AudioManager through the ref argument in Attack and kept here so
        /// Dispose can stop it.
        /// </summary>
        private Cue attackCue;

        public Swordsman(string id, General general, Grid grid)
            : this(id, Component.Game.Content.Load<AnimationCollection>(animationCollectionAsset), Component.Game.Content.Load<Texture2D>(iconAsset), general, grid)
        {

        }


        public Swordsman(string id, AnimationCollection animation, Texture2D icon, General general, Grid grid)
            : base(id, "Berzerker", animation, icon, grid)
        {
            // Caps are set before the Base* values because those setters ignore values above the
            // caps; for example BaseAttackSpeed = 3 is accepted only because maxAttackSpeed is
            // already 6. costMultiplier comes first so each CalculateCost run triggered by the
            // setters already includes the ×3.
            maxAttackRadius = 1;
            maxAttackSpeed = 6;
            maxDamage = 7;
            maxSpeed = 3;
            costMultiplier = 3;
            BaseAttackRadius = 1
                ;
            BaseAttackSpeed = 3;
            // Base damage 4 with the slash and melee keywords; the keywords add to cost and
            // upgrade points, and any keyword missing from KeyWords makes CalculateCost throw
            // here.
            BaseDamageType = new DamageType(new string[] { "slash", "melee" }, 4);
            BaseSpeed = 3;
            unlocked = false;
            // The attack animation runs at animationTime (20) milliseconds per frame.
            animation[AttackAnimationName].millisecondsPerFrame = animationTime;
            // The unflipped attack origin comes from the animation's explicit origin when it has
            // one, otherwise from its reference point and first cell.
            if (animation[AttackAnimationName].origin.HasValue)
            {
                nonflippedAttackingOrigin = animation[AttackAnimationName].origin.Value;
            }
            else
            {
                nonflippedAttackingOrigin = Sprite2D.GetOrigin(animation[AttackAnimationName].referencePoint, animation[AttackAnimationName].cells[0]);
            }
            flippedAttackingOrigin = new Vector2(97, 174);
            // general must be set, because Damage reads its slots on every call.
            this.general = general;
        }

        public override int Damage
        {
            get
            {
                // Checked on every read, so equipping or removing the item changes damage at once;
                // for example base damage 4 becomes 4 + (int)2.0 = 6 while the item is in either
                // slot.
                if (general.Slot1 != null && general.Slot1 == Component.GetService<StateMachine>().GetUnlockable("SwordOfMightUnlockable")
                    || general.Slot2 != null && general.Slot2 == Component.GetService<StateMachine>().GetUnlockable("SwordOfMightUnlockable"))
                {
                    damageModifier = SwordOfMightDamage;
                }
                else
                {
                    damageModifier = 0;
                }
                return base.Damage + (int)damageModifier;
            }
        }

        /// <summary>
        /// The idle Swordsman is drawn flipped, so FinishedPath and Rest leave it facing the
        /// opposite way from the base Unit default.
        /// </summary>
        public override void SetDefaultFacing()
        {
            unitAnimation.SpriteEffects = SpriteEffects.FlipHorizontally;
        }

        public override int Attack(Monster target)
        {
            Component.GetService<AudioManager>().PlaySound(swordsSoundBankName, swordCueName, unitAnimation, ref attackCue);
            // Uses Unit's skill overload, which animates and applies damage with multiplier 1 and
            // the "Duty" skill.
            return base.Attack(target, Component.GetService<StateMachine>().Player.Richard.Skills["Duty"]);
        }

        public override void Dispose()
        {
            if (attackCue != null)
            {
                // The cue is stopped immediately and then released before the base disposal runs.
                attackCue.Stop(AudioStopOptions.Immediate);
                attackCue.Dispose();
                attackCue = null;
            }
            base.Dispose();
        }

        public override Unit Clone(bool cloneIcon, bool resetAnimation)
        {
            return base.Clone(cloneIcon, resetAnimation);
        }

        public override Monster FindTarget()
        {
            // Required override: the base FindTarget throws, and Update calls it whenever a target
            // is lost or killed.
            return monsterManager.FindClosestMonsterInRange(this);
        }
    }
}
