/*
 * Models one enemy that walks a waypoint path, takes keyword-weighted damage and reports its
 * death. The path setter places it on waypoint 0 and aims it at waypoint 1. While walking, each
 * Update asks the path for the next location, advances the waypoint index on arrival (or moves it
 * back when pushed), picks facing and depth-based scale, and then refreshes the optional hit point
 * bar. Reaching the last waypoint or dropping to zero HP removes it from the shared
 * MonsterManager, and death also calls the single MonsterDead handler, which must be set before a
 * killing blow lands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NothingEngine;
using NothingEngine.Objects;
using NothingEngine.Pathing;
using Tower_Defense.DataTypes;
using Tower_Defense.Generals.Skills;
using NothingEngine.User_Interface;
using Tower_Defense.Objects;

namespace Tower_Defense.Battles
{
	/// <summary>
	/// The bad guys are in here
	/// </summary>
	public class Monster : GameBase
	{
		/// <summary>
		/// Both services are looked up once, when the type is first used, so they must already be
		/// registered with the engine before any Monster is referenced.
		/// </summary>
		static MonsterManager monsterManager = NothingEngine.Component.GetService<MonsterManager>();
        static KeyWords keywords = NothingEngine.Component.GetService<KeyWords>();

        /// <summary>
        /// Each weakness keyword adds, and each strength keyword subtracts, this many percent of
        /// the scaled damage.
        /// </summary>
        const float damageScale = 10f;
        const int hitpointbarWidth = 25;
        const int hitpointbarHeight = 5;
        const float scaleFactor = 1f;
        /// <summary>
        /// Starts equal to minScale, so depth scaling spans 1.2 (maxScale) at Z = 0 down to 0.6 at
        /// Z = 1.
        /// </summary>
        protected static float scaleRange = minScale;
        protected const float minScale = 0.6f;
        protected const float maxScale = 1.2f;
        public Point CurrentGridTile = new Point();
        /// <summary>
        /// Multiplies base damage in both Damage overloads but not in DamageUnmodified.
        /// </summary>
        const float globalDamageModifer = 1.25f;


        #region Fields
		AnimatedSprite2D animation;
		string name;
		float speed;
		int maxHP;
		int currentHP;		
		List<string> weaknesskeywords;
		List<string> strengthskeywords;
		Dictionary<string, string> soundeffects;
		string[] taunts;
		int exp;
        int expbonus;
        monsterdeaddelegate monsterdead;
		NothingEngine.Pathing.Path path;
		/// <summary>
		/// Index of the waypoint being walked toward; starts at 1 because the path setter puts the
		/// monster on waypoint 0.
		/// </summary>
		int currentWaypoint = 1;
		/// <summary>
		/// Fraction of normal speed, 1 for full speed; set by Push and ReduceSpeed and reset by
		/// ReleaseSpeed.
		/// </summary>
		float speedmodifier = 1f;
		bool walking;
		/// <summary>
		/// A zero-size box whose Min and Max both sit at the current grid tile, rebuilt on every
		/// Update.
		/// </summary>
		public BoundingBox GridBox = new BoundingBox();
		ProgressBar hitpointBar;
        /// <summary>
        /// When true, Update targets the previous waypoint, so the monster moves back along the
        /// path.
        /// </summary>
        bool beingPushed;
        /// <summary>
        /// positionOffset is what Update adds to the sprite position; baseOffset is the resting
        /// value that AdjustPositionOffset builds on and RestoreOffset returns to.
        /// </summary>
        Vector3 positionOffset;
        Vector3 baseOffset;
        bool ignoreZOffgrid;
        bool ignoreZOnDraw;
        #endregion

        #region Construction and Initialization
	    /// <summary>
		/// Constructor for a monster
		/// </summary>
		/// <param name="position">Where the monster will be placed</param>
		/// <param name="data">the data describing the monster</param>
		public Monster(Vector3 position, MonsterData data) : base(data.objectid, position,Vector3.Zero)
		{
            // This constructor creates no hit point bar, so Update and Draw skip the bar for such
            // monsters.
            animation = new AnimatedSprite2D(id + "Animation", position, Rectangle.Empty, 0, SpriteEffects.None, ReferencePoint.MiddleCenter, Color.White, data.animations);
			name = data.name;
			speed = data.speed;
			maxHP = data.hp;
			currentHP = data.hp;
			weaknesskeywords = data.weaknesskeywords;
			strengthskeywords = data.strengthskeywords;
			soundeffects = data.soundeffects;
			taunts = data.taunts;
			exp = data.exp;
            expbonus = data.expbonus;
		}

        /// <summary>
        /// Constructor for a monster
        /// </summary>
        /// <param name="position">Where the monster will be placed</param>
        /// <param name="data">the data describing the monster</param>
        public Monster(Vector3 position, MonsterData data,int index, Texture2D hitpointbartexture)
            : base(data.objectid, position, Vector3.Zero)
        {
            animation = new AnimatedSprite2D(id + "Animation", position, Rectangle.Empty, 0, SpriteEffects.None, ReferencePoint.MiddleCenter, Color.White, data.animations);
            name = data.name;
            speed = data.speed;
            maxHP = data.hp;
            currentHP = data.hp;
            weaknesskeywords = data.weaknesskeywords;
            strengthskeywords = data.strengthskeywords;
            soundeffects = data.soundeffects;
            taunts = data.taunts;
            exp = data.exp;
            expbonus = data.expbonus;


            // The bar covers 0 to maxHP and starts full; Update centres it over the sprite and
            // copies currentHP into it each frame.
            hitpointBar = new ProgressBar(id + "HitPointBar", new Rectangle(0, 0, hitpointbarWidth, hitpointbarHeight), hitpointbartexture,0, maxHP, maxHP);
            hitpointBar.UseZOrder = true;
            hitpointBar.IndicatorColor = Color.Lime;
        }
        #endregion


        #region PublicProperties
        public bool IgnoreZOffGrid
        {
            get { return ignoreZOffgrid; }
            set { ignoreZOffgrid = value; }
        }

		/// <summary>
		/// Slows by the clamped fraction like ReduceSpeed and also flags the monster as pushed, so
		/// Update walks it back toward the previous waypoint; e.g. Push(0.3f) moves it back at 70%
		/// speed.
		/// </summary>
		public void Push(float percent)
		{
			speedmodifier = 1f - MathHelper.Clamp(percent, 0f, 1f);
			beingPushed = true;
		}
			
		public void ReduceSpeed(float percent)
		{
			speedmodifier = 1f - MathHelper.Clamp(percent, 0f, 1f);
		}
		
		/// <summary>
		/// Takes whole percents: 25 becomes 0.25 and leaves speedmodifier at 0.75; 150 is clamped
		/// to 100 and gives 0.
		/// </summary>
		public void ReduceSpeed(int percent)
		{
			ReduceSpeed(MathHelper.Clamp(percent, 0f, 100f)/100f);
		}
		
		/// <summary>
		/// Clears both slowing and pushing. Nothing stacks, because each speed call overwrites
		/// speedmodifier, so the last call wins.
		/// </summary>
		public void ReleaseSpeed()
		{
			speedmodifier = 1f;
			beingPushed = false;
		}
		
		/// <summary>
		/// Rescales maximum HP, truncating, and refills to it, discarding damage taken so far; e.g.
		/// 100 HP scaled by 1.5 becomes 150 of 150. The bar's range is updated when a bar exists.
		/// </summary>
		public void ScaleHP(float scale)
		{
			maxHP = (int)(maxHP*scale);
			currentHP = maxHP;
			
			if (hitpointBar != null)
			{
				hitpointBar.Max = maxHP;
				hitpointBar.Value = currentHP;
			}
		}

        /// <summary>
        /// Queries the path with the same speed scaling Update uses, but always toward
        /// currentWaypoint, ignoring any push.
        /// </summary>
        public Vector3 GetPoint(double time)
        {
            return path.GetLocation(this.position, (speed / 57) * speedmodifier, time, currentWaypoint);
        }


        public ReferencePoint ReferencePoint
        {
            get { return animation.ReferencePoint; }
            set { animation.ReferencePoint = value; }
        }

        /// <summary>
        /// Holds a single handler: adding replaces the previous one, and removing clears it
        /// whichever handler is passed.
        /// </summary>
        public event monsterdeaddelegate MonsterDead
        {
            add { monsterdead = value; }
            remove { monsterdead = null; }
        }

        public int Experience
        {
            get { return exp; }
        }

        public int CurrentHitpoints
        {
            get { return currentHP; }
        }

        /// <summary>
        /// Setting a path moves the monster onto its first waypoint and restarts walking toward
        /// index 1.
        /// </summary>
        public NothingEngine.Pathing.Path Path
        {
            get { return path; }
            set
            {
                path = value;
                Position = path[0];
                currentWaypoint = 1;
            }
        }

        public Point AnimationSize
        {
            get { return animation.Size; }
        }

        /// <summary>
        /// Setting the offset also sets the base that RestoreOffset returns to.
        /// </summary>
        public Vector3 PositionOffset
        {
            get { return positionOffset; }
            set 
            { 
                positionOffset = value; 
                baseOffset = value;
            }
        }

        /// <summary>
        /// Offsets are relative to the base, not cumulative: two calls with (0,5,0) leave the
        /// offset at base + (0,5,0).
        /// </summary>
        public void AdjustPositionOffset(Vector3 offset) 
        {
            positionOffset = baseOffset + offset;
        }

        public void RestoreOffset()
        {
            positionOffset = baseOffset;
        }

        /// <summary>
        /// Returns the remaining HP of the monster
        /// </summary>
        public int Damage(DamageType damageType, float modifier, Skill bonusingSkill)
        {
            int hitWeaknesses = 0;
            int hitStrengths = 0;
            // bonusingSkill must not be null. Its modifier as a percent, truncated to an int, is
            // added to every weakness hit, and a weakness keyword equal to magic in any case also
            // adds the truncated modifier argument; e.g. a skill modifier of 0.5 makes each
            // weakness count as 51.
            float bonus = bonusingSkill.GetModifier() * 100;
            foreach (string key in damageType.keywords)
            {
                // Only keywords known to the KeyWords service count, and a keyword repeated in
                // damageType is counted each time.
                if (keywords.Keys.Contains(key))
                {
                    if (weaknesskeywords.Contains(key))
                    {
                        if (key.ToLower() == "magic")
                            hitWeaknesses += (int)modifier;
                        hitWeaknesses += 1 +(int)bonus;
                    }

                    if (strengthskeywords.Contains(key))
                    {
                        hitStrengths += 1;
                    }
                }
            }
            // Damage is damage × 1.25 × (1 + 10% per weakness − 10% per strength), truncated; e.g.
            // 20 damage with one weakness gives 25 + 2.5 = 27.5, so 27 is removed. currentHP may
            // go below zero, and Dead treats any value ≤ 0 as dead.
            currentHP -= (int)(damageType.damage * globalDamageModifer + (damageType.damage * globalDamageModifer * ((hitWeaknesses * damageScale) / 100f)) - (damageType.damage * globalDamageModifer * ((hitStrengths * damageScale) / 100f)));
            return currentHP;
        }

        public int Damage(DamageType damageType)
        {
            // Same counting as the skill overload, but each weakness counts exactly once, with no
            // magic or skill bonus.
            int hitWeaknesses = 0;
            int hitStrengths = 0;

            foreach (string key in damageType.keywords)
            {
                if (keywords.Keys.Contains(key))
                {
                    if (weaknesskeywords.Contains(key))
                    {
                        hitWeaknesses += 1;
                    }
					
                    if (strengthskeywords.Contains(key))
                    {
                        hitStrengths += 1;
                    }
                }
            }
            currentHP -= (int)(damageType.damage * globalDamageModifer + (damageType.damage * globalDamageModifer * ((hitWeaknesses * damageScale) / 100f)) - (damageType.damage * globalDamageModifer * ((hitStrengths * damageScale) / 100f)));
            return currentHP;
        }
        /// <summary>
        /// Returns the remaining HP of the monster
        /// </summary>
        public int DamageUnmodified(DamageType damageType)
        {
            int hitWeaknesses = 0;
            int hitStrengths = 0;

            foreach (string key in damageType.keywords)
            {
                if (keywords.Keys.Contains(key))
                {
                    if (weaknesskeywords.Contains(key))
                    {
                        hitWeaknesses += 1;
                    }

                    if (strengthskeywords.Contains(key))
                    {
                        hitStrengths += 1;
                    }
                }
            }
            // Same weighting without the 1.25 global multiplier; e.g. 20 damage with one weakness
            // removes 22.
            currentHP -= (int)(damageType.damage + (damageType.damage * ((hitWeaknesses * damageScale) / 100f)) - (damageType.damage * ((hitStrengths * damageScale) / 100f)));
            return currentHP;
        }

        public bool Dead
        {
            get { return currentHP <= 0; }
        }

        /// <summary>
        /// Removes the monster through FinishedPath, then calls the MonsterDead handler; Update
        /// calls this on any frame in which currentHP is at or below zero.
        /// </summary>
        public void Die(GameTime gameTime)
        {
            this.FinishedPath(gameTime);
            monsterdead(this);
        }

        /// <summary>
        /// Keeps the sprite's position, and its velocity below, in step with the object's own.
        /// </summary>
        public override Vector3 Position
        {
            get
            {
                return base.Position;
            }
            set
            {
                base.Position=value;
                this.animation.Position = value;
            }
        }

        public override Vector3 Velocity
        {
            get
            {
                return base.Velocity;
            }
            set
            {
                base.Velocity = value;
                this.animation.Velocity = value;
            }
        }

        /// <summary>
        /// Passing false keeps the sprite frozen while the monster moves.
        /// </summary>
        public void StartWalking(bool startAnimation)
        {
            walking = true;
            animation.Paused = !startAnimation;
        }

        public void PauseWalking(bool pauseAnimation)
        {
            walking = false;
            animation.Paused = pauseAnimation;
        }

        /// <summary>
        /// These overloads leave the animation's paused state as it is.
        /// </summary>
        public void StartWalking()
        {
            walking = true;
        }

        public void PauseWalking()
        {
            walking = false;
        }
        #endregion
		
        #region Private Methods
        /// <summary>
        /// Stops walking and removes the monster from the MonsterManager; used both at the end of
        /// the path and on death.
        /// </summary>
        private void FinishedPath(GameTime gameTime)
		{
            walking = false;
            monsterManager.RemoveMonster(this);
		}
		
		/// <summary>
		/// Update reads CurrentGridTile but never calls this, so callers refresh the tile through
		/// it.
		/// </summary>
		public void UpdateTileLocation(Grid grid)
		{
			grid.GetCell(position, ref CurrentGridTile);
		}
		
		void UpdateGridBox()
		{
			GridBox.Min = new Vector3(CurrentGridTile.X, CurrentGridTile.Y, 0f);
			GridBox.Max = new Vector3(CurrentGridTile.X, CurrentGridTile.Y, 0f);
		}
        #endregion		

		#region Public Methods
       
        public override void Update(GameTime gameTime)
        {
            // Movement runs only while walking with a path; the sprite, bar and death check below
            // run on every call.
            if (this.walking && path != null)
            {
            	// A pushed monster aims at the previous waypoint, so the path moves it backward.
            	int currentWaypointTarget = currentWaypoint;
            	if (beingPushed)
				{
					currentWaypointTarget--;
				}
                // Setting Position also moves the sprite; the offset is then added to the sprite
                // alone, leaving the logical position on the path.
                Position = path.GetLocation(this.position, ((this.speed / 57) * speedmodifier), gameTime.ElapsedGameTime.TotalMilliseconds, currentWaypointTarget);
				this.animation.Position += positionOffset;
                // Angles strictly between -π/2 and π/2 draw unflipped; all others flip
                // horizontally.
                float angle = path.GetAngle(currentWaypoint);
                if (angle < Math.PI / 2 && angle > -Math.PI / 2)
                {
                    this.animation.SpriteEffects = SpriteEffects.None;
                }
                else
                {
                    this.animation.SpriteEffects = SpriteEffects.FlipHorizontally;
                }
                

                if (this.animation != null)
                {
                    // Lower Z draws larger: with minScale 0.6 and scaleRange 0.6, Z = 0 gives 1.2,
                    // Z = 0.5 gives 0.9 and Z = 1 gives 0.6.
                    animation.UniformScale(minScale + scaleRange * ((1f - animation.Position.Z) * scaleFactor));
                }

                // Arrival is an exact position match with the target waypoint; reaching index
                // TotalWaypoints ends the path and removes the monster.
                if (Position == path[currentWaypoint])
                {
                    currentWaypoint++;

                    if (currentWaypoint == path.TotalWaypoints)
                    {
                        this.FinishedPath(gameTime);
                    }
                }
				
				// For monsters set to ignore Z off the grid, a tile column of -1 pins the sprite
				// depth to 1, after scaling has already used the earlier depth.
				if (ignoreZOffgrid)
				{
					if (CurrentGridTile.X == -1)
					{
						animation.Position = new Vector3(animation.Position.X, animation.Position.Y, 1);
					}
				}
				
				// When a push lands the monster on the previous waypoint, that waypoint becomes
				// the target, so continued pushing keeps stepping back; the guard stops
				// currentWaypoint going below 0.
				if (beingPushed && currentWaypointTarget >= 0 && Position == path[currentWaypointTarget] && currentWaypoint> 0)
				{
					currentWaypoint--;
				}
            }

            if (this.animation != null)
            {
                this.animation.Update(gameTime);
            }
			
			UpdateGridBox();

            if (hitpointBar != null)
            {
                // Centres the bar horizontally on the sprite's rectangle, at its top edge and at
                // the sprite's depth.
                hitpointBar.Position = new Vector3(animation.Rect.X + (animation.Size.X / 2) - (hitpointBar.Width / 2), animation.Rect.Y, animation.Position.Z);
                hitpointBar.Value = currentHP;
                hitpointBar.Update(gameTime);
            }
            // Checked whether or not the monster is walking, so damage dealt while paused still
            // kills.
            if (Dead)
            {
                Die(gameTime);
            }
        }

        /// <summary>
        /// The bar is drawn before the sprite.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (hitpointBar != null)
            {
                hitpointBar.Draw(gameTime);
            }

            if (this.animation != null)
            {
                this.animation.Draw(gameTime);
            }
        }

        #endregion        

        #region IDisposable Interface

        /// <summary>
        /// Always reports true; the setter passes the value to the base, but this getter ignores
        /// it.
        /// </summary>
        public override bool IsDisposable
        {
            get
            {
                return true;
            }
            set
            {
                base.IsDisposable = value;
            }
        }

        /// <summary>
        /// Runs only while isDisposed is false; it empties the keyword lists and drops the sprite
        /// and path before the base cleanup.
        /// </summary>
        public override void Dispose()
        {
            if (!isDisposed)
            {
                weaknesskeywords.Clear();
                strengthskeywords.Clear();
                animation = null;
                path = null;
                base.Dispose();
            }
        }

        #endregion
    }
}
