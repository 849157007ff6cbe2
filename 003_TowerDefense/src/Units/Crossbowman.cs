/*
 * Ranged unit that fires homing bolts, with at most one bolt in flight at a time. Attack launches
 * a Bolt only when the bolt field is null. The bolt flies toward the target each frame and deals
 * damage when it arrives, then raises Attarget. If the target is gone or an error occurs, it
 * raises CancelBolt instead. Both handlers clear the field, which allows the next shot. Update and
 * Draw forward to the live bolt before the base unit, and Dispose stops and releases the fire and
 * impact sound cues.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

using NothingEngine;
using NothingEngine.Managers;
using NothingEngine.Interfaces;
using NothingEngine.Objects;
using NothingEngine.Pathing;

using Tower_Defense.Battles;
using Tower_Defense.Generals;
using Tower_Defense.Objects;
using Tower_Defense.State_Machine;

namespace Tower_Defense.Units
{
    public class Crossbowman: RosealiaUnit
    {
        private const string animationCollectionAsset = "Units\\Captain\\Crossbowman\\Crossbowman";
        private const string iconAsset = "Units\\Captain\\Crossbowman\\Crossbowman Icon";

        private const string arrowsSoundBank = "Content\\arrows.xsb";
        private const string arrowFireCueName = "Arrowfire";
        private const string arrowImpactCueName = "ArrowImp";

        private Bolt bolt;

        private Cue fireCue;
        private Cue impactCue;

        public Crossbowman(string id, General general, Grid grid)
            : this(id, Game.Content.Load<AnimationCollection>(animationCollectionAsset), Game.Content.Load<Texture2D>(iconAsset), general, grid)
        {
        }

        public Crossbowman(string id, AnimationCollection animation, Texture2D icon, General general, Grid grid)
            : base(id, "Crossbowman", animation, icon, grid)
        {
            maxAttackRadius = 8;
            maxAttackSpeed = 5;
            maxDamage = 4;
            maxSpeed = 3;
            costMultiplier = 3;
            BaseAttackRadius = 6;
            BaseAttackSpeed = 1;
            BaseDamageType = new DamageType(new string[] { "range", "pierce" }, 4);
            BaseSpeed = 3;
            unlocked = false;
            StandingAnimationName = "Attacking";
            animation[this.AttackAnimationName].millisecondsPerFrame = animationTime;
            this.general = general;
        }

        /// <summary>
        /// Away from its base position the unit always moves at speed 3, whatever base.Speed
        /// reports.
        /// </summary>
        public override float Speed
        {
            get
            {
                if (!this.atBasePosition)
                    return 3;
                return base.Speed;
            }
        }
        
        /// <summary>
        /// Attack returns 0 because damage is applied later by the bolt, not here. While a bolt is
        /// in flight, further calls do nothing.
        /// </summary>
        public override int Attack(Monster target)
        {
            if (bolt == null)
            {
                this.RunAttackAnimation();
                Component.GetService<AudioManager>().PlaySound(arrowsSoundBank, arrowFireCueName, unitAnimation, ref fireCue);
                // The bolt starts two-thirds of the sprite height above the unit's position
                // (negative Y is up). For example, a 90-pixel-tall sprite puts the start point 60
                // pixels above.
                bolt = new Bolt(this.unitAnimation.Position + new Vector3(0, (-(unitAnimation.DestinationRect.Height) * .66f), 0), target, new EventHandler(Attarget), new EventHandler(CancelBolt), this.DamageType, unitAnimation.Scale);
            }
            return 0;
        }

        private void CancelBolt(object sender, EventArgs e)
        {
            bolt = null;
        }

        /// <summary>
        /// Raised by the bolt when it reaches its target. Clearing the field frees the unit to fire
        /// again, and the impact sound plays at the unit.
        /// </summary>
        public void Attarget(Object sender, EventArgs e)
        {
            bolt = null;
            Component.GetService<AudioManager>().PlaySound(arrowsSoundBank, arrowImpactCueName, unitAnimation, ref impactCue);
        }

        public override void Update(GameTime gameTime)
        {
            if (bolt != null)
            {
                bolt.Update(gameTime);
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (bolt != null)
            {
                bolt.Draw(gameTime);
            }
            base.Draw(gameTime);
        }

        /// <summary>
        /// Projectile sprite that follows a two-point path from its current position to the
        /// target's mid-height. It reports the result through the two handlers it is given.
        /// </summary>
        private class Bolt: Sprite2D
        {
            private Path path;
            private EventHandler arrowLandedEvent;
            private EventHandler cancelEvent;
            private Monster monster;
            private DamageType damage;

            private const string ArrowAsset = "Units\\bolt";
            private const float ArrowSpeed = 1f;


            public Bolt(Vector3 startingPoint, Monster monster, EventHandler arrowLandedEvent, EventHandler cancelEvent, DamageType damage, Vector2 scale)
                : base("Arrow", ArrowAsset)
            {
                // The end point is half the monster's animation height above its position, roughly
                // its middle.
                path = new Path("ArrowPath", new Vector3[] { startingPoint, monster.Position + new Vector3(0, (-(monster.AnimationSize.Y / 2)), 0) });
                this.arrowLandedEvent = arrowLandedEvent;
                this.cancelEvent = cancelEvent;
                this.damage = damage;
                this.monster = monster;
                this.Scale = scale;
            }

            public override void Update(GameTime gameTime)
            {
                // A null or disposed target cancels the bolt before any path work is done.
                if (monster == null || monster.IsDisposed)
                {
                    cancelEvent(this, new EventArgs());
                    return;
                }
                try
                {
                    if (!monster.Dead)
                    {
                        // While the target lives, the end point tracks it each frame. Once the
                        // target is dead, the bolt keeps flying to its last known point.
                        path[1] = monster.Position + new Vector3(0, (-(monster.AnimationSize.Y / 2)), 0);
                    }
                    this.Position = path.GetLocation(ArrowSpeed, gameTime.ElapsedGameTime.TotalMilliseconds);
                    // After each step, the start of the path is moved to the bolt's current
                    // position, so the next step is measured from where the bolt now is.
                    path[0] = this.Position;
                    // Arrival is detected only when the position equals the end point exactly.
                    if (this.Position == path[1])
                    {
                        if (!monster.Dead)
                        {
                            // Damage is applied only to a target that is still alive, and uses the
                            // Rosealia player's Accuracy skill.
                            monster.Damage(damage, 1f, Component.GetService<StateMachine>().Player.Rosealia.Skills["Accuracy"]);
                        }
                        if (arrowLandedEvent != null)
                        {
                            arrowLandedEvent(this, new EventArgs());
                        }
                    }
                    else
                    {
                        // The path angle is turned by half a turn (Pi), so the sprite points along
                        // its flight.
                        this.Rotation = path.GetAngle() + MathHelper.Pi;
                    }
                }
                catch (Exception)
                {
                    // Any exception during the flight cancels the bolt rather than propagating.
                    cancelEvent(this, new EventArgs());
                }
            }
        }

        public override Monster FindTarget()
        {
            // Targets the closest monster in range.
            return monsterManager.FindClosestMonsterInRange(this);
        }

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

    }
}
