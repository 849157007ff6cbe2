using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NothingEngine;
using NothingEngine.Lightning;
using NothingEngine.Managers;
using NothingEngine.Particles;
using NothingEngine.Scenes;
using NothingEngine.Scripting;
using NothingEngine.Threading;
using NothingEngine.User_Interface;
using Tower_Defense.Battles;
using Tower_Defense.DataTypes;
using Tower_Defense.Generals.Skills;
using Tower_Defense.State_Machine;

namespace Tower_Defense.Scenes
{
    /// <summary>
    /// "Press Start": the controller or keyboard that presses Start/A or Enter becomes the player's; the first time, the
    /// storage device is chosen, the options and databases are loaded and the game's services are made; then the Menu.
    /// </summary>
    public class SplashScene : Scene
    {
        #region Constants
        private const string MonsterDatabaseAsset = "Data\\Monster Database";
        private const string BattleCollectionAsset = "Data\\Battle Collection";
        private const string ConversationCollectionAsset = "Data\\Conversation Collection";
        private const string KeyWordsAsset = "Data\\KeyWords";
        private const string BackgroundsSoundBank = "Content\\Backgrounds.xsb";
        private const string PromptText = "Press Start";
        #endregion

        #region Fields
        private static bool loaded;
        private InputHelper inputHelper;
        private StateMachine stateMachine;
        private SpriteBatch spriteBatch;
        private SpriteFont font;
        private Buttons[] startButtons = { Buttons.Start, Buttons.A };
        private bool playerChosen;
        private bool deviceChosen;
        #endregion

        #region Initialization
        public SplashScene(string id)
            : base(id)
        {
        }

        public override void Initialize()
        {
            inputHelper = GetService<InputHelper>();
            stateMachine = GetService<StateMachine>();
            spriteBatch = GetService<SpriteBatch>();
            font = Game.FontManager["HeaderFont"];
        }
        #endregion

        #region Loading
        private void DeviceChosen(object sender, EventArgs e)
        {
            deviceChosen = true;
        }

        /// <summary>
        /// Loads the options and databases and makes the services that the other scenes use.
        /// </summary>
        private void LoadGame(GameTime gameTime)
        {
            stateMachine.SetupOptions();

            Component.AddService<MonsterDatabase>(Game.Content.Load<MonsterDatabase>(MonsterDatabaseAsset));
            Component.AddService<BattleCollection>(Game.Content.Load<BattleCollection>(BattleCollectionAsset));
            Component.AddService<ConversationCollection>(Game.Content.Load<ConversationCollection>(ConversationCollectionAsset));
            Component.AddService<KeyWords>(Game.Content.Load<KeyWords>(KeyWordsAsset));
            Component.AddService<SkillDatabase>(new SkillDatabase());

            new ScriptManager(new Type[] { typeof(SplashScene) }, new string[] { "Tower_Defense.Scripting.Scripts" }, true);
            new ParticleEngine(null, null, GetService<ThreadManager>());
            new LightningEngine(true);
            new ImageViewer("ImageViewer");
            GetService<AudioManager>().AddSoundBank(BackgroundsSoundBank);

            stateMachine.LoadDatabases(gameTime);
            new MonsterManager("MonsterManager");
            loaded = true;
        }
        #endregion

        #region Update and Draw
        public override void Update(GameTime gameTime)
        {
            if (!playerChosen)
            {
                if (inputHelper.SetPlayer(Buttons.Start, ButtonState.Pressed) || inputHelper.SetPlayer(Buttons.A, ButtonState.Pressed))
                {
                    playerChosen = true;
                }
                else if (inputHelper.CheckKeyboardState(Keys.Enter, KeyState.Down))
                {
                    inputHelper.UsingController = false;
                    inputHelper.CurrentPlayer = PlayerIndex.One;
                    playerChosen = true;
                }
                if (playerChosen && !loaded)
                {
                    stateMachine.SetStorageDevice(DeviceChosen);
                }
            }
            else if (loaded)
            {
                playerChosen = false;
                stateMachine.CurrentScene = StateMachine.Scenes.Menu;
            }
            else if (deviceChosen)
            {
                LoadGame(gameTime);
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            Viewport viewport = Game.GraphicsDevice.Viewport;
            Vector2 size = font.MeasureString(PromptText);
            spriteBatch.Begin();
            spriteBatch.DrawString(font, PromptText, new Vector2((viewport.Width - size.X) / 2, (viewport.Height - size.Y) / 2), Color.White);
            spriteBatch.End();
            base.Draw(gameTime);
        }
        #endregion
    }
}
