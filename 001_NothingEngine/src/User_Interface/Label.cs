/*
 * Draws a text string through the shared SpriteBatch service. X and Y of the 3D position become
 * the screen point, and Z is the layer depth. The drawing origin comes from the reference point
 * applied to the measured text size. An optional drop shadow can be drawn, and an optional
 * underline is made by stretching a 1x1 white texture. The Text, Font, ReferencePoint, Position,
 * Underlined and BaselinePercent setters recompute the cached size, origin and underline points,
 * so these must be changed through the properties and not the fields. Draw issues SpriteBatch
 * calls, so it has to run between Begin and End.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NothingEngine.User_Interface
{
    public class Label:GameBase
    {
        SpriteFont font;
        string text;
        SpriteBatch spriteBatch;
        Vector2 scale = Vector2.One;
        Color color;
        float rotation = 0;
        Vector2 origin;
        SpriteEffects spriteEffects;
        Vector2 position2D;
        /// <summary>
        /// The underline sits at this fraction of the text height below the top of the text: a
        /// height of 20 puts it 16 pixels down.
        /// </summary>
        float baselinePercent = .8f;
        Vector2 underlinePoint1;
        Vector2 underlinePoint2;
        ReferencePoint referencePoint;
        Vector2 textSize; 
        Texture2D pixelTexture;
        bool underlined;
        bool useDropShadow;
        Vector2 shadowDrop;
        Color shadowColor;

        string staticText = "";
        
        /// <summary>
        /// The id is the text plus "Label". The SpriteBatch service must be registered before a
        /// label is built. The white pixel texture is tinted by the color passed to DrawLine.
        /// </summary>
        public Label(SpriteFont font, string text, Vector3 position, ReferencePoint rp, Color color)
            : base(text + "Label", position, Vector3.Zero)
        {
            this.font = font;
            this.text = text;
            // The text must be measured before GetOrigin runs, because GetOrigin reads textSize.
            this.textSize = font.MeasureString(text);
            this.color = color;
            this.referencePoint = rp;
            this.origin = GetOrigin(rp);
            this.spriteEffects = SpriteEffects.None;
            this.position2D = new Vector2(position.X, position.Y);
            // This runs after position2D and origin are set, because the underline points are
            // derived from both.
            SetUnderlinePosition();
            spriteBatch = Component.GetService<SpriteBatch>();
            pixelTexture = new Texture2D(Component.Game.GraphicsDevice, 1, 1);
            pixelTexture.SetData<Color>(new Color[] { Color.White });
        }

        public string Text
        {
            get { return text; }
            set 
            { 
                text = value;
                // Order matters here: the size is measured first, then the origin is taken from
                // the size, then the underline is placed from the origin.
                textSize = font.MeasureString(text);
                origin = GetOrigin(referencePoint);
                SetUnderlinePosition();
            }
        }
        public string StaticText
        {
            get { return staticText; }
            set { staticText = value; }
        }
        public SpriteFont Font
        {
            get { return font; }
            set 
            { 
                font = value;
                textSize = font.MeasureString(text);
                origin = GetOrigin(referencePoint);
                SetUnderlinePosition();
            }
        }
        /// <summary>
        /// The size is scaled, so text measuring 100x20 at scale 2 reports 200x40. The origin and
        /// the underline use the unscaled measurement.
        /// </summary>
        public Vector2 Size
        {
            get { return textSize * Scale; }
        }
        public Color Color
        {
            get { return color; }
            // Only the color changes; nothing cached depends on it.
            set { color = value; }
        }
        public float Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        }
        public Vector2 Origin
        {
            get { return origin; }
        }
        public Vector2 Scale
        {
            get { return scale; }
            set { scale = value; }
        }
        public SpriteEffects SpriteEffects
        {
            get { return spriteEffects; }
            set { spriteEffects = value; }
        }
        public ReferencePoint ReferencePoint
        {
            get { return referencePoint; }
            set 
            { 
                referencePoint = value;
                origin = GetOrigin(referencePoint);
                SetUnderlinePosition();
            }
        }
        public bool Underlined
        {
            get { return underlined; }
            set { underlined = value; SetUnderlinePosition(); }
        }
         
        /// <summary>
        /// Maps a reference point to a pixel within the unscaled text box. For 100x20 text,
        /// BottomCenter gives (50,20) and TopRight gives (100,0). Any other value falls back to
        /// Center, (50,10).
        /// </summary>
        private Vector2 GetOrigin(ReferencePoint rp)
        {
            switch (rp)
            {
                case ReferencePoint.BottomCenter:
                    return new Vector2(textSize.X / 2, textSize.Y);
                case ReferencePoint.BottomLeft:
                    return new Vector2(0, textSize.Y);
                case ReferencePoint.BottomRight:
                    return new Vector2(textSize.X, textSize.Y);
                case ReferencePoint.Center:
                    return new Vector2(textSize.X / 2, textSize.Y / 2);
                case ReferencePoint.MiddleLeft:
                    return new Vector2(0, textSize.Y / 2);
                case ReferencePoint.MiddleRight:
                    return new Vector2(textSize.X, textSize.Y / 2);
                case ReferencePoint.TopCenter:
                    return new Vector2(textSize.X / 2, 0);
                case ReferencePoint.TopLeft:
                    return new Vector2(0, 0);
                case ReferencePoint.TopRight:
                    return new Vector2(textSize.X, 0);
                default:
                    return GetOrigin(ReferencePoint.Center);
            }
        }

        public override Vector3 Position
        {
            get
            {
                return base.Position;
            }
            set
            {
                // Only X and Y feed the drawing point. Z stays in the base position and is read in
                // Draw as the layer depth.
                position2D = new Vector2(value.X, value.Y);
                SetUnderlinePosition();                
                base.Position = value;
            }
        }

        public float BaselinePercent
        {
            get { return baselinePercent; }
            set { baselinePercent = value; SetUnderlinePosition(); }
        }

        /// <summary>
        /// The shadow is the same text drawn again, offset by distance. From then on it is drawn on
        /// every Draw.
        /// </summary>
        public void SetDropShadow(Vector2 distance, Color shadowColor)
        {
            this.useDropShadow = true;
            this.shadowDrop = distance;
            this.shadowColor = shadowColor;
        }

        public void ScaleToRectangle(Rectangle destinationRect, MajorDirection aspectRatioMajorDirection)
        {
            // The unscaled text size is truncated to whole pixels before the helper works out a
            // scale that fits destinationRect.
            this.Scale = Helpers.GetScaleMaintainAspect(new Rectangle(0, 0, (int)textSize.X, (int)textSize.Y), destinationRect, aspectRatioMajorDirection);
        }

        private void DrawLine(Vector2 point1, Vector2 point2, float thickness, Color color)
        {
            // calculate the distance between the two vectors
            float distance = Vector2.Distance(point1, point2);

            // calculate the angle between the two vectors
            float angle = (float)Math.Atan2((double)point2.Y - (double)point1.Y, (double)point2.X - (double)point1.X);

            // The 1x1 pixel is stretched to the distance along X and the thickness along Y, then
            // rotated by the angle about its top-left corner, so the line starts at point1. For
            // (0,0) to (3,4) the line is 5 pixels long at an angle of atan2(4,3).
            spriteBatch.Draw(pixelTexture, point1, null, color, angle, Vector2.Zero, new Vector2(distance, thickness), SpriteEffects.None, this.position.Z);
        }

        private void SetUnderlinePosition()
        {
            // The text's top-left corner is position2D minus origin, and the underline runs its
            // full unscaled width at the baseline. For position (100,50) and 80x20 text with
            // TopCenter (origin (40,0)), the line runs from (60,66) to (140,66).
            float heightAdjust = font.MeasureString(text).Y * baselinePercent;
            this.underlinePoint1 = new Vector2(this.position2D.X -origin.X, this.position2D.Y - origin.Y + heightAdjust);
            this.underlinePoint2 = new Vector2(this.underlinePoint1.X + font.MeasureString(text).X, this.underlinePoint1.Y);
        }

        public override void Draw(GameTime gameTime)
        {
            // Any exception thrown while drawing, such as from a character the font cannot render,
            // is swallowed. The rest of this label's drawing is then skipped for this frame.
            try
            {
                  // The shadow is drawn first, at depth 0, so that in the default deferred sort
                  // the main text, drawn later at position.Z, covers it.
                  if (useDropShadow)
                    spriteBatch.DrawString(font, text, position2D + shadowDrop, shadowColor, rotation, origin, scale, spriteEffects, 0);

                  spriteBatch.DrawString(font, text, position2D, color, rotation, origin, scale, spriteEffects, position.Z);

                  if (underlined)
                  {
                      // The main underline is drawn before the shadow underline.
                      DrawLine(underlinePoint1, underlinePoint2, 1, color);
                      if (useDropShadow)
                      DrawLine(underlinePoint1 + shadowDrop, underlinePoint2 + shadowDrop, 1, shadowColor);
                  }
              
            }
            catch (Exception)
            {
                //for what ever reason the text could not be drawn - so don't do it at all, - this is also a flag that something changed in the text / font
            }

        }
    }
}
