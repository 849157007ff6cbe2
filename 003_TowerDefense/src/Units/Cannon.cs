/*
 * Defines a cannon unit that fires one cannonball at its target, which deals full damage on impact
 * and half damage to every monster in the surrounding cluster. FindTarget fills the cluster list
 * by reference, and Attarget reads it later when the ball lands. Attack creates the Cannonball and
 * plays the firing cue. The ball's Update follows the moving target and, on arrival, calls back
 * either Attarget or CancelCannonBall, and both of those clear the cannonball field. Update and
 * Draw drive the ball. The explosion is started on impact and is updated, drawn over the unit,
 * disposed and rebuilt for each clone.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using NothingEngine;
using NothingEngine.Objects;
using NothingEngine.Pathing;
using NothingEngine.Managers;
using Tower_Defense.Battles;
using Tower_Defense.Objects;
using Tower_Defense.Generals;
using Tower_Defense.State_Machine;
using NothingEngine.Particles;

namespace Tower_Defense.Units
{
	public class Cannon : RosealiaUnit
	{
		private const string animationCollectionAsset = "Units\\Captain\\Cannon\\Cannon";
        private const string iconAsset = "Units\\Captain\\Cannon\\Cannon Icon";

        private const string cannonFireSoundBank = "Content\\cannon.xsb";
        private const string cannonFireSoundCueName = "cannon";

        private const string explosionTextureAsset = "Units\\cannonball";

        private Cannonball cannonball;
        private Cue fireCue;
        private CustomExplosion explosion;

        public Cannon(string id, General general, Grid grid)
            : this(id, Component.Game.Content.Load<AnimationCollection>(animationCollectionAsset), Component.Game.Content.Load<Texture2D>(iconAsset), general, grid) { }

        /// <summary>
        /// Filled through the ref argument in FindTarget. Attarget reads it for splash damage, so
        /// it holds the group found at the last target search.
        /// </summary>
        private List<Monster> cluster = new List<Monster>();

        /// <summary>
        /// Sets the upgrade caps and base stats. The unit starts locked, and its explosion is set
        /// up here so Attarget can start it at any impact point.
        /// </summary>
        public Cannon(string id, AnimationCollection animation, Texture2D icon, General general, Grid grid)
            : base(id, "Cannon", animation, icon, grid)
		{
            maxAttackRadius = 10;
            maxAttackSpeed = 1f;
            maxDamage = 11;
            maxSpeed = 3f;
            costMultiplier = 4;

            BaseAttackRadius = 6;
            BaseAttackSpeed = 1f;
            BaseDamageType = new DamageType(new string[] { "range", "pierce", "incendiary" }, 9);
            BaseSpeed = 3;
            
            unlocked = false;

            this.general = general;

            this.SetScale(.4f, .8f);

            explosion = new CustomExplosion(Component.Game, "explosion", explosionTextureAsset, Vector3.Zero,
                true, 1.0f, "Addition", 10, 24, 50, 50, Vector3.Zero, Color.White,
                Color.White, 0, MathHelper.TwoPi, new Vector3(0, -2, 0));
		}

        /// <summary>
        /// Away from its base position the cannon always moves at a fixed 3, whatever its upgraded
        /// base speed is.
        /// </summary>
        public override float Speed
        {
            get
            {
                if (atBasePosition)
                    return base.Speed;
                else
                    return 3f;
            }
        }

        /// <summary>
        /// Replaces any ball already in flight, because the field holds only one, so the earlier
        /// ball is no longer updated or drawn. It spawns half the sprite's drawn height above the
        /// unit's position and returns 0, since damage is applied later on impact.
        /// </summary>
        public override int Attack(Monster target)
        {
            RunAttackAnimation();

            cannonball = new Cannonball(unitAnimation.Position + new Vector3(0, -(unitAnimation.DestinationRect.Height * .5f), 0), target, new EventHandler(Attarget), new EventHandler(CancelCannonBall), DamageType, unitAnimation.Scale);
            Component.GetService<AudioManager>().PlaySound(cannonFireSoundBank, cannonFireSoundCueName, unitAnimation, ref fireCue);

            return 0;
        }

        public void CancelCannonBall(object sender, EventArgs e)
        {
            cannonball = null;
        }

		/// <summary>
		/// Runs when the ball reaches its target, after the direct hit has been applied. The ball's
		/// position is read before the field is cleared, because the explosion needs it.
		/// </summary>
		public void Attarget(object sender, EventArgs e)
		{
            //Remove the cannonball
            explosion.Start(cannonball.Position);
            cannonball = null;

			if (currentTarget != null)
			{
                // Each monster in the cluster gets half the cloned damage with the same keywords.
                // If currentTarget is null, no splash is dealt, but the explosion still plays.
                DamageType damageType = DamageType.Clone();

                foreach (Monster monster in cluster)
                {
                    monster.Damage(new DamageType(damageType.keywords, damageType.damage / 2), 1f, Component.GetService<StateMachine>().Player.Rosealia.Skills["Accuracy"]);
                }
			}
		}

        /// <summary>
        /// The sprite is flipped horizontally only when the angle to the current waypoint lies
        /// strictly between -π/2 and π/2. For example, an angle of 0 flips the sprite, while
        /// exactly π/2 leaves it unflipped.
        /// </summary>
        protected override void SetSpriteEffect()
        {
            float angleToNextposition = currentPath.GetAngle(currentWayPoint);

            //Change the sprite effects
            if (angleToNextposition < MathHelper.PiOver2 && angleToNextposition > -MathHelper.PiOver2)
                unitAnimation.SpriteEffects = SpriteEffects.FlipHorizontally;
            else
                unitAnimation.SpriteEffects = SpriteEffects.None;
        }

        /// <summary>
        /// The ball and the explosion are advanced before the base update. The ball may set the
        /// cannonball field to null during its own Update through a callback.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (cannonball != null)
                cannonball.Update(gameTime);

            explosion.Update(gameTime);

            base.Update(gameTime);
        }

        public override void DrawOver(GameTime gameTime)
        {
            explosion.Draw(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // The ball is drawn before the unit itself. The explosion is drawn separately in
            // DrawOver.
            if (cannonball != null)
                cannonball.Draw(gameTime);

            base.Draw(gameTime);
        }

        class Cannonball : Sprite2D
        {
            private const string CannonballAsset = "Units\\cannonball";
            /// <summary>
            /// The speed passed to Path.GetLocation, together with the elapsed milliseconds of each
            /// frame.
            /// </summary>
            private const float CannonballSpeed = 0.7f;

            private Path path;
            private EventHandler arrowLandedEvent;
            private EventHandler cancelEvent;
            private Monster monster;
            private DamageType damage;

            /// <summary>
            /// The path runs from the launch point to half the monster's animation height above its
            /// position.
            /// </summary>
            public Cannonball(Vector3 startingPoint, Monster monster, EventHandler arrowLandedEvent, EventHandler cancelEvent, DamageType damage, Vector2 scale)
                : base("Arrow", CannonballAsset)
            {
                //Create the arrows path
                path = new Path("ArrowPath", new Vector3[] { startingPoint, monster.Position + new Vector3(0, -(monster.AnimationSize.Y / 2), 0) });
                this.arrowLandedEvent = arrowLandedEvent;
                this.cancelEvent = cancelEvent;
                this.damage = damage;

                this.monster = monster;

                this.Scale = scale;
            }

            public override void Update(GameTime gameTime)
            {
                // A target that is missing or disposed cancels the shot before the path is
                // touched.
                if (monster == null || monster.IsDisposed)
                {
                    cancelEvent(this, new EventArgs());
                    return;
                }

                try
                {
                    //Update the target waypoint to the targets current position
                    if (!monster.Dead)
                        path[1] = monster.Position + new Vector3(0, -(monster.AnimationSize.Y / 2), 0);

                    // The start waypoint moves to the new position each frame, so each step is
                    // measured from where the ball is now toward the target's latest point.
                    Position = path.GetLocation(CannonballSpeed, gameTime.ElapsedGameTime.TotalMilliseconds, 1);
                    path[0] = Position;

                    // Impact requires the position to equal the end waypoint exactly. A dead
                    // monster takes no hit, but the landed callback still fires.
                    if (Position == path[1])
                    {
                        if (!monster.Dead)
                            monster.Damage(damage, 1f, Component.GetService<StateMachine>().Player.Rosealia.Skills["Accuracy"]);

                        if (arrowLandedEvent != null)
                            arrowLandedEvent(this, new EventArgs());
                    }
                    else
                    {
                        Rotation = path.GetAngle(1) + MathHelper.Pi;
                    }
                }
                catch (Exception)
                {
                    cancelEvent(this, new EventArgs());
                }
            }
        }

        public override Monster FindTarget()
        {
            // Returns the monster chosen as the target and refills the cluster used for splash
            // damage.
            return monsterManager.FindMonsterGroupInRange(this, 1, ref cluster);
        }

        public override void Dispose()
        {
            // The firing cue is stopped immediately before disposal, so no sound outlives the
            // unit.
            if (fireCue != null)
            {
                fireCue.Stop(AudioStopOptions.Immediate);
                fireCue.Dispose();
                fireCue = null;
            }

            if (explosion != null)
            {
                explosion.Dispose();
                explosion = null;
            }

            base.Dispose();
        }

        public override Unit Clone(bool cloneIcon, bool resetAnimation)
        {
            // The clone gets a new explosion built with the constructor's settings, so it has an
            // emitter of its own.
            Cannon clone = (Cannon)base.Clone(cloneIcon, resetAnimation);

            clone.explosion = new CustomExplosion(Component.Game, "explosion", explosionTextureAsset, Vector3.Zero,
                true, 1.0f, "Addition", 10, 24, 50, 50, Vector3.Zero, Color.White,
                Color.White, 0, MathHelper.TwoPi, new Vector3(0, -2, 0));

            return clone;
        }

        public void UpdateTestNewCode(GameTime gameTime)
        {
            
        }

        /// <summary>
        /// Runs only the base unit update and leaves the cannonball and explosion untouched.
        /// </summary>
        public void UpdateTestBaseUpdate(GameTime gameTime)
        {
            base.Update(gameTime);
        }
    }
}
