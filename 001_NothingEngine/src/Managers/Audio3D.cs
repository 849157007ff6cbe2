using System;
using Microsoft.Xna.Framework.Audio;

namespace NothingEngine.Managers
{
    /// <summary>
    /// A cue that plays from a game object's position, heard by the audio manager's listener.
    /// </summary>
    public class Audio3D : IDisposable
    {
        #region Fields
        /// <summary>
        /// AudioManager reads these fields every update, copying the source's position into the
        /// emitter so the sound follows it.
        /// </summary>
        public IGameBase source;
        public AudioEmitter emitter;
        public Cue cue;
        #endregion Fields

        #region Constructors
        public Audio3D(IGameBase source, AudioEmitter emitter, Cue cue)
        {
            this.source = source;
            this.emitter = emitter;
            this.cue = cue;
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Lets go of the source and emitter; the cue is left to whoever holds it.
        /// </summary>
        public void Dispose()
        {
            // The cue is not stopped or disposed here, so it can keep playing after removal.
            source = null;
            emitter = null;
        }
        #endregion Methods
    }
}
