/*
 * A special ability that freezes all monsters for a fixed time. Execute adds an on-screen clock
 * timer to the current scene, sets MonsterManager.StopTimeActive and plays a tick cue. TimerDone
 * undoes all three. A non-null sleepTimer marks a freeze in progress and keeps the ability from
 * running again. While any object with one of the sleepIDS ids is in the scene, the ability is
 * disabled. Otherwise Update runs a cooldown that starts when the freeze ends and shrinks the
 * disabled overlay as it elapses.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Tower_Defense.Units;
using Tower_Defense.Battles;
using NothingEngine;
using NothingEngine.Objects;
using NothingEngine.Scenes;
using NothingEngine.Managers;

namespace Tower_Defense.Unlockables
{
    public class StopTimeUnlockable : Unlockable
    {
        #region Assets
        private const string ClockAsset = "User Interface\\Clock\\Clock";
        private const string ClockHandAsset = "User Interface\\Clock\\ClockNeedle";
        private const string assetLocation = "User Interface\\Clock\\Clock";
        #endregion
        #region constants

        /// <summary>
        /// Also feeds the description: 7000 / 1000 gives "Stops all monsters for 7 seconds".
        /// </summary>
        private const double StopTime = 7000;    // in ms

        /// <summary>
        /// Moves the hand's rotation origin to y 50 in the sprite and keeps its x, so the needle
        /// turns about that point.
        /// </summary>
        private const float clockHandYOrigin = 50;
        private const int BaseCost = 250;
        private const string unlockablesSoundBankName = "Content\\Unlockables.xsb";
        private const string tickCueName = "Tick";
        #endregion
        #region properties
        OnScreenTimer sleepTimer;
        Sprite2D clockHand;
        Microsoft.Xna.Framework.Audio.Cue tickCue;
        Microsoft.Xna.Framework.Vector3 handOffset = new Microsoft.Xna.Framework.Vector3(0, 20, 0);

        /// <summary>
        /// Scene object ids whose presence disables this ability.
        /// </summary>
        string[] sleepIDS = new string[] { "SleepTimer", "WizardsGuildSleepTimer" };
        #endregion

        public StopTimeUnlockable()
            : base("StopTimeUnlockable", "Stop Time", "Stops all monsters for " + (StopTime / 1000).ToString() + " seconds", BaseCost, Component.Game.Content.Load<Texture2D>(assetLocation), "Special Ability")
        {
            clockHand = new Sprite2D("ClockHand", ClockHandAsset, ReferencePoint.BottomCenter);
            clockHand.Origin = new Microsoft.Xna.Framework.Vector2(clockHand.Origin.X, clockHandYOrigin);
        }

        #region execute
        /// <summary>
        /// Creates a new timer on each call. Update keeps the ability non-executable while
        /// sleepTimer is non-null, so a running timer is not replaced this way.
        /// </summary>
        public override void Execute()
        {
            /*
             * create or reset timer and set the monsters to stopped
             */
            sleepTimer = new OnScreenTimer(
             "StopTimeTimer",
             new Microsoft.Xna.Framework.Vector3(Component.Game.GraphicsDevice.Viewport.Width / 2, Component.Game.GraphicsDevice.Viewport.Height / 2, 0),
             ClockAsset,
             clockHand,
             handOffset,
             StopTime,
             TimerDone
             );
            Component.GetService<SceneManager>().CurrentScene.AddObject(sleepTimer);
            Component.GetService<MonsterManager>().StopTimeActive = true;
            
            // Passing tickCue by reference keeps the playing cue, so TimerDone and Dispose can
            // stop it.
            Component.GetService<AudioManager>().PlaySound(unlockablesSoundBankName, tickCueName, null, ref tickCue);
        }

        /// <summary>
        /// Each step checks its own state first, so ResetCooldown can call this when no timer is
        /// running.
        /// </summary>
        void TimerDone(object sender, EventArgs e)
        {
            if (sleepTimer != null)
            {
                Component.GetService<SceneManager>().CurrentScene.RemoveObject(sleepTimer.objectID);
                sleepTimer = null;
            }
            Component.GetService<MonsterManager>().StopTimeActive = false;
            //stop the ticking sound, if there is one already
            if (tickCue != null)
                tickCue.Stop(Microsoft.Xna.Framework.Audio.AudioStopOptions.Immediate);
        }

        #endregion

        #region dispose
        public override void Dispose()
        {
            //stop the ticking sound, if there is one already playing
            if (tickCue != null)
            {
                tickCue.Stop(Microsoft.Xna.Framework.Audio.AudioStopOptions.Immediate);
                tickCue.Dispose();
                tickCue = null;
            }
            base.Dispose();
        }
        #endregion

        #region cooldown
        /// <summary>
        /// Ends any freeze in progress before the base cooldown reset.
        /// </summary>
        public override void ResetCooldown()
        {
            TimerDone(null, null);
            base.ResetCooldown();
        }
        #endregion

        #region updating
        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // Another sleep timer is running, so the full icon height is greyed out and the
            // ability is blocked.
            if (Component.GetService<SceneManager>().CurrentScene.ContainsObject(sleepIDS))
            {
                disabledSourceRect = icon.SourceRectangle;
                disabledSourceRect.Height = icon.SourceRectangle.Height;
                disabledDestinationRect = icon.DestinationRect;
                disabledDestinationRect.Height = icon.DestinationRect.Height;
                executable = false;
            }
            else
            {
                executable = (sleepTimer == null);
                // The switch from not executable to executable happens when the freeze ends, and
                // that starts the cooldown from 0.
                if (!wasExecutable && executable)
                {
                    currentCooldown = 0;
                }

                // -1 marks "no cooldown running". The count stops at -1 once cooldownTime is
                // reached.
                if (currentCooldown != -1)
                {
                    currentCooldown += gameTime.ElapsedGameTime.TotalMilliseconds;
                    if (currentCooldown >= cooldownTime)
                    {
                        currentCooldown = -1;
                    }
                }

                if (!Executable)
                {
                    disabledSourceRect = icon.SourceRectangle;
                    // The overlay shrinks as the cooldown runs. With cooldownTime 30000 and
                    // currentCooldown 7500, a 64-pixel icon gets a 48-pixel overlay.
                    disabledSourceRect.Height = (int)(icon.SourceRectangle.Height * (1 - (currentCooldown / cooldownTime)));
                    disabledDestinationRect = icon.DestinationRect;
                    disabledDestinationRect.Height = (int)(icon.DestinationRect.Height * (1 - (currentCooldown / cooldownTime)));
                }

                wasExecutable = executable;
            }
        }
        #endregion
    }
}
