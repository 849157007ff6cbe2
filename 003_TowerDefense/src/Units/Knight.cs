/*
 * Defines a melee unit that picks one of two attack animations at random, plays a sword sound, and
 * mirrors its sprite toward its target. The constructor sets stat caps and base stats and gives
 * both attack animations the unit's animation time. It also works out sprite origins for both
 * facings, and SetAttackingSpriteEffect later switches among those four origins. Damage adds a
 * bonus when either of the general's slots holds the SwordOfMight unlockable. The attack cue is
 * kept in a field so Dispose can stop and release it. Targeting takes the first monster in range.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NothingEngine;
using NothingEngine.Managers;
using NothingEngine.Objects;
using Tower_Defense.Battles;
using Tower_Defense.Generals;
using Tower_Defense.Objects;
using Tower_Defense.State_Machine;
using Microsoft.Xna.Framework.Audio;

namespace Tower_Defense.Units
{
    public class Knight : RichardUnit
    {
        #region Fields
        private const string animationCollectionAsset = "Units\\Paladin\\Swordsman\\Swordsman";
        private const string iconAsset = "Units\\Paladin\\Swordsman\\Swordsman Icon";
        private const string StabAttackName = "Stab";
        private const string SlashAttackName = "Slash";
        /// <summary>
        /// NextDouble returns a value in [0,1), so values below 0.66 pick Slash (about two attacks
        /// in three) and the rest pick Stab.
        /// </summary>
        private const double SlashPercent = 0.66;

        private const string swordsSoundBankName = "Content\\swords.xsb";
        private const string swordCueName = "sword";

        /// <summary>
        /// Flipped origins are fixed pixel points set in the constructor; non-flipped ones come
        /// from the animation data.
        /// </summary>
        Vector2 flippedStab;
        Vector2 flippedSlash;
        Vector2 nonFlippedStab;
        Vector2 nonFlippedSlash;

        /// <summary>
        /// Passed by ref to PlaySound so the audio manager can store the cue here; Dispose stops
        /// and releases it.
        /// </summary>
        private Cue attackCue;
        #endregion

        #region Constructors
        /// <summary>
        /// Loads the animation collection and icon from content, then delegates to the full
        /// constructor.
        /// </summary>
        public Knight(String id, General general, Grid grid)
            : this(id, NothingEngine.Component.Game.Content.Load<AnimationCollection>(animationCollectionAsset), NothingEngine.Component.Game.Content.Load<Texture2D>(iconAsset), general, grid)
        { }

        public Knight(String id, AnimationCollection animation, Texture2D icon, General general, Grid grid)
            : base(id, "Knight", animation, icon, grid)
        {
            // Upper limits for each stat; the Base values below are the starting ones.
            this.maxAttackRadius = 1;
            this.maxAttackSpeed = 7;
            this.maxDamage = 8;
            this.maxSpeed = 3;
            this.costMultiplier = 4;

            this.BaseAttackRadius = 1;
            this.BaseAttackSpeed = 4;
            this.BaseDamageType = new DamageType(new string[] { "melee", "shock", "slash" }, 5);
            this.BaseSpeed = 3;

            //Override speed so attack animations look better.
            animation[StabAttackName].millisecondsPerFrame = animationTime;
            animation[SlashAttackName].millisecondsPerFrame = animationTime;

            //Determine origins for flipped and non-flipped attack animations.
            flippedSlash = new Vector2(65, 161);
            flippedStab = new Vector2(103, 119);
            // An origin given in the data wins; otherwise one is derived from the reference point
            // and the first cell.
            if (animation[StabAttackName].origin.HasValue)
                this.nonFlippedStab = animation[StabAttackName].origin.Value;
            else
                this.nonFlippedStab = Sprite2D.GetOrigin(animation[StabAttackName].referencePoint, animation[StabAttackName].cells[0]);

            if (animation[SlashAttackName].origin.HasValue)
                this.nonFlippedSlash = (Vector2)animation[SlashAttackName].origin;
            else
                this.nonFlippedSlash = Sprite2D.GetOrigin(animation[SlashAttackName].referencePoint, animation[SlashAttackName].cells[0]);

            // The unit starts locked.
            this.unlocked = false;

            this.general = general;
       }
        #endregion

        #region Properties
        public override int Damage
        {
            get
            {
                //Base damage.
                if (general.Slot1 != null && general.Slot1 == Component.GetService<StateMachine>().GetUnlockable("SwordOfMightUnlockable") ||
                    general.Slot2 != null && general.Slot2 == Component.GetService<StateMachine>().GetUnlockable("SwordOfMightUnlockable"))
                    damageModifier = SwordOfMightDamage;
                else
                    damageModifier = 0;

                // Example: if base.Damage is 8 with the sword equipped, the result is 8 plus
                // SwordOfMightDamage truncated to int; without the sword, 8.
                return base.Damage + (int)damageModifier;
            }
        }
        #endregion

        #region Methods
        #region Unit Implementation
        public override void SetDefaultFacing()
        {
            // Flipped horizontally when not attacking.
            unitAnimation.SpriteEffects = SpriteEffects.FlipHorizontally;
        }

        public override int Attack(Monster target)
        {
            // The animation is chosen before base.Attack runs, so the attack uses the new choice.
            if (randomNumber.NextDouble() < SlashPercent)
                AttackAnimationName = SlashAttackName;
            else
                AttackAnimationName = StabAttackName;

            Component.GetService<AudioManager>().PlaySound(swordsSoundBankName, swordCueName, unitAnimation, ref attackCue);

            // The player's Richard "Duty" skill is passed to the base attack.
            return base.Attack(target, Component.GetService<StateMachine>().Player.Richard.Skills["Duty"]);
        }

        protected override void SetAttackingSpriteEffect()
        {
            // With no target, the sprite effect and origin are left unchanged.
            if (currentTarget != null)
            {
                float angle = Helpers.GetAngle(unitAnimation.Position, currentTarget.Position);

                // Angles strictly between -π/2 and π/2 use the unflipped sprite; exactly ±π/2 and
                // anything beyond use the flipped one. For example, 0 gives unflipped and π gives
                // flipped.
                if (angle < MathHelper.PiOver2 && angle > -MathHelper.PiOver2)
                {
                    unitAnimation.SpriteEffects = SpriteEffects.None;

                    // The origin changes together with the flip. Any animation other than Slash
                    // gets the stab origin.
                    if (unitAnimation.CurrentAnimationName == SlashAttackName)
                        unitAnimation.Origin = nonFlippedSlash;
                    else
                        unitAnimation.Origin = nonFlippedStab;
                }
                else
                {
                    unitAnimation.SpriteEffects = SpriteEffects.FlipHorizontally;

                    if (unitAnimation.CurrentAnimationName == SlashAttackName)
                        unitAnimation.Origin = flippedSlash;
                    else
                        unitAnimation.Origin = flippedStab;
                }
            }
        }

        public override void Dispose()
        {
            // The cue is stopped immediately, then disposed and nulled, so a second Dispose call
            // skips this block.
            if (attackCue != null)
            {
                attackCue.Stop(AudioStopOptions.Immediate);

                attackCue.Dispose();
                attackCue = null;
            }

            base.Dispose();
        }

        public override Unit Clone(bool cloneIcon, bool resetAnimation)
        {
            // Only delegates to the base clone.
            return base.Clone(cloneIcon, resetAnimation);
        }

        public override Monster FindTarget()
        {
            // The monster manager picks the first monster in range of this unit.
            return monsterManager.FindFirstMonsterInRange(this);
        }
        #endregion
        #endregion
    }
}
