using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using NothingEngine.Objects;
using NothingEngine.Interfaces;

namespace NothingEngine.Managers
{
    /// <summary>
    /// Manages multiple audio data types.
    /// </summary>
    public class AudioManager : GameBaseComponent
    {
        /// <summary>
        /// Engine that drives a wave bank, also stores wave categories.
        /// </summary>
        protected AudioEngine audioengine;

        /// <summary>
        /// Bank of all wave sounds.
        /// </summary>
        protected Dictionary<String, WaveBank> wavebank;

        /// <summary>
        /// Bank of all sound sounds.
        /// </summary>
        protected Dictionary<String, SoundBank> soundbank;

        /// <summary>
        /// Listing of audio emiters in the audio manager.
        /// </summary>
        protected List<Audio3D> emitters;

        /// <summary>
        /// Current background audio.
        /// </summary>
        protected Cue background;

        /// <summary>
        /// Next background sound bank to be played, If not set to none are there.
        /// </summary>
        protected String nextbackgroundsoundbank;

        /// <summary>
        /// Next background cue to be played, If not set to none are there.
        /// </summary>
        protected String nextbackgroundcue;

        /// <summary>
        /// Assigned 3D camera, will handle audio shifting using the camera.
        /// </summary>
        protected ICamera currentcamera;

        /// <summary>
        /// Listens to audio within a 3D environment. This is connected to the camera.
        /// </summary>
        protected AudioListener listner;

        /// <summary>
        /// Described the sounds that are to be removed.
        /// </summary>
        protected List<Audio3D> emitterstoremove = new List<Audio3D>();

        /// <summary>
        /// Default constructor creating a new empty audio manager.
        /// </summary>
        /// <param name="id">Game id</param>
        /// <param name="audioenginename">Name of the audio engine</param>
        public AudioManager(String id, String audioenginename)
            : base(id)
        {
            // The name is the XACT settings file the engine is built from.
            audioengine = new AudioEngine(audioenginename);

            this.soundbank = new Dictionary<String, SoundBank>();
            this.wavebank = new Dictionary<String, WaveBank>();

            // Added as a game component so Update runs every frame, and as a service so others can
            // find it.
            Component.Game.Components.Add(this);
            Component.AddService(this);
        }

        /// <summary>
        /// Constructor that sets up an audio manager with some base sound and wave banks.
        /// </summary>
        /// <param name="id">Game id</param>
        /// <param name="audioenginename">Name of the audio engine</param>
        /// <param name="soundbankname">Name of the sound bank to be added by default, multiple.</param>
        /// <param name="wavebankname">Name of the wave bank to b, multipleName of the sound bank to be added by default.</param>
        public AudioManager(String id, String audioenginename, String[] soundbankname, String[] wavebankname)
            : base(id)
        {
            audioengine = new AudioEngine(audioenginename);

            this.soundbank = new Dictionary<String, SoundBank>();
            this.wavebank = new Dictionary<String, WaveBank>();

            // A null array throws here, before the manager is registered.
            foreach (String s in soundbankname)
            {
                AddSoundBank(s);
            }

            foreach (String s in wavebankname)
            {
                AddWaveBank(s);
            }

            Component.Game.Components.Add(this);
            Component.AddService(this);
        }

        /// <summary>
        /// Constructor that sets up an audio manager with one sound bank and one wave bank.
        /// </summary>
        /// <param name="id">Game id</param>
        /// <param name="audioenginename">Name of the audio engine</param>
        /// <param name="soundbankname">Name of the sound bank to be added by default.</param>
        /// <param name="wavebankname">Name of the wave bank to be added by default.</param>
        public AudioManager(String id, String audioenginename, String soundbankname, String wavebankname)
            : this(id, audioenginename, new String[] { soundbankname }, new String[] { wavebankname })
        {
        }

        /// <summary>
        /// Adds an existing wave bank into the XACT audio engine.
        /// </summary>
        /// <param name="name">Name of a wave bank listed in the XACT project.</param>
        public void AddWaveBank(String name)
        {
            // A name already added is ignored and the first bank stays. The lock is shared with
            // the content manager, so bank loading never runs alongside content loading.
            if (!this.wavebank.Keys.Contains(name))
            {
                lock (NothingEngine.ContentPipeline.NothingContentManager.lockingObject)
                {
                    this.wavebank.Add(name, new WaveBank(audioengine, name));
                }
            }
        }

        /// <summary>
        /// Adds an existing wave bank that needs to be streamed, into the XACT audio engine.
        /// </summary>
        /// <param name="name">Name of a wave bank listed in the XACT project.</param>
        /// <param name="offset">Offset wave data starts in a file.</param>
        /// <param name="packetsize">Size of packet being streamed.</param>
        public void AddStreamingWaveBank(String name, int offset, short packetsize)
        {
            if (!this.wavebank.Keys.Contains(name))
            {
                lock (NothingEngine.ContentPipeline.NothingContentManager.lockingObject)
                {
                    this.wavebank.Add(name, new WaveBank(audioengine, name, 
                        offset, packetsize));
                    // A streaming bank is not ready until the engine updates, and this first
                    // update starts its preparation.
                    audioengine.Update();
                }
            }
        }

        /// <summary>
        /// Adds an existing sound bank into the XACT audio engine.
        /// </summary>
        /// <param name="name">Name of a sound bank listed in the XACT project.</param>
        public void AddSoundBank(String name)
        {
            if (!this.soundbank.Keys.Contains(name))
            {
                lock (NothingEngine.ContentPipeline.NothingContentManager.lockingObject)
                {
                    this.soundbank.Add(name, new SoundBank(audioengine, name));
                }
            }
        }

        /// <summary>
        /// Starts the background audio optimally.
        /// </summary>
        /// <param name="soundbankname">Name of the sound bank containing the cue.</param>
        /// <param name="cuename">Name of the cue you wish to play as a background.</param>
        /// <param name="stopoptions">Setting on how to fade out.</param>
        public void StartBackground(String soundbankname, String cuename , AudioStopOptions stopoptions = AudioStopOptions.AsAuthored)
        {
            // Only the cue name is compared, not the bank. The same cue name from another bank
            // counts as the same background.
            if (background != null)
            {
                // The new cue is only remembered while the old one stops. Update starts it once
                // the old cue reports stopped.
                if (background.Name != cuename)
                {
                    nextbackgroundsoundbank = soundbankname;
                    nextbackgroundcue = cuename;
                    background.Stop(stopoptions);
                }
                else if (background.IsStopped)
                {
                    // the cue has finished: play it again from the start
                    nextbackgroundsoundbank = soundbankname;
                    nextbackgroundcue = cuename;
                }
            }
            else
            {
                // An unknown bank name throws KeyNotFoundException.
                background = soundbank[soundbankname].GetCue(cuename);
                background.Play();
            }
        }

        /// <summary>
        /// Pauses the background audio. 
        /// </summary>
        public void PauseBackground()
        {
            if (background != null)
            {
                background.Pause();
            }
        }

        /// <summary>
        /// Resumes the background audio given it was paused.
        /// </summary>
        public void ResumeBackground()
        {
            if (background != null)
            {
                background.Resume();
            }
        }

        /// <summary>
        /// Plays a game sound. For 3D depending if a listner is enabled, then will 
        /// add to the emmitter queue.
        /// </summary>
        /// <param name="soundbankname">Name of the sound bank containing the cue.</param>
        /// <param name="cuename">Name of the cue you wish to play as a background.</param>
        /// <param name="source">Emmitting source in game.</param>
        public Cue PlaySound(String soundbankname, String cuename, IGameBase source = null)
        {
            // GetCue gives a new cue each call. In the 3D case it is not played here:
            // UpdateEmitter plays it after its first Apply3D, as XACT needs for 3D cues.
            Cue cue = soundbank[soundbankname].GetCue(cuename);

            // listner is only set by Enable3DAudio, which also creates emitters, so the list
            // exists whenever this branch runs.
            if (listner != null && source != null)
            {
                AudioEmitter emit = new AudioEmitter();
                emit.Position = source.Position;

                emitters.Add(new Audio3D(source, emit, cue));
            }
            else
            {
                cue.Play();
            }

            return cue;
        }       

        /// <summary>
        /// Plays a game sound. For 3D depending if a listner is enabled, then will 
        /// add to the emmitter queue.
        /// </summary>
        /// <param name="soundbankname">Name of the sound bank containing the cue.</param>
        /// <param name="cuename">Name of the cue you wish to play as a background.</param>
        /// <param name="source">Emmitting source in game.</param>
        /// <param name="cue">Outgoing cue passed in, used to call cue from the manager.</param>
        public void PlaySound(String soundbankname, String cuename, IGameBase source, ref Cue cue)
        {
            cue = soundbank[soundbankname].GetCue(cuename);

            if (listner != null && source != null)
            {
                AudioEmitter emit = new AudioEmitter();
                emit.Position = source.Position;

                emitters.Add(new Audio3D(source, emit, cue));
            }
            else
            {
                cue.Play();
            }
        }

        /// <summary>
        /// Plays a game sound. For 3D depending if a listner is enabled, then will 
        /// add to the emmitter queue. Fires off and forgets about, not returning a
        /// reference to the cue played.
        /// </summary>
        /// <param name="soundbankname">Name of the sound bank containing the cue.</param>
        /// <param name="cuename">Name of the cue you wish to play as a background.</param>
        /// <param name="source">Emmitting source in game.</param>
        public void PlaySoundDirect(String soundbankname, String cuename, IGameBase source)
        {
            if (listner != null && source != null)
            {
                AudioEmitter emit = new AudioEmitter();
                emit.Position = source.Position;

                // Positioned once when it starts and never tracked, so it does not follow the
                // source.
                soundbank[soundbankname].PlayCue(cuename, listner, emit);
            }
            else
            {
                soundbank[soundbankname].PlayCue(cuename);
            }
        }

        /// <summary>
        /// Enables shift the 3D cue, this is phenominal. This will do realtime alterations
        /// of a cue, given the audio manager is told to do so.
        /// </summary>
        /// <param name="camera">Camera to assign to the manager. This allows easier soring
        /// of assets involved.</param>
        public void Enable3DAudio(ICamera camera)
        {
            // The camera must not be null, because every Update reads it. A second call replaces
            // the emitter list, and cues already in it are no longer updated.
            currentcamera = camera;

            // setup a listner
            listner = new AudioListener();
            SetListnerPosition(currentcamera);

            // create a que of emmitters
            emitters = new List<Audio3D>();
        }

        /// <summary>
        /// Adjusts the volume based on the category sense.
        /// </summary>
        /// <param name="catagory">Catagory of audio</param>
        /// <param name="volume">Volume to change to. 0.0f is silent, 1.0f is full volume.</param>
        public void SetCatagoryVolume(String catagory, float volume)
        {
            // get the sound category
            audioengine.GetCategory(catagory).SetVolume(volume);
        }

        /// <summary>
        /// Pauses an entire category of sound and wave data.
        /// </summary>
        /// <param name="catagory">Targeted catagory.</param>
        public void PauseCatagory(String catagory)
        {
            audioengine.GetCategory(catagory).Pause();
        }

        /// <summary>
        /// Resumes an entire category of sound and wave data.
        /// </summary>
        /// <param name="catagory">Targeted catagory.</param>
        public void ResumeCatagory(String catagory)
        {
            audioengine.GetCategory(catagory).Resume();
        }

        /// <summary>
        /// Halts an entire category.
        /// </summary>
        /// <param name="catagory">Targeted catagory.</param>
        /// <param name="options">Handles how to fade out.</param>
        public void StopCatagory(String catagory, AudioStopOptions options)
        {
            audioengine.GetCategory(catagory).Stop(options);
            // Every tracked cue not playing at this moment is queued, whatever its category. That
            // includes cues still waiting for their first Play.
            if (emitters != null)
                emitterstoremove.AddRange(emitters.Where(e => !e.cue.IsPlaying));
        }

        /// <summary>
        /// Updates the state of the audio engine and manager.
        /// </summary>
        /// <param name="gameTime">Time passed since the update routine was last called.</param>
        public override void Update(GameTime gameTime)
        {
            // The old cue is disposed only once it has stopped. The remembered names are cleared
            // so the swap happens once.
            if (background != null && background.IsStopped && nextbackgroundcue != null)
            {
                background.Dispose();
                background = soundbank[nextbackgroundsoundbank].GetCue(nextbackgroundcue);
                nextbackgroundsoundbank = null;
                nextbackgroundcue = null;
                background.Play();
            }

            // The listener moves before the emitters so Apply3D uses this frame's camera. The
            // engine updates after both so their changes take effect.
            SetListnerPosition(currentcamera);
            UpdateEmitter();

            audioengine.Update();

            base.Update(gameTime);
        }

        /// <summary>
        /// Cue currently in the background of any library. If no background cue exsists, then
        /// this should be null.
        /// </summary>
        public Cue Background
        {
            get { return background; }
        }

        /// <summary>
        /// Sets the listener position based on a camera. For an orthogonal game, this can usually
        /// be skipped.
        /// </summary>
        /// <param name="camera">A 3D camera</param>
        private void SetListnerPosition(ICamera camera)
        {
            if (listner != null)
            {
                listner.Position = camera.Position;
                listner.Forward = camera.Forward;
                listner.Up = camera.Up;
            }
        }

        /// <summary>
        /// A very important function. Handles the updating of audio emmitters. Clean both the Audio3D
        /// and emmitters after done.
        /// </summary>
        private void UpdateEmitter()
        {
            if (emitters != null)
            {
                // Removals found in the previous call are applied first, since the list cannot
                // change inside the foreach below. A finished cue is therefore removed one update
                // after it is seen.
                if (emitterstoremove.Count > 0)
                {
                    for (int i = 0; i < emitterstoremove.Count; i++)
                    {
                        emitters.Remove(emitterstoremove[i]);
                        emitterstoremove[i].Dispose();
                        emitterstoremove[i] = null;
                    }

                    emitterstoremove.Clear();
                }

                foreach (Audio3D emiter in emitters)
                {
                    // ensure the cue exists before perfoming any activites.
                    if (!emiter.cue.IsDisposed)
                    {
                        // this passes the source by reference, which creates a dynamic tracking
                        emiter.emitter.Position = emiter.source.Position;
                        // Applied every update so the sound follows a moving source and listener.
                        emiter.cue.Apply3D(listner, emiter.emitter);
                        
                        // play cue requested to be played
                        if (emiter.cue.IsPrepared)
                        {
                            // Only cues still in the prepared state are started. Once played they
                            // leave that state, so Play runs once per cue.
                            emiter.cue.Play();
                        }
                    }

                    // if the cue passes, then make sure it is removed from emitters.
                    if (emiter.cue.IsDisposed ||
                        emiter.cue.IsStopped)
                    {
                        // Queued, not removed, because the list is being enumerated. The next call
                        // takes it out.
                        emitterstoremove.Add(emiter);
                    }
                }

            }
        }
    }
}
