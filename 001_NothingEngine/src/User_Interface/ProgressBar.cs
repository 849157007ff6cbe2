/*
 * Draws a horizontal bar from one texture tinted into four rectangles: a shadow offset from the
 * border, the border, a background inset by borderSize on every side, and an indicator whose width
 * tracks the value. BuildProgressBar derives all four from the border rectangle and must rerun
 * after any size, border or shadow change; MoveProgressBar only shifts them. Update turns the
 * value into indicator width, so a new Value shows after the next Update. Draw expects the
 * SpriteBatch service to be between Begin and End.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NothingEngine.User_Interface
{
    public class ProgressBar : GameBase
    {
        #region Variables
        SpriteBatch spriteBatch;
        Rectangle borderRect, backgroundRect, indicatorRect, shadowRect;

        Texture2D texture;

        float min, max, pixelsPerValue;
        float value;

        bool useZOrder = false;

        Point shadowOffset = new Point(2, 2);
        Color borderColor = Color.Black, backgroundColor = Color.Red, indicatorColor = Color.White,
              shadowColor = new Color(0, 0, 0, 100);
        int borderSize = 1;
        #endregion

        #region Constructors
        public ProgressBar(string id, Rectangle displayRect, Texture2D texture, float min, float max, float value)
            : base(id, new Vector3(displayRect.X, displayRect.Y, 0), default(Vector3))
        {
            // Drawing goes through the SpriteBatch registered as a game service, so one must be
            // registered before construction.
            spriteBatch = Component.GetService<SpriteBatch>();
            this.texture = texture;
            this.min = min;
            this.max = max;
            this.value = value;

            BuildProgressBar(displayRect);
        }
        #endregion

        #region Private Functions
        private void CalculatePixelsPerValue()
        {
            // Pixels per unit of value across the inner width. Example: a 102-wide border with
            // borderSize 1 leaves 100 pixels; with min 0 and max 50 that is 2 pixels per unit.
            pixelsPerValue = backgroundRect.Width / (max - min);
        }

        private void BuildProgressBar(Rectangle rect)
        {
            borderRect = rect;
            backgroundRect = new Rectangle(borderRect.X + borderSize, borderRect.Y + borderSize,
                borderRect.Width - (borderSize * 2), borderRect.Height - (borderSize * 2));
            // The indicator starts at full background width and keeps it until the first Update.
            indicatorRect = new Rectangle(backgroundRect.X, backgroundRect.Y, backgroundRect.Width,
                backgroundRect.Height);
            shadowRect = new Rectangle(borderRect.X + shadowOffset.X, borderRect.Y + shadowOffset.Y,
                borderRect.Width, borderRect.Height);

            CalculatePixelsPerValue();
        }

        /// <summary>
        /// Keeps every width and height, truncates the new point to whole pixels and re-applies the
        /// border and shadow offsets.
        /// </summary>
        private void MoveProgressBar(Vector3 point)
        {
            borderRect.X = (int)point.X;
            borderRect.Y = (int)point.Y;
            backgroundRect.X = borderRect.X + borderSize;
            backgroundRect.Y = borderRect.Y + borderSize;
            indicatorRect.X = backgroundRect.X;
            indicatorRect.Y = backgroundRect.Y;
            shadowRect.X = borderRect.X + shadowOffset.X;
            shadowRect.Y = borderRect.Y + shadowOffset.Y;
        }
        #endregion

        #region Public Functions
        public bool UseZOrder
        {
            get { return useZOrder; }
            set { useZOrder = value; }
        }

        public float Min
        {
            get { return min; }
            set { min = value; CalculatePixelsPerValue(); }
        }
        public float Max
        {
            get { return max; }
            set { max = value; CalculatePixelsPerValue(); }
        }
        public float Value
        {
            get { return value; }
            // Clamped to the current min and max; changing Min or Max later does not re-clamp a
            // stored value.
            set { this.value = MathHelper.Clamp(value, min, max); }
        }
        /// <summary>
        /// Size, Width and Heigh change only the border rectangle's dimensions and then rebuild, so
        /// the inner rectangles and pixelsPerValue follow.
        /// </summary>
        public Point Size
        {
            get { return new Point(borderRect.Width, borderRect.Height); }
            set
            {
                borderRect.Width = value.X;
                borderRect.Height = value.Y;
                BuildProgressBar(borderRect);
            }
        }
        public int Width
        {
            get { return borderRect.Width; }
            set
            {
                borderRect.Width = value;
                BuildProgressBar(borderRect);
            }
        }
        public int Heigh
        {
            get { return borderRect.Height; }
            set
            {
                borderRect.Height = value;
                BuildProgressBar(borderRect);
            }
        }
        public Color BorderColor
        {
            get { return borderColor; }
            set { borderColor = value; }
        }
        public Color BackgroundColor
        {
            get { return backgroundColor; }
            set { backgroundColor = value; }
        }
        public Color IndicatorColor
        {
            get { return indicatorColor; }
            set { indicatorColor = value; }
        }
        public Color ShadowColor
        {
            get { return shadowColor; }
            set { shadowColor = value; }
        }
        /// <summary>
        /// This sets the size of the progressbar, completely overwritting everything (except position)
        /// </summary>
        public Rectangle DisplayRectangle
        {
            get { return borderRect; }
            // The rectangle's X and Y move the drawn bar, but base Position is left unchanged.
            set { BuildProgressBar(value); }
        }
        public Point ShadowOffset
        {
            get { return shadowOffset; }
            // Rebuilt because shadowRect's position depends on the offset.
            set { shadowOffset = value; BuildProgressBar(borderRect); }
        }
        public int BorderSize
        {
            get { return borderSize; }
            set { borderSize = value; BuildProgressBar(borderRect); }
        }
        public override Vector3 Position
        {
            get { return base.Position; }
            set { base.Position = value; MoveProgressBar(value); }
        }
        #endregion

        #region IGameComponent Implementation
        public override void Update(GameTime gameTime)
        {
            // Continuing the example, value 20 with min 0 gives 20 × 2 = 40 pixels; the product is
            // truncated to int.
            indicatorRect.Width = (int)((value - min) * pixelsPerValue);
        }
        public override void Draw(GameTime gameTime)
        {
            // With z-order the four rectangles get depths from position.Z down to position.Z -
            // 0.03, shadow deepest and indicator nearest, so a depth-sorted batch such as
            // BackToFront keeps the layering; the else branch relies on draw order instead.
            if (useZOrder)
            {
                spriteBatch.Draw(texture, shadowRect, null, shadowColor, 0, Vector2.Zero, SpriteEffects.None, position.Z);
                spriteBatch.Draw(texture, borderRect, null, borderColor, 0, Vector2.Zero, SpriteEffects.None,
                    position.Z - .01f);
                spriteBatch.Draw(texture, backgroundRect, null, backgroundColor, 0, Vector2.Zero, SpriteEffects.None,
                    position.Z - .02f);
                spriteBatch.Draw(texture, indicatorRect, null, indicatorColor, 0, Vector2.Zero, SpriteEffects.None,
                    position.Z - .03f);
            }
            else
            {
                spriteBatch.Draw(texture, shadowRect, shadowColor);
                spriteBatch.Draw(texture, borderRect, borderColor);
                spriteBatch.Draw(texture, backgroundRect, backgroundColor);
                spriteBatch.Draw(texture, indicatorRect, indicatorColor);
            }
        }
        #endregion
    }
}
