using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using NothingEngine;
using NothingEngine.Objects;
using NothingEngine.Managers;
using NothingEngine.Scripting;
using NothingEngine.Scenes;
using NothingEngine.Console;
using NothingEngine.User_Interface;
using NothingEngine.Threading;
using Tower_Defense.Battles;
using Tower_Defense.Console.Commands;
using Tower_Defense.State_Machine;
using Tower_Defense.Objects;

namespace Tower_Defense
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : NothingGame
    {
        const float DefaultMusicVolume = .5f;

        /// <summary>
        /// The same sound bank goes to AudioManager and to Button and RadialMenu, so the cue names
        /// below must exist in it.
        /// </summary>
        private const string userInterfaceSoundBank = "Content\\Interface.xsb";
        private const string userInterfaceWaveBank = "Content\\GameObjects.xwb";
        /// <summary>
        /// Cues are looked up by exact text, so these must match the sound bank's cue names
        /// character for character. Two pairs share one cue.
        /// </summary>
        private const string buttonSelectedCueName = "Selction";
        private const string buttonClickedCueName = "RadialMenu";
        private const string radialMenuCallUpCueName = "RadialMenu";
        private const string radialMenuSelectionChangedCueName = "Selction";

        private const string mouseCursorAsset = "User Interface\\Cursors\\Cursor";

        private GraphicsDeviceManager graphics;
        private SpriteBatch spriteBatch;
        private SceneManager sceneManager;
        private AudioManager audiomanager;
        private TowerCamera towerCamera;
        private State_Machine.StateMachine stateMachine;

        private KeyboardState oldKeyboardState;
        private KeyboardState keyboardState;
        private InputHelper inputHelper;
        private ThreadManager threadManager;
        
        private Viewport fullScreen;
        private Viewport widescreen;

        private SamplerState clampedState = new SamplerState() { AddressU = TextureAddressMode.Clamp, AddressV = TextureAddressMode.Clamp };

        private bool allowUpdate;
        private bool allowDraw;

        /// <summary>
        /// This overload skips the PreparingDeviceSettings hook, so only the parameterless
        /// constructor requests DiscardContents. Gamer services are optional here.
        /// </summary>
        public Game1(bool allowUpdate, bool allowDraw, bool useGamerServices)
            : base("Knights Of Jadora", true, false)
        {
            graphics = new GraphicsDeviceManager(this);
            // ConversationPlayer uses the literals 1280 and 720 to place the right portrait and to
            // crop the background. A different back buffer size needs those changed too.
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";

            if (useGamerServices)
                Components.Add(new GamerServicesComponent(this));

            this.allowDraw = allowDraw;
            this.allowUpdate = allowUpdate;
        }

        public Game1()
            : base("Knights Of Jadora", true, false)
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";
            Components.Add(new GamerServicesComponent(this));
            graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(graphics_PreparingDeviceSettings);
        }

        /// <summary>
        /// With DiscardContents a render target's contents are not kept once it is set again.
        /// Whatever is drawn into one must be redrawn every time it is bound.
        /// </summary>
        void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            e.GraphicsDeviceInformation.PresentationParameters.RenderTargetUsage = RenderTargetUsage.DiscardContents;
        }

        void graphics_DeviceCreated(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// True only for an exact width and height match among the default adapter's modes. Refresh
        /// rate and surface format are not compared.
        /// </summary>
        private bool CheckResolutionSupport(int width, int height)
        {
            foreach (DisplayMode displayMode in GraphicsAdapter.DefaultAdapter.SupportedDisplayModes)    //Loop through all resolutions
            {
                if (displayMode.Width == width && displayMode.Height == height)  //if current resolution width is the same as the width passed as an argument
                    return true;    //return true to state that the width is supported by this computer
            }
            return false;
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            //Call the base initialize to utilize components
            base.Initialize();
            
            //Setup the widescreen viewport in the event another widescreen viewport isnt set
            WidescreenViewport widescreen = new WidescreenViewport(graphics.GraphicsDevice.Viewport);
            Component.AddService<WidescreenViewport>(widescreen);

            //Setup the fullsreen viewport in the event another fullscreen viewport isnt set
            FullscreenViewport fullscreen = new FullscreenViewport(graphics.GraphicsDevice.Viewport);
            Component.AddService<FullscreenViewport>(fullscreen);

            //Setup the title safe area in case you require it
            TitleSafeArea titleSafeArea = new TitleSafeArea(graphics.GraphicsDevice.Viewport, 0.2f);

            sceneManager = new SceneManager("sceneManager");
            threadManager = new ThreadManager();

			//Set up the intial input datastructures
			//this is used to ensure that we dont trigger the "PressedInputs" when we open the console or sometime change to another scene
			keyboardState = Keyboard.GetState();
			oldKeyboardState = keyboardState;

			//Set up the spritebatch
			spriteBatch = new SpriteBatch(GraphicsDevice);
			// Objects such as ConversationPlayer fetch this SpriteBatch through GetService in
			// their constructors, so it must be registered before any of them is created.
			Component.AddService<SpriteBatch>(spriteBatch);

			//Set up the input helper if you decide to use it
			inputHelper = new InputHelper(keyboardState, null, oldKeyboardState, null, null);
			new ConsoleManager("console", new Type[] { typeof(Game1) });

            //Create the audiomanager to startup streaming audio and 3D sounds
            audiomanager = new AudioManager("audioManager", "Content\\TowerDefSounds.xgs", userInterfaceSoundBank, userInterfaceWaveBank);

            //Create the stateMachine
            stateMachine = new Tower_Defense.State_Machine.StateMachine("stateMachine");
            towerCamera = new TowerCamera();
            // Horizontal center at the bottom edge of the viewport, e.g. (640, 720, 0) at
            // 1280x720. This camera then serves as the 3D audio listener.
            towerCamera.position = new Vector3(GraphicsDevice.Viewport.Width / 2, GraphicsDevice.Viewport.Height, 0);
            audiomanager.Enable3DAudio(towerCamera);

            stateMachine.Initialize();

            stateMachine.CurrentScene = StateMachine.Scenes.Logo;

            Button.SetupAudio(userInterfaceSoundBank, buttonSelectedCueName, buttonClickedCueName);
            RadialMenu.SetupAudio(userInterfaceSoundBank, radialMenuCallUpCueName, radialMenuSelectionChangedCueName);
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            base.LoadContent();
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
            base.UnloadContent();
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // While the window is not focused, input is cleared, so keys pressed in another window
            // don't reach the game and nothing stays held.
            if(IsActive)
                inputHelper.Update(gameTime);
            else
                inputHelper.Clear();

            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Transparent);

            // Set before base.Draw every frame, so drawing that doesn't set its own sampler state
            // uses clamped addressing on slots 0 and 1. Coordinates past the edge repeat the edge
            // texel instead of wrapping.
            GraphicsDevice.SamplerStates[0] = clampedState;
            GraphicsDevice.SamplerStates[1] = clampedState;

            base.Draw(gameTime);
        }
    }
}
