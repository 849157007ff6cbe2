using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NothingEngine.Objects;
using Tower_Defense.Battles;
using Tower_Defense.Objects;
using Microsoft.Xna.Framework.Audio;
using NothingEngine;
using NothingEngine.Managers;
using Tower_Defense.State_Machine;


namespace Tower_Defense.Units
{
    /// <summary>
    /// Represents the Theif unit that roams the grid and attacks incoming Monsters.
    /// </summary>
    public class Theif : Unit
    {
        private const string animationCollectionAsset = "Bandit_0";
        private const string iconAsset = "spritemanImage";
        /// <summary>
        /// A chance per attack, not a share of gold: Attack steals only when NextDouble() is below
        /// 0.1, so about one attack in ten.
        /// </summary>
        private const float stealGoldPercent = .1f;
        private const string swordsSoundBank = @"Content\swords.xsb";
        private const string swordCueName = "sword";
        private const string coinsSoundBank = @"Content\coins.xsb";
        private const string coinsCueName = "coins";

        private Cue attackCue;
        private Cue coinCue;

        private static Random random = new Random();
        /// <summary>
        /// Shared by every Theif, so thieves built by the constructor pick distinct starting cells;
        /// each constructor adds its chosen cell here.
        /// </summary>
        public static List<Point> usedPoints = new List<Point>();
        
        BoundingSphere movementSphere = new BoundingSphere();
        Point lastMonsterLocation = new Point();
        BoundingSphere attackRangeSphere = new BoundingSphere();
        
        /// <summary>
        /// Constructs a new Theif.
        /// </summary>
        public Theif(Grid grid)
            : base("Theif", "Theif",
                Game.Content.Load<AnimationCollection>(animationCollectionAsset).Clone(false),
                    new Texture2D(Game.GraphicsDevice, 1, 1), grid)
        {
            unitAnimation.Color = Color.Gray;
            unitIcon.Color = Color.Gray;
            // The max fields come before the Base setters because each Base setter ignores a value
            // above its max; with maxSpeed still 0, BaseSpeed = 4 would be dropped.
            maxAttackRadius = 1f;
            maxAttackSpeed = 6f;
            maxDamage = 7.0f;
            maxSpeed = 4.0f;
            BaseAttackRadius = 1f;
            // Sets millsPerAttack to 2000 / 2 = 1000 ms between attacks and recomputes the cost.
            BaseAttackSpeed = 2.0f;
            BaseDamageType = new DamageType(new string[] { "pierce" }, 2);
            BaseSpeed = 4.0f;

            // Unlocked from the start, so Unlock returns false without charging for it.
            unlocked = true;

            #region Select random starting position in tower grid

            // Next's upper bound is exclusive, so X stays in 0..GridWidth-1. At least one cell
            // must be unmasked and absent from usedPoints, or the retry loop never ends.
            Point gridLocation = new Point(random.Next(0, grid.GridWidth), random.Next(0, grid.GridHeight));
            while (usedPoints.Contains(gridLocation) || grid.CheckMask(gridLocation.X, gridLocation.Y))
            {
                gridLocation = new Point(random.Next(0, grid.GridWidth), random.Next(0, grid.GridHeight));
            }

            usedPoints.Add(gridLocation);

            Vector3 gridlocationVector = new Vector3();
            // This start point and the destination computed in SetBasePosition both use
            // MiddleCenter of the same cell.
            grid.GetPoint(gridLocation, ReferencePoint.MiddleCenter, out gridlocationVector);
            SetBasePosition(gridLocation, gridlocationVector, false);

            #endregion
            
            // Update only seeks targets while unitPlaced is true, and ShadeMask stops drawing the
            // range once it is set.
            UnitPlaced = true;

            //Make up for the extra cells
            unitAnimation.AnimationCollection[AttackAnimationName].millisecondsPerFrame = animationTime;
        }

        /// <summary>
        /// Updates the base position and gridlocation of the unit and starts
        /// it walking
        /// </summary>
        /// <param name="point">Grid point to place unit at</param>
        public override void SetBasePosition(Point point, Vector3 startingPosition, bool startingPositionOffscreen)
        {
            // Unlike the base version, the animation is not moved here; the walk started below
            // carries it to the cell centre.
            gridLocation = point;
            // Later columns draw slightly in front: column 10 gets a ZOffset of 0.001.
            unitAnimation.ZOffset = gridLocation.X * 0.0001f;
            currentGrid.GetPoint(gridLocation.X, gridLocation.Y, ReferencePoint.MiddleCenter, ref position);
            currentGrid.GetPoint(gridLocation.X, gridLocation.Y, ReferencePoint.MiddleCenter, ref basePosition);

            // Must follow the gridLocation assignment, since both range spheres are centred on it.
            UpdateMovementSphere();

            StartWalking(new NothingEngine.Pathing.Path("SetBasePositionPath",
                new Vector3[] { startingPosition, position }));
        }

        /// <summary>
        /// Attacks the specified target
        /// </summary>
        /// <param name="target">The target to attack</param>
        public override int Attack(Battles.Monster target)
        {
            // Coins and gold come before the sword sound and the damage, and only on a roll below
            // stealGoldPercent.
            if (random.NextDouble() < stealGoldPercent)
            {
                Component.GetService<AudioManager>().PlaySound(coinsSoundBank, coinsCueName, unitAnimation, ref coinCue);

                // The reward is divided by the truncated attack speed, so faster thieves steal
                // less per hit: GoldPerMonster 10 and BaseAttackSpeed 2 give 5. The current scene
                // must be a GameScene, since the as-cast otherwise yields null.
                Component.GetService<StateMachine>().Player.Gold += 
                    (NothingEngine.Component.GetService<NothingEngine.Scenes.SceneManager>().CurrentScene as Scenes.GameScene)
                    .GoldPerMonster / (int)BaseAttackSpeed;
            }
            Component.GetService<AudioManager>().PlaySound(swordsSoundBank, swordCueName, unitAnimation, ref attackCue);
            return base.Attack(target);
        }

        /// <summary>
        /// Finds the first monster in range, if one is not found in range,
        /// then null is returned
        /// </summary>
        public override Battles.Monster FindTarget()
        {
            // We want to find the first Monster that is in range.
			return monsterManager.FindFirstMonsterInRange(this);      
        }

        /// <summary>
        /// Both spheres use grid-cell units and are centred on the home cell: Speed 4 and
        /// AttackRadius 1 give a reach of 5 cells. They are rebuilt only from SetBasePosition, so
        /// later Speed or AttackRadius changes do not widen them.
        /// </summary>
        private void UpdateMovementSphere()
        {
            movementSphere.Center = new Vector3(gridLocation.X, gridLocation.Y, 0);
            movementSphere.Radius = Speed;

            attackRangeSphere.Center = movementSphere.Center;
            attackRangeSphere.Radius = movementSphere.Radius + AttackRadius;
        }

        /// <summary>
        /// Update the attack sphere of the theif
        /// </summary>
        public override void UpdateAttackSphere()
        {
            // The box follows the cell the animation stands in now, not the home cell: cell (3,5)
            // with radius 1 spans (2,4)-(4,6). Z is flat at 0, and attackRangeCells is left as it
            // was.
            currentGrid.GetCell(unitAnimation.Position, ref animationCell);

            attackSphere.Min = new Vector3(animationCell.X - AttackRadius, animationCell.Y - AttackRadius, 0);
            attackSphere.Max = new Vector3(animationCell.X + AttackRadius, animationCell.Y + AttackRadius, 0);
        }

        /// <summary>
        /// Determines whether or not the monster is in attack range based on
        /// a movement raduis
        /// </summary>
        /// <param name="monster">The monster to check</param>
        /// <returns>True if in range</returns>
        public override bool IsInAttackRange(Monster monster)
        {
            if (monster.CurrentGridTile.X == -1)
            {
                //monster is not in the battlefield
                return false;
            }
            return attackRangeSphere.Intersects(monster.GridBox);
        }

        /// <summary>
        /// Determines whether or not the monster is in attack range
        /// </summary>
        public override bool InAttackRange
        {
            get
            {
                // Rebuilt on every read because the thief moves while chasing.
                UpdateAttackSphere();
                return base.InAttackRange;
            }            
        }

        /// <summary>
        /// Determines what to do when a monster leaves the range of the Tower
        /// </summary>
        public override void ChangeTargetOnRangeLost()
        {            
            // While walking, the thief keeps its target and re-paths to it instead of picking a
            // new one.
            if (!walking)
            {
                base.ChangeTargetOnRangeLost();
            }
            else
            {
                MoveToTarget();
            }
        }
        
        /// <summary>
        /// Moves to target once it is out of range
        /// </summary>
        public void MoveToTarget()
        {
            // No walk starts when there is no target or the thief already shares its cell.
            if (currentTarget != null && gridLocation != currentTarget.CurrentGridTile)
            {
                StartWalking(new NothingEngine.Pathing.Path("PathToTarget", new Vector3[] { unitAnimation.Position, currentTarget.Position }));
            }
        }

        public override bool AtBasePosition
        {
            // Always true, and the setter is ignored, so any check of this property passes while
            // the thief roams; Update still writes the atBasePosition field that ReturnToBase
            // reads.
            get { return true; }
            set { }
        }
        
        /// <summary>
        /// Checks if the monster is in enough range so we may move to them and attack them.
        /// </summary>
        /// <param name="monster">The monster to check</param>
        /// <returns>True if in range</returns>
        public bool IsInMovementRange(Monster monster)
        {
            if (monster.CurrentGridTile.X == -1)
            {
                //monster is not in the battlefield
                return false;
            }
            // The same reach as attackRangeSphere, but using the AttackRadius of the moment.
            BoundingSphere movementRangeSphere = new BoundingSphere(movementSphere.Center, (movementSphere.Radius + AttackRadius));
            return movementRangeSphere.Intersects(monster.GridBox);
        }

        /// <summary>
        /// Disposes of the Unit, removing the Sprite from the SpriteBatch.
        /// </summary>
        public override void Dispose()
        {
            // Cues are stopped and released before base disposal, and nulled so a repeated Dispose
            // skips them.
            if (attackCue != null)
            {
                attackCue.Stop(AudioStopOptions.Immediate);
                attackCue.Dispose();
                attackCue = null;
            }
            if (coinCue != null)
            {
                coinCue.Stop(AudioStopOptions.Immediate);
                coinCue.Dispose();
                coinCue = null;
            }
            base.Dispose();
        }        

        /// <summary>
        /// Updates the Animations the Unit is using.
        /// </summary>
        /// <param name="gameTime">Time passed since the last call to Update</param>
        public override void Update(GameTime gameTime)
        {
            UpdateWalkingPosition(gameTime);
            // Exact vector equality; ReturnToBase reads this field.
            atBasePosition = basePosition == AnimationPosition;

            // Unlike the base Update, targeting does not wait for the unit to be at its base
            // position.
            if (unitPlaced)
            {
                // Keeps counting while chasing, so the first hit on reaching a target can land at
                // once.
                millsSinceLastAttack += gameTime.ElapsedGameTime.TotalMilliseconds;

                if (currentTarget != null && (!currentTarget.Dead))
                {
                    // Movement range is measured from the home cell, attack range from where the
                    // thief stands now.
                    if (IsInMovementRange(currentTarget))
                    {
                        // Out of reach, an idle thief starts a two-point path to the target; a
                        // walking one moves its last waypoint onto the target so the path follows
                        // the monster.
                        if (InAttackRange)
                        {
                            attacking = true;
                            // Stops the chase as soon as the target is within reach.
                            if (walking)
                                FinishedPath(gameTime);
                                                        
                            // millsPerAttack comes from the BaseAttackSpeed setter; this override
                            // does not refresh it each frame.
                            if (millsSinceLastAttack >= millsPerAttack)
                            {
                                millsSinceLastAttack = 0;
                                Attack(currentTarget);
                                if (currentTarget.Dead)
                                {
                                    attacking = false;
                                    currentTarget = FindTarget();
                                }
                            }
                        }
                        else if (!walking)
                            StartWalking(new NothingEngine.Pathing.Path(id + "targetPath", new Vector3[] {AnimationPosition, currentTarget.Position}));
                        else if (currentPath != null && currentTarget != null)
                            currentPath[currentPath.Points.Count - 1] = currentTarget.Position;
                    }
                    else
                    {
                        // A target that wandered beyond the home reach is dropped.
                        currentTarget = FindTarget();
                        attacking = false;
                    }
                }
                else
                {
                    // With nothing to hunt, the thief heads home; ReturnToBase does nothing while
                    // walking or already home.
                    currentTarget = FindTarget();
                    if (currentTarget == null)
                        ReturnToBase();
                }
            }

            if (unitAnimation != null)
            {
                unitAnimation.Update(gameTime);            
            }            
        }
    }
}
