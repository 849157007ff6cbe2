/*
 * Builds a vertical scroll bar from two buttons supplied by the caller, a bordered track and an
 * indicator sprite. The constructor lays the pieces out top to bottom from the position and size:
 * up button, then track, then down button. It then places the indicator by where the value falls
 * between the minimum and the maximum. Setting the value or either bound redoes that placement.
 * Update only forwards to the buttons. Draw shows the buttons, the two track rectangles tinted
 * from one shared 1×1 white texture, and the indicator.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using NothingEngine.Objects;

namespace NothingEngine.User_Interface
{
    public class VScrollBar : GameBase
    {
        // Private Vars
        private static SpriteBatch spriteBatch = Component.GetService<SpriteBatch>();

        private Point size;
        private Button upButton;
        private Button downButton;
        private Rectangle borderRectangle;
        private Rectangle innerRectangle;
        private Color borderColor;
        private Color innerColor;
        private Sprite2D indicator;
        /// <summary>
        /// Shared by every instance and created by the first constructor that finds it null.
        /// </summary>
        private static Texture2D pixelTexture;

        private float minValue;
        private float maxValue;
        /// <summary>
        /// The Value setter clamps into [minValue, maxValue]; the constructor stores startingValue
        /// as given.
        /// </summary>
        private float currentValue;


        // Static vars
        private static InputHelper inputHelper = Component.GetService<InputHelper>();

        // End Private Vars





        public VScrollBar(String id, Vector3 position, Point size, Int32 borderWidth,
                      Button upButton, Button downButton,
                      Color borderColor, Color innerColor,
                      Single minValue, Single maxValue, Single startingValue, 
                      Sprite2D indicator)
            : base(id, position, Vector3.Zero)
        {
            // Grab the size
            this.size = size;
            this.minValue = minValue;
            this.maxValue = maxValue;
            this.currentValue = startingValue;
            this.indicator = indicator;
            // Centred so that its Position marks the indicator's middle, which UpdateIndicator
            // moves along the track.
            this.indicator.ReferencePoint = ReferencePoint.Center;




            // Setup the buttons
            this.upButton = upButton;
            this.upButton.ReferencePoint = ReferencePoint.Center;

            // Example: position (10,20), size (16,100) and an image 16 high give an up button
            // centred at (18, 28). size.X / 2 is integer division.
            Single upButtonX = position.X + size.X / 2;
            Single upButtonY = position.Y + upButton.ImageSize.Y / 2f;
            this.upButton.Position = new Vector3(upButtonX, upButtonY, 0);


            this.downButton = downButton;




            // Set the colors
            this.borderColor = borderColor;
            this.innerColor = innerColor;



            // Setup the rectangles
            Int32 innerHeight = size.Y
                              - this.upButton.InactiveImage.Size.Y
                              - this.downButton.InactiveImage.Size.Y;

            // The track starts at the up button's bottom edge and takes the height left after both
            // inactive images. In the example it is 68 high and starts at y 36.
            this.borderRectangle = new Rectangle((Int32)position.X,
                                                 (Int32)upButtonY + this.upButton.InactiveImage.Size.Y / 2,
                                                 size.X,
                                                 innerHeight);

            // Inset by borderWidth on each side, so a borderWidth of 2 turns a 16×68 track into
            // 12×64.
            this.innerRectangle = new Rectangle(this.borderRectangle.X + borderWidth,
                                                this.borderRectangle.Y + borderWidth,
                                                this.borderRectangle.Width - 2 * (borderWidth),
                                                this.borderRectangle.Height - 2 * (borderWidth));

            // Only X is set here; UpdateIndicator sets Y at the end of the constructor.
            this.indicator.Position = new Vector3(this.innerRectangle.X + this.innerRectangle.Width / 2,
                                                  this.indicator.Position.Y,
                                                  this.indicator.Position.Z);




            // Setup the Down Button
            Single downButtonX = this.borderRectangle.X + this.borderRectangle.Width / 2;
            // Centres the down button just below the track: 36 + 68 + 8 = 112 in the example.
            Single downButtonY = this.borderRectangle.Y
                               + this.borderRectangle.Height
                               + this.downButton.InactiveImage.Size.Y / 2;

            this.downButton.Position = new Vector3(downButtonX, downButtonY, 0);



            




            // Update the Indicator
            this.UpdateIndicator();


            // Set our pixel texture
            if (pixelTexture == null)
            {
                // Needs Component.Game's graphics device to exist when the first scroll bar is
                // built.
                pixelTexture = new Texture2D(Component.Game.GraphicsDevice, 1, 1);
                pixelTexture.SetData<Color>(new Color[] { Color.White });
            }
        }

        private void UpdateIndicator()
        {
            // Example: min 0, max 10, value 5 gives 0.5, which puts the indicator at
            // innerRectangle.Y + 32 on a 64-high inner track. If max is not above min, the result
            // is 0 and nothing is divided.
            Single percentage = this.maxValue > this.minValue ? (this.currentValue - this.minValue) / (this.maxValue - this.minValue) : 0;

            this.indicator.Position = new Vector3(this.indicator.Position.X,
                                            this.innerRectangle.Y + this.innerRectangle.Height * percentage,
                                            indicator.Position.Z);

        }

        public Button UpButton
        {
            get { return upButton; }
        }

        public Button DownButton
        {
            get { return downButton; }
        }

        public Single MinValue
        {
            get { return this.minValue; }
            // Changing either bound changes the fraction, so the indicator is placed again.
            set { this.minValue = value; this.UpdateIndicator(); }
        }

        public Single MaxValue
        {
            get { return this.maxValue; }
            set { this.maxValue = value; this.UpdateIndicator(); }
        }

        public Single Value
        {
            get { return this.currentValue; }
            // Out-of-range input pins the indicator to the top or bottom of the inner track.
            set { this.currentValue = MathHelper.Clamp(value, this.minValue, this.maxValue); this.UpdateIndicator(); }
        }

        public override void Update(GameTime gameTime)
        {
            // The buttons need per-frame updates to react; the bar keeps no other state per frame.
            this.upButton.Update(gameTime);
            this.downButton.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            this.upButton.Draw(gameTime);
            this.downButton.Draw(gameTime);

            // The inner rectangle covers the border except a band borderWidth wide, and it relies
            // on the batch drawing in call order.
            spriteBatch.Draw(pixelTexture, this.borderRectangle, this.borderColor);
            spriteBatch.Draw(pixelTexture, this.innerRectangle, this.innerColor);

            this.indicator.Draw(gameTime);
        }
    }
}
