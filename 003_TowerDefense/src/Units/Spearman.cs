/*
 * Defines a melee unit that attacks with its own damage plus 2 when its general carries the
 * DivineLanceUnlockable item in either slot, playing the attack animation and passing the player's
 * Duty skill. Otherwise it uses the base attack. The boosted damage is set up in Clone, which
 * copies the unit's damage type and adds 2. A sword sound plays on every attack, and the cue kept
 * for it is stopped and released in Dispose.
 */
using Tower_Defense.Battles;
using Tower_Defense.Objects;
using Microsoft.Xna.Framework;
using NothingEngine.Objects;
using Microsoft.Xna.Framework.Graphics;
using Tower_Defense.Generals;
using NothingEngine;
using NothingEngine.Managers;
using Microsoft.Xna.Framework.Audio;


namespace Tower_Defense.Units
{
    public class Spearman : RichardUnit
    {
        private const string animationCollectionAsset = "Units\\Paladin\\Spearman\\Spearman";
        private const string iconAsset = "Units\\Paladin\\Spearman\\Spearman Icon";
        private const string swordsSoundBank = @"Content\swords.xsb";
        private const string swordCueName = "sword";

        private bool haschargebonus = false;

        /// <summary>
        /// Set from the general's two slots in the constructor and worked out again for each clone.
        /// </summary>
        private bool divinelanceunlocked = false;

        /// <summary>
        /// Passed by reference to the audio manager, so that call can store here the cue it plays,
        /// for Dispose to stop.
        /// </summary>
        private Cue attackCue;

        /// <summary>
        /// Assigned only in Clone, as a copy of the current damage type with 2 more damage; for
        /// example, damage 2 becomes 4.
        /// </summary>
        private DamageType modifieddamage;
        
        /// <summary>
        /// Loads the animation collection and icon from content, then hands them to the main
        /// constructor.
        /// </summary>
        public Spearman(string id, Tower_Defense.Generals.General general, Grid grid)
            :this(id, Game.Content.Load<AnimationCollection>(animationCollectionAsset), Game.Content.Load<Texture2D>(iconAsset), general, grid)
        { }
        
        public Spearman(string id, AnimationCollection animation, Texture2D icon, General general, Grid grid)
            : base(id, "Spearman", animation, icon, grid)
        {
            // Sets the stat limits and the base stats: attack radius 2, attack speed 2, melee
            // damage 2, speed 3.
            maxAttackRadius = 2.0f;
            maxAttackSpeed = 5.0f;
            maxDamage = 5.0f;
            maxSpeed = 3.0f;
            BaseAttackRadius = 2.0f;
            BaseAttackSpeed = 2.0f;
            BaseDamageType = new DamageType(new string[] { "melee" }, 2);
            BaseSpeed = 3.0f;

            unlocked = true;

            // Attack frames play at the shared animationTime rate.
            animation[AttackAnimationName].millisecondsPerFrame = animationTime;
            // The origin used when the sprite is flipped is fixed. The unflipped one comes from
            // the animation's own origin or, if none is set, from its reference point and first
            // cell.
            flippedAttackingOrigin = new Vector2(125, 119);
            if (animation[AttackAnimationName].origin.HasValue)
                nonflippedAttackingOrigin = animation[AttackAnimationName].origin.Value;
            else
                nonflippedAttackingOrigin = Sprite2D.GetOrigin(animation[AttackAnimationName].referencePoint, animation[AttackAnimationName].cells[0]);

            this.general = general;
            
            divinelanceunlocked = (general.Slot1 != null && general.Slot1.objectID == "DivineLanceUnlockable") || (general.Slot2 != null && general.Slot2.objectID == "DivineLanceUnlockable");
            
        }

        public override void SetDefaultFacing()
        {
            // The unit's default facing is the horizontally flipped sprite.
            unitAnimation.SpriteEffects = SpriteEffects.FlipHorizontally;
        }

        public override int Attack(Monster target)
        {
            if (divinelanceunlocked)
            {
                // Unlike the base path, this branch runs the attack animation itself before
                // dealing damage.
                RunAttackAnimation();
                Component.GetService<AudioManager>().PlaySound(swordsSoundBank, swordCueName, unitAnimation, ref attackCue);
                return target.Damage(modifieddamage, 1.0f, Component.GetService<Tower_Defense.State_Machine.StateMachine>().Player.Richard.Skills["Duty"]);
            }
            else
            {
                Component.GetService<AudioManager>().PlaySound(swordsSoundBank, swordCueName, unitAnimation, ref attackCue);                
                return base.Attack(target);
            }
        }

        public override Monster FindTarget()
        {
            // We want to find the Monster that is the closest to the
			// point.
			return monsterManager.FindClosestMonsterInRange(this);      
        }

        public override void Dispose()
        {
            if (attackCue != null)
            {
                // Stops the cue at once and clears the field, so a second Dispose skips this
                // block.
                attackCue.Stop(AudioStopOptions.Immediate);
                attackCue.Dispose();
                attackCue = null;
            }            
            base.Dispose();
        }

        public override Unit Clone(bool cloneIcon, bool resetAnimation)
        {
            Spearman clone = (Spearman)base.Clone(cloneIcon, resetAnimation);
            
            // The flag is worked out from this unit's general, not the clone's.
            clone.divinelanceunlocked = (general.Slot1 != null && general.Slot1.objectID == "DivineLanceUnlockable") || (general.Slot2 != null && general.Slot2.objectID == "DivineLanceUnlockable");
            
            clone.modifieddamage = this.DamageType.Clone();
            clone.modifieddamage.damage += 2;

            return clone;
        }
    }
}
