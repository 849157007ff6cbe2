/*
 * A pit trap that sits on a path tile and acts on monsters standing on that tile. It is drawn as
 * rear and front sprites sized to the tile. Each Update first releases monsters that have left the
 * tile, then finds the monsters currently on it. Every one of them is slowed and shifted, but
 * damage is applied only on the frame a monster first appears in the target list. The trap never
 * moves and never picks a single target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NothingEngine;
using NothingEngine.Objects;
using NothingEngine.Pathing;
using Tower_Defense.Battles;
using Tower_Defense.Generals;
using Tower_Defense.Objects;


namespace Tower_Defense.Units
{
    public class PitTrap : Unit
    {
        private const string animationCollectionAsset = "Characters\\Spriteman";
        private const string iconAsset = "Units\\Traps\\Pit Trap\\pittrapflat";
        /// <summary>
        /// A small Z offset sets the rear sprite's depth apart from the front sprite's.
        /// </summary>
        private Vector3 rearTrapOffset = new Vector3(0, 0, .009f);
        private Vector3 frontTrapOffset = Vector3.Zero;
        /// <summary>
        /// Added to the position offset of monsters on the trap, moving them 5 units along Y.
        /// </summary>
        private Vector3 trapFallDistance = new Vector3(0, 5, 0);
        private List<Monster> targets;
        private List<Monster> oldtargets;
        /// <summary>
        /// Passed to ReduceSpeed for every trapped monster on each frame it stays on the tile.
        /// </summary>
        private const float speedreduction = .3f;

        const string rearTrapAsset = "Units\\Traps\\Pit Trap\\pittraprear";
        Sprite2D rearTrap;

        const string frontTrapAsset = "Units\\Traps\\Pit Trap\\pittrapfront";
        Sprite2D frontTrap;

        public PitTrap(String id, General general, Grid grid)
            : this(id, Game.Content.Load<AnimationCollection>(animationCollectionAsset), Game.Content.Load<Texture2D>(iconAsset), general, grid)
        {}

        public PitTrap(String id, AnimationCollection animation, Texture2D icon, General general, Grid grid)
            : base(id, "PitTrap", animation, icon, grid)
        {
            targets = new List<Monster>();
            // The trap shows only its two static sprites, so the inherited animation stays paused.
            unitAnimation.Paused = true;
            maxAttackRadius = 1;
            maxAttackSpeed = 0;
            maxDamage = 10;
            maxSpeed = 0;
            BaseAttackRadius = 1;
            BaseAttackSpeed = 0;
            BaseDamageType = new DamageType(new[] {"pierce"}, 10);
            BaseSpeed = 0;
            unlocked = true;
            rearTrap = new Sprite2D("RearTrap", rearTrapAsset);
            frontTrap = new Sprite2D("FrontTrap", frontTrapAsset);
            this.general = general;

        }

        /// <summary>
        /// The cost is a flat 150 that does not depend on level or skills.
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
        /// Valid only on tiles in the path mask, which means the trap must be placed on the
        /// monsters' path.
        /// </summary>
        public override bool Istilevalid(List<Point> pathmask, Grid grid)
        {
            return pathmask.Contains(gridLocation);
        }

        public override void SetBasePosition(Point point, Vector3 startingLocation, bool startingPositionOffscreen)
        {
            gridLocation = point;
            // Depth grows with the column, so column 10 gives 0.001; both sprites share this
            // value.
            rearTrap.ZOffset = (gridLocation.X * .0001f);
            frontTrap.ZOffset = rearTrap.ZOffset;
            // GetPoint writes the tile's center into basePosition through ref, and that center
            // then becomes the unit and animation position.
            currentGrid.GetPoint(gridLocation.X, gridLocation.Y, ReferencePoint.MiddleCenter, ref basePosition);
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
                gridLocation = value;
                currentGrid.GetPoint(gridLocation.X, gridLocation.Y, ReferencePoint.MiddleCenter, ref position);
                unitAnimation.Position = position;
                SetSize();
            }
        }


        public override void StartWalking(Path path)
        {
            

        }

        public override void Update(GameTime gameTime)
        {
            if (unitPlaced)
            {
                // Monsters that left the tile since the last frame get their speed and offset
                // restored before the target list is rebuilt.
                foreach (Monster monster in targets)
                {
                    if (!IsInAttackRange(monster))
                    {
                        monster.ReleaseSpeed();
                        monster.RestoreOffset();
                    }
                }
                // A copy is taken before FindAllMonstersInRange refills targets through ref, so
                // new arrivals can be told apart from monsters already trapped.
                oldtargets = new List<Monster>(targets);
                monsterManager.FindAllMonstersInRange(this, ref targets);
                // Slowing and the position shift are reapplied each frame, while damage is dealt
                // once. A monster that stays three frames is damaged only on the first.
                foreach (Monster monster in targets)
                {
                    monster.ReduceSpeed(speedreduction);
                    monster.AdjustPositionOffset(trapFallDistance);
                    if (!oldtargets.Contains(monster))
                    {
                        monster.DamageUnmodified(DamageType);

                    }
                }
            }

            base.Update(gameTime);

        }

        public override void ReturnToStanding()
        {

        }

        protected override void SetSize()
        {
            // The sprite size is the tile's bounding-box width and height, cut to whole numbers.
            rearTrap.Size = new Point((int)(currentGrid.boundingBoxes[gridLocation.X, gridLocation.Y].Max.X - currentGrid.boundingBoxes[gridLocation.X, gridLocation.Y].Min.X), (int)(currentGrid.boundingBoxes[gridLocation.X, gridLocation.Y].Max.Y - currentGrid.boundingBoxes[gridLocation.X, gridLocation.Y].Min.Y));
            frontTrap.Size = rearTrap.Size;
        }

        protected override void DrawUnit(GameTime gameTime)
        {
            // Rear is drawn before front, so in batch order the front sprite covers the rear one.
            rearTrap.Draw(gameTime);
            frontTrap.Draw(gameTime);
        }

        protected override void UpdateWalkingPosition(GameTime gameTime)
        {
            base.UpdateWalkingPosition(gameTime);
            // Runs after base has updated position, so both sprites follow the unit.
            rearTrap.Position = position + rearTrapOffset;
            frontTrap.Position = position + frontTrapOffset;
        }

        public override void UpdateAttackSphere()
        {
            attackRangeCells.Clear();
            // The attack range is this single tile.
            attackRangeCells.Add(currentGrid.positionedPoints[gridLocation.X, gridLocation.Y]);

        }

        public override bool IsInAttackRange(Monster monster)
        {
            // A monster counts as in range only while its current tile is exactly the trap's tile.
            if (monster.CurrentGridTile == gridLocation)
            {
                return true;
            }
            return false;
        }

        public override Unit Clone(bool cloneIcon, bool resetAnimation)
        {
            // Base is always called with resetAnimation false, whatever is passed in. The sprites
            // and both lists are replaced, so the clone never shares targets or drawables with the
            // original.
            PitTrap clone =  (PitTrap)base.Clone(cloneIcon, false);
            clone.frontTrap = frontTrap.Clone();
            clone.rearTrap = rearTrap.Clone();
            clone.oldtargets = new List<Monster>();
            clone.targets = new List<Monster>();
            return clone;
        }

        public override Monster FindTarget()
        {
            // Damage is dealt in Update to every monster on the tile, so there is no single
            // target.
            return null;
        }

    }
}
