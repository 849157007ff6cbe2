/*
 * A special ability that puts monsters to sleep for five seconds, showing an on-screen clock and
 * playing a tick sound. TimerDone tears it down: it removes the clock, wakes the monsters and
 * stops the sound. It runs when the timer finishes, when the monster manager raises its cancel
 * event, and on ResetCooldown. A normal instance disables itself while a timer with an ID in
 * sleepIDS is in the scene and runs its own cooldown. The Wizard's Guild variant only tracks its
 * own timer and defers the rest to base.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using NothingEngine;
using NothingEngine.Managers;
using NothingEngine.Objects;
using NothingEngine.Scenes;
using Tower_Defense.Battles;
using Tower_Defense.Objects;

namespace Tower_Defense.Unlockables
{
    public class SleepUnlockable : Unlockable
    {
        private const string assetLocation = "Unlockables\\Sleep";
        private const int BaseCost = 50;

        private const string ClockAsset = "User Interface\\Clock\\Clock";
        private const string ClockHandAsset = "User Interface\\Clock\\ClockNeedle";
        /// <summary>
        /// Milliseconds; the description divides by 1000 to show 5 seconds.
        /// </summary>
        private const double SleepTime = 5000; //5x1000 miliseconds = 5 seconds
        OnScreenTimer sleepTimer;

        Sprite2D clockHand;
        const float clockHandYOrigin = 50;
        Vector3 handOffset = new Vector3(0, 20, 0);

        const string unlockablesSoundBankName = "Content\\Unlockables.xsb";
        const string tickCueName = "Tick";
        Cue tickCue;

        bool isWizardsGuild;
        /// <summary>
        /// A normal instance disables its icon while any object with one of these IDs is in the
        /// current scene. Its own timer uses the ID "SleepTimer", which is tracked through
        /// sleepTimer instead.
        /// </summary>
        string[] sleepIDS = new string[] { "StopTimeTimer", "WizardsGuildSleepTimer" };

        public SleepUnlockable()
            : base("SleepUnlockable", "Sleep", "Puts enemies on the field to sleep for " + ( SleepTime/ 1000).ToString() + " seconds",
            BaseCost, Game.Content.Load<Texture2D>(assetLocation), "Special Ability")
        {
            clockHand = new Sprite2D("ClockHand", ClockHandAsset, ReferencePoint.BottomCenter);
            clockHand.Origin = new Vector2(clockHand.Origin.X, clockHandYOrigin);
        }

        public SleepUnlockable(bool isWizardsGuild)
            : base("SleepUnlockable", "Sleep", "Puts enemies on the field to sleep for " + (SleepTime / 1000).ToString() + " seconds",
            BaseCost, Game.Content.Load<Texture2D>(assetLocation), "Special Ability")
        {
            clockHand = new Sprite2D("ClockHand", ClockHandAsset, ReferencePoint.BottomCenter);
            clockHand.Origin = new Vector2(clockHand.Origin.X, clockHandYOrigin);
            // Selects which branch of Update this instance runs.
            this.isWizardsGuild = isWizardsGuild;

            
        }

        public override void Execute()
        {
            // The timer is centered on screen, shows the clock with the hand, and takes TimerDone
            // as its completion handler.
            sleepTimer = new OnScreenTimer("SleepTimer", new Vector3(Game.GraphicsDevice.Viewport.Width / 2, Game.GraphicsDevice.Viewport.Height / 2, 0),
                ClockAsset, clockHand, handOffset, SleepTime, TimerDone);

            Component.GetService<SceneManager>().CurrentScene.AddObject(sleepTimer);
            Component.GetService<MonsterManager>().SleepMonsters(true, true);
            // Routing the manager's cancel through TimerDone gives an outside cancel the same
            // cleanup as expiry.
            Component.GetService<MonsterManager>().SleepCancelEvent = TimerDone;
            // The cue is taken by ref so TimerDone and Dispose can stop it later.
            Component.GetService<AudioManager>().PlaySound(unlockablesSoundBankName, tickCueName, null, ref tickCue);
        }

        public void WizardsGuildExecute()
        {
            // Same as Execute except for the timer ID. "WizardsGuildSleepTimer" is in sleepIDS, so
            // normal Sleep instances stay disabled while this one runs.
            sleepTimer = new OnScreenTimer("WizardsGuildSleepTimer", new Vector3(Game.GraphicsDevice.Viewport.Width / 2, Game.GraphicsDevice.Viewport.Height / 2, 0),
                ClockAsset, clockHand, handOffset, SleepTime, TimerDone);

            Component.GetService<SceneManager>().CurrentScene.AddObject(sleepTimer);
            Component.GetService<MonsterManager>().SleepMonsters(true, true);
            Component.GetService<MonsterManager>().SleepCancelEvent = TimerDone;
            Component.GetService<AudioManager>().PlaySound(unlockablesSoundBankName, tickCueName, null, ref tickCue);
        }

        /// <summary>
        /// Can run more than once. After the first call sleepTimer is null and removal is skipped,
        /// but monsters are still woken and the cue stopped again.
        /// </summary>
        void TimerDone(object sender, EventArgs e)
        {
            if (sleepTimer != null)
            {
                Component.GetService<SceneManager>().CurrentScene.RemoveObject(sleepTimer.objectID);
                sleepTimer = null;
            }
            Component.GetService<MonsterManager>().SleepMonsters(false, true);
            if (tickCue != null)
            {
                tickCue.Stop(AudioStopOptions.Immediate);
            }
        }

        public override void Dispose()
        {
            // Stops the cue before disposing it and clears the reference, so TimerDone will not
            // touch a disposed cue.
            if (tickCue != null)
            {
                tickCue.Stop(AudioStopOptions.Immediate);
                tickCue.Dispose();
                tickCue = null;
            }

            base.Dispose();
        }

        public override void ResetCooldown()
        {
            // Sleep ends and its clock is removed before base resets the cooldown.
            TimerDone(null, null);

            base.ResetCooldown();
        }

        public override void Update(GameTime gameTime)
        {

            
            if (!isWizardsGuild)
            {
                // Returns early with a full-height overlay. The cooldown does not advance while
                // another sleep timer is running.
                if (Component.GetService<SceneManager>().CurrentScene.ContainsObject(sleepIDS) == true)
                {
                    disabledSourceRect = icon.SourceRectangle;
                    disabledSourceRect.Height = icon.SourceRectangle.Height; 
                    disabledDestinationRect = icon.DestinationRect;
                    disabledDestinationRect.Height = icon.DestinationRect.Height;
                    executable = false;
                    
                    return;
                }

                // Usable only when this instance has no timer of its own running.
                executable = sleepTimer == null;

                // A change from unusable to usable starts the cooldown at 0; -1 means no cooldown
                // is running.
                if ((!wasExecutable) && executable)
                {
                    currentCooldown = 0;
                }

                //Cool Down
                if (currentCooldown != -1)
                {
                    // Once the elapsed time reaches cooldownTime, the cooldown ends and is marked
                    // -1.
                    currentCooldown += gameTime.ElapsedGameTime.TotalMilliseconds;

                    if (currentCooldown >= cooldownTime)
                    {
                        currentCooldown = -1;
                    }
                }
                if (!Executable)
                {
                    disabledSourceRect = icon.SourceRectangle;
                    // The overlay shrinks as the cooldown runs. At 25% of cooldownTime it covers
                    // 75% of the icon's height.
                    disabledSourceRect.Height = (int)(icon.SourceRectangle.Height * (1d - (currentCooldown / cooldownTime)));
                    disabledDestinationRect = icon.DestinationRect;
                    disabledDestinationRect.Height = (int)(icon.DestinationRect.Height * (1d - (currentCooldown / cooldownTime)));
                }

                // Saved for the next frame's check of the change to usable.
                wasExecutable = executable;
            }

            else
            {
                // Updates executable from its own timer and leaves the cooldown and drawing state
                // to base.
                executable = sleepTimer == null;
                base.Update(gameTime);
            }
        }


    }

}
