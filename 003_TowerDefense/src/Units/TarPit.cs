/*
 * Tar pit trap that is placed on a path tile, never moves or picks a single target, and instead
 * slows the monsters it finds in range, its range being its own tile. Each Update first releases
 * slowed monsters that have left the tile, then calls Attack to collect the monsters now on it
 * into the shared targets list and apply the speed reduction. It is drawn as five stacked sprite
 * layers that share the tile's size, a column-based depth value and small per-layer Z offsets, and
 * Clone copies those layers and starts a fresh target list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NothingEngine;
using NothingEngine.Objects;

using Tower_Defense.Battles;

using Microsoft.Xna.Framework.Graphics;
using NothingEngine.Pathing;
using Tower_Defense.Objects;
using Tower_Defense.Generals;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using System.IO;
using Path = NothingEngine.Pathing.Path;

namespace Tower_Defense.Units
{
    public class TarPit : Unit 
    {
        private const string animationCollectionAsset = @"Characters\Spriteman";
        private const string iconAsset = @"Units\Traps\Tar Pit\tarliteoilflat";

        private const string tarpitRearAsset = @"Units\Traps\Tar Pit\tarliteoil5";
        private const string tarpitMiddleRearAsset = @"Units\Traps\Tar Pit\tarliteoil4";
        private const string tarpitMiddleAsset = @"Units\Traps\Tar Pit\tarliteoil3";
        private const string tarpitMiddleFrontAsset = @"Units\Traps\Tar Pit\tarliteoil2";
        private const string tarpitFrontAsset = @"Units\Traps\Tar Pit\tarliteoil1";


        private Sprite2D tarpitRear;
        private Sprite2D tarpitMiddleRear;
        private Sprite2D tarpitMiddle;
        private Sprite2D tarpitMiddleFront;
        private Sprite2D tarpitFront;
        /// <summary>
        /// Per-layer Z offsets added to the unit position, from +0.009 for the rear layer to -0.009
        /// for the front, keep the five layers at fixed depths relative to each other.
        /// </summary>
        private Vector3 tarpitRearZOffset = new Vector3(0, 0, .009f);
        private Vector3 tarpitMiddleRearZOffset = new Vector3(0, 0, .005f);
        private Vector3 tarpitMiddleZOffset = new Vector3(0, 0, 0f);
        private Vector3 tarpitMiddleFrontZOffset = new Vector3(0, 0, -.005f);
        private Vector3 tarpitFrontZOffset = new Vector3(0, 0, -.009f);

        /// <summary>
        /// Amount passed to Monster.ReduceSpeed for every monster on the tile.
        /// </summary>
        private const float speedreduction = .5f;

        /// <summary>
        /// Monsters found on the tile by the last Attack; Update uses it to release those that have
        /// moved off.
        /// </summary>
        private List<Monster> targets;

        /// <summary>
        /// Creates a instance of the tarpit trap.
        /// </summary>
        /// <param name="general"></param>
        /// <param name="grid"></param>
        /// <returns></returns>
        public TarPit(string id, General general, Grid grid)
            : this(id, Game.Content.Load<AnimationCollection>(animationCollectionAsset), Game.Content.Load<Texture2D>(iconAsset),
            general, grid)
        { }

        public TarPit(string id, AnimationCollection animation, Texture2D icon, General general, Grid grid)
            : base(id, "TarPit", animation, icon, grid)
        {
            targets = new List<Monster>();

            // The base animation is paused; the trap is drawn from its own layers in DrawUnit.
            unitAnimation.Paused = true;
            maxAttackRadius = 1f;
            maxAttackSpeed = 8f;
            maxDamage = 0f;
            maxSpeed = 0f;

            BaseAttackRadius = 1f;
            BaseAttackSpeed = 8f;
            BaseDamageType = new DamageType(new string[0], 0);
            BaseSpeed = 0f;

            unlocked = true;

            tarpitRear = new Sprite2D("tarpitRear", tarpitRearAsset);
            tarpitMiddleRear = new Sprite2D("tarpitMiddleRear", tarpitMiddleRearAsset);
            tarpitMiddle = new Sprite2D("tarpitMiddle", tarpitMiddleAsset);
            tarpitMiddleFront = new Sprite2D("tarpitMiddleFront", tarpitMiddleFrontAsset);
            tarpitFront = new Sprite2D("tarpitMiddleFront", tarpitFrontAsset);

            this.general = general;
        }

        /// <summary>
        /// Fixed price of 150, not derived from stats.
        /// </summary>
        protected override void CalculateCost()
        {
            cost = 150;
        }

        public override int Cost
        {
            get { return cost; }
        }

        /// <summary>
        /// Tests the unit's current gridLocation, not a passed tile, so it is only valid while
        /// placed on a path cell in the mask.
        /// </summary>
        public override bool Istilevalid(List<Point> pathmask, Grid grid)
        {
            return pathmask.Contains(gridLocation);
        }

        public override void SetBasePosition(Point point, Vector3 startingLocation, bool startingPositionOffscreen)
        {
            gridLocation = point;
            // Depth grows with the grid column, e.g. column 12 gives 0.0012, and all five layers
            // share it so only their Z offsets separate them.
            tarpitFront.ZOffset = gridLocation.X * .0001f;
            tarpitMiddleFront.ZOffset = tarpitFront.ZOffset;
            tarpitMiddle.ZOffset = tarpitFront.ZOffset;
            tarpitMiddleRear.ZOffset = tarpitFront.ZOffset;
            tarpitRear.ZOffset = tarpitFront.ZOffset;
            // Fills basePosition with the bottom reference point of the tile, which then becomes
            // the position and animation position.
            currentGrid.GetPoint(gridLocation.X, gridLocation.Y, ReferencePoint.Bottom, ref basePosition);
            Position = basePosition;
            AnimationPosition = position;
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
                // Moves the trap without touching basePosition, then resizes the layers to the new
                // tile.
                gridLocation = value;
                currentGrid.GetPoint(gridLocation.X, gridLocation.Y, ReferencePoint.Bottom, ref position);
                unitAnimation.Position = position;
                SetSize();
            }
        }

        /// <summary>
        /// Nothing
        /// </summary>
        /// <param name="path"></param>
        public override void StartWalking(Path path)
        {
        }

        /// <summary>
        /// Slows monsters in it's range.
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public override int Attack(Monster target)
        {
            // Attack ignores its target argument and Update calls it with null; the attack range
            // is first reset to the trap's one tile.
            UpdateAttackSphere();
            // Make sure our unit is properly placed so it reduces the speed of monsters that walk over it.
            if (unitPlaced)
            {
                // Refills targets with every monster in range; nothing is slowed before the unit
                // is placed.
                monsterManager.FindAllMonstersInRange(this, ref targets);
                foreach (Monster m in targets)
                {
                    m.ReduceSpeed(speedreduction);
                }
            }
            return 0;
        }

        /// <summary>
        /// Releases the monsters that are not in range but were slowed.
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            // Runs before Attack so the check is made against the monsters collected last frame;
            // those now off the tile get their speed restored.
            foreach (Monster m in targets)
            {
                if (!IsInAttackRange(m))
                {
                   m.ReleaseSpeed();
                }
            }

            Attack(null);

            base.Update(gameTime);
        }

        /// <summary>
        /// Updates the object's various screen position-representing properties, based on its current position
        /// </summary>
        /// <param name="gameTime">A <see cref="GameTime"/></param>
        protected override void UpdateWalkingPosition(GameTime gameTime)
        {
            base.UpdateWalkingPosition(gameTime);
            tarpitRear.Position = position + tarpitRearZOffset;
            tarpitMiddleRear.Position = position + tarpitMiddleRearZOffset;
            tarpitMiddle.Position = position + tarpitMiddleZOffset;
            tarpitMiddleFront.Position = position + tarpitMiddleFrontZOffset;
            tarpitFront.Position = position + tarpitFrontZOffset;
        }

        protected override void SetSize()
        {
            // Width and height of the tile's bounding box, truncated to ints, e.g. Min.X 100 and
            // Max.X 164 give a width of 64; every layer takes this size.
            tarpitRear.Size = new Point((int)(currentGrid.boundingBoxes[gridLocation.X, gridLocation.Y].Max.X - currentGrid.boundingBoxes[gridLocation.X, gridLocation.Y].Min.X),
                (int)(currentGrid.boundingBoxes[gridLocation.X, gridLocation.Y].Max.Y - currentGrid.boundingBoxes[gridLocation.X, gridLocation.Y].Min.Y));
            tarpitMiddleRear.Size = tarpitRear.Size;
            tarpitMiddle.Size = tarpitRear.Size;
            tarpitMiddleFront.Size = tarpitRear.Size;
            tarpitFront.Size = tarpitRear.Size;
        }

        public override Monster FindTarget()
        {
            // No single target: Attack works on all monsters on the tile.
            return null;
        }

        /// <summary>
        /// Draws the tarpit.
        /// </summary>
        /// <param name="gameTime"></param>
        protected override void DrawUnit(GameTime gameTime)
        {
            tarpitFront.Draw(gameTime);
            tarpitMiddleFront.Draw(gameTime);
            tarpitMiddle.Draw(gameTime);
            tarpitMiddleRear.Draw(gameTime);
            tarpitRear.Draw(gameTime);
        }

        public override void ReturnToStanding()
        {
        }

        public override void UpdateAttackSphere()
        {
            attackRangeCells.Clear();
            // The attack range is just the positioned point of the trap's own cell.
            attackRangeCells.Add(currentGrid.positionedPoints[gridLocation.X, gridLocation.Y]);
        }

        /// <summary>
        /// Checks to see if the monster is in the attack range of this tarpit.
        /// </summary>
        /// <param name="monster"></param>
        /// <returns></returns>
        public override bool IsInAttackRange(Monster monster)
        {
            // Range is tile equality, so a monster counts only while its current tile is the
            // trap's tile.
            if(monster.CurrentGridTile == gridLocation)
                return true;
            return false;
        }

        public override Unit Clone(bool cloneIcon, bool resetAnimation)
        {
          // The base clone gets false for resetAnimation whatever was passed; the layer sprites
          // are then replaced by their clones and the copy gets a new empty target list.
          TarPit clone = (TarPit)base.Clone(cloneIcon, false);
          clone.tarpitFront = tarpitFront.Clone();
          clone.tarpitMiddleFront = tarpitMiddleFront.Clone();
          clone.tarpitMiddle = tarpitMiddle.Clone();
          clone.tarpitMiddleRear = tarpitMiddleRear.Clone();
          clone.tarpitRear = tarpitRear.Clone();
          clone.targets = new List<Monster>();
          return clone;
        }
    }
}
