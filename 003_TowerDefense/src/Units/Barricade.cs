/*
 * Trap unit that sits on a path tile and slows every monster standing on that tile. While any
 * monster is on the tile, it loses one hitpoint per attack interval and plays its break animation
 * in three stages. It counts as dead only after the final break frame is reached. Update drives
 * everything: it wears the barricade down from the previous frame's target list and then calls
 * Attack to refresh that list and reapply the slow. When placed, it picks its animation and flip
 * from the direction of the path segment that crosses its tile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using NothingEngine;
using NothingEngine.Objects;
using NothingEngine.Pathing;
using Tower_Defense.Generals;
using Tower_Defense.Generals.Skills;
using Tower_Defense.Battles;
using Microsoft.Xna.Framework.Content;
using Tower_Defense.Objects;
using NothingEngine.User_Interface;

namespace Tower_Defense.Units
{
    public class Barricade : Unit
    {
        private const String animationCollectionAsset = "Units\\Traps\\Barricade\\Barricade";
        private const String iconAsset = "Units\\Traps\\Barricade\\Barricade Icon";

        private const float speedreduction = 1;
        /// <summary>
        /// Fractions of max hitpoints below which each break stage starts; with 30 hitpoints the
        /// thresholds are 27, 15 and 3.
        /// </summary>
        private const float topBreakPercent = 0.9f;
        private const float middleBreakPercent = 0.5f;
        private const float bottomBreakPercent = 0.1f;
        private const int startFrame = 0;
        /// <summary>
        /// Animation frames at which each break stage holds; the bottom frame also marks the end
        /// used by Dead.
        /// </summary>
        private const int topBreakFrame = 24;
        private const int middleBreakFrame = 49;
        private const int bottomBreakFrame = 74;
        /// <summary>
        /// Three quarters of pi, the upper bound of the angle band that selects the "Front"
        /// animation.
        /// </summary>
        private const float ThreePiOverFour = 2.3561945f;

        /// <summary>
        /// Monsters on the barricade's tile, refilled by the monster manager on every Attack call
        /// and read by Update on the following frame.
        /// </summary>
        private List<Monster> targets;
        private bool breakTop;
        private bool breakMiddle;
        private bool breakBottom;

        public Barricade(String id, General general, Grid grid)
            : this(id, Component.Game.Content.Load<AnimationCollection>(animationCollectionAsset),
                Component.Game.Content.Load<Texture2D>(iconAsset), general, grid)
        {
        }
        /// <summary>
        /// A barricade does no damage and does not move. Its attack radius and speed only set the
        /// range and the wear interval, and its animation stays paused on the first "Side" frame
        /// until it starts breaking.
        /// </summary>
        public Barricade(String id, AnimationCollection animation, Texture2D icon, General general, Grid grid)
            : base(id, "Barricade", animation, icon, grid)
        {
            targets = new List<Monster>();
            unitAnimation.Paused = true;
            maxAttackRadius = 1;
            maxAttackSpeed = 16;
            maxDamage = 0;
            maxSpeed = 0;
            BaseAttackRadius = 1;
            BaseAttackSpeed = 16;
            BaseDamageType = new NothingEngine.Objects.DamageType(new String[0], 0);
            BaseSpeed = 0;
            unlocked = true;
            unitAnimation.CurrentAnimationName = "Side";
            unitAnimation.CurrentFrame = startFrame;
            unitAnimation.Paused = true;
            hitpoints = 30;
            maxhitpoint = 30;
            this.general = general;
        }

        /// <summary>
        /// Fixed price; it does not depend on any stat level.
        /// </summary>
        protected override void CalculateCost()
        {
            cost = 150;
        }

        public override int Cost
        {
            get
            {
                return cost;
            }
        }

        /// <summary>
        /// Valid only when the barricade's own current grid location is on the path mask, which is
        /// the reverse of a tower's placement rule; the grid argument is not used.
        /// </summary>
        public override bool Istilevalid(List<Point> pathmask, Tower_Defense.Objects.Grid grid)
        {
            if (pathmask.Contains(gridLocation))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Snaps to the bottom centre of the tile and ignores the starting-location arguments. The
        /// Z offset grows with the column, e.g. X=10 gives 0.001, so barricades further along X
        /// draw in front.
        /// </summary>
        public override void SetBasePosition(Point point, Vector3 startingLocation, bool startingPositionOffscreen)
        {
            gridLocation = point;
            unitAnimation.ZOffset = (gridLocation.X * 0.0001f);
            currentGrid.GetPoint(gridLocation.X, gridLocation.Y, ReferencePoint.BottomCenter, ref basePosition);
            Position = basePosition;
            AnimationPosition = position;
            UpdateAttackSphere();
            SetSpriteEffect();
            SetSize();
        }

        public override Point GridLocation
        {
            get
            {
                return base.GridLocation;
            }
            set
            {
                // Moving the barricade repositions the animation and recomputes its facing from
                // the path crossing the new tile.
                gridLocation = value;
                currentGrid.GetPoint(gridLocation.X, gridLocation.Y, ReferencePoint.BottomCenter, ref position);
                unitAnimation.Position = position;
                SetSpriteEffect();
                SetSize();
            }
        }

        /// <summary>
        /// Barricades never walk, so this is deliberately empty.
        /// </summary>
        public override void StartWalking(NothingEngine.Pathing.Path path)
        {
        }

        /// <summary>
        /// The target argument is ignored. Each call re-queries every monster in range and slows
        /// each one by 1, but only once the unit is placed and still has hitpoints. It always
        /// reports 0 damage.
        /// </summary>
        public override int Attack(Monster target)
        {
            if (unitPlaced && (hitpoints > 0))
            {
                monsterManager.FindAllMonstersInRange(this, ref targets);
                foreach (Monster monster in targets)
                {
                    monster.ReduceSpeed(speedreduction);
                }
            }
            return 0;
        }

        public override void ReturnToStanding()
        {
        }

        /// <summary>
        /// Wear uses the targets gathered on the previous frame. Each elapsed interval removes one
        /// hitpoint, and each break stage can trigger only once and only after the one before it.
        /// Example with 30 hitpoints: top breaks at 26, middle at 14 and bottom at 2.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (targets.Count > 0)
            {
                millsSinceLastAttack = millsSinceLastAttack + gameTime.ElapsedGameTime.TotalMilliseconds;

                if (millsSinceLastAttack >= millsPerAttack)
                {
                    millsSinceLastAttack = 0;
                    hitpoints--;
                    if (!breakTop && hitpoints < maxhitpoint * topBreakPercent)
                    {
                        breakTop = true;
                        unitAnimation.RunAnimationHold(startFrame, topBreakFrame);
                    }
                    if (breakTop && !breakMiddle && hitpoints < maxhitpoint * middleBreakPercent)
                    {
                        breakMiddle = true;
                        unitAnimation.ExtendHold(middleBreakFrame);
                    }
                    if (breakMiddle && !breakBottom && hitpoints < maxhitpoint * bottomBreakPercent)
                    {
                        breakBottom = true;
                        unitAnimation.ExtendHold(bottomBreakFrame);
                    }
                }
            }
            // Once destroyed, the barricade releases the slow on the monsters it last held. The
            // Attack call below then skips re-slowing them because hitpoints are no longer
            // positive.
            foreach (Monster monster in targets)
            {
                if (hitpoints <= 0)
                {
                    monster.ReleaseSpeed();
                }
            }
            // Refreshes the target list for the next frame's wear check.
            Attack(null);
            base.Update(gameTime);
        }

        /// <summary>
        /// Requiring the bottom break frame keeps a destroyed barricade alive until its break
        /// animation has played through.
        /// </summary>
        public override bool Dead
        {
            get
            {
                if (hitpoints <= 0 && unitAnimation.CurrentFrame >= bottomBreakFrame)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The attack area is exactly the barricade's own tile.
        /// </summary>
        public override void UpdateAttackSphere()
        {
            attackRangeCells.Clear();
            attackRangeCells.Add(currentGrid.positionedPoints[gridLocation.X, gridLocation.Y]);
        }

        /// <summary>
        /// A monster is in range only when it stands on the same tile.
        /// </summary>
        public override bool IsInAttackRange(Monster monster)
        {
            if (monster.CurrentGridTile == gridLocation)
                return true;
            return false;
        }

        /// <summary>
        /// Each path segment is tested against both diagonals, both midlines and all four edges of
        /// the tile, and the first segment that touches it sets the facing. Angle magnitudes from
        /// pi/4 to 3pi/4 choose "Front", others "Side"; angles strictly between -pi/2 and pi/2 are
        /// not flipped. Example: 0 gives Side unflipped, pi gives Side flipped, and pi/2 gives
        /// Front flipped. If no segment touches the tile, the facing is left unchanged.
        /// </summary>
        protected override void SetSpriteEffect()
        {
            Vector3 bottomLeft = currentGrid.positionedPoints[gridLocation.X, gridLocation.Y].BottomLeft;
            Vector3 topRight = currentGrid.positionedPoints[gridLocation.X, gridLocation.Y].TopRight;
            Vector3 bottomRight = currentGrid.positionedPoints[gridLocation.X, gridLocation.Y].BottomRight;
            Vector3 topLeft = currentGrid.positionedPoints[gridLocation.X, gridLocation.Y].TopLeft;
            Vector3 left = Vector3.Lerp(bottomLeft, topLeft, 0.5f);
            Vector3 right = Vector3.Lerp(bottomRight, topRight, 0.5f);
            Vector3 top = Vector3.Lerp(topLeft, topRight, 0.5f);
            Vector3 bottom = Vector3.Lerp(bottomLeft, bottomRight, 0.5f);
            for (int i = 1; i < monsterManager.CurrentPath.TotalWaypoints; i++)
            {
                if (currentGrid.Intersects(bottomLeft, topRight, monsterManager.CurrentPath.Points[i - 1], monsterManager.CurrentPath.Points[i]) ||
                     currentGrid.Intersects(bottomRight, topLeft, monsterManager.CurrentPath.Points[i - 1], monsterManager.CurrentPath.Points[i]) ||
                     currentGrid.Intersects(left, right, monsterManager.CurrentPath.Points[i - 1], monsterManager.CurrentPath.Points[i]) ||
                     currentGrid.Intersects(top, bottom, monsterManager.CurrentPath.Points[i - 1], monsterManager.CurrentPath.Points[i]) ||

                     currentGrid.Intersects(bottomLeft, topLeft, monsterManager.CurrentPath.Points[i - 1], monsterManager.CurrentPath.Points[i]) ||
                     currentGrid.Intersects(bottomRight, topRight, monsterManager.CurrentPath.Points[i - 1], monsterManager.CurrentPath.Points[i]) ||
                     currentGrid.Intersects(topLeft, topRight, monsterManager.CurrentPath.Points[i - 1], monsterManager.CurrentPath.Points[i]) ||
                     currentGrid.Intersects(bottomLeft, bottomRight, monsterManager.CurrentPath.Points[i - 1], monsterManager.CurrentPath.Points[i]))
                {
                    float angle = monsterManager.CurrentPath.GetAngle(i);
                    float absAngle = Math.Abs(angle);
                    if (absAngle >= MathHelper.PiOver4 && absAngle <= ThreePiOverFour)
                    {
                        unitAnimation.CurrentAnimationName = "Front";
                    }
                    else
                    {
                        unitAnimation.CurrentAnimationName = "Side";
                    }
                    if (angle < MathHelper.PiOver2 && angle > -MathHelper.PiOver2)
                    {
                        unitAnimation.SpriteEffects = SpriteEffects.None;
                        break;
                    }
                    else
                    {
                        unitAnimation.SpriteEffects = SpriteEffects.FlipHorizontally;
                        break;
                    }
                }
            }
        }

        protected override void SetAttackingSpriteEffect()
        {

        }

        public override void SetDefaultFacing()
        {
        }

        /// <summary>
        /// Returns no target because Attack gathers its own monsters through the monster manager.
        /// </summary>
        public override Monster FindTarget()
        {
            return null;
        }

        /// <summary>
        /// The clone gets its own empty target list so it does not share monsters with the
        /// original; animation reset is always passed as false.
        /// </summary>
        public override Unit Clone(bool cloneIcon, bool resetAnimation)
        {
            Barricade clone = (Barricade)base.Clone(cloneIcon, false);
            clone.targets = new List<Monster>();
            return clone;
        }
    }
}
