/*
 * Runs a timed special ability. Execute or WizardsGuildExecute spawns a snow emitter across the
 * screen, plays a cue and starts a stopwatch, and Update then does the work each frame while that
 * stopwatch runs. Every 500 ms of game time it pushes back and damages every monster the
 * MonsterManager reports, and it records them so their speed can be released when the run ends.
 * Once the stopwatch passes StopTime, Update releases those monsters, resets the stopwatch,
 * removes the emitter and stops the cue. The stopwatch also serves as the readiness flag: the
 * ability is executable only while its elapsed time is zero.
 */
using System.Collections.Generic;
using System.Diagnostics;
using NothingEngine.Objects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using NothingEngine.Particles;
using NothingEngine;
using Microsoft.Xna.Framework.Graphics;
using NothingEngine.Managers;
using Tower_Defense.Battles;

namespace Tower_Defense.Unlockables
{
    public class ArticBlastUnlockable : Unlockable
    {
        private Stopwatch runTimeTimer = new Stopwatch();
        /// <summary>
        /// Each execute method sets this again before the run starts, and Update compares the
        /// stopwatch against it.
        /// </summary>
        private long StopTime = NormalStopTime;
        private const long NormalStopTime = 6000;
        private const long WizardsGuildStopTime = 5000;
        private const string assetLocation = "Unlockables\\Artic Blast";

        //How Often The "Push Away" Aspect Happens, Not The Emitter Spawning
        private const double millsBetweenPushes = 500;
        /// <summary>
        /// Game time gathered since the last push. It is reset to zero when it reaches
        /// millsBetweenPushes, which drops any overshoot.
        /// </summary>
        private double timeSinceLastPush;

        private DamageType damageType = new DamageType(new string[1] { "magic" }, 1);

        /// <summary>
        /// Monsters touched during the current run, kept so Update can call ReleaseSpeed on the
        /// survivors when the run ends.
        /// </summary>
        private List<Monster> pushedMonsters = new List<Monster>();
        /// <summary>
        /// Refilled by MonsterManager.FindAllMonsters on each running frame.
        /// </summary>
        private List<Monster> monsters = new List<Monster>();

        private SnowEmitter snowEmitter;

        //Cost
        private const int BaseCost = 100;

        //Audio
        private const string unlockablesSoundBankName = @"Content\Unlockables.xsb";
        private const string articBlastCueName = "Artic Blast";
        private Cue articBlastCue;

        public ArticBlastUnlockable()
            : base("ArticBlastUnlockable", "Artic Blast", "A blast of air damages enemies and pushes them back", BaseCost,
            Game.Content.Load<Texture2D>(assetLocation), "Special Ability")
        {
        }

        public override void Execute()
        {
            StopTime = NormalStopTime;

            snowEmitter = new SnowEmitter(Game, "SnowEmitter",
                   new Vector3(Game.GraphicsDevice.Viewport.Width, Game.GraphicsDevice.Viewport.Height / 2, 0),
                  true, .750f, "AdditionNoZ", 1000, 24,
                  Game.GraphicsDevice.Viewport.Width,
                  new Vector3(0, Game.GraphicsDevice.Viewport.Height / 2, 0),
                  Color.LightBlue, Color.LightBlue, 0, 0, Vector3.Left, 2, 4, 10f);

            snowEmitter.duration = StopTime;

            Component.GetService<ParticleEngine>().AddEmitter(snowEmitter);

            //PLAY THE ARTIC SOUND!
            Component.GetService<AudioManager>().PlaySound(unlockablesSoundBankName, articBlastCueName, null, ref articBlastCue);

            // Starting the stopwatch makes elapsed time non-zero, which switches executable off
            // and turns on the push loop in Update.
            runTimeTimer.Start();
        }

        public void WizardsGuildExecute()
        {
            StopTime = WizardsGuildStopTime;
            snowEmitter = new SnowEmitter(Game, "SnowEmitter",
                   new Vector3(Game.GraphicsDevice.Viewport.Width, Game.GraphicsDevice.Viewport.Height / 2, 0),
                  true, .750f, "AdditionNoZ", 1000, 24,
                  Game.GraphicsDevice.Viewport.Width,
                  new Vector3(0, Game.GraphicsDevice.Viewport.Height / 2, 0),
                  Color.LightBlue, Color.LightBlue, 0, 0, Vector3.Left, 2, 4, 10f);

            snowEmitter.duration = StopTime;

            Component.GetService<ParticleEngine>().AddEmitter(snowEmitter);

            //PLAY THE ARTIC SOUND!
            Component.GetService<AudioManager>().PlaySound(unlockablesSoundBankName, articBlastCueName, null, ref articBlastCue);

            runTimeTimer.Start();
        }



        public override void Dispose()
        {
            if (articBlastCue != null)
            {
                articBlastCue.Stop(AudioStopOptions.Immediate);
                articBlastCue.Dispose();
                articBlastCue = null;
            }
            base.Dispose();
        }

        public override void ResetCooldown()
        {
            // Update reads a zeroed stopwatch as ready to execute.
            runTimeTimer.Reset();
            base.ResetCooldown();
        }

        public override void Update(GameTime gameTime)
        {
            executable = runTimeTimer.ElapsedMilliseconds == 0;

            // At the end of a run, only monsters that are neither disposed nor dead get
            // ReleaseSpeed. The stopwatch reset also keeps the block below from running this
            // frame.
            if (runTimeTimer.ElapsedMilliseconds >= StopTime)
            {
                foreach (Monster monster in pushedMonsters)
                {
                    if (!monster.IsDisposed && !monster.Dead)
                    {
                        monster.ReleaseSpeed();
                    }
                }

                pushedMonsters.Clear();
                runTimeTimer.Reset();
                Component.GetService<ParticleEngine>().RemoveEmitter(snowEmitter.objectID);
                articBlastCue.Stop(AudioStopOptions.Immediate);
            }

            //IF TIME ISN'T ZERO, CONTINUE TO SAP HEALTH
            if (runTimeTimer.ElapsedMilliseconds > 0)
            {
                timeSinceLastPush += gameTime.ElapsedGameTime.TotalMilliseconds;

                Component.GetService<MonsterManager>().FindAllMonsters(ref monsters);
                foreach (Monster m in monsters)
                    pushedMonsters.Add(m);


                // With 500 ms between pushes, a 6000 ms run gives about twelve push-and-damage
                // ticks, and a 5000 ms run gives about ten.
                if (timeSinceLastPush >= millsBetweenPushes)
                {
                    timeSinceLastPush = 0;
                    foreach (Monster monster in monsters)
                    {
                        monster.Push(.7f);
                        monster.Damage(damageType);
                    }
                }
            }
            base.Update(gameTime);
        }
    }
}
