/*
 * Shows a sequence of credit images over a parchment background, fading each page in, holding it,
 * and fading it out before moving to the next. Initialize loads the pages and resets the fade
 * state. Update advances a timer-driven alpha value and changes page whenever alpha drops to zero
 * or Enter/A is pressed. Draw paints the background and the current page at that alpha. After the
 * last page, or on Escape/B, the state machine is switched back to the menu.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using NothingEngine;
using NothingEngine.Managers;
using NothingEngine.Objects;
using Tower_Defense.State_Machine;


namespace Tower_Defense.Scenes
{
    public class CreditsScene : NothingEngine.Scenes.Scene
    {
        #region Constant 

        private const string IntroPanel = "Backgrounds\\Parchment Background";
        private const string assetLocation = "Credits\\";
        /// <summary>
        /// Pages are loaded as assets named 1 through numberOfPages under assetLocation, so this
        /// count must match the assets that exist there.
        /// </summary>
        private const int  numberOfPages=7;
        private const int startingAlpha = 1;
        private const int startingFadeIncrement = 5;
        /// <summary>
        /// This is shorter than any frame, so while fading, alpha changes by one increment on every
        /// Update.
        /// </summary>
        private const double startingFadeDelay = .001;
        /// <summary>
        /// Hold time in seconds: once a page reaches full opacity it stays there this long before
        /// it starts fading out.
        /// </summary>
        private const double startingFadeDelayFadeIn = 5;

        #endregion

        #region Private Field
        bool isStarting = true;
        NothingEngine.InputHelper inputHelper;
        Sprite2D introPanel;
        Texture2D[] pages= new Texture2D[numberOfPages];
        int currentPage = 0;
        int alphaValue=startingAlpha;
        int fadeIncrement=startingFadeIncrement;
        double fadeDelay=startingFadeDelay;
        bool fadeOut =false ;
        bool fadeIn =false;


        #endregion

        #region Constructor

        public CreditsScene(string id)
            : base(id)
        {
        }

        public CreditsScene(string id, Vector3? position, Vector3? velocity, NothingEngine.Scenes.Scene parentScene)
            : base(id, position, velocity, parentScene)
        {
        }

        #endregion

        #region Private Method
        #endregion

        #region Public Method

        public override void Initialize()
        {
            inputHelper = Component.GetService<InputHelper>();

            // Width of the 720-pixel-high source region that matches the screen's aspect ratio. A
            // 4:3 viewport gives 960, so the rectangle below takes x 320..1280 of a 1280-wide
            // image; 16:9 gives 1280 and the whole width.
            int backgroundWidth = (int)(720 * Game.GraphicsDevice.Viewport.AspectRatio);

            introPanel = new NothingEngine.Objects.Sprite2D("gameOverPanel",
                                        new Vector3(Game.GraphicsDevice.Viewport.Width / 2, Game.GraphicsDevice.Viewport.Height / 2, 0),
                                        new Point(Game.GraphicsDevice.Viewport.Width, Game.GraphicsDevice.Viewport.Height),
                                        new Rectangle(1280 - backgroundWidth, 0, backgroundWidth, 720),
                                        0f,
                                        SpriteEffects.None,
                                        IntroPanel,
                                        NothingEngine.ReferencePoint.Center, Color.White);

            // The loop runs 1-based to match the asset names and stores into the 0-based array.
            for (int i = 1; i <= numberOfPages; i++)
            {
                pages[i-1] =Game.Content.Load<Texture2D>(assetLocation + i);
                
            }

            // A zero delay makes the first fade step happen on the first Update, starting from
            // fully transparent and rising by startingFadeIncrement.
            fadeDelay = 0;
            fadeIncrement = startingFadeIncrement;
            alphaValue = 0;
            fadeIn = true;
            fadeOut = false;
            ChildObjects.Add(introPanel);


        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch sb = Component.GetService<SpriteBatch>();

            sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            
            // Draws the child background sprite inside this batch, so the page drawn next lands on
            // top of it.
            base.Draw(gameTime);
            // An alpha of 0 leaves only the background visible, and 255 shows the page fully.
            sb.Draw(pages[currentPage], new Vector2(0, 0), new Color(255, 255, 255, alphaValue));
            
            
            sb.End();
        }

        /// <summary>
        /// Moves to the next page. Past the last one it returns to the menu and rewinds to page 0,
        /// so a later visit starts from the beginning.
        /// </summary>
        private void SwitchPanels()
        {
            currentPage++;
            
            

            if (currentPage >= numberOfPages)
            {
                Component.GetService<StateMachine>().CurrentScene = StateMachine.Scenes.Menu;
                currentPage= 0;
            }
        }

        public override void Update(GameTime gameTime)
        {

            // Background music starts on the first Update only, because isStarting is never set
            // back to true.
            if (isStarting)
            {
                Component.GetService<AudioManager>().StartBackground("Content\\Backgrounds.xsb", "battledone");
                isStarting = false;
            }

            // Skips the rest of the current page. The next page appears at full opacity
            // immediately and the 5-second hold begins, as if a fade-in had just finished.
            if ((inputHelper.CheckGamePadButtonState(Buttons.A, ButtonState.Pressed) || inputHelper.CheckKeyboardState(Keys.Enter, KeyState.Down)))
            {
                alphaValue = 255;
                fadeIncrement = -startingFadeIncrement;
                fadeDelay = startingFadeDelayFadeIn;
                SwitchPanels();
                fadeIn = false;
                fadeOut = true;
            }
            if ((inputHelper.CheckGamePadButtonState(Buttons.B, ButtonState.Pressed) || inputHelper.CheckKeyboardState(Keys.Escape, KeyState.Down)))
            {
                Component.GetService<StateMachine>().CurrentScene = StateMachine.Scenes.Menu;
            }

            if (fadeOut == true || fadeIn == true)
            {
                // Counts down real elapsed time. At 60 updates per second, with one step of 5
                // alpha per frame, going from 0 to 255 takes about 51 frames (0.85 s).
                fadeDelay -= gameTime.ElapsedGameTime.TotalSeconds;
                if (fadeDelay <= 0)
                {
                    fadeDelay = startingFadeDelay;
                    alphaValue += fadeIncrement;
                    // Reaching full opacity flips the direction to fading out and sets the long
                    // hold delay before the first decrement.
                    if (alphaValue >= 255)
                    {
                        alphaValue = 255;
                        fadeIncrement = -startingFadeIncrement;
                        fadeDelay = startingFadeDelayFadeIn;
                        fadeOut = false;
                        fadeIn = true;
                    }
                    // Fully transparent: the page is swapped while invisible, and the next one
                    // fades in from 0.
                    if (alphaValue <= 0)
                    {
                        alphaValue = 0;
                        fadeIncrement = startingFadeIncrement;
                        SwitchPanels();
                        fadeIn = false;
                        fadeOut = true;
                    }
                }
            }



        }



        #endregion
    }

}
