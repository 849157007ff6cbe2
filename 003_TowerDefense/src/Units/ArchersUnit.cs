/*
 * Ranged units. RosealiaUnit adds the general's equipment and skill bonuses to any unit based on
 * it, and Archers fire one arrow at a time at the closest monster in range. Attack only launches
 * an Arrow and returns 0. The Arrow follows its target on each Update, deals the damage itself
 * when it arrives, and then calls back so the archer can fire again. If the target is gone or
 * anything in flight throws, the cancel callback frees the archer instead. The archer updates and
 * draws its arrow before its own base Update and Draw.
 */
using System;
using NothingEngine.Objects;
using Tower_Defense.Generals;
using Tower_Defense.Objects;
using NothingEngine.Pathing;
using Microsoft.Xna.Framework;
using Tower_Defense.Battles;
using NothingEngine;
using Microsoft.Xna.Framework.Graphics;
using Tower_Defense.DataTypes;
using NothingEngine.Managers;
using Microsoft.Xna.Framework.Audio;

namespace Tower_Defense.Units
{
    public class RosealiaUnit : Unit
    {
        /// <summary>
        /// Range bonus of 2 when FangBowUnlockable sits in either of the general's two slots, and
        /// attack-speed bonus of 1 when QuiverOfSpeedUnlockable does.
        /// </summary>
        protected const float FangBowRangeBonus = 2;
        protected const float QuiverOfSpeedModifier = 1f;
        protected float radiusModifier = 0;
        protected float attackSpeedModifier = 0;

        public RosealiaUnit(string id, string name, AnimationCollection animation, Texture2D icon, Grid grid) : base(id, name, animation, icon, grid) { }

        protected override void SetAttackingSpriteEffect()
        {
            // Faces the target: an angle strictly between -π/2 and π/2 flips the sprite
            // horizontally, and any other angle leaves it unflipped.
            float angle = Helpers.GetAngle(unitAnimation.Position, currentTarget.Position);
            if (angle < MathHelper.PiOver2 && angle > -MathHelper.PiOver2)
            {
                unitAnimation.SpriteEffects = SpriteEffects.FlipHorizontally;
            }
            else
            {
                unitAnimation.SpriteEffects = SpriteEffects.None;
            }
        }

        public override float AttackSpeed
        {
            get
            {
                // Re-checked on every read, so equipping or removing the quiver takes effect at
                // once; for example, a base of 4 becomes 5 with the quiver in a slot.
                if ((general.Slot1 != null && general.Slot1 == Component.GetService<State_Machine.StateMachine>().GetUnlockable("QuiverOfSpeedUnlockable")) || (general.Slot2 != null && general.Slot2 == Component.GetService<State_Machine.StateMachine>().GetUnlockable("QuiverOfSpeedUnlockable")))
                {
                    attackSpeedModifier = QuiverOfSpeedModifier;
                }
                else
                {
                    attackSpeedModifier = 0;
                }
                return base.AttackSpeed + attackSpeedModifier;
            }
        }

        public override int Damage
        {
            get
            {
                // Adds Rosealia's Leadership skill modifier, cast to int, to the base damage.
                return base.Damage + (int)Component.GetService<State_Machine.StateMachine>().Player.Rosealia.Skills["Leadership"].GetModifier();
            }
        }

        public override DamageType DamageType
        {
            get
            {
                // Adds the Leadership bonus to the result of damage.Clone() rather than to damage
                // itself.
                DamageType dt = damage.Clone();
                dt.damage += (int)Component.GetService<State_Machine.StateMachine>().Player.Rosealia.Skills["Leadership"].GetModifier();
                return dt;
            }
        }

        public override void UpdateAttackSphere()
        {
            // Builds a square box centred on the grid location with side AttackRadius. At (5,5)
            // with radius 4, Min is (3,3,-1) and Max is (7,7,1). The grid's GetRadius then writes
            // into attackRangeCells by ref.
            attackSphere.Min = new Vector3((float)gridLocation.X - (AttackRadius / 2f), (float)gridLocation.Y - (AttackRadius / 2f), -1);
            attackSphere.Max = new Vector3((float)gridLocation.X + (AttackRadius / 2f), (float)gridLocation.Y + (AttackRadius / 2f), 1);
            currentGrid.GetRadius(attackSphere, ref attackRangeCells);
        }

        public override float AttackRadius
        {
            get
            {
                // Recomputed on every read. The bonus adds 2 to whatever the base radius returns.
                if ((general.Slot1 != null && general.Slot1 == Component.GetService<State_Machine.StateMachine>().GetUnlockable("FangBowUnlockable")) || (general.Slot2 != null && general.Slot2 == Component.GetService<State_Machine.StateMachine>().GetUnlockable("FangBowUnlockable")))
                {
                    radiusModifier = FangBowRangeBonus;
                }
                else
                {
                    radiusModifier = 0;
                }
                return base.AttackRadius + radiusModifier;
            }
        }
    }

    public class Archers : RosealiaUnit
    {
        private const string animationCollectionAsset = @"Units\Captain\Archer\Archer";
        private const string iconAsset = @"Units\Captain\Archer\Archer Icon";
        /// <summary>
        /// The arrow in flight, or null when the archer is free to fire. Attack launches a new
        /// arrow only when this is null.
        /// </summary>
        Arrow arrow;
        private const string arrowSoundBank = @"Content\arrows.xsb";
        private const string arrowFireSoundCue = "Arrowfire";
        private const string arrowImpactSoundCue = "ArrowImp";
        private Cue fireCue;
        private Cue impactCue;

        public Archers(string id, General general, Grid grid) :
            this(id, Component.Game.Content.Load<AnimationCollection>(animationCollectionAsset), Component.Game.Content.Load<Texture2D>(iconAsset), general, grid)
        {
        }

        public Archers(string id, AnimationCollection animation, Texture2D icon, General general, Grid grid)
            : base(id, "Archers" , animation, icon, grid)
        {
            this.maxAttackRadius = 6f;
            this.maxAttackSpeed = 8f;
            this.maxDamage = 3f;
            this.maxSpeed = 3f;
            this.costMultiplier = 2;

            this.BaseAttackRadius = 4f;
            this.BaseAttackSpeed = 4f;
            this.BaseDamageType = new DamageType(new string[] { "range" }, 3);
            this.BaseSpeed = 3f;
            this.unlocked = false;
            animation[AttackAnimationName].millisecondsPerFrame = animationTime;
            this.general = general;
        }

        public override void SetDefaultFacing()
        {
            unitAnimation.SpriteEffects = SpriteEffects.FlipHorizontally;
        }

        public override float Speed
        {
            get
            {
                // Returns a fixed 3 while the unit is away from its base position, and the base
                // speed otherwise.
                if (!atBasePosition)
                {
                    return 3f;
                }
                else
                {
                    return base.Speed;
                }
            }
        }

        public override int Attack(Monster target)
        {
            if (arrow == null)
            {
                RunAttackAnimation();
                // The arrow starts two thirds of the sprite's height above the animation position.
                // It carries the DamageType read at launch, Leadership bonus included.
                arrow = new Arrow(unitAnimation.Position + new Vector3(0, -(unitAnimation.DestinationRect.Height * 0.66f),0),
                                    target,
                                    new EventHandler(Attarget),
                                    new EventHandler(CancelArrow),
                                    DamageType,
                                    unitAnimation.Scale);
            }
            // The arrow deals damage on arrival, so no damage is reported here.
            return 0;
        }

        private void CancelArrow(object sender, EventArgs e)
        {
            arrow = null;
        }

        /// <summary>
        /// Called by the arrow when it lands. It frees the archer for the next shot and plays the
        /// impact sound at the unit's animation.
        /// </summary>
        public void Attarget(object sender, EventArgs e)
        {
            arrow = null;
            Component.GetService<AudioManager>().PlaySound(arrowSoundBank, arrowImpactSoundCue, unitAnimation, ref impactCue);
        }

        public override void Draw(GameTime gameTime)
        {
            if (arrow != null)
            {
                arrow.Draw(gameTime);
            }
            base.Draw(gameTime);
        }

        /// <summary>
        /// Stops and disposes both sound cues immediately, before the base cleanup.
        /// </summary>
        public override void Dispose()
        {
            if (fireCue != null)
            {
                fireCue.Stop(AudioStopOptions.Immediate);
                fireCue.Dispose();
                fireCue = null;
            }
            if (impactCue != null)
            {
                impactCue.Stop(AudioStopOptions.Immediate);
                impactCue.Dispose();
                impactCue = null;
            }
            base.Dispose();
        }

        public override void Update(GameTime gameTime)
        {
            if (arrow != null)
            {
                arrow.Update(gameTime);
            }
            base.Update(gameTime);
        }

        public override Monster FindTarget()
        {
            // Archers target the nearest in-range monster rather than the first one found.
            return monsterManager.FindClosestMonsterInRange(this);
        }

        private class Arrow : Sprite2D
        {
            private const string ArrowAsset = @"Units\arrow";
            private const float ArrowSpeed = 1f;
            private Path path;
            private EventHandler arrowLandedEvent;
            private EventHandler cancelEvent;
            private Monster monster;
            private DamageType damage;

            public Arrow(Vector3 startingPoint, Monster monster, EventHandler arrowLandedEvent, EventHandler cancelEvent, DamageType damage, Vector2 scale)
                : base("Arrow", ArrowAsset)
            {
                // A two-point path from the launch point to the target's middle, half its
                // animation height above its Position.
                path = new Path("ArrowPath", new Vector3[] { startingPoint, monster.Position + new Vector3(0, -(monster.AnimationSize.Y/2),0) });
                this.arrowLandedEvent = arrowLandedEvent;
                this.cancelEvent = cancelEvent;
                this.damage = damage;
                this.monster = monster;
                this.Scale = scale;
            }

            public override void Update(GameTime gameTime)
            {
                // A missing or disposed target cancels the shot, which lets the archer fire again.
                if (monster == null || monster.IsDisposed)
                {
                    cancelEvent(this, new EventArgs());
                    return;
                }
                try
                {
                    if (!monster.Dead)
                    {
                        // Keeps the end point on a living target so the arrow homes in. Once the
                        // target is dead, the end point stays where the target was last seen.
                        path[1] = monster.Position + new Vector3(0, -(monster.AnimationSize.Y / 2), 0);
                    }
                    // Moves along the path using ArrowSpeed and the elapsed milliseconds. Writing
                    // the new position back into the start point makes the next frame step on from
                    // here.
                    this.Position = path.GetLocation(ArrowSpeed, gameTime.ElapsedGameTime.TotalMilliseconds, 1);
                    path[0] = this.Position;
                    // Arrival needs an exact match with the end point. Damage then uses Rosealia's
                    // Accuracy skill and is skipped if the target died in flight, but the landed
                    // callback still runs.
                    if (this.Position == path[1])
                    {                        
                        if (!monster.Dead)
                        {
                            monster.Damage(damage, 1f, Component.GetService<State_Machine.StateMachine>().Player.Rosealia.Skills["Accuracy"]);
                        }
                        if (arrowLandedEvent != null)
                        {
                             arrowLandedEvent(this, new EventArgs());
                        }
                    }
                    else
                    {
                        // While flying, the sprite turns to the path angle plus π.
                        Rotation = path.GetAngle(1) + MathHelper.Pi;
                    }
                }
                catch (Exception)
                {
                    // Any exception during flight cancels the shot instead of escaping Update.
                    cancelEvent(this, new EventArgs());
                }
            }
        }
    }
}
