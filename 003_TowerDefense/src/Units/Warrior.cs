/*
 * A melee unit that picks a random free grid cell when it is created, walks there, and then chases
 * and strikes monsters that come within its movement radius plus attack radius of that cell. The
 * static usedPoints list shared by all warriors keeps two of them from taking the same cell. Each
 * Update first advances the walk and then handles the current target. If the target is outside
 * movement range, the warrior looks for a new one. If it is inside movement range but out of
 * attack reach, the warrior walks toward it or moves the end of its path to the target. If it is
 * in reach, the warrior stops and attacks whenever the attack timer has elapsed. Every attack
 * plays a sword cue through the AudioManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NothingEngine.Objects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NothingEngine;
using NothingEngine.Pathing;
using Tower_Defense.Battles;
using Tower_Defense.Objects;
using NothingEngine.Managers;
using Microsoft.Xna.Framework.Audio;

namespace Tower_Defense.Units
{
    public class Warrior : Unit
    {
        #region assets
        const string animationCollectionAsset = "Units\\Paladin\\Swordsman\\Swordsman";
        const string iconAsset = "spritemanImage";
        #endregion

        private const string swordsSoundBank = @"Content\swords.xsb";
        private const string swordCueName = "sword";

        private Cue attackCue;

        /// <summary>
        /// One generator shared by all warriors, so warriors created in the same frame do not draw
        /// the same sequence of cells.
        /// </summary>
        static Random random = new Random();
        /// <summary>
        /// Cells already taken by a warrior. Entries are only ever added in this class, so the list
        /// keeps growing across battles unless it is cleared elsewhere.
        /// </summary>
        public static List<Point> usedPoints = new List<Point>();
        /// <summary>
        /// Measured in grid cells, not world units. It is centred on the base cell with radius
        /// Speed, and UpdateMovementSphere sets it.
        /// </summary>
        BoundingSphere movementSphere = new BoundingSphere();
        Point lastMonsterLocation = new Point();
        BoundingSphere attackRangeSphere = new BoundingSphere();

        /// <summary>
        /// Sets the combat stats, then chooses the base cell. This requires at least one cell that
        /// is neither in usedPoints nor masked, because the loop exits only when it finds such a
        /// cell.
        /// </summary>
        public Warrior(Grid grid)
            : base(
            "Warrior",
            "Warrior",
            Component.Game.Content.Load<AnimationCollection>(animationCollectionAsset).Clone(false),
            new Texture2D(Component.Game.GraphicsDevice, 1, 1),
            grid)
        {
            unitAnimation.Color = Color.DarkGray;
            unitIcon.Color = Color.Beige;

            AttackAnimationName = "Slash";

            maxAttackRadius = 1f;
            maxAttackSpeed = 6f;
            maxDamage = 10f;
            maxSpeed = 7f;

            BaseAttackRadius = 1f;
            BaseAttackSpeed = 4f;
            BaseDamageType = new DamageType(new string[] { "slash" }, 5);
            BaseSpeed = 7f;

            unlocked = true;

            Point position = new Point(random.Next(0, grid.GridWidth), random.Next(0, grid.GridHeight));

            // A cell is rejected when it is already used or when grid.CheckMask returns true for
            // it.
            while (usedPoints.Contains(position) || grid.CheckMask(position.X, position.Y))
            {
                position = new Point(random.Next(0, grid.GridWidth), random.Next(0, grid.GridHeight));
            }

            usedPoints.Add(position);

            Vector3 basePos = new Vector3();
            // basePos is the centre of the chosen cell and is passed as the starting position, so
            // the first walk starts and ends at the same point.
            grid.GetPoint(position, ReferencePoint.MiddleCenter, out basePos);
            SetBasePosition(position, basePos, false);
            UnitPlaced = true;
            // Sets the slash animation's frame time from animationTime.
            unitAnimation.AnimationCollection[AttackAnimationName].millisecondsPerFrame = animationTime;
        }

        #region placement
        //sets the basePosition and walks there from the starting position
        public override void SetBasePosition(Point point, Vector3 startingPosition, bool startingPositionOffscreen)
        {
            // startingPositionOffscreen is ignored. Both position and basePosition are set to the
            // cell centre, and the walk then runs from startingPosition to that centre.
            gridLocation = point;

            // Gives later columns a slightly larger Z offset so they layer above earlier ones.
            // Column 10, for example, gets 0.001.
            unitAnimation.ZOffset = gridLocation.X * 0.0001f;
            this.currentGrid.GetPoint(gridLocation.X, gridLocation.Y, ReferencePoint.MiddleCenter, ref position);
            this.currentGrid.GetPoint(gridLocation.X, gridLocation.Y, ReferencePoint.MiddleCenter, ref basePosition);
            // Has to come after gridLocation is set, because both spheres are centred on it.
            UpdateMovementSphere();
            StartWalking(new Path("SetBasePositionPath",
                new Vector3[]{
                    startingPosition,
                    position}));
        }

        #endregion

        #region attacking
        /// <summary>
        /// plays the sword sound and attacks the target
        /// </summary>
        public override int Attack(Monster target)
        {
            // Passing attackCue by reference keeps the playing cue, so Dispose can stop it.
            Component.GetService<AudioManager>().PlaySound(swordsSoundBank, swordCueName, this.unitAnimation, ref attackCue);
            return base.Attack(target);
        }
        #endregion

        #region targeting

        public override Monster FindTarget()
        {
            //always returns the first monster in movement range
            return monsterManager.FindFirstMonsterInRange(this);
        }

        /// <summary>
        /// The spheres are rebuilt only when the base position is set, so they stay on the base
        /// cell while the warrior walks. Later changes to Speed or AttackRadius have no effect
        /// until then. Example: cell (3,4), Speed 7 and AttackRadius 1 give radius 7 for the
        /// movement sphere and radius 8 for the attack range sphere.
        /// </summary>
        private void UpdateMovementSphere()
        {
            movementSphere.Center = new Vector3((float)gridLocation.X, (float)gridLocation.Y, 0);      //z position doesn't matter with gridlocation
            movementSphere.Radius = this.Speed;
            attackRangeSphere.Center = movementSphere.Center;
            attackRangeSphere.Radius = movementSphere.Radius + AttackRadius;
        }

        /// <summary>
        /// The box is built around the cell under the animation, not the base cell. Cell (5,2) with
        /// AttackRadius 1 gives Min (4,1,0) and Max (6,3,0).
        /// </summary>
        public override void UpdateAttackSphere()
        {
            currentGrid.GetCell(this.unitAnimation.Position, ref animationCell);
            attackSphere.Min = new Vector3(this.animationCell.X - this.AttackRadius, animationCell.Y - this.AttackRadius, 0);
            attackSphere.Max = new Vector3(this.animationCell.X + this.AttackRadius, animationCell.Y + this.AttackRadius, 0);
        }

        public override bool IsInAttackRange(Monster monster)
        {
            // A grid tile X of -1 means the monster is not on the grid, so it can never be in
            // range.
            if (monster.CurrentGridTile.X == -1)
                return false;

            /*
             * need a new bounding sphere with the new radius. The movementsphere is the same as this one,
             * but it's radius is the attackRange and this sphere is the combined attackRange and movementRange.
             * a monster will intersect this outside of the attackrange but still within the sphere becuase 
             * a new path will be chosen for that monster.
             */
            return attackRangeSphere.Intersects(monster.GridBox);
        }

        /// <summary>
        /// updates the attack area around the current animation cell before checking the range
        /// </summary>
        public override bool InAttackRange
        {
            get
            {
                UpdateAttackSphere();
                return base.InAttackRange;
            }
        }

        /// <summary>
        /// will either move to target of find a new target entirely
        /// </summary>
        public override void ChangeTargetOnRangeLost()
        {
            // If the warrior is standing, the base unit chooses what to do. If it is already
            // walking, it redirects toward the current target instead.
            if (!walking)
                base.ChangeTargetOnRangeLost();
            else
                MoveToTarget();
        }

        public void MoveToTarget()
        {
            // Does nothing without a target or when the warrior already stands on the target's
            // cell. Otherwise it walks in a straight line from where the animation is now.
            if (currentTarget != null && gridLocation != currentTarget.CurrentGridTile)
                StartWalking(new Path("PathToTarget", new Vector3[] { this.unitAnimation.Position, currentTarget.Position }));
        }

        #endregion

        #region animationPosition
        /// <summary>
        /// the warrior is always treated as being at its base position
        /// </summary>
        public override bool AtBasePosition
        {
            get
            {
                //always returns this
                return true;
            }
            // do nothing
            set { }
        }
        #endregion

        #region in movement range
        /// <summary>
        /// Gives the same test as IsInAttackRange, but builds the sphere anew with the current
        /// AttackRadius rather than the cached one.
        /// </summary>
        public bool IsInMovementRange(Monster monster)
        {
            if (monster.CurrentGridTile.X == -1)
                return false;

            /*
             * need a new bounding sphere with the new radius. The movementSphere is the same as this one,
             * but it's radius is the atackRadius and this sphere is the combined attackRange and movementRange.
             */
            BoundingSphere sphereToCheck = new BoundingSphere(movementSphere.Center, movementSphere.Radius + this.AttackRadius);
            return sphereToCheck.Intersects(monster.GridBox);
        }
        #endregion

        #region dispose
        public override void Dispose()
        {
            if (attackCue != null)
            {
                // Stops the cue immediately before disposing it, so no sword sound keeps playing
                // after the unit is gone.
                attackCue.Stop(AudioStopOptions.Immediate);
                attackCue.Dispose();
                attackCue = null;
            }
            base.Dispose();
        }
        #endregion

        #region updating
        public override void Update(GameTime gameTime)
        {
            // The walk step runs first, so the range checks below use this frame's position.
            UpdateWalkingPosition(gameTime);
            // This is an exact Vector3 comparison, so the field is true only when the animation
            // sits exactly on basePosition.
            atBasePosition = (basePosition == AnimationPosition);

            if (unitPlaced)
            {
                // The timer counts up even without a target, so a monster that enters reach after
                // a long idle spell is struck on the first frame.
                millsSinceLastAttack += gameTime.ElapsedGameTime.TotalMilliseconds;
                if (currentTarget != null && !currentTarget.Dead)
                {
                    if (IsInMovementRange(currentTarget))
                    {
                        if (InAttackRange)
                        {
                            attacking = true;
                            // Ends any walk so the warrior stands still while it attacks.
                            if (walking)
                                FinishedPath(gameTime);
                            if (millsSinceLastAttack >= millsPerAttack)
                            {
                                millsSinceLastAttack = 0;
                                Attack(currentTarget);
                                // After a kill, the next target is picked in the same frame, not
                                // on the next one.
                                if (currentTarget.Dead)
                                {
                                    attacking = false;
                                    currentTarget = FindTarget();
                                }
                            }
                        }
                        else if (!walking)
                        {
                            StartWalking(new Path(id + "targetPath", new Vector3[]
                            {
                                this.AnimationPosition,
                                currentTarget.Position
                            }));
                        }
                        else if (currentPath != null && currentTarget != null)
                        {
                            // While chasing, moves the last point of the path to the target's
                            // current position, so the walk follows a moving monster.
                            currentPath[currentPath.Points.Count - 1] = currentTarget.Position;
                        }
                    }
                    else
                    {
                        // The target left the movement sphere. FindTarget may return null, and
                        // that sends the warrior home on the next frame.
                        currentTarget = FindTarget();
                        attacking = false;
                    }
                }
                else
                {
                    currentTarget = FindTarget();
                    if (currentTarget == null)
                    {
                        // With nothing in range, the warrior walks back to its base cell.
                        ReturnToBase();
                    }
                }
            }
            if (unitAnimation != null)
                unitAnimation.Update(gameTime);
        }
        #endregion

    }
}
