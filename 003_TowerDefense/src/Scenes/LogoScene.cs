/*
 * Plays a logo video full screen, then switches the StateMachine's current scene to Splash.
 * LoadContent calls CreateVideo, which loads the video and creates a VideoPlayer, or leaves the
 * player null if loading fails. Update starts playback once, on a frame that is not running
 * slowly, and records when the video should end. Draw copies the player's current frame into the
 * viewport rectangle captured in Initialize. Update leaves for Splash when a skip button or Escape
 * is pressed, when the end time passes, when there is no player, or when the game runs slowly
 * after playback began; ClearVideo stops and releases the player before each switch.
 */
#region Using Statements
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using NothingEngine;
using NothingEngine.Scenes;
using Tower_Defense.State_Machine;
#endregion

namespace Tower_Defense.Scenes
{
    public class LogoScene : Scene
    {
        #region Consts

        private const string LogoPanel = "Logo Panel";
        private const string logoVideoAsset = "logo";
        private const float PlayLogoDelay = 0f;
        #endregion

        #region Fields

        InputHelper inputHelper;
        /// <summary>
        /// Set once playback begins; Draw and the end and slow-frame checks in Update depend on it.
        /// </summary>
        bool hasStarted = false;
        Microsoft.Xna.Framework.Media.Video logoVideo;
        SpriteBatch sb;
        Rectangle viewPort;
        Texture2D videoTexture;
        VideoPlayer player;
        /// <summary>
        /// Absolute game time in milliseconds at which the video ends; it stays 0 until playback
        /// starts, so with no player the first Update with time above 0 ms moves to Splash.
        /// </summary>
        double endTime;
        /// <summary>
        /// Gamepad buttons that, like the Escape key, skip the logo.
        /// </summary>
        Buttons[] acceptButtons = { Buttons.A, Buttons.B, Buttons.Start, Buttons.Back };

        #endregion

        #region Initialization
        Thread videoThread;
        public LogoScene(string id)
            : base(id)
        {

        }

        public LogoScene(string id, Vector3? position, Vector3? velocity, Scene parentScene)
            : base(id, position, velocity, parentScene)
        {

        }

        public override void Initialize()
        {
            inputHelper = GetService<InputHelper>();

            Viewport viewport = Game.GraphicsDevice.Viewport;
            float aspectRatio = viewport.AspectRatio;

            sb = GetService<SpriteBatch>();
            // Stored so Draw stretches each video frame over the whole viewport.
            viewPort = new Rectangle
            {
                X = Game.GraphicsDevice.Viewport.X,
                Y = Game.GraphicsDevice.Viewport.Y,
                Width = Game.GraphicsDevice.Viewport.Width,
                Height = Game.GraphicsDevice.Viewport.Height
            };
        }


        /// <summary>
        /// Load logo video
        /// </summary>
        public override void LoadContent()
        {
            // The player must exist before Update tries to start it.
            CreateVideo();
            base.LoadContent();

        }


        /// <summary>
        /// Create video components
        /// </summary>
        public void CreateVideo()
        {

            try
            {
                logoVideo = Game.Content.Load<Microsoft.Xna.Framework.Media.Video>(logoVideoAsset);
                player = new VideoPlayer();
            }
            catch (System.Exception)
            {
                // no video on this platform: the scene hands on to Splash as when the video ends
                player = null;
            }
        }
        #endregion

        #region Clean up

        /// <summary>
        /// Clean up logo scene
        /// </summary>
        public override void Dispose()
        {
            ClearVideo();
            base.Dispose();
        }


        /// <summary>
        /// Clear video and player variables if they are not null
        /// </summary>
        private void ClearVideo()
        {
            // The null and IsDisposed checks make repeat calls harmless, since one Update can
            // reach ClearVideo on more than one branch.
            if (player != null && !player.IsDisposed)
            {
                player.Stop();
                player.Dispose();
                // With player null, Draw stops drawing and Update treats the video as finished.
                player = null;
            }

            if (logoVideo != null)
            {
                logoVideo = null;
            }
        }
        #endregion

        #region Update and Draw

        /// <summary>
        /// Render logo video to player screen
        /// </summary>
        /// <param name="gameTime">time elapsed</param>
        public override void Draw(GameTime gameTime)
        {


            if (hasStarted && player != null && !player.IsDisposed)
            {
                //if the game isn't updating properly for some reason get out of this
                if (gameTime.IsRunningSlowly == false)
                {
                    videoTexture = player.GetTexture();
                }
                else
                {
                    player.Stop();
                    GetService<StateMachine>().CurrentScene = StateMachine.Scenes.Splash;
                }


                // Null until the first frame is fetched, so nothing is drawn before then.
                if (videoTexture != null)
                {
                    // Opaque blending ignores alpha, so the frame fully covers what lies beneath.
                    sb.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
                    sb.Draw(videoTexture, viewPort, Color.White);
                    sb.End();
                }
            }
        }

        /// <summary>
        /// Update the logo scene and start video
        /// </summary>
        /// <param name="gameTime">time elapsed during get</param>
        public override void Update(GameTime gameTime)
        {
            // With a delay of 0, playback can start on the first update where total game time is
            // above zero.
            if (gameTime.TotalGameTime.TotalSeconds > PlayLogoDelay)
            {

                bool starting = false;
                if (gameTime.IsRunningSlowly == false)
                {
                    starting = true;
                }

                if (starting)
                {
                    if (player != null && !player.IsDisposed)
                    {
                        //play video
                        if (hasStarted == false)
                        {
                            player.Play(logoVideo);
                            hasStarted = true;
                            // Example: playback starting at 16 ms with a 5000 ms video gives an
                            // endTime of 5016 ms.
                            endTime = gameTime.TotalGameTime.TotalMilliseconds + logoVideo.Duration.TotalMilliseconds;

                        }

                    }
                }

            }



            //if the player presses escape or the back button skip the logo screen
            if (inputHelper.AllPlayerCheckMultipleButtonStates(acceptButtons, ButtonState.Pressed) ||
                inputHelper.CheckKeyboardState(Keys.Escape, KeyState.Down))
            {
                //if the player has started then clear the video
                ClearVideo();


                // Update keeps running after this, so the later checks may set the scene to Splash
                // again in the same call.
                GetService<StateMachine>().CurrentScene = StateMachine.Scenes.Splash;


            }

            // The null case covers both a failed video load and a player already cleared by a
            // skip.
            if (hasStarted || player == null)
            {
                if (gameTime.TotalGameTime.TotalMilliseconds > endTime)
                {
                    ClearVideo();

                    GetService<StateMachine>().CurrentScene = StateMachine.Scenes.Splash;
                }
            }
            //if the game isn't updating correctly...
            if (hasStarted && gameTime.IsRunningSlowly)
            {



                ClearVideo();

                GetService<StateMachine>().CurrentScene = StateMachine.Scenes.Splash;
            }
        }
        #endregion
    }
}
