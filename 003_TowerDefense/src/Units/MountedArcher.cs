/*
 * Defines a ranged unit that fires a homing projectile. The constructor sets the unit's max and
 * base stats and its animation timing. Attack starts the attack animation and creates a nested
 * Arrow aimed at the target. While an arrow exists, the unit's Update and Draw forward to it. The
 * arrow flies along a two-point path toward the monster's mid-height and damages the monster if it
 * is still alive on arrival. It then calls Attarget, which clears the arrow and plays the impact
 * sound. The arrow calls CancelArrow instead if the monster is gone or an exception occurs.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using NothingEngine;
using NothingEngine.Managers;
using NothingEngine.Objects;
using NothingEngine.Pathing;

using Tower_Defense.Battles;
using Tower_Defense.Generals;
using Tower_Defense.Objects;
using Tower_Defense.State_Machine;
using Tower_Defense.User_Interface;

using System.Xml.Serialization;


namespace Tower_Defense.Units
{
    public class MountedArcher : RosealiaUnit
    {
        private const string animationCollectionAsset = "Units\\Captain\\Peltist\\Peltist";
        private const string iconAsset = "Units\\Captain\\Peltist\\Peltist Icon Pose";

        private const string arrowsSoundBank = "Content\\arrows.xsb";
        private const string arrowImpactCueName = "ArrowImp";

        /// <summary>
        /// Holds at most one arrow; a new Attack replaces it, and the replaced arrow is no longer
        /// updated, so it never deals damage.
        /// </summary>
        Arrow arrow;

        /// <summary>
        /// Passed by ref to PlaySound so Dispose can stop and release the cue.
        /// </summary>
        Cue impactCue;

        public MountedArcher(string id, General general, Grid grid)
            : this( id, Game.Content.Load<AnimationCollection>(animationCollectionAsset), Game.Content.Load<Texture2D>(iconAsset), general, grid )
        {
        }

        public MountedArcher(string id, AnimationCollection animation, Texture2D icon, General general, Grid grid)
            : base(id, "Peltist", animation, icon, grid)
        {
            maxAttackRadius = 4;
            maxAttackSpeed = 7;
            maxDamage = 2;
            maxSpeed = 3;

            BaseAttackRadius = 2.0f;
            BaseAttackSpeed = 3.0f;
            BaseDamageType = new DamageType(new string[] { "range" }, 2);
            BaseSpeed = 3.0f;
            unlocked = true;

            // The unit stands in its attack animation, and the attack animation's frame time is
            // set from animationTime.
            StandingAnimationName = "Attacking";
            animation[AttackAnimationName].millisecondsPerFrame = animationTime;

            this.general = general;
        }

        public override void SetDefaultFacing()
        {
            unitAnimation.SpriteEffects = SpriteEffects.FlipHorizontally;
        }

        protected override void SetAttackingSpriteEffect()
        {
            float direction = Helpers.GetAngle(unitAnimation.Position, currentTarget.Position);

            // An angle strictly between -π/2 and π/2 leaves the sprite unflipped; for example, 0
            // gives None, while π or exactly ±π/2 gives FlipHorizontally.
            if (direction < Math.PI / 2 && direction > Math.PI / -2)
            {
                unitAnimation.SpriteEffects = SpriteEffects.None;
            }
            else
            {
                unitAnimation.SpriteEffects = SpriteEffects.FlipHorizontally;
            }
        }

        public override int Attack(Monster target)
        {
            RunAttackAnimation();

            // The arrow starts three quarters of the sprite's height above the unit; a
            // 64-pixel-high rect gives a Y offset of -48. Damage is dealt later by the arrow, so
            // this returns 0.
            arrow = new Arrow(unitAnimation.Position + new Vector3(0, -(unitAnimation.DestinationRect.Height * .75f), 0), target, new EventHandler(Attarget), new EventHandler(CancelArrow), DamageType, unitAnimation.Scale);
            return 0;
        }

        private void CancelArrow(object sender, EventArgs e)
        {
            // Clearing the field stops Update and Draw from forwarding to the arrow.
            arrow = null;
        }

        public void Attarget(object sender, EventArgs e)
        {
            // Cleared before the sound plays, so the landed arrow is not updated or drawn again.
            arrow = null;

           
            GetService<AudioManager>().PlaySound(arrowsSoundBank, arrowImpactCueName, unitAnimation, ref impactCue);
        }

        public override void Update(GameTime gameTime)
        {
            if (arrow != null)
            {
                // The arrow advances before the unit's own update runs.
                arrow.Update(gameTime);
            }

            base.Update(gameTime);

        }

        public override void Draw(GameTime gameTime)
        {
            if (arrow != null)
            {
                arrow.Draw(gameTime);
            }

            base.Draw(gameTime);
        }

        public override Monster FindTarget()
        {

            // Targeting goes to monsterManager, which picks the first monster in this unit's
            // range.
            return monsterManager.FindFirstMonsterInRange(this);
        }

        public override void Dispose()
        {
            if (impactCue != null)
            {
                // The cue is stopped at once and disposed so no impact sound plays after the unit
                // is gone.
                impactCue.Stop(AudioStopOptions.Immediate);
                impactCue.Dispose();
                impactCue = null;
            }
            base.Dispose();
        }
        class Arrow : Sprite2D
        {
            private const string ArrowAsset = "Units\\spear";
            /// <summary>
            /// Passed to path.GetLocation together with each frame's elapsed milliseconds.
            /// </summary>
            private const float ArrowSpeed = 1f;

            Path path;
            EventHandler arrowLandedEvent;
            EventHandler cancelEvent;
            Monster monster;
            DamageType damage;


            public Arrow(Vector3 startingPoint, Monster monster, EventHandler arrowLandedEvent, EventHandler cancelEvent, DamageType damage, Vector2 scale)
                : base("Arrow", ArrowAsset)
            {
                // The path runs from the start point to a point raised by half the monster's
                // animation height.
                path = new Path("ArrowPath", new Vector3[] { startingPoint, monster.Position + new Vector3(0, -(monster.AnimationSize.Y / 2), 0) });
                this.arrowLandedEvent = arrowLandedEvent;
                this.cancelEvent = cancelEvent;
                this.damage = damage;
                this.monster = monster;
                Scale = scale;
                
            }

            public override void Update(GameTime gameTime)
            {

                // A missing or disposed monster cancels the arrow before any path work.
                if (monster == null || monster.IsDisposed)
                {
                    cancelEvent.Invoke(this, new EventArgs());
                    return;
                }
                try
                {
                    // The end point follows the monster only while it lives; a dead monster's last
                    // aim point is kept.
                    if (!monster.Dead)
                    {
                        path[1] = monster.Position + new Vector3(0, -(monster.AnimationSize.Y / 2), 0);
                    }

                    Position = path.GetLocation(ArrowSpeed, gameTime.ElapsedGameTime.TotalMilliseconds, 1);

                    
                    // The path's start moves to the current position, so each frame measures from
                    // where the arrow now is.
                    path[0] = Position;

                    // Arrival means the computed position equals the end point exactly.
                    if (Position == path[1])
                    {
                        if (!monster.Dead)
                        {
                            // Damage applies only to a living monster and passes the player's
                            // Rosealia "Accuracy" skill.
                            monster.Damage(damage,
                                           1,
                                           GetService<StateMachine>().Player.Rosealia.Skills["Accuracy"]);
                        }

                        // The landed handler is null-checked; the cancel handler is invoked
                        // without a check.
                        if (arrowLandedEvent != null)
                            arrowLandedEvent(this, new EventArgs());
                    }
                    else
                    {
                        // While in flight, the rotation is the path angle turned by π.
                        Rotation = path.GetAngle(1) + (float)(Math.PI);
                    }
                }
                catch (Exception)
                {
                    // Any exception during the flight cancels the arrow through the cancel
                    // callback.
                    cancelEvent.Invoke(this, new EventArgs());
                }
            }
        }
    }
}
