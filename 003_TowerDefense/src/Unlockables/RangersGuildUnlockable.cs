/*
 * Puts a random number of crossbowmen on distinct free cells of the monster manager's current grid
 * and adds them to the game scene. After fifteen seconds Update takes them off again. Execute
 * places the rangers and starts the run timer. Update uses that timer both to time the run and to
 * decide whether the unlockable may be executed again, and it resets the timer when the current
 * scene is not a game scene. ResetCooldown resets the timer along with the base cooldown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NothingEngine;
using NothingEngine.Objects;
using NothingEngine.Scenes;
using Tower_Defense.Battles;
using Tower_Defense.Objects;
using Tower_Defense.Scenes;
using Tower_Defense.State_Machine;
using Tower_Defense.Units;

namespace Tower_Defense.Unlockables
{
    /// <summary>
    /// Crossbowmen take free cells of the field for a while and shoot at the monsters.
    /// </summary>
    public class RangersGuildUnlockable : Unlockable
    {
        #region Constants

        private const string assetLocation = "Unlockables\\Rangers Guild";
        private const string rangerAnimationAsset = "Units\\Captain\\Crossbowman\\Crossbowman";
        private const string rangerIconAsset = "Units\\Captain\\Crossbowman\\Crossbowman Icon";
        /// <summary>
        /// Milliseconds the rangers stay: 15000 is fifteen seconds.
        /// </summary>
        private const long StopTime = 15000;
        private const int minRangers = 5;
        /// <summary>
        /// Used as Random.Next's upper bound, which is excluded, so at most 14 rangers are placed.
        /// </summary>
        private const int maxRangers = 15;
        private const int BaseCost = 350;

        #endregion

        #region Fields

        /// <summary>
        /// Runs from Execute until it is reset; only zero elapsed time makes the unlockable
        /// executable.
        /// </summary>
        Stopwatch runTimeTimer = new Stopwatch();

        List<Crossbowman> rangers = new List<Crossbowman>();

        /// <summary>
        /// Static, so every instance draws from one generator.
        /// </summary>
        static Random random = new Random();

        #endregion

        #region Initialization

        public RangersGuildUnlockable()
            : base("RangersGuildUnlockable", "Rangers Guild", "Crossbowmen take the field and shoot from afar", BaseCost, Component.Game.Content.Load<Texture2D>(assetLocation), "Special Ability")
        {
        }

        #endregion

        #region Execute

        public override void Execute()
        {
            Grid grid = Component.GetService<MonsterManager>().CurrentGrid;
            List<Point> usedPoints = new List<Point>();
            // Between 5 and 14, as Next excludes its upper bound.
            int numRangers = random.Next(minRangers, maxRangers);

            for (int index = 0; index < numRangers; index++)
            {
                Point cell = new Point(random.Next(0, grid.GridWidth), random.Next(0, grid.GridHeight));
                // Draws again until the cell is neither taken by an earlier ranger nor marked by
                // the grid's mask.
                while (usedPoints.Contains(cell) || grid.CheckMask(cell.X, cell.Y))
                {
                    cell = new Point(random.Next(0, grid.GridWidth), random.Next(0, grid.GridHeight));
                }
                usedPoints.Add(cell);

                // Each ranger gets its own clone of the animation collection, made with false, and
                // is named by its index, e.g. Ranger0.
                Crossbowman ranger = new Crossbowman("Ranger" + index,
                    Component.Game.Content.Load<AnimationCollection>(rangerAnimationAsset).Clone(false),
                    Component.Game.Content.Load<Texture2D>(rangerIconAsset), Component.GetService<StateMachine>().Player.Rosealia, grid);
                Vector3 basePosition;
                // The ranger stands at the middle of its cell.
                grid.GetPoint(cell, ReferencePoint.MiddleCenter, out basePosition);
                ranger.SetBasePosition(cell, basePosition, false);
                ranger.UnitPlaced = true;
                this.rangers.Add(ranger);
                ((GameScene)Component.GetService<SceneManager>().CurrentScene).AddUnit(ranger);
            }

            // Started after every ranger is added; from here on Update sees elapsed time above
            // zero and makes the unlockable not executable.
            runTimeTimer.Start();
        }

        public override void ResetCooldown()
        {
            runTimeTimer.Reset();

            base.ResetCooldown();
        }

        #endregion

        #region Update/Draw

        public override void Update(GameTime gameTime)
        {
            // Executable only while the timer is reset; any time on the timer blocks another use.
            executable = runTimeTimer.ElapsedMilliseconds == 0;

            // Once 15000 ms have passed, the timer is reset and the rangers are taken off. They
            // are removed from the scene only if it is still a GameScene, but the list is cleared
            // either way.
            if (runTimeTimer.ElapsedMilliseconds >= StopTime)
            {
                runTimeTimer.Reset();

                if (Component.GetService<SceneManager>().CurrentScene.GetType() == typeof(GameScene))
                {
                    foreach (Crossbowman ranger in rangers)
                    {
                        ((GameScene)Component.GetService<SceneManager>().CurrentScene).RemoveUnit(ranger);
                    }
                }
                rangers.Clear();
            }

            // Outside a game scene a started run is cancelled by resetting its timer, which also
            // makes the unlockable executable again.
            if (Component.GetService<SceneManager>().CurrentScene.GetType() != typeof(GameScene))
            {
                if (runTimeTimer.ElapsedMilliseconds > 0)
                {
                    runTimeTimer.Reset();
                }
            }

            base.Update(gameTime);
        }

        #endregion
    }
}
