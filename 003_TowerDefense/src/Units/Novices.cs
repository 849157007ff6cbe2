/*
 * Defines a mage unit that throws a leading fireball at the closest monster in range, but only
 * while it stands at its base position. The fireball is created once and then reused through
 * Spawn. On arrival, Attarget applies damage and starts a burn timer, and Update kills the
 * fireball after 500 ms. Damage gains +1 when the general equips the Wand of the Unblinkable Eye
 * unlockable in either slot, and DamageType carries that bonus into every hit.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using NothingEngine;
using NothingEngine.Objects;
using NothingEngine.Pathing;
using NothingEngine.Managers;
using NothingEngine.Particles;
using NothingEngine.Particles.Objects;
using Tower_Defense.Battles;
using Tower_Defense.Objects;
using Tower_Defense.Generals;
using Tower_Defense.State_Machine;

namespace Tower_Defense.Units
{
	public class Novices : NjalUnit
	{
		private const string animationCollectionAsset = "Units\\Mages\\Novice\\Novice";
        private const string iconAsset = "Units\\Mages\\Novice\\Novice Icon";

        private const float fireballSpeed = .5f;

        private const float WandOfTheUnblinkableEyeDamage = 1;

        protected const int attackStartFrame = 0;
        protected const int attackEndFrame = 11;

        private const double fireballBurnLength = 500;

        private const string FireballSoundBank = "Content\\spells.xsb";
        private const string FireballCueName = "fireball";

		/// <summary>
		/// Set to -1 while no burn is running. Otherwise it counts the milliseconds since the last
		/// hit.
		/// </summary>
		private double currentFireballBurnTime = -1;

        private float damageModifier;

        protected bool attackAnimationRunning;

        private Fireball fireball;
        private float attackDistance;
        private Vector3 startPos = new Vector3();

        public Novices(string id, General general, Grid grid)
            : this(id, Component.Game.Content.Load<AnimationCollection>(animationCollectionAsset), Component.Game.Content.Load<Texture2D>(iconAsset), general, grid) { }

        public Novices(string id, AnimationCollection animation, Texture2D icon, General general, Grid grid)
            : base(id, "Novices", animation, icon, grid)
		{
            maxAttackRadius = 3;
            maxAttackSpeed = 5f;
            maxDamage = 7;
            maxSpeed = 3f;

            BaseAttackRadius = 3;
            BaseAttackSpeed = 3;
            BaseDamageType = new DamageType(new string[] { "magic" }, 3);
            BaseSpeed = 3;

            unlocked = true;

            this.general = general;
		}

        public override void SetDefaultFacing()
        {
            unitAnimation.SpriteEffects = SpriteEffects.FlipHorizontally;
        }

        /// <summary>
        /// For example, a base damage of 3 becomes 4 while the wand is in Slot1 or Slot2, and stays
        /// 3 otherwise.
        /// </summary>
        public override int Damage
        {
            get
            {
                if ((general.Slot1 != null && general.Slot1 == Component.GetService<StateMachine>().GetUnlockable("WandOfTheUnblinkableEyeUnlockable")) ||
                    (general.Slot2 != null && general.Slot2 == Component.GetService<StateMachine>().GetUnlockable("WandOfTheUnblinkableEyeUnlockable")))
                    damageModifier = WandOfTheUnblinkableEyeDamage;
                else
                    damageModifier = 0;

                return base.Damage + (int)damageModifier;
            }
        }

        /// <summary>
        /// The base damage type is cloned and its damage is replaced by Damage, so hits include the
        /// wand bonus without changing the shared base value.
        /// </summary>
        public override DamageType DamageType
        {
            get
            {
                DamageType damage = base.DamageType.Clone();
                damage.damage = Damage;

                return damage;
            }
        }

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
		/// The fireball is built once and reused. A new shot is spawned only when none is running,
		/// and the animation is not restarted while it is already playing.
		/// </summary>
		public override int Attack(Monster target)
		{
            if (fireball == null)
                fireball = new Fireball(id, unitIndex, fireballSpeed, 1, FireballSoundBank, FireballCueName, true, new EventHandler(Attarget));

            if (!fireball.Running)
            {
                if (!attackAnimationRunning)
                    RunAttackAnimation();

                startPos = unitAnimation.Position + new Vector3(0, -(unitAnimation.DestinationRect.Height * .66f), 0);
                attackDistance = Vector3.Distance(startPos, target.Position);
                // The flight time is the distance divided by the speed, for example 200 / 0.5 =
                // 400. That time goes to target.GetPoint, and the result is raised by half the
                // target's animation height.
                Vector3 endPos = target.GetPoint(attackDistance / fireballSpeed) + new Vector3(0, -(target.AnimationSize.Y / 2), 0);
                fireball.Spawn(startPos, endPos);
            }

            return 0;
		}

        public override void RunAttackAnimation()
        {
            attackAnimationRunning = true;
            unitAnimation.RunAnimationHold(AttackAnimationName, attackStartFrame, attackEndFrame);
            SetAttackingSpriteEffect();
        }

        /// <summary>
        /// If the target is gone or disposed, the fireball is killed at once and no burn timer
        /// starts.
        /// </summary>
        public void Attarget(object sender, EventArgs e)
        {
			if (currentTarget != null && !currentTarget.IsDisposed)
			{
				// The damage uses the Njal "Focus" skill modifier and the "Lore" skill.
				currentTarget.Damage(DamageType, Component.GetService<StateMachine>().Player.Njal.Skills["Focus"].GetModifier(), Component.GetService<StateMachine>().Player.Njal.Skills["Lore"]);
                currentFireballBurnTime = 0;
			}
			else
			{
				fireball.Kill();
			}
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Accumulates elapsed milliseconds. For example, at about 16.7 ms per frame, the 500
            // ms limit is reached after about 30 frames, and the fireball is then killed and the
            // timer reset to -1.
            if (currentFireballBurnTime != -1)
                currentFireballBurnTime += gameTime.ElapsedGameTime.TotalMilliseconds;
            
            if (currentFireballBurnTime >= fireballBurnLength)
            {
                currentFireballBurnTime = -1;
                fireball.Kill();
            }

            if (fireball != null && fireball.Running)
                fireball.Update(gameTime);

            // Without a target, the attack flag is cleared and the standing frame is shown, so the
            // next Attack restarts the animation.
            if (currentTarget == null)
            {
                attackAnimationRunning = false;
                unitAnimation.CurrentAnimationName = StandingAnimationName;
                unitAnimation.CurrentFrame = StandingAnimationFrame;
            }
        }

        public override void DrawOver(GameTime gameTime)
        {
            if (fireball != null && fireball.Running)
                fireball.Draw(gameTime);
        }

        public override void Dispose()
        {
            if (fireball != null)
                fireball.Dispose();

            base.Dispose();
        }

        /// <summary>
        /// Away from the base position the unit never picks a target, so it cannot attack.
        /// </summary>
        public override Monster FindTarget()
        {
            if(atBasePosition)
                return monsterManager.FindClosestMonsterInRange(this);
            return null;
        }
    }
}
