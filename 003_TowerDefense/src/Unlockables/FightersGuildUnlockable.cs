/*
 * Special-ability unlockable that spawns a random batch of Warrior units on the monster manager's
 * current grid when executed, then removes them after 15 seconds. A stopwatch drives the
 * lifecycle. Update lets the ability be executed only while the stopwatch reads zero, clears the
 * warriors when the time runs out, and zeroes the timer whenever the current scene is not the game
 * scene.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Tower_Defense.Battles;
using Tower_Defense.Scenes;
using Tower_Defense.Units;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NothingEngine;
using NothingEngine.Scenes;

namespace Tower_Defense.Unlockables
{
    public class FightersGuildUnlockable : Unlockable
    {
        #region Constants

        private const string assetLocation = "Unlockables\\Fighters Guild";
        /// <summary>
        /// Milliseconds the spawned warriors stay on the field.
        /// </summary>
        private const long StopTime = 15000;
        private const int minWarriors = 5;
        private const int maxWarriors = 15;
        private const int BaseCost = 400;

        #endregion

        #region Fields

        Stopwatch runTimeTimer = new Stopwatch();

        List<Warrior> warriors = new List<Warrior>();

        #endregion

        #region Initialization

        public FightersGuildUnlockable()
            : base("FightersGuildUnlockable", "Fighters Guild", "Warriors rush on the field and do massive damage", BaseCost, Component.Game.Content.Load<Texture2D>(assetLocation), "Special Ability")
        {
        }

        #endregion

        #region Execute

        static Random random = new Random();

        public override void Execute()
        {
            // Random.Next excludes its upper bound, so a batch has 5 to 14 warriors, never 15.
            int numWarriors = random.Next(minWarriors, maxWarriors);
            // Replaces the static list shared by every Warrior before this batch is created.
            Warrior.usedPoints = new List<Point>();

            for (int index = 0; index < numWarriors; index++)
            {
                Warrior warrior = new Warrior(Component.GetService<MonsterManager>().CurrentGrid);
                this.warriors.Add(warrior);
                ((GameScene)Component.GetService<SceneManager>().CurrentScene).AddUnit(warrior);
            }

            // The timer starts after spawning. From then on a nonzero elapsed time makes
            // executable false until the timer is reset.
            runTimeTimer.Start();
        }

        public override void ResetCooldown()
        {
            // Zeroing the run timer here also lets Update mark the ability executable again.
            runTimeTimer.Reset();

            base.ResetCooldown();
        }

        #endregion

        #region Update/Draw

        public override void Update(GameTime gameTime)
        {
            // The ability is executable only while the stopwatch is reset, so it cannot fire again
            // while a batch is still running.
            executable = runTimeTimer.ElapsedMilliseconds == 0;

            // After 15000 ms the warriors are removed from the scene, but only when that scene is
            // a GameScene. The list is cleared either way.
            if (runTimeTimer.ElapsedMilliseconds >= StopTime)
            {
                runTimeTimer.Reset();

                if (Component.GetService<SceneManager>().CurrentScene.GetType() == typeof(GameScene))
                {
                    foreach (Warrior warrior in warriors)
                    {
                        ((GameScene)Component.GetService<SceneManager>().CurrentScene).RemoveUnit(warrior);
                    }
                }
                warriors.Clear();
            }

            // Outside the game scene the timer is zeroed, so a later Update marks the ability
            // executable again.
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
