/*
 * A timed special ability that rains lightning on the battle path. Execute or WizardsGuildExecute
 * starts a stopwatch. While it runs, each Update keeps the lightning sound playing and, every one
 * to two seconds, strikes one or two random path tiles, damaging all monsters on each. The ability
 * is executable only while the stopwatch reads zero. A run ends after 15 seconds, 5 for the
 * Wizards Guild variant, or as soon as the current scene is no longer a GameScene. One of the two
 * execute methods must run first, since it fetches the lightning engine and the screen rectangle
 * that strikes use.
 */
using System;
using System.Collections.Generic;
using NothingEngine.Objects;
using NothingEngine;
using Microsoft.Xna.Framework;
using NothingEngine.Lightning;
using System.Diagnostics;
using Tower_Defense.Battles;
using Tower_Defense.DataTypes;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Tower_Defense.Scenes;
using NothingEngine.Scenes;
using NothingEngine.Managers;

namespace Tower_Defense.Unlockables
{
    public class AncientThunderStrikeUnlockable : Unlockable
    {
        private const string assetLocation = @"Unlockables\Ancient Lightning Strike";
        private long StopTime = NormalStopTime;
        private static Random random = new Random();
        /// <summary>
        /// Both start at 0, so the first Update of the first run strikes at once. After each volley
        /// the wait is drawn again, between 1000 and 2000 ms.
        /// </summary>
        private double millsSinceLastStrike = 0;
        private double millsTillNextStrike = 0;
        private const long NormalStopTime = 15000;
        private const long WizardsGuildStopTime = 5000;
        private const int minBolts = 1;
        private const int maxBolts = 3;
        private const int minMillsBetweenStrikes = 1000;
        private const int maxMillsBetweenStrikes = 2000;
        private const float MinRunTime = 1000f;
        private const float MaxRunTime = 2000f;
        private const int destinationXReduction = -100;
        private const int destinationXIncrease = 100;
        private const int BaseCost = 350;

        private const string unlockablesSoundBankName = @"Content\Unlockables.xsb";
        private const string lightningCueName = "Lightning";

        private LightningEngine lightningEngine;
        private Stopwatch runTimeTimer = new Stopwatch();
        private Rectangle displayRect;
        /// <summary>
        /// Random spread passed to the lightning engine for the bolt's start and end points.
        /// </summary>
        private Point SourceRandom = new Point(2,2);
        private Point DestinationRandom = new Point(2, 2);
        /// <summary>
        /// Path tiles not yet struck. The list is refilled from the scene's PathMask when empty and
        /// cleared by ResetCooldown.
        /// </summary>
        private List<Point> pathpoints = new List<Point>();
        private DamageType damage = new DamageType(new string[]{"magic"},15);
        private LightningDescriptor shape = LightningDescriptor.DefaultNoGlow;
        private Cue lightningStrike = null;

        public AncientThunderStrikeUnlockable()
            : base("AncientThunderStrikeUnlockable", "Ancient Lightning Strike", "Zaps all enemies on screen", BaseCost, Component.Game.Content.Load<Texture2D>(assetLocation), "Special Ability")
        {
            
        }

        public override void Execute()
        {
            StopTime = NormalStopTime;
            lightningEngine = Component.GetService<LightningEngine>();
            displayRect = new Rectangle(0, 0, Component.Game.GraphicsDevice.Viewport.Width,
                                Component.Game.GraphicsDevice.Viewport.Height);
            runTimeTimer.Start();
        }

        public void WizardsGuildExecute()
        {
            StopTime = WizardsGuildStopTime;
            lightningEngine = Component.GetService<LightningEngine>();
            displayRect = new Rectangle(0, 0, Component.Game.GraphicsDevice.Viewport.Width,
                                Component.Game.GraphicsDevice.Viewport.Height);
            runTimeTimer.Start();
        }

        private Point CreateStrike()
        {
            //Find all origin tiles which exist on the path
            if (pathpoints.Count == 0)
            {
                pathpoints.AddRange(((GameScene)Component.GetService<SceneManager>().CurrentScene).PathMask);
            }
            Point target = pathpoints[random.Next(0, pathpoints.Count - 1)];
            pathpoints.Remove(target);  //Make sure we don't strike twice
            Vector3 vectorTarget;
            // Converts the tile to the world position of its centre on the monster manager's grid,
            // where the bolt ends.
            Component.GetService<MonsterManager>().CurrentGrid.GetPoint(target, ReferencePoint.Center, out vectorTarget);
            // The bolt starts at Y 0, within -100 to 99 units horizontally of the target because
            // Next's upper bound is exclusive, and lasts 1000 to 2000 ms.
            Vector3 source = new Vector3(vectorTarget.X + random.Next(destinationXReduction, destinationXIncrease), 0, 0);
            lightningEngine.AddBolt((float)(MinRunTime + random.NextDouble() * (MaxRunTime - MinRunTime)), displayRect, true, source, SourceRandom, vectorTarget,DestinationRandom, shape);
            // Damage lands at once on every monster standing on that tile, without waiting for the
            // bolt to finish.
            List<Monster> monsters = Component.GetService<MonsterManager>().FindAllMonstersOnTile(target);
            foreach (Monster monster in monsters)
            {
                monster.Damage(damage);
            }
            return target;
        }

        public override void  Dispose()
        {
            if (lightningStrike != null)
            {
                lightningStrike.Stop(AudioStopOptions.Immediate);
                lightningStrike.Dispose();
                lightningStrike = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// Stops the timer so the ability becomes executable again, and forgets which tiles were
        /// struck.
        /// </summary>
        public override void ResetCooldown()
        {
            runTimeTimer.Reset();
            pathpoints.Clear();
            if (lightningStrike != null)
            {
                lightningStrike.Stop(AudioStopOptions.Immediate);
            }
            base.ResetCooldown();
        }

        public override void Update(GameTime gameTime)
        {
            executable = runTimeTimer.ElapsedMilliseconds == 0;
            // Ending a run resets the timer to zero, so the run block below is skipped this frame.
            if (runTimeTimer.ElapsedMilliseconds >= StopTime)
            {
                runTimeTimer.Reset();
                lightningStrike.Stop(AudioStopOptions.AsAuthored);
            }
            if (runTimeTimer.ElapsedMilliseconds > 0)
            {
                // Starts the lightning cue on first use and restarts it whenever it has stopped,
                // so the sound keeps playing for the whole run.
                if (lightningStrike == null)
                {
                    Component.GetService<AudioManager>().PlaySound(unlockablesSoundBankName, lightningCueName, null, ref lightningStrike);
                }
                else if (lightningStrike.IsStopped)
                {
                    Component.GetService<AudioManager>().PlaySound(unlockablesSoundBankName, lightningCueName, null, ref lightningStrike);
                }

                // Strikes only while a GameScene is current. Otherwise the time since the last
                // strike keeps adding up.
                if (millsSinceLastStrike >= millsTillNextStrike && Component.GetService<SceneManager>().CurrentScene.GetType() == typeof(GameScene))
                {
                    int bolts = random.Next(minBolts, maxBolts);
                    for(int i = 0; i < bolts; i++)
                    {
                        CreateStrike();
                    }
                    millsSinceLastStrike = 0;
                    millsTillNextStrike = minMillsBetweenStrikes + random.NextDouble() * (maxMillsBetweenStrikes - minMillsBetweenStrikes);
                }
                else
                {
                    millsSinceLastStrike += gameTime.ElapsedGameTime.TotalMilliseconds;
                }
            }
            // Leaving the GameScene ends a running ability at once and cuts the sound.
            if (Component.GetService<SceneManager>().CurrentScene.GetType() != typeof(GameScene) && runTimeTimer.ElapsedMilliseconds > 0)
            {
                runTimeTimer.Reset();
                lightningStrike.Stop(AudioStopOptions.Immediate);
            }
            base.Update(gameTime);
        }
    }
}
