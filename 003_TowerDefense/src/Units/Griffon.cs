/*
 * Defines a griffon unit with its own stats, assets and attack sound. The delegating constructor
 * loads the animation and icon through the content manager, and the main one fixes the stat
 * ceilings and starting values. Cost drops when the owning general has a particular unlockable
 * equipped in either slot. Each attack plays the animation and sound before dealing damage scaled
 * by the player's skills.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Tower_Defense.Battles;
using Tower_Defense.Generals;
using Tower_Defense.Objects;
using Tower_Defense.State_Machine;
using NothingEngine;
using NothingEngine.Managers;
using NothingEngine.Objects;
using Cue=Microsoft.Xna.Framework.Audio.Cue;

namespace Tower_Defense.Units
{
    public class Griffon: NjalUnit
    {
        #region Assets
        private const string animationCollectionAsset = "Units\\Mages\\Gryphon\\Gryphon";
        private const string iconAsset = "Units\\Mages\\Gryphon\\Gryphon Icon";
        private const string griffonSoundBank = "Content\\griffon.xsb";
        private const string griffonCueName = "griffon";
        #endregion

        #region Sounds
        Cue attackCue;
        #endregion
        
        #region Constructors
        /// <summary>
        /// Loads the animation collection and icon from content, then defers to the other
        /// constructor.
        /// </summary>
        public Griffon(string id, General general, Grid grid)
            :this(id,
            Component.Game.Content.Load<AnimationCollection>(animationCollectionAsset),
            Component.Game.Content.Load<Texture2D>(iconAsset),
            general,
            grid)
        {

        }
        public Griffon(string id, AnimationCollection animation, Texture2D icon, General general, Grid grid)
            : base(id, "Griffon", animation, icon, grid)
        {
            maxAttackRadius = 1f;
            maxAttackSpeed = 8f;
            maxDamage = 5f;
            maxSpeed = 3f;
            costMultiplier = 2;

            BaseAttackRadius = 1f;
            BaseAttackSpeed = 5f;
            BaseDamageType = new NothingEngine.Objects.DamageType(new string[] { "pierce" }, 2);
            BaseSpeed = 3f;
            this.unlocked = false;
            // The attack animation's frame duration comes from the inherited animationTime value.
            animation[AttackAnimationName].millisecondsPerFrame = animationTime;

            
            
            this.general = general;
        }
        #endregion

        #region Public Properties
        public override int Cost
        {
            get
            {
                // && binds tighter than ||, so the discount applies when either slot holds the
                // same unlockable object that the state machine returns for that name.
                if (general.Slot1 != null && general.Slot1 == Component.GetService<StateMachine>().GetUnlockable("EberonsRobeUnlockable")
                    || general.Slot2 != null && general.Slot2 == Component.GetService<StateMachine>().GetUnlockable("EberonsRobeUnlockable"))
                {
                    // The result is rounded up. With a base cost of 30 and a costReduction of
                    // 0.25, 30 - 7.5 = 22.5 becomes 23.
                    return (int)System.Math.Ceiling( base.Cost - base.Cost * Unlockables.EberonsRobeUnlockable.costReduction);
                }

                return base.Cost;
            }
        }
        #endregion

        public override void SetDefaultFacing()
        {
            unitAnimation.SpriteEffects = SpriteEffects.FlipHorizontally;
        }

        public override Tower_Defense.Battles.Monster FindTarget()
        {
            return monsterManager.FindClosestMonsterInRange(this);
        }

        public override int Attack(Tower_Defense.Battles.Monster target)
        {
            RunAttackAnimation();
            // attackCue is passed by ref so the audio manager can keep the cue in this field,
            // which Dispose later stops.
            Component.GetService<AudioManager>().PlaySound(griffonSoundBank, griffonCueName, unitAnimation, ref attackCue);
            // Returns whatever the target reports from Damage, using the player's Focus modifier
            // and Lore skill.
            return target.Damage(DamageType, Component.GetService<StateMachine>().Player.Njal.Skills["Focus"].GetModifier(), Component.GetService<StateMachine>().Player.Njal.Skills["Lore"]);
        }

        public override void Dispose()
        {
            if (attackCue != null)
            {
                // Stops the sound immediately so it does not keep playing after the unit is
                // removed, then releases the cue and clears the field.
                attackCue.Stop(AudioStopOptions.Immediate);
                attackCue.Dispose();
                attackCue = null;
            }

            base.Dispose();
        }
    }
}
