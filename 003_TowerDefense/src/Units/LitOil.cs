/*
 * Stationary trap placed on a path tile that burns every monster standing on that tile at a fixed
 * interval. Istilevalid allows placement only on path tiles. SetBasePosition positions the trap,
 * sizes its base image to the tile, creates a two-colour flame emitter and starts the fire sound.
 * Update runs its own attack timer and calls Attack, which limits the attack area to the trap's
 * single tile and applies unmodified damage to each monster found there. The flames are rendered
 * into a texture in DrawRenderTargets, and DrawUnit then draws that texture across the screen over
 * the base image.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

using NothingEngine;
using NothingEngine.Interfaces;
using NothingEngine.Pathing;
using NothingEngine.Objects;
using NothingEngine.Particles;
using NothingEngine.Managers;

using Tower_Defense.Battles;
using Tower_Defense.Generals;
using Tower_Defense.Objects;
using Tower_Defense.State_Machine;

namespace Tower_Defense.Units
{
    public class LitOil : Unit
    {
        private const string animationCollectionAsset = "Characters\\Spriteman";
        private const string iconAsset = "Units\\Traps\\Lit Oil\\litoilicon";

        private const string baseImageAsset = "Units\\Traps\\Tar Pit\\tarliteoilflat";

        private const string trapsSoundBank = "Content\\traps.xsb";
        private const string fireCueName = "Fire";

        protected Sprite2D baseImage;
        private FlameEmitter2Color flames;
        /// <summary>
        /// Static field, initialised when the type is first used, so the SpriteBatch service must
        /// already be registered by then.
        /// </summary>
        private static SpriteBatch spriteBatch = Component.GetService<SpriteBatch>();
        /// <summary>
        /// Full-screen destination for the flame render texture, which covers the whole 1280x720
        /// screen.
        /// </summary>
        private static Rectangle flameRect = new Rectangle(0, 0, 1280, 720);
        private Texture2D flameTexture;

        private Cue fireCue;

        public LitOil(string id, General general, Grid grid)
            : this(id, Game.Content.Load<AnimationCollection>(animationCollectionAsset), Game.Content.Load<Texture2D>(iconAsset), general, grid)
        {
        }

        public LitOil(string id, AnimationCollection animation, Texture2D icon, General general, Grid grid)
            : base(id, "LitOil", animation, icon, grid)
        {
            // The unit animation is paused; the visible trap is the base image plus flames.
            unitAnimation.Paused = true;
            maxAttackRadius = 1;
            maxAttackSpeed = 16;
            maxDamage = 3;
            maxSpeed = 0;
            BaseAttackRadius = 1;
            BaseAttackSpeed = 16;
            // Deals incendiary damage of 1 per tick, applied without modifiers (see Attack).
            BaseDamageType = new DamageType(new string[] { "incendiary" }, 1);
            BaseSpeed = 0;
            unlocked = true;

            baseImage = new Sprite2D("Lit Oil", baseImageAsset);
            this.general = general;
        }

        /// <summary>
        /// Checks to see if this unit can be placed on its tile
        /// </summary>
        /// <param name="pathmask">The tiles that lie on the path</param>
        /// <param name="grid">The target grid</param>
        /// <returns>Returns true or false as to whether or not this unit can be placed on the requested tile</returns>
        public override bool Istilevalid(List<Point> pathmask, Grid grid)
        {
            // Placement is valid only when the trap's own gridLocation is one of the path tiles,
            // so gridLocation must be set before this check.
            if (pathmask.Contains(gridLocation))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override void SetBasePosition(Point point, Vector3 startingLocation, bool startingPositionOffscreen)
        {
            this.gridLocation = point;
            // The base position is the centre of the tile.
            currentGrid.GetPoint(gridLocation.X, gridLocation.Y, ReferencePoint.MiddleCenter, ref basePosition);
            this.Position = this.basePosition;
            this.AnimationPosition = this.position;
            SetSize();

            float distance = Vector3.Distance(currentGrid.positionedPoints[gridLocation.X, gridLocation.Y].BottomLeft,
                                          currentGrid.positionedPoints[gridLocation.X, gridLocation.Y].BottomRight);

            Vector3 topMiddle = Vector3.Zero;
            Vector3 bottomMiddle = Vector3.Zero;
            currentGrid.GetPoint(gridLocation.X, gridLocation.Y, ReferencePoint.TopMiddle, ref topMiddle);
            currentGrid.GetPoint(gridLocation.X, gridLocation.Y, ReferencePoint.BottomMiddle, ref bottomMiddle);

            // Height of the tile from its top middle to its bottom middle. Half of it becomes the
            // emitter's vertical spread; for example, an 80-pixel-high tile gives 40.
            float trapHeight = Vector3.Distance(topMiddle, bottomMiddle);

            // The emitter sits at the tile centre with depth 1 and emits downwards.
            flames = new FlameEmitter2Color(
                Game,
                "FlameEmitter",
                new Vector3(position.X, position.Y, 1),
                true,
                1f,
                "Addition",
                75,
                48,
                50,
                new Vector3(20, trapHeight / 2, 0),
                Color.Orange,
                Color.Red,
                MathHelper.PiOver2 / 8,
                MathHelper.PiOver4 / 2,
                Vector3.Down);

            // The fire sound starts as soon as the trap is placed and stops only in Dispose.
            Component.GetService<AudioManager>().PlaySound(trapsSoundBank, fireCueName, unitAnimation, ref fireCue);
        }

        public override Point GridLocation
        {
            get
            {
                return base.GridLocation;
            }
            set
            {
                // Moving the trap re-centres its animation and base image and resizes them, but
                // does not move the flame emitter.
                this.gridLocation = value;
                currentGrid.GetPoint(gridLocation.X, gridLocation.Y, ReferencePoint.MiddleCenter, ref position);
                unitAnimation.Position = position;

                baseImage.Position = new Vector3(position.X, position.Y, 0);

                SetSize();
                
            }
        }

        /// <summary>
        /// Traps never walk, so any path given is ignored.
        /// </summary>
        public override void StartWalking(Path path)
        {
        }

        protected override void CalculateCost()
        {
            // The cost is fixed at 150, regardless of the unit's stats.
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
        /// Reused on every attack and filled by reference by the monster manager.
        /// </summary>
        List<Monster> targets = new List<Monster>();

        public override int Attack(Monster target)
        {
            // The attack area is rebuilt to the single tile first, so it matches the current
            // gridLocation.
            UpdateAttackSphere();
            // Before placement, the timer still fires but damages nothing.
            if (unitPlaced)
            {
                monsterManager.FindAllMonstersInRange(this, ref targets);

                foreach (Monster monster in targets)
                {
                    // DamageUnmodified is used, so no skill or multiplier affects the trap's
                    // damage.
                    monster.DamageUnmodified(DamageType);
                }
            }

            return 0;
        }

        public override void Update(GameTime gameTime)
        {
            // The unit runs its own attack timer instead of targeting. The timer resets to 0
            // rather than subtracting millsPerAttack, so any overshoot in a frame is dropped.
            millsSinceLastAttack += gameTime.ElapsedGameTime.TotalMilliseconds;
            if (millsSinceLastAttack >= millsPerAttack)
            {
                this.millsSinceLastAttack = 0;               
                // Attack ignores its target argument, so null is passed.
                Attack(null);
            }
            if (flames != null)
            {
                flames.Update(gameTime);
            }
            base.Update(gameTime);
        }

        protected override void UpdateWalkingPosition(GameTime gameTime)
        {
            base.UpdateWalkingPosition(gameTime);
            // The base image follows the unit and is kept at depth 1.
            this.baseImage.Position = new Vector3(position.X, position.Y, 1f);
        }

        protected override void DrawUnit(GameTime gameTime)
        {
            this.baseImage.Draw(gameTime);
            if (flameTexture != null)
            {
                // The flame texture from the latest DrawRenderTargets call is drawn full screen at
                // the trap's depth. Nothing is drawn until that texture exists.
                spriteBatch.Draw(flameTexture, flameRect, null, Color.White, 0, Vector2.Zero, SpriteEffects.None, position.Z);
            }
        }

        public override void DrawRenderTargets(GameTime gameTime)
        {
            if (flames != null)
            {
                flames.DrawTexture(ref flameTexture, gameTime);
            }
        }

        protected override void SetSize()
        {
            // The base image is sized to the tile's bounding box, with width and height truncated
            // to whole pixels.
            this.baseImage.Size = new Point(
                    (int)(currentGrid.boundingBoxes[gridLocation.X, gridLocation.Y].Max.X - currentGrid.boundingBoxes[gridLocation.X, gridLocation.Y].Min.X),
                    (int)(currentGrid.boundingBoxes[gridLocation.X, gridLocation.Y].Max.Y - currentGrid.boundingBoxes[gridLocation.X, gridLocation.Y].Min.Y));

        }

        public override Monster FindTarget()
        {
            // Returns null because attacks come from the timer in Update, not from target
            // selection.
            return null;
        }

        public override void ReturnToStanding()
        {
        }

        public override void UpdateAttackSphere()
        {
            // The attack area is exactly the trap's own tile.
            attackRangeCells.Clear();
            attackRangeCells.Add(currentGrid.positionedPoints[gridLocation.X, gridLocation.Y]);
        }

        public override bool IsInAttackRange(Monster monster)
        {

            // A monster is in range only when it stands on the same grid tile as the trap.
            if (monster.CurrentGridTile == this.gridLocation)
            {
                return true;
            }
            return false;
        }

        public override void Dispose()
        {
            if (fireCue != null)
            {
                fireCue.Stop(AudioStopOptions.Immediate);
                fireCue.Dispose();
                fireCue = null;
            }
            base.Dispose();
        }

        public override Unit Clone(bool cloneIcon, bool resetAnimation)
        {
            // The resetAnimation argument is ignored; the base clone is always made with false.
            LitOil lit = (LitOil)base.Clone(cloneIcon, false);
            // The clone gets its own base image and attack-range list, so moving or updating it
            // does not affect the original.
            lit.baseImage = baseImage.Clone();
            lit.baseImage.Position = baseImage.Position;
            lit.attackRangeCells = new List<PositionedPoint>();
            return lit;
        }
    }
}
