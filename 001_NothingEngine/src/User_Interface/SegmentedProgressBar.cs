/*
 * Draws a horizontal bar of cells, one for each integer from minValue to maxValue, each cell wider
 * than the one before it, and shows the current value by filling or texturing the cells up to it.
 * Construction builds three parallel lists: cell corner rectangles, inset fill sprites and
 * optional centred number labels. Each list is indexed by value minus minValue. Draw then either
 * swaps set and unset textures per segment, or outlines every cell with stretched one-pixel lines
 * and fills the cells up to Value.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using NothingEngine.Objects;

#endregion

namespace NothingEngine.User_Interface
{
    public class SegmentedProgressBar : GameBase
    {
        /// <summary>
        /// Four corners of one cell in screen space; Z is passed on as the SpriteBatch layer depth
        /// when outlines are drawn.
        /// </summary>
        struct PositionedPoint
        {
            public Vector3 TopLeft;
            public Vector3 TopRight;
            public Vector3 BottomLeft;
            public Vector3 BottomRight;

            /// <summary>
            /// Returns the corners in drawing order and repeats TopLeft at the end, so consecutive
            /// pairs give the four closed edges of the rectangle.
            /// </summary>
            public Vector3[] Cell
            {
                get
                {
                    return new Vector3[]{ 
                        TopLeft,
                        TopRight,
                        BottomRight,
                        BottomLeft,
                        TopLeft
                    };
                }
            }
        }

        #region Fields

        SpriteBatch spriteBatch;
        int value;
        int minValue;
        int maxValue;

        /// <summary>
        /// Each list holds one entry per value from minValue to maxValue, at index value minus
        /// minValue.
        /// </summary>
        List<PositionedPoint> cells;
        List<Sprite2D> sprites;
        List<Label> labels;

        Color borderColor;
        Texture2D pixelTexture;

        Texture2D setSegmentTexture;
        Texture2D unsetSegmentTexture;

        #endregion Fields

        #region Constructors
        public SegmentedProgressBar(
            string id, 
            Vector3 position, 
            SpriteFont font,
            int height, 
            int spacing,
            int baseWidth,
            int widthPerStep,
            int minValue,
            int maxValue,
            int startingValue,
            Color borderColor,
            Color cellColor,
            Color textColor
            )
            : base(id, position, new Vector3())
        {
            // A 1x1 white texture, so the tint given to a sprite or to SpriteBatch shows as that
            // exact colour.
            pixelTexture = new Texture2D(Component.Game.GraphicsDevice, 1, 1);
            pixelTexture.SetData(new Color[1] {Color.White});

            this.Initialize(id, ref position, font, height, spacing, baseWidth, widthPerStep, minValue, maxValue, startingValue, ref borderColor, ref cellColor, ref textColor, pixelTexture);
        }

        /// <summary>
        /// Builds the cells from left to right. Cell k (0-based) is baseWidth + (k+1)*widthPerStep
        /// wide and starts spacing pixels after the previous cell's right edge. Example: X 0,
        /// baseWidth 10, widthPerStep 2, spacing 3 and values 0 to 2 give cells spanning 0–12,
        /// 15–29 and 32–48. The first cell is built before the loop because each later cell reads
        /// its left edge from the previous entry.
        /// </summary>
        private void Initialize(string id, ref Vector3 position, SpriteFont font, int height, int spacing, int baseWidth, int widthPerStep, int minValue, int maxValue, int startingValue, ref Color borderColor, ref Color cellColor, ref Color textColor, Texture2D pixelTexture)
        {
            // The SpriteBatch comes from the game's services, so it must be registered before a
            // bar is built.
            spriteBatch = Component.GetService<SpriteBatch>();
            cells = new List<PositionedPoint>();
            sprites = new List<Sprite2D>();

            this.value = startingValue;
            this.minValue = minValue;
            this.maxValue = maxValue;
            this.borderColor = borderColor;
            this.pixelTexture = pixelTexture;

            PositionedPoint initial = new PositionedPoint();
            initial.TopLeft = position;
            initial.TopRight = initial.TopLeft + new Vector3(baseWidth + widthPerStep, 0, 0);
            initial.BottomLeft = initial.TopLeft + new Vector3(0, height, 0);
            initial.BottomRight = initial.TopRight + new Vector3(0, height, 0);

            Sprite2D s = new Sprite2D(id + "cellSprite" + minValue, pixelTexture);
            // The fill is inset one pixel on each side so the outline stays visible around it; a
            // 12x8 cell gets a 10x6 sprite at TopLeft plus (1,1).
            s.Size = new Point(baseWidth + widthPerStep - 2, height - 2);
            s.Position = initial.TopLeft + new Vector3(1, 1, 0);
            s.Color = cellColor;
            sprites.Add(s);
            cells.Add(initial);
            // Labels are created only when a font is given; otherwise labels stays null and Draw
            // skips it.
            if (font != null)
            {
                labels = new List<Label>();
                // Lerp at 0.5 between opposite corners gives the cell centre, and
                // ReferencePoint.Center centres the number on that point.
                Label l = new Label(font, minValue.ToString(), Vector3.Lerp(initial.TopLeft, initial.BottomRight, 0.5f), ReferencePoint.Center, textColor);
                labels.Add(l);
            }

            for (int i = minValue + 1; i <= maxValue; ++i)
            {
                PositionedPoint p = new PositionedPoint();
                p.TopLeft = cells[i - minValue - 1].TopRight + new Vector3(spacing, 0, 0);
                p.TopRight = p.TopLeft + new Vector3(baseWidth + (i - minValue + 1) * widthPerStep, 0, 0);
                p.BottomLeft = p.TopLeft + new Vector3(0, height, 0);
                p.BottomRight = p.TopRight + new Vector3(0, height, 0);


                Sprite2D sp = new Sprite2D(id + "cellSprite" + i, pixelTexture);
                sp.Size = new Point((int)(p.TopRight.X - p.TopLeft.X - 2), (int)(p.BottomLeft.Y - p.TopLeft.Y - 2));
                sp.Position = p.TopLeft + new Vector3(1, 1, 0);
                sp.Color = cellColor;
                sprites.Add(sp);
                cells.Add(p);
                if (font != null)
                {
                    Label l = new Label(font, i.ToString(), Vector3.Lerp(p.TopLeft, p.BottomRight, 0.5f), ReferencePoint.Center, textColor);
                    labels.Add(l);
                }
            }
        }

        public SegmentedProgressBar(
            string id, 
            Vector3 position, 
            SpriteFont font,
            int height, 
            int spacing,
            int baseWidth,
            int widthPerStep,
            int minValue,
            int maxValue,
            int startingValue,
            Color borderColor,
            Color cellColor,
            Color textColor,
            Texture2D setTexture,
            Texture2D unsetTexture,
            ReferencePoint referencePoint
            )
            : base(id, position, new Vector3())
        {
            
            // setTexture goes where the other constructor passes the white pixel, so the segment
            // sprites start out with the set texture.
            this.Initialize(id, ref position, font, height, spacing, baseWidth, widthPerStep, minValue, maxValue, startingValue, ref borderColor, ref cellColor, ref textColor, setTexture);


            foreach (Sprite2D s in sprites)
            {
                s.ReferencePoint = referencePoint;
            }

            this.setSegmentTexture = setTexture;
            this.unsetSegmentTexture = unsetTexture;
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Nothing is drawn unless maxValue is positive. With an unset texture, every segment swaps
        /// its image on each call: for values 0 to 2 and Value 1, segments 0 and 1 get the set
        /// texture and segment 2 gets the unset one. Without an unset texture, all outlines are
        /// drawn first, then fills from minValue up to the smaller of Value and maxValue. A Value
        /// below minValue draws no fills.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (maxValue > 0)
            {
                if (unsetSegmentTexture != null)
                {
                    for (int i = minValue; i < maxValue + 1; ++i)
                    {
                        if (i <= value)
                        {
                            sprites[i - minValue].Image = setSegmentTexture;
                        }
                        else
                        {
                            sprites[i - minValue].Image = unsetSegmentTexture;
                        }
                        sprites[i - minValue].Draw(gameTime);
                    }
                }
                else
                {
                    foreach (PositionedPoint c in cells)
                    {
                        DrawCell(c.Cell, 1.0f, borderColor);
                    }


                    for (int i = minValue; i <= value && i <= maxValue; ++i)
                    {
                        sprites[i - minValue].Draw(gameTime);
                    }
                }

                if (labels != null)
                {
                    foreach (Label l in labels)
                    {
                        l.Draw(gameTime);
                    }
                }

            }
        }

        /// <summary>
        /// Width runs from the first cell's left edge to the last cell's right edge, spacing
        /// included (48 in the Initialize example). Height is taken from the first cell, since
        /// every cell shares it.
        /// </summary>
        public Vector2 Size
        {
            get
            {
                return new Vector2()
                {
                    X = this.cells[this.cells.Count - 1].TopRight.X - this.cells[0].TopLeft.X,
                    Y = this.cells[0].BottomLeft.Y - this.cells[0].TopLeft.Y
                };
            }
        }

        /// <summary>
        /// Stretches the one-pixel texture to a length of distance and a height of thickness, then
        /// rotates it by the Atan2 angle about its top-left origin. Only X and Y of the points
        /// shape the line.
        /// </summary>
        void DrawLine(Vector3 point1, Vector3 point2, float thickness, Color color)
        {
            Vector2 p1 = new Vector2(point1.X, point1.Y);
            Vector2 p2 = new Vector2(point2.X, point2.Y);

            float distance = Vector2.Distance(p1, p2);
            float angle = (float)global::System.Math.Atan2(p2.Y - p1.Y, p2.X - p1.X);

            spriteBatch.Draw(pixelTexture, p1, null, color, angle, Vector2.Zero, new Vector2(distance, thickness), SpriteEffects.None, point1.Z);
        }

        /// <summary>
        /// With an unset texture, that texture is drawn once at its natural size at the first
        /// point. Otherwise a line is drawn between each consecutive pair of points, which gives
        /// four edges for a five-point Cell.
        /// </summary>
        void DrawCell(Vector3[] points, float thickness, Color color)
        {
            if(unsetSegmentTexture != null)
            {
                spriteBatch.Draw(unsetSegmentTexture, new Vector2(points[0].X, points[0].Y), null, Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, points[0].Z);
            }
            else
            {
                for (int i = 1; i < points.Count(); ++i)
                {
                    DrawLine(points[i - 1], points[i], thickness, color);
                }
            }
        }

        #endregion Methods

        #region Properties
        /// <summary>
        /// The value is not clamped: values outside minValue..maxValue are stored as given, and
        /// Draw limits its loops to the cell range.
        /// </summary>
        public int Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = value;
            }
        }
        #endregion Properties
    }
}
