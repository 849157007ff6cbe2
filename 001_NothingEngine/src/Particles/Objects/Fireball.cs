/*
 * Wraps a FireballEmitter as a game object with an on/off state and an optional sound. Spawn
 * starts the emitter and, when both a sound bank and a cue name are set, plays the cue through the
 * AudioManager service tied to the emitter. While running, Update advances the emitter and can
 * feed its DistanceToImpact into the cue; Kill stops updates, drawing and the sound without
 * resetting the emitter.
 */
using NothingEngine.Managers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace NothingEngine.Particles.Objects
{
    public class Fireball : GameBase
    {
        #region Variables
        private static string idString = "MageFireball";
        private const string DistanceToImpactVariable = "DistanceToImpact";

        private FireballEmitter emitter;

        private string cuename, soundbankname;

        private int index;
        private float speed;

        private bool useDistanceToImpact;

        private Cue soundCue;

        private System.EventHandler explodedEvent;

        /// <summary>
        /// Starts true, so Update and Draw do nothing until Spawn; Kill sets it again.
        /// </summary>
        private bool readyToDie = true;
        #endregion

        #region Constructors
        public Fireball(string id, int index, float speed, float brightness, string soundbank, string soundcue,
            bool useDistanceToImpact, System.EventHandler explodedEvent)
            : base(id, Vector3.Zero, Vector3.Zero)
        {
            this.index = index;
            this.speed = speed;
            this.explodedEvent = explodedEvent;

            this.cuename = soundcue;
            this.soundbankname = soundbank;

            this.useDistanceToImpact = useDistanceToImpact;

            // The emitter always gets the fixed idString and screen coordinates; its exploded
            // event is routed through AtTarget.
            emitter = new FireballEmitter(idString, true, speed, brightness, new System.EventHandler(AtTarget));
        }
        #endregion

        #region API Functions
        public void SetParticleSize(float newSize)
        {
            emitter.SetParticleSize(newSize);
        }
        public void Spawn(Vector3 startingPosition, Vector3 endingPosition)
        {
            emitter.Start(startingPosition, endingPosition);
            readyToDie = false;

            if (!string.IsNullOrEmpty(cuename) && !string.IsNullOrEmpty(soundbankname))
                Component.GetService<AudioManager>().PlaySound(soundbankname, cuename, emitter, ref soundCue);
        }

        /// <summary>
        /// Forwards the emitter's event unchanged, so the sender that handlers see is the emitter,
        /// not this Fireball.
        /// </summary>
        private void AtTarget(object sender, System.EventArgs e)
        {
            explodedEvent(sender, e);
        }

        public void Kill()
        {
            readyToDie = true;
            // AsAuthored lets the cue end as designed in the sound project, unlike the immediate
            // stop in Dispose.
            if (soundCue != null)
                soundCue.Stop(AudioStopOptions.AsAuthored);
        }
        public bool Running
        {
            get { return !readyToDie; }
        }
        #endregion

        #region IGameComponent Implementation
        public override void Update(GameTime gameTime)
        {
            if (!readyToDie)
            {
                emitter.Update(gameTime);

                // The cue variable is written on every running frame, but only when
                // useDistanceToImpact was requested and a cue exists.
                if (useDistanceToImpact && soundCue != null)
                    soundCue.SetVariable(DistanceToImpactVariable, emitter.DistanceToImpact);
            }
        }
        public override void Draw(GameTime gameTime)
        {
            if (!readyToDie)
                emitter.Draw(gameTime);
        }
        /// <summary>
        /// Stops the cue at once if it is still playing, then disposes the cue and the emitter and
        /// clears both references, so a second Dispose skips them.
        /// </summary>
        public override void Dispose()
        {
            if (soundCue != null)
            {
                if (!soundCue.IsStopped && !soundCue.IsStopping)
                    soundCue.Stop(AudioStopOptions.Immediate);
                soundCue.Dispose();
                soundCue = null;
            }
            if (emitter != null && !emitter.IsDisposed)
            {
                emitter.Dispose();
                emitter = null;
            }

            base.Dispose();
        }
        #endregion
    }
}
