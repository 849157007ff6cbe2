/*
 * Base behaviour for placed defender units: capped stats, a gold cost and upgrade cost derived
 * from those stats, walking back to an assigned grid cell, and timed attacks on a chosen monster.
 * Update drives it each frame: UpdateWalkingPosition moves the sprite along currentPath, and only
 * once the unit is placed and exactly at basePosition does the attack timer run, targets get
 * picked through FindTarget, and idle units rest. Every Base* setter ignores values above its max*
 * cap and recomputes cost, which needs the KeyWords service fetched in Initialize. All units share
 * one static MonsterManager, fetched by the first unit initialized.
 */
namespace Tower_Defense.Units
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using NothingEngine;
    using NothingEngine.Objects;
    using NothingEngine.Pathing;
    using Tower_Defense.Battles;
    using Tower_Defense.DataTypes;
    using Tower_Defense.Generals;
    using Tower_Defense.Generals.Skills;
    using Tower_Defense.Objects;
    using Tower_Defense.State_Machine;

    /// <summary>
    /// Subclasses must override FindTarget and should set the max* caps and general before
    /// assigning Base* values.
    /// </summary>
    [DebuggerDisplay("{Name}")]
    public class Unit : GameBase
    {
        protected const float unitScale = 20;
        /// <summary>
        /// Milliseconds a unit must go without a target before Rest puts it back on its standing
        /// frame.
        /// </summary>
        protected const double restWaitDuration = 500;

        /// <summary>
        /// millsPerAttack = baseAttackPeriod / attack speed, so an attack speed of 4 gives one
        /// attack every 500 ms.
        /// </summary>
        private const double baseAttackPeriod = 2000;
        protected const double animationTime = 20.0;

        protected string name;
        protected General general;

        // base info
        protected float speed;
        protected DamageType damage;
        /// <summary>
        /// Higher values mean shorter gaps, since millsPerAttack divides baseAttackPeriod by this
        /// value.
        /// </summary>
        protected float attackSpeed; // Attack duration
        protected float attackRadius;
        /// <summary>
        /// Upper bounds checked by the Base* setters and UpgadeUnit; a value above its cap is
        /// dropped and the old value kept.
        /// </summary>
        protected float maxSpeed;
        protected float maxDamage;
        protected float maxAttackSpeed;
        protected float maxAttackRadius;
        /// <summary>
        /// Cost before the Barter discount, rebuilt by CalculateCost whenever a base stat changes.
        /// </summary>
        protected int cost;

        // attack data
        protected double millsPerAttack = 0;
        /// <summary>
        /// Accumulated while the unit is placed at its base and reset to 0 on each attack.
        /// </summary>
        protected double millsSinceLastAttack = 0;
        /// <summary>
        /// True while a target is in range; when not walking, UpdateWalkingPosition then keeps the
        /// sprite turned toward the target.
        /// </summary>
        protected bool attacking;
        protected AnimatedSprite2D unitAnimation;
        protected Sprite2D unitIcon;

        // walking data
        private KeyWords keywords;
        protected double timeOnWayPoint;
        /// <summary>
        /// Index of the waypoint being walked toward; StartWalking sets it to 1 because index 0 is
        /// the starting point.
        /// </summary>
        protected int currentWayPoint;
        protected bool walking;
        protected Path currentPath;

        protected bool unlocked;

        protected Monster currentTarget;
        protected Grid currentGrid;
        /// <summary>
        /// World-space centre of the assigned cell; atBasePosition becomes true only when the
        /// sprite position equals this exactly.
        /// </summary>
        protected Vector3 basePosition;
        protected bool atBasePosition;
        protected Point animationCell;
        protected Point gridLocation = new Point();

        static protected Random randomNumber = new Random();
        /// <summary>
        /// Shared by every unit and fetched only once, by the first Initialize that finds it null.
        /// </summary>
        static protected MonsterManager monsterManager;

        /// <summary>
        /// An axis-aligned box in grid-cell coordinates spanning AttackRadius cells around
        /// gridLocation, compared against each monster's GridBox.
        /// </summary>
        protected BoundingBox attackSphere = new BoundingBox();

        protected float scaleRange;
        /// <summary>
        /// SetSize scales from maxScale down toward minScale as the sprite's Z rises, with
        /// scaleFactor weighting Z.
        /// </summary>
        protected float scaleFactor = 1.0f;
        protected float minScale = 0.6f;
        protected float maxScale = 1.2f;

        protected string AttackAnimationName = "Attacking";
        protected string WalkingAnimationName = "Walking";
        /// <summary>
        /// Standing uses the walking animation paused on StandingAnimationFrame.
        /// </summary>
        protected string StandingAnimationName = "Walking";

        /// <summary>
        /// (-1, -1) means "not set"; origins are applied only when X is not -1.
        /// </summary>
        protected Vector2 flippedAttackingOrigin = new Vector2(-1, -1);
        protected Vector2 nonflippedAttackingOrigin = new Vector2(-1, -1);
        protected Vector2 StandingOrigin = new Vector2(-1, -1);

        protected bool unitPlaced = false;

        protected int StandingAnimationFrame = 0;

        protected int unitIndex;
        /// <summary>
        /// Shared counter handing each clone the next unitIndex.
        /// </summary>
        static protected int nextUnitIndex = 1;

        /// <summary>
        /// Lets Update rebuild the attack box only once, the first time the unit is placed at its
        /// base.
        /// </summary>
        protected bool attackSphereUpdated = false;

        /// <summary>
        /// Path cells set through SetPathPoints; ShadeMask reads them, so they must be set before
        /// an unplaced unit is drawn.
        /// </summary>
        protected List<Point> pathPoints;
        protected List<PositionedPoint> attackRangeCells = new List<PositionedPoint>();
        protected Color maskColor = Color.SlateBlue;
        protected Color inRangeColor = Color.DarkRed;
        protected Color outOfRangeColor = Color.SlateBlue;

        /// <summary>
        /// -1 means not resting; otherwise the milliseconds spent without a target, compared with
        /// restWaitDuration.
        /// </summary>
        protected double restTime = -1.0;
        /// <summary>
        /// Multiplies the whole cost as CalculateCost's last step.
        /// </summary>
        protected int costMultiplier = 1;

        protected float maxhitpoint = 10f;
        protected float hitpoints = 10f;

        /// <summary>
        /// Centre of the previous cell, written by the GridLocation setter before it moves the
        /// unit.
        /// </summary>
        private Vector3 oldLocation = Vector3.Zero;

        public Unit(string id, string name, AnimationCollection animation, Texture2D icon, Grid grid)
            : base(id, new Vector3(), new Vector3())
        {
            Initialize(name, animation, icon, grid);
        }

        protected void Initialize(string name, AnimationCollection animation, Texture2D icon, Grid grid)
        {
            // The sprite is anchored at its bottom centre and starts at the unit's current
            // position.
            unitAnimation = new AnimatedSprite2D(id + "Animation", position, Rectangle.Empty, 0, SpriteEffects.None, ReferencePoint.BottomCenter, Color.White, animation);
            unitIcon = new Sprite2D(id + "Icon", icon);
            damage = new DamageType();
            this.name = name;
            // Keyword costs used by CalculateCost and GetPointsUsed, so this has to be in place
            // before any Base* setter runs.
            keywords = Component.GetService<KeyWords>();
            // A null grid leaves currentGrid as it was; SetBasePosition, ReturnToBase and the
            // attack box all need a grid set later.
            if (grid != null)
            {
                currentGrid = grid;
            }

            // With the defaults 0.6 and 1.2 this makes scaleRange 0.6.
            SetScale(minScale, maxScale);
            if (monsterManager == null)
            {
                monsterManager = Component.GetService<MonsterManager>();
            }
        }

        /// <summary>
        /// Tests the unit's own gridLocation, not a passed cell: it is invalid if that cell lies on
        /// the path or is masked in cellmask.
        /// </summary>
        public virtual bool Istilevalid(List<Point> pathmask, Grid cellmask)
        {
            if (pathmask.Contains(gridLocation))
            {
                return false;
            }

            if (cellmask.CheckMask(gridLocation.X, gridLocation.Y))
            {
                return false;
            }
            else return true;
        }

        public AnimatedSprite2D Animation
        {
            get { return unitAnimation; }
            set { unitAnimation = value; }
        }
        public void SetPathPoints(List<Point> pathmask)
        {
            pathPoints = pathmask;
        }

        public float MaxSpeed
        {
            get { return maxSpeed; }
            set { maxSpeed = value; }
        }
        public float MaxDamage
        {
            get { return maxDamage; }
            set { maxDamage = value; }
        }

        public float MaxAttackRadius
        {
            get { return maxAttackRadius; }
            set { maxAttackRadius = value; }
        }

        public float MaxAttackSpeed
        {
            get { return maxAttackSpeed; }
            set { maxAttackSpeed = value; }
        }

        public virtual bool Dead
        {
            get { return hitpoints <= 0; }
        }

        #region Cost

        /// <summary>
        /// Reads the type of the assigned general, so general must be set.
        /// </summary>
        public Generals General
        {
            get { return general.GeneralType; }
        }

        public Grid CurrentGrid
        {
            get { return currentGrid; }
            set { currentGrid = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public double MillsPerAttack
        {
            get { return millsPerAttack; }
            set { millsPerAttack = value; }
        }

        protected virtual void CalculateCost()
        {
            // Speed plus damage per second plus radius: 2000 / attackSpeed ms per attack, divided
            // by 1000, gives seconds per attack. For example speed 3, damage 4, attack speed 3
            // (one hit per 0.667 s, so 6 damage per second) and radius 1 give 10 before keyword
            // costs and costMultiplier.
            cost = (int)(speed + damage.damage / (baseAttackPeriod / attackSpeed / 1000) + attackRadius);
            if (damage.keywords != null)
            {
                foreach (string keyword in damage.keywords)
                {
                    if (keywords.Keys.Contains(keyword))
                    {
                        cost += keywords[keyword];
                    }
                    else
                    {
                        // Every damage keyword must exist in KeyWords; an unknown one aborts the
                        // cost calculation with an exception.
                        throw new Exception("Cost Error: " + keyword + " is not a keyword");
                    }
                }
            }
            cost *= costMultiplier;
        }

        #endregion Cost

        public Sprite2D Icon
        {
            get { return unitIcon; }
        }

        /// <summary>
        /// Set the starting position all units are moved back to at begining of gameplay
        /// </summary>
        /// <param name="point">Position of the unit on the grid</param>
        /// <param name="startingPosition">where units start before moving back to point</param>
        /// <param name="startingPositionOffscreen">Determine if the unit is started offscreen</param>
        public virtual void SetBasePosition(Point point, Vector3 startingPosition, bool startingPositionOffscreen)
        {
            gridLocation = point;
            // Depth offset grows by 0.0001 per grid column, giving units in different columns
            // distinct draw depths.
            unitAnimation.ZOffset = gridLocation.X * 0.0001f;
            // animation will start at the grid location for now
            currentGrid.GetPoint(gridLocation.X, gridLocation.Y, ReferencePoint.Center, ref position);
            // position and basePosition both become the cell centre, so the unit starts already at
            // its base.
            currentGrid.GetPoint(gridLocation.X, gridLocation.Y, ReferencePoint.Center, ref basePosition);
            // set test animation position
            unitAnimation.Position = position;

            // The attack box and scale depend on the new cell and position, so both are refreshed
            // here.
            UpdateAttackSphere();
            SetSize();
        }

        public virtual void DrawRenderTargets(GameTime gameTime)
        {
        }

        public void ReturnToBase()
        {
            // Acts only when the unit is neither walking nor already at its base.
            if (!walking && !atBasePosition)
            {
                Point spot = new Point();
                currentGrid.GetCell(AnimationPosition, ref spot);
                // From another cell it walks an A* path home, falling back to a straight two-point
                // path when A* finds none; inside its own cell it walks straight from the sprite
                // position to basePosition.
                if (spot != gridLocation)
                {
                    Path path = currentGrid.GetAStarPath(spot, gridLocation);
                    if (path != null)
                    {
                        StartWalking(path);
                    }
                    else
                    {
                        StartWalking(new Path("InCellPath", new Vector3[] { AnimationPosition, basePosition }));
                    }
                }
                else
                {
                    StartWalking(new Path("InCellPath", new Vector3[] { AnimationPosition, basePosition }));
                }
            }
        }

        /// <summary>
        /// Finds a target from the monsterManager- quite possibly should be done elsewhere, i.e., in onslaught
        /// </summary>
        /// <returns>The closest monster in range</returns>
        public virtual Monster FindTarget()
        {
            // Update and ChangeTargetOnRangeLost call this, so every unit that can be placed needs
            // an override.
            throw new Exception("Cannot Call FindTarget() From Base Unit");
        }
        /// <summary>
        /// Attack the target monster... dependent on time - should be moved
        /// </summary>
        /// <param name="target">The monster targeted for attack, generally closest to base position</param>
        /// <returns>Returns damage attacked</returns>
        public virtual int Attack(Monster target)
        {
            RunAttackAnimation();
            // Plain attack: plays the attack animation, then applies this unit's DamageType and
            // returns what the monster reports.
            return target.Damage(DamageType);
        }
        public virtual int Attack(Monster target, Skill bonusingSkill)
        {
            RunAttackAnimation();
            // Same as the plain attack but passes multiplier 1 and a skill to the monster's damage
            // calculation.
            return target.Damage(DamageType, 1, bonusingSkill);
        }

        public virtual void UpdateAttackSphere()
        {
            // For radius 1 at cell (4, 2) the box runs from (3, 1, -1) to (5, 3, 1); the Z range
            // of -1 to 1 keeps Z from affecting the test.
            attackSphere.Min = new Vector3(gridLocation.X - AttackRadius, gridLocation.Y - AttackRadius, -1);
            attackSphere.Max = new Vector3(gridLocation.X + AttackRadius, gridLocation.Y + AttackRadius, 1);
            // Also refills attackRangeCells, which ShadeMask draws as the range overlay.
            currentGrid.GetRadius(attackSphere, ref attackRangeCells);
        }

        // allows setting gridlocation, settingPath, and setting position.
        public virtual Point GridLocation
        {
            get { return gridLocation; }
            set
            {
                // Assigning the same cell does nothing; otherwise the old cell centre goes to
                // oldLocation and the sprite jumps to the new cell centre. basePosition and the
                // attack box are left unchanged here.
                if (gridLocation != value)
                {
                    currentGrid.GetPoint(gridLocation.X, gridLocation.Y, ReferencePoint.Center, ref oldLocation);
                    gridLocation = value;
                    currentGrid.GetPoint(gridLocation.X, gridLocation.Y, ReferencePoint.Center, ref position);
                    unitAnimation.Position = position;
                    SetSize();
                }
            }
        }

        public bool Unlocked
        {
            get { return unlocked; }
            set { unlocked = value; }
        }

        public bool Unlock(ref Player player)
        {
            // Succeeds only once: the unit must still be locked, and gold must cover UpgradeCost,
            // which is then deducted.
            if (!unlocked && player.Gold >= UpgradeCost)
            {
                unlocked = true;
                player.Gold -= UpgradeCost;
                return true;
            }
            return false;
        }


        public bool Buy(ref Player player)
        {
            // Charges the discounted Cost; when gold is short nothing is deducted and false is
            // returned.
            if (player.Gold >= Cost)
            {
                player.Gold -= Cost;
                return true;
            }
            return false;
        }

        // speed in tiles per second
        public virtual float Speed
        {
            get { return speed; }
        }

        public virtual float BaseSpeed
        {
            get { return speed; }
            set
            {
                // Values above maxSpeed are ignored silently, and there is no lower bound.
                if (value <= maxSpeed)
                {
                    speed = value;
                    CalculateCost();
                }
            }
        }

        public virtual int Damage
        {
            // Virtual so subclasses can add bonuses; BaseDamage always returns the unmodified
            // value.
            get { return damage.damage; }
        }

        public int BaseDamage
        {
            get { return damage.damage; }
            set
            {
                if (value <= maxDamage)
                {
                    damage.damage = value;
                    CalculateCost();
                }
            }
        }

        public DamageType BaseDamageType
        {
            get { return damage; }
            // Replaces the whole damage object without checking maxDamage and recomputes cost.
            set { damage = value; CalculateCost(); }
        }

        public virtual DamageType DamageType
        {
            get { return damage; }
        }

        // attack speed in tiles per second
        public virtual float AttackSpeed
        {
            get { return attackSpeed; }
        }

        public float BaseAttackSpeed
        {
            get { return attackSpeed; }
            set
            {
                if (value <= maxAttackSpeed)
                {
                    attackSpeed = value;
                    // millsPerAttack is refreshed from the raw value before cost; Update later
                    // recomputes it from the virtual AttackSpeed.
                    UpdateBaseAttackSpeed();
                    CalculateCost();
                }
            }
        }

        // attack radius in tiles
        public virtual float AttackRadius
        {
            get { return attackRadius; }
        }
        public float BaseAttackRadius
        {
            get { return attackRadius; }
            set
            {
                if (value <= maxAttackRadius)
                {
                    attackRadius = value;
                    CalculateCost();
                }
            }
        }

        //checks if there's anything in range for the unit to attack
        //sim call to box.intersts
        public virtual bool InAttackRange
        {
            get
            {
                // A target whose tile X is -1 counts as off the grid and never in range.
                if (currentTarget == null || currentTarget.CurrentGridTile.X == -1)
                {
                    return false;
                }
                return attackSphere.Intersects(currentTarget.GridBox);
            }
        }

        public virtual bool IsInAttackRange(Monster monster)
        {
            if (monster.CurrentGridTile.X == -1)
            {
                return false;
            }
            return attackSphere.Intersects(monster.GridBox);
        }

        public virtual int Cost
        {
            // The Barter modifier is a fraction taken off and truncated: cost 30 with modifier 0.1
            // gives 30 - 3 = 27.
            get { return (int)(cost - (cost * Component.GetService<StateMachine>().Player.Rosealia.Skills["Barter"].GetModifier())); }
        }

        /// <summary>
        /// Calculates points needed to upgrade unit (they dont stack)
        /// </summary>
        /// <returns>An int value of the points that make up the units current stats</returns>
        protected virtual int GetPointsUsed()
        {
            // Unlike CalculateCost, attack speed counts directly and costMultiplier is not
            // applied; speed 3, damage 4, attack speed 3 and radius 1 give 11 before keyword
            // values.
            int points = (int)(speed + damage.damage + attackSpeed + attackRadius);
            if (damage.keywords != null)
            {
                foreach (string keyword in damage.keywords)
                {
                    if (keywords.Keys.Contains(keyword))
                    {
                        points += keywords[keyword];
                    }
                    else
                    {
                        throw new Exception("Cost Error: " + keyword + " is not a keyword");
                    }
                }
            }
            return points;
        }

        protected int speedPointsPerUpgrade = 1;
        protected int damagePointsPerUpgrade = 1;
        protected int attackSpeedPointsPerUpgrade = 1;
        protected int attackRadiusPointsPerUpgrade = 1;

        /// <summary>
        /// Calculates what the cost of a unit upgrade should be given the units current stat point count
        /// </summary>
        public virtual int UpgradeCost
        {
            get
            {
                int points = GetPointsUsed();
                // Grows with the square of the points: 11 points cost 11.7 × (11 + 121) = 1544.4,
                // truncated to 1544, and each upgrade raises the points for the next one.
                return (int)(11.7f * ((float)points + (((float)points * (float)points))));
            }
        }

        /// <summary>
        /// Rebuilds the box and the range cells on every read.
        /// </summary>
        public BoundingBox AttackSphere { get { UpdateAttackSphere(); return attackSphere; } }

        public bool UnitPlaced
        {
            get { return unitPlaced; }
            set { unitPlaced = value; }
        }

        public Vector3 AnimationPosition
        {
            get { return unitAnimation.Position; }
            set { unitAnimation.Position = value; }
        }

        /// <summary>
        /// Generic unit startwalking, to be overridden if special unit walking is required;
        /// Resets currentwaypoint and timeonwaypoint, pauses the unit animation, sets walking to true
        /// </summary>
        /// <param name="path">The path given to the unit to walk on</param>
        public virtual void StartWalking(Path path)
        {
            currentPath = path;
            timeOnWayPoint = 0;
            currentWayPoint = 1;
            // The walking animation loops and unpauses until FinishedPath pauses it on the
            // standing frame.
            unitAnimation.LoopAnimation(WalkingAnimationName);
            unitAnimation.Paused = false;
            walking = true;
        }
        /// <summary>
        /// Generic attack animation, overridable for specific sprite animations
        /// </summary>
        public virtual void RunAttackAnimation()
        {
            unitAnimation.RunAnimationOnce(AttackAnimationName);
            SetAttackingSpriteEffect();
        }

        public override void Draw(GameTime gameTime)
        {
            DrawUnit(gameTime);
            ShadeMask();
        }
        /// <summary>
        /// Shades the attack radius
        /// </summary>
        public virtual void ShadeMask()
        {
            // The range overlay is drawn only while the unit is not yet placed, for example while
            // it is being positioned.
            if (unitPlaced == false)
            {
                if (attackRangeCells != null)
                {
                    Point gridPoint;
                    foreach (PositionedPoint cell in attackRangeCells)
                    {
                        gridPoint = new Point();
                        currentGrid.GetCell(cell.Center, ref gridPoint);
                        // The unit's own cell is skipped; path cells inside the range are shaded
                        // inRangeColor, the others outOfRangeColor, at half opacity.
                        if (gridPoint != gridLocation)
                        {
                            if (pathPoints.Contains(gridPoint))
                            {
                                maskColor = inRangeColor;
                            }
                            else
                            {
                                maskColor = outOfRangeColor;
                            }
                            currentGrid.DrawMask(cell, maskColor, 0.5f);
                        }
                    }
                }
            }
        }

        protected virtual void DrawUnit(GameTime gameTime)
        {
            if (unitAnimation != null)
            {
                unitAnimation.Draw(gameTime);
            }
        }

        public virtual void DrawOver(GameTime gameTime)
        {
        }

        protected virtual void FinishedPath(GameTime gameTime)
        {
            // Ends the walk: the sprite is paused on the standing frame, rotation is cleared and
            // the idle facing is restored.
            walking = false;
            unitAnimation.Paused = true;
            unitAnimation.CurrentAnimationName = StandingAnimationName;
            unitAnimation.CurrentFrame = StandingAnimationFrame;
            unitAnimation.Rotation = 0;
            SetDefaultFacing();
        }

        /// <summary>
        /// Override when flipping is the units "default" frame.
        /// </summary>
        public virtual void SetDefaultFacing()
        {
            unitAnimation.SpriteEffects = SpriteEffects.None;
        }

        public virtual void ReturnToStanding()
        {
            // Switches the animation only when a different one is showing, then applies
            // StandingOrigin if it is set.
            if (unitAnimation.CurrentAnimationName != StandingAnimationName)
            {
                unitAnimation.CurrentAnimationName = StandingAnimationName;
                unitAnimation.CurrentFrame = StandingAnimationFrame;
                unitAnimation.Paused = true;
            }
            if (StandingOrigin.X != -1)
            {
                unitAnimation.Origin = StandingOrigin;
            }
        }

        /// <summary>
        /// Upgrades a specified stat by the standard amount
        /// </summary>
        /// <param name="player">Player that is currently playing the game</param>
        /// <param name="stat">Which type of stat needs to be upgraded</param>
        public virtual float UpgadeUnit(ref Player player, Stats stat)
        {
            // Returns -1 when gold is short, -2 when the step would pass the cap, and otherwise
            // the new stat value.
            if (player.Gold >= UpgradeCost)
            {
                switch (stat)
                {
                    case Stats.AttackRadius:
                        if (attackRadius + attackRadiusPointsPerUpgrade <= maxAttackRadius)
                        {
                            // Gold is taken at the price for the current points before the stat
                            // rises; the += goes through the capped setter, which also recomputes
                            // cost.
                            player.Gold -= UpgradeCost;
                            BaseAttackRadius += attackRadiusPointsPerUpgrade;
                            return attackRadius;
                        }
                        else return -2;
                    case Stats.AttackSpeed:
                        if (attackSpeed + attackSpeedPointsPerUpgrade <= maxAttackSpeed)
                        {
                            player.Gold -= UpgradeCost;
                            BaseAttackSpeed += attackSpeedPointsPerUpgrade;
                            return attackSpeed;
                        }
                        else return -2;
                    case Stats.Damage:
                        if (damage.damage + damagePointsPerUpgrade <= maxDamage)
                        {
                            player.Gold -= UpgradeCost;
                            BaseDamage += damagePointsPerUpgrade;
                            return damage.damage;
                        }
                        else return -2;
                    case Stats.Speed:
                        if ((speed + speedPointsPerUpgrade) <= maxSpeed)
                        {
                            player.Gold -= UpgradeCost;
                            BaseSpeed += speedPointsPerUpgrade;
                            return speed;
                        }
                        else return -2;
                    default:
                        // Any Stats value without a case is rejected with an exception.
                        throw new Exception("Unknown Stat Type During UpgradeUnit()");
                }
            }
            return -1;
        }

        protected virtual void UpdateAttackSpeed()
        {
            // Uses the virtual AttackSpeed, so skill bonuses count: attack speed 3 plus a +1
            // modifier gives 2000 / 4 = 500 ms.
            millsPerAttack = baseAttackPeriod / AttackSpeed;
        }
        protected virtual void UpdateBaseAttackSpeed()
        {
            // Uses the raw base attack speed without skill bonuses.
            millsPerAttack = baseAttackPeriod / attackSpeed;
        }

        public virtual bool AtBasePosition
        {
            get { return atBasePosition; }
            set { atBasePosition = value; }
        }

        /// <summary>
        /// Unit Update
        /// </summary>
        /// <param name="gameTime">The current time passed since last update</param>
        public override void Update(GameTime gameTime)
        {
            UpdateWalkingPosition(gameTime);
            // Combat runs only once the unit is placed and at its base; until then each frame only
            // checks whether the sprite has reached basePosition.
            if (unitPlaced && AtBasePosition)
            {
                //update base box
                if (attackSphereUpdated == false)
                {
                    UpdateAttackSphere();
                    attackSphereUpdated = true;
                }
                // The timer keeps running without a target, so a newly acquired target can be hit
                // on the first in-range frame.
                millsSinceLastAttack += gameTime.ElapsedGameTime.TotalMilliseconds;
                if (currentTarget != null && !currentTarget.Dead)
                {
                    if (InAttackRange)
                    {
                        attacking = true;
                        // A walk still in progress is ended so the unit stands and fights.
                        if (walking)
                        {
                            FinishedPath(gameTime);
                        }
                        // Refreshed before each check so changes to AttackSpeed apply to the very
                        // next attack.
                        UpdateAttackSpeed();
                        if (millsSinceLastAttack >= millsPerAttack)
                        {
                            millsSinceLastAttack = 0;
                            Attack(currentTarget);
                            // After a killing blow a new target is chosen at once instead of
                            // waiting for the next frame.
                            if (currentTarget.Dead)
                            {
                                attacking = false;
                                currentTarget = FindTarget();
                            }
                        }
                    }
                    else
                    {
                        // The target left the range: another is looked for; with none the rest
                        // timer advances, otherwise any resting is cancelled.
                        ChangeTargetOnRangeLost();
                        if (currentTarget == null)
                        {
                            Rest(gameTime);
                        }
                        else
                        {
                            restTime = -1.0;
                        }
                    }
                }
                else
                {
                    // No live target: the same retarget-or-rest step as when range is lost.
                    ChangeTargetOnRangeLost();
                    if (currentTarget == null)
                    {
                        Rest(gameTime);
                    }
                    else
                    {
                        restTime = -1.0;
                    }
                }
            }
            else
            {
                // Exact Vector3 equality, so this becomes true only when a walk lands exactly on
                // basePosition.
                atBasePosition = basePosition == AnimationPosition;
            }
            if (unitAnimation != null)
            {
                unitAnimation.Update(gameTime);
            }
        }

        protected void Rest(GameTime gameTime)
        {
            // The first call only starts the timer at 0, and later calls add elapsed time. After
            // 500 ms the unit goes back to standing and default facing, and restTime returns to -1
            // so the next idle stretch is timed anew.
            if (restTime != -1.0)
            {
                restTime += gameTime.ElapsedGameTime.TotalMilliseconds;
                if (restTime >= restWaitDuration)
                {
                    restTime = -1.0;
                    ReturnToStanding();
                    SetDefaultFacing();
                }
            }
            else
            {
                restTime = 0;
            }
        }

        /// <summary>
        /// Changes the current target, used for when range is broken
        /// </summary>
        public virtual void ChangeTargetOnRangeLost()
        {
            currentTarget = FindTarget();
            attacking = false;
        }

        /// <summary>
        /// These run single steps of Update on their own: walking, animation and attack-box
        /// refresh.
        /// </summary>
        public void UpdateTest2(GameTime gameTime)
        {
            UpdateWalkingPosition(gameTime);
        }

        public void UpdateTest4(GameTime gameTime)
        {
            if (unitAnimation != null)
            {
                unitAnimation.Update(gameTime);
            }
        }
        public void UpdateTest7(GameTime gameTime)
        {
            UpdateAttackSphere();
        }

        /// <summary>
        /// Updates the position of the unit on a predefined path (Also Update its spriteeffect and size);
        /// Checks if the unit has reached the end of its current path, if so finishes up.
        /// </summary>
        /// <param name="gameTime"></param>
        protected virtual void UpdateWalkingPosition(GameTime gameTime)
        {
            if (walking && currentPath != null)
            {
                timeOnWayPoint += gameTime.ElapsedGameTime.TotalMilliseconds;
                // get new unit position
                AnimationPosition = currentPath.GetLocation((float)(Speed / gameTime.ElapsedGameTime.TotalMilliseconds), gameTime.ElapsedGameTime.TotalMilliseconds, currentWayPoint);
                SetSpriteEffect();
                SetSize();
                // update current waypoint in case of current cell changing
                currentPath[currentWayPoint - 1] = AnimationPosition;
                // A waypoint counts as reached only on exact position equality; the walk then
                // moves to the next index and ends once the index reaches TotalWaypoints.
                if (AnimationPosition == currentPath[currentWayPoint])
                {
                    currentWayPoint++;
                    timeOnWayPoint = 0;
                    if (currentWayPoint >= currentPath.TotalWaypoints)
                    {
                        FinishedPath(gameTime);
                    }
                }
            }
            else if (attacking)
            {
                SetAttackingSpriteEffect();
            }
        }

        /// <summary>
        /// Tries to sets the flipping (and origin) in regards to its direction in relation to its current target- break into its own function later
        /// </summary>
        protected virtual void SetAttackingSpriteEffect()
        {
            if (currentTarget != null)
            {
                float angle = Helpers.GetAngle(unitAnimation.Position, currentTarget.Position);
                // Angles strictly between -π/2 and π/2 use the unflipped sprite and origin;
                // exactly ±π/2 and beyond use the flipped ones.
                if (angle < MathHelper.PiOver2 && angle > -MathHelper.PiOver2)
                {
                    unitAnimation.SpriteEffects = SpriteEffects.None;
                    if (nonflippedAttackingOrigin.X != -1)
                    {
                        unitAnimation.Origin = nonflippedAttackingOrigin;
                    }
                }
                else
                {
                    unitAnimation.SpriteEffects = SpriteEffects.FlipHorizontally;
                    if (flippedAttackingOrigin.X != -1)
                    {
                        unitAnimation.Origin = flippedAttackingOrigin;
                    }
                }
            }
        }
        /// <summary>
        /// Sets the Spriteeffect based on the current waypoint angle
        /// </summary>
        protected virtual void SetSpriteEffect()
        {
            float angle = currentPath.GetAngle(currentWayPoint);
            // Same rule as SetAttackingSpriteEffect, but it uses the angle of the path segment
            // toward the current waypoint.
            if (angle < MathHelper.PiOver2 && angle > -MathHelper.PiOver2)
            {
                unitAnimation.SpriteEffects = SpriteEffects.None;
            }
            else
            {
                unitAnimation.SpriteEffects = SpriteEffects.FlipHorizontally;
            }
        }

        /// <summary>
        /// (Re)Initialize All Scale Information: MaxScale, MinScale. Calculates ScaleRange;
        /// </summary>
        /// <param name="min">Minimum Scale</param>
        /// <param name="max">Maximum Scale</param>
        public void SetScale(float min, float max)
        {
            maxScale = max;
            minScale = min;
            scaleRange = maxScale - minScale;
        }

        /// <summary>
        /// Modifies the scale depending on the location on the grid, or zoomlevel.
        /// </summary>
        protected virtual void SetSize()
        {
            if (unitAnimation != null)
            {
                // With the default 0.6 to 1.2 and scaleFactor 1: Z = 0 gives 1.2, Z = 0.5 gives
                // 0.6 + 0.6 × 0.5 = 0.9, and Z = 1 gives 0.6.
                unitAnimation.UniformScale(minScale + (scaleRange * (1 - unitAnimation.Position.Z * scaleFactor)));
            }
        }

        public override void Dispose()
        {
            // unitAnimation is disposed without a null check, so it must still be set when Dispose
            // runs.
            unitAnimation.Dispose();
            currentTarget = null;
            if (unitIcon != null)
            {
                unitIcon.Dispose();
                unitIcon = null;
            }
            currentGrid = null;
            if (attackRangeCells != null)
            {
                attackRangeCells.Clear();
                attackRangeCells = null;
            }
            if (pathPoints != null)
            {
                pathPoints.Clear();
                pathPoints = null;
            }
            base.Dispose();
        }

        public virtual Unit Clone(bool cloneIcon, bool resetAnimation)
        {
            // MemberwiseClone copies fields shallowly; damage, attackRangeCells, icon and
            // animation get replacements below, while general, currentGrid, currentPath,
            // pathPoints and currentTarget stay shared with the original.
            Unit newUnit = (Unit)this.MemberwiseClone();
            newUnit.damage = damage.Clone();
            newUnit.attackRangeCells = new List<PositionedPoint>(attackRangeCells);
            if (cloneIcon)
            {
                newUnit.unitIcon = unitIcon.Clone();
            }
            else
            {
                // Without cloneIcon the copy has no icon at all.
                newUnit.unitIcon = null;
            }
            newUnit.unitAnimation = unitAnimation.Clone();
            if (resetAnimation)
            {
                newUnit.unitAnimation.CurrentAnimationName = StandingAnimationName;
                newUnit.unitAnimation.CurrentFrame = StandingAnimationFrame;
                newUnit.unitAnimation.Paused = true;
            }
            // Each clone takes the next value of the shared counter.
            newUnit.unitIndex = nextUnitIndex++;
            return newUnit;
        }

        public void SetData(UnitData data)
        {
            // Values go through the capped setters, so any value above the current caps is dropped
            // and the previous one kept; cost is recomputed after each assignment.
            BaseAttackRadius = data.attackRadius;
            BaseAttackSpeed = data.attackSpeed;
            BaseDamageType = data.damageType;
            Name = data.name;
            BaseSpeed = data.speed;
            unlocked = data.unlocked;
        }

        public virtual UnitData GetData()
        {
            // Stores the raw base stats without skill bonuses and hands out the unit's own damage
            // object rather than a copy.
            return new UnitData() { attackRadius = attackRadius, attackSpeed =
                attackSpeed, damageType =
                damage, name = name, speed =
                speed, unlocked = unlocked };
        }
    }
}
