using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NothingEngine.Objects
{
    /// <summary>
    /// Represents a 2D drawable sprite.
    /// </summary>
    public class Sprite2D : GameBase
    {
        /// <summary>
        /// Creates an empty sprite.
        /// 
        /// This constructor was made to facilitate the deserialization of
        /// a sprite. </summary>
        public Sprite2D() : base(string.Empty, Vector3.Zero, new Vector3())
        {
            // Leaves image null and the rectangles, origin and matrix unset; an image must be
            // assigned before Draw.
            referencepoint = ReferencePoint.Center;
            color = Color.White;
        }

        /// <summary>
        /// Creates a default sprite using asset file string as its image.</summary>
        /// <param name="assetname">The asset name of the image.</param>
        public Sprite2D(string id, string assetname)
            : this(id, new Vector3(0, 0, 0), 0.0f, assetname, ReferencePoint.Center, Color.White) { }

        /// <summary>
        /// Explicitly creates a default sprite using asset file string as its image.</summary>
        /// <param name="assetname">The asset name of the image.</param>
        /// <param name="cloneImage">Clone image as its internal image if true.</param>
        public Sprite2D(string id, string assetname, bool cloneImage) : this(id, Vector3.Zero, Component.Game.Content.Load<Texture2D>(assetname), cloneImage) { }

        /// <summary>
        /// Creates a default sprite at the specifed reference point using asset file string as its image.
        /// The position for the sprite would be the custom upper left corner.</summary>
        /// <param name="refpntloc">Reference point for the origin.</param>
        /// <param name="assetname">The asset name of the image.</param>
        public Sprite2D(string id, string assetname, ReferencePoint referencePoint)
            : this(id, new Vector3(0, 0, 0), 0.0f, assetname, referencePoint, Color.White) { }

        /// <summary>
        /// Explicitly creates a default sprite using asset file string as its image.</summary>
        /// <param name="refpntloc">Reference point for the origin.</param>
        /// <param name="assetname">The asset name of the image.</param>
        /// <param name="cloneImage">Clone image as its internal image if true.</param>
        public Sprite2D(string id, string assetname, ReferencePoint referencePoint, bool cloneImage)
            : this(id, Vector3.Zero, 0.0f, assetname, referencePoint, Color.White, cloneImage) { }

        /// <summary>
        /// Creates a default sprite at the specifed reference point using asset file string as its image.</summary>
        /// <param name="position">The position of the sprite.</param>
        /// <param name="refpntloc">Reference point for the origin.</param>
        /// <param name="assetname">The asset name of the image.</param>
        public Sprite2D(string id, string assetname, Vector3 position, ReferencePoint referencePoint)
            : this(id, position, 0.0f, assetname, referencePoint, Color.White) { }

        /// <summary>
        /// Creates a sprite using an existing Texture2D object with a center reference point and origin.</summary>
        /// <param name="image">The Texture2D object to use.</param>
        public Sprite2D(string id, Texture2D image)
            : this(id, new Vector3(), Rectangle.Empty, 0.0f, SpriteEffects.None, image, ReferencePoint.Center, Color.White, false) { }

        /// <summary>
        /// Creates a sprite using an existing Texture2D object with a the custom reference point and origin.</summary>
        /// <param name="refpntloc">Reference point for the origin.</param>
        /// <param name="image">The Texture2D object to use.</param>
        public Sprite2D(string id, Texture2D image, ReferencePoint referencePoint)
            : this(id, new Vector3(), Rectangle.Empty, 0.0f, SpriteEffects.None, image, referencePoint, Color.White, false) { }

        /// <summary>
        /// Creates a sprite using an existing Texture2D object with a custom reference point and origin.</summary>
        /// <param name="position">The initial position of the sprite.</param>
        /// <param name="refpntloc">Reference point for the origin.</param>
        /// <param name="image">The Texture2D object to use.</param>
        public Sprite2D(string id, Texture2D image, Vector3 position, ReferencePoint referencePoint)
            : this(id, position, Rectangle.Empty, 0.0f, SpriteEffects.None, image, referencePoint, Color.White, false) { }

        /// <summary>
        /// Creates a sprite using an existing Texture2D object with a center reference point and origin.</summary>
        /// <param name="position">The initial position of the sprite.</param>
        /// <param name="image">The Texture2D object to use.</param>
        public Sprite2D(string id, Vector3 position, Texture2D image) 
            : this(id, position, Rectangle.Empty, 0.0f, SpriteEffects.None, image, ReferencePoint.Center , Color.White, false) { }
        
        /// <summary>
        /// Creates a sprite using an existing Texture2D object with a center reference point and origin.</summary>
        /// <param name="position">The initial position of the sprite.</param>
        /// <param name="image">The Texture2D object to use.</param>
        /// <param name="cloneImage">Clone image as its internal image if true.</param>
        public Sprite2D(string id, Vector3 position, Texture2D image, bool cloneImage) 
            : this(id, position, Rectangle.Empty, 0.0f, SpriteEffects.None, image, ReferencePoint.Center , Color.White, cloneImage) { }

        /// <summary>
        /// Creates a custom sprite using asset file string as its image and custom reference position providing its horizontal and
        /// vertical origin.</summary>
        /// <param name="position">The starting position of the sprite.</param>
        /// <param name="rotation">The starting rotation of the sprite.</param>
        /// <param name="assetname">The asset name of the image.</param>
        /// <param name="refpntloc">The reference point for the sprite, which determines the
        /// sprite's horizontal and vertical origin (see ReferenceOffsets class).</param>
        public Sprite2D(string id, Vector3 position, float rotation, string assetname, ReferencePoint referencepoint, Color color)
            : this(id, position, rotation, SpriteEffects.None, assetname, referencepoint, color) { }

        /// <summary>
        /// Explicitly creates a custom sprite using asset file string as its image and custom reference position providing its horizontal and
        /// vertical origin.</summary>
        /// <param name="position">The starting position of the sprite.</param>
        /// <param name="rotation">The starting rotation of the sprite.</param>
        /// <param name="assetname">The asset name of the image.</param>
        /// <param name="refpntloc">The reference point for the sprite, which determines the
        /// sprite's horizontal and vertical origin (see ReferenceOffsets class).</param>
        /// <param name="cloneImage">Clone image as its internal image if true.</param>
        public Sprite2D(string id, Vector3 position, float rotation, string assetname, ReferencePoint referencepoint, Color color, bool cloneImage)
            : this(id, position, rotation, SpriteEffects.None, assetname, referencepoint, color, cloneImage) { }

        /// <summary>
        /// Creates a custom sprite using asset file string as its image and custom reference position providing its horizontal and
        /// vertical origin.</summary>
        /// <param name="position">The starting position of the sprite.</param>
        /// <param name="rotation">The starting rotation of the sprite.</param>
        /// <param name="effect">The sprite effects to depict in the sprite.</param>
        /// <param name="assetname">The asset name of the image.</param>
        /// <param name="refpntloc">The reference point for the sprite, which determines the
        /// sprite's horizontal and vertical origin (see ReferenceOffsets class).</param>
        public Sprite2D(string id, Vector3 position, float rotation, SpriteEffects effect, string assetname,
            ReferencePoint referencepoint, Color color) : this(id, position, Rectangle.Empty, rotation, effect, assetname, referencepoint, color) { }

        /// <summary>
        /// Explicitly creates a custom sprite using asset file string as its image and custom reference position providing its horizontal and
        /// vertical origin.</summary>
        /// <param name="position">The starting position of the sprite.</param>
        /// <param name="rotation">The starting rotation of the sprite.</param>
        /// <param name="effect">The sprite effects to depict in the sprite.</param>
        /// <param name="assetname">The asset name of the image.</param>
        /// <param name="refpntloc">The reference point for the sprite, which determines the
        /// sprite's horizontal and vertical origin (see ReferenceOffsets class).</param>
        /// <param name="cloneImage">Clone image as its internal image if true.</param>
        public Sprite2D(string id, Vector3 position, float rotation, SpriteEffects effect, string assetname,
            ReferencePoint referencepoint, Color color, bool cloneImage) : this(id, position, Rectangle.Empty, rotation, effect, assetname, referencepoint, color, cloneImage) { }

        /// <summary>
        /// Creates a custom sprite using asset file string as its image and custom reference position providing its horizontal and
        /// vertical origin.</summary>
        /// <param name="position">The starting position of the sprite.</param>
        /// <param name="rotation">The starting rotation of the sprite.</param>
        /// <param name="effect">The sprite effects to depict in the sprite.</param>
        /// <param name="assetname">The asset name of the image.</param>
        /// <param name="refpntloc">The reference point for the sprite, which determines the
        /// sprite's horizontal and vertical origin (see ReferenceOffsets class).</param>
        /// <param name="sourcerectangle">Source rectangle in which the subregion of the image to depict.</param>
        public Sprite2D(string id, Vector3 position, Rectangle sourcerectangle, float rotation, SpriteEffects effect, string assetname,
            ReferencePoint referencepoint, Color color) : this(id, position, sourcerectangle, rotation, effect, Component.Game.Content.Load<Texture2D>(assetname), referencepoint, color, true) { }

        /// <summary>
        /// Explicitly creates a custom sprite using asset file string as its image and custom reference position providing its horizontal and
        /// vertical origin.</summary>
        /// <param name="position">The starting position of the sprite.</param>
        /// <param name="rotation">The starting rotation of the sprite.</param>
        /// <param name="effect">The sprite effects to depict in the sprite.</param>
        /// <param name="assetname">The asset name of the image.</param>
        /// <param name="refpntloc">The reference point for the sprite, which determines the
        /// sprite's horizontal and vertical origin (see ReferenceOffsets class).</param>
        /// <param name="sourcerectangle">Source rectangle in which the subregion of the image to depict.</param>
        /// <param name="cloneImage">Clone image as its internal image if true.</param>
        public Sprite2D(string id, Vector3 position, Rectangle sourcerectangle, float rotation, SpriteEffects effect, string assetname,
            ReferencePoint referencepoint, Color color, bool cloneImage) : this(id, position, sourcerectangle, rotation, effect, Component.Game.Content.Load<Texture2D>(assetname), referencepoint, color, cloneImage) { }

        /// <summary>
        /// Creates a fully customized sprite using asset file string as its image and custom reference position providing its horizontal and
        /// vertical origin.</summary>
        /// <param name="position">The starting position of the sprite.</param>
        /// <param name="size">The size of the sprite.</param>
        /// <param name="rotation">The starting rotation of the sprite.</param>
        /// <param name="assetname">The asset name of the image.</param>
        /// <param name="refpntloc">The reference point for the sprite, which determines the
        /// sprite's horizontal and vertical origin (see ReferenceOffsets class).</param>
        public Sprite2D(string id, Vector3 position, Point size, float rotation, string assetname, ReferencePoint referencepoint, Color color)
            : this(id, position, size, rotation, SpriteEffects.None, assetname, referencepoint, color) { }

        /// <summary>
        /// Creates a fully customized sprite using asset file string as its image and custom reference position providing its horizontal and
        /// vertical origin.</summary>
        /// <param name="position">The starting position of the sprite.</param>
        /// <param name="size">The size of the sprite.</param>
        /// <param name="rotation">The starting rotation of the sprite.</param>
        /// <param name="effect">The sprite effects to depict in the sprite.</param>
        /// <param name="assetname">The asset name of the image.</param>
        /// <param name="refpntloc">The reference point for the sprite, which determines the
        /// sprite's horizontal and vertical origin (see ReferenceOffsets class).</param>
        public Sprite2D(string id, Vector3 position, Point size, float rotation, SpriteEffects effect, string assetname,
            ReferencePoint referencepoint, Color color) : this(id, position, size, Rectangle.Empty, rotation, effect, assetname, referencepoint, color) { }

        /// <summary>
        /// Creates a fully customized sprite using asset file string as its image and custom reference position providing its horizontal and
        /// vertical origin.</summary>
        /// <param name="position">The starting position of the sprite.</param>
        /// <param name="size">The size of the sprite.</param>
        /// <param name="sourcerectangle">Source rectangle in which the subregion of the image to depict.</param>
        /// <param name="rotation">The starting rotation of the sprite.</param>
        /// <param name="effect">The sprite effects to depict in the sprite.</param>
        /// <param name="assetname">The asset name of the image.</param>
        /// <param name="refpntloc">The reference point for the sprite, which determines the
        /// sprite's horizontal and vertical origin (see ReferenceOffsets class).</param>
        public Sprite2D(string id, Vector3 position, Point size, Rectangle sourcerectangle, float rotation, SpriteEffects effect, string assetname,
            ReferencePoint referencepoint, Color color) : this(id, position, size, sourcerectangle, rotation, effect, Component.Game.Content.Load<Texture2D>(assetname), referencepoint, color) { }

        /// <summary>
        /// Creates a fully customized sprite using existing Texture2D object as its image and custom reference position providing its horizontal and
        /// vertical origin.</summary>
        /// <param name="position">The starting position of the sprite.</param>
        /// <param name="size">The size of the sprite.</param>
        /// <param name="sourcerectangle">Source rectangle in which the subregion of the image to depict.</param>
        /// <param name="rotation">The starting rotation of the sprite.</param>
        /// <param name="effect">The sprite effects to depict in the sprite.</param>
        /// <param name="image">Reference to the Texture2D object to use.</param>
        /// <param name="refpntloc">The reference point for the sprite, which determines the
        /// sprite's horizontal and vertical origin (see ReferenceOffsets class).</param>
        public Sprite2D(string id, Vector3 position, Point size, Rectangle sourcerectangle, float rotation, SpriteEffects effect, Texture2D image,
            ReferencePoint referencepoint, Color color)
            : base(id, position, new Vector3())
        {
            // Depth is kept within 0..1; X and Y are used as given.
            this.position.Z = MathHelper.Clamp(position.Z, 0.0f, 1.0f); // z cannot be out of bounds.
            this.size = size;
            this.image = image;
            // Rectangle.Empty means the whole image, so a 0x0 region at 0,0 cannot be requested.
            // image must not be null, as its size is read here.
            if (sourcerectangle == Rectangle.Empty)
                this.sourcerectangle = new Rectangle(0, 0, this.image.Width, this.image.Height);
            else
                this.sourcerectangle = sourcerectangle;

            this.rotation = rotation;
            this.referencepoint = referencepoint;
            this.color = color;
            this.effect = effect;
            // Origin is computed from sourcerectangle, so that has to be set first.
            CreateOrigin(referencepoint);
            // Position is truncated: an X of 10.7 draws at column 10.
            destinationrectangle = new Rectangle((int)position.X, (int)position.Y, size.X, size.Y);
            // Scale must be known before UpdateMatrix, which multiplies the origin by it.
            scale = Helpers.GetScale(this.sourcerectangle, destinationrectangle);
            UpdateMatrix();
        }

        /// <summary>
        /// Size comes from the whole image, and scale keeps its initial Vector2.One. Unlike the
        /// constructor below, Tag is not carried to the copy.
        /// </summary>
        public Sprite2D(string id, Texture2D image, bool cloneImage) : base(id, Vector3.Zero, Vector3.Zero)
        {
            // Since its not being position specific. This will work
            if (cloneImage) // if should clone image
            {
                // We clone the image to prevent drawn dependencies between clone sprites
                this.image = new Texture2D(Component.Game.GraphicsDevice, image.Width, image.Height);
                // GetData fills one Color per pixel, so the buffer needs exactly Width * Height
                // entries, for example 1024 for a 32x32 image.
                Color[] datacolor = new Color[image.Width * image.Height];
                image.GetData<Color>(datacolor);
                this.image.SetData<Color>(datacolor);
                // Only clears the parameter; the caller's texture is left as it was.
                image = null;
            }
            else
                // Else the image to pass in just as a regular reference.
                this.image = image;

            // Reads this.image because the parameter is null after cloning.
            sourcerectangle = new Rectangle(0, 0, this.image.Width, this.image.Height);
            size = new Point(sourcerectangle.Width, sourcerectangle.Height);
            position.Z = MathHelper.Clamp(position.Z, 0.0f, 1.0f); // z cannot be out of bounds.
            rotation = 0.0f;
            referencepoint = ReferencePoint.Center;
            color = Color.White;
            effect = SpriteEffects.None;
            // Origin follows the reference point of the whole image. Center on a 33x20 image gives
            // (16, 10), because of integer division.
            CreateOrigin(referencepoint);
            destinationrectangle = new Rectangle((int)position.X, (int)position.Y, size.X, size.Y);
            UpdateMatrix();
        }

        /// <summary>
        /// Creates a fully customized sprite using existing Texture2D object as its image and custom reference position providing its horizontal and
        /// vertical origin.</summary>
        /// <param name="position">The starting position of the sprite.</param>
        /// <param name="sourcerectangle">Source rectangle in which the subregion of the image to depict.</param>
        /// <param name="rotation">The starting rotation of the sprite.</param>
        /// <param name="effect">The sprite effects to depict in the sprite.</param>
        /// <param name="image">Reference to the Texture2D object to use.</param>
        /// <param name="refpntloc">The reference point for the sprite, which determines the
        /// sprite's horizontal and vertical origin (see ReferenceOffsets class).</param>
        /// <param name="cloneImage">Clone image as its internal image if true.</param>
        public Sprite2D(string id, Vector3 position, Rectangle sourcerectangle, float rotation, SpriteEffects effect, Texture2D image,
            ReferencePoint referencepoint, Color color, bool cloneImage)
            : base(id, position, new Vector3())
        {
            if (cloneImage) // if should clone image
            {
                // We clone the image to prevent drawn dependencies between clone sprites
                this.image = new Texture2D(Component.Game.GraphicsDevice, image.Width, image.Height);
                Color[] datacolor = new Color[image.Width * image.Height];
                image.GetData<Color>(datacolor);
                this.image.SetData<Color>(datacolor);
                // Tag goes with the copy, so code reading Tag sees the same value on either
                // texture.
                this.image.Tag = image.Tag;
                image = null;
            }
            else
                // Else the image to pass in just as a regular reference.
                this.image = image;

            // Reads this.image, not the parameter, which is null after cloning.
            if (sourcerectangle == Rectangle.Empty)
                this.sourcerectangle = new Rectangle(0, 0, this.image.Width, this.image.Height);
            else
                this.sourcerectangle = sourcerectangle;

            // Display size equals the source region, so scale stays at its initial Vector2.One.
            size = new Point(this.sourcerectangle.Width, this.sourcerectangle.Height);
            this.position.Z = MathHelper.Clamp(position.Z, 0.0f, 1.0f); // z cannot be out of bounds.
            this.rotation = rotation;
            this.referencepoint = referencepoint;
            this.color = color;
            this.effect = effect;
            // Must follow the sourcerectangle assignment, which the origin is measured on.
            CreateOrigin(referencepoint);
            destinationrectangle = new Rectangle((int)position.X, (int)position.Y, size.X, size.Y);
            UpdateMatrix();
        }

        /// <summary>
        /// Same offsets as GetOrigin, but measured on the drawn size rather than the source region.
        /// Halves divide as integers: a width of 33 gives 16. Any value not listed falls back to
        /// Center.
        /// </summary>
        protected Vector2 GetTranslationOrigin(ReferencePoint rp)
        {
            switch (rp)
            {
                case ReferencePoint.TopLeft: return new Vector2(0, 0);
                case ReferencePoint.TopCenter: return new Vector2(destinationrectangle.Width / 2, 0);
                case ReferencePoint.TopRight: return new Vector2(destinationrectangle.Width, 0);
                case ReferencePoint.MiddleLeft: return new Vector2(0, destinationrectangle.Height / 2);
                case ReferencePoint.Center: return new Vector2(destinationrectangle.Width / 2, destinationrectangle.Height / 2);
                case ReferencePoint.MiddleRight: return new Vector2(destinationrectangle.Width, destinationrectangle.Height / 2);
                case ReferencePoint.BottomLeft: return new Vector2(0, destinationrectangle.Height);
                case ReferencePoint.BottomCenter: return new Vector2(destinationrectangle.Width / 2, destinationrectangle.Height);
                case ReferencePoint.BottomRight: return new Vector2(destinationrectangle.Width, destinationrectangle.Height);
                default: return GetTranslationOrigin(ReferencePoint.Center);
            }
        }

        /// <summary>
        /// SpriteBatch.Draw takes the origin in source-texel space. For that reason it is measured
        /// on the source rectangle and does not change when Size changes. Values not listed fall
        /// back to Center.
        /// </summary>
        public static Vector2 GetOrigin(ReferencePoint rp, Rectangle sourcerectangle)
        {
            switch (rp)
            {
                case ReferencePoint.TopLeft: return new Vector2(0, 0);
                case ReferencePoint.TopCenter: return new Vector2(sourcerectangle.Width / 2, 0);
                case ReferencePoint.TopRight: return new Vector2(sourcerectangle.Width, 0);
                case ReferencePoint.MiddleLeft: return new Vector2(0, sourcerectangle.Height / 2);
                case ReferencePoint.Center: return new Vector2(sourcerectangle.Width / 2, sourcerectangle.Height / 2);
                case ReferencePoint.MiddleRight: return new Vector2(sourcerectangle.Width, sourcerectangle.Height / 2);
                case ReferencePoint.BottomLeft: return new Vector2(0, sourcerectangle.Height);
                case ReferencePoint.BottomCenter: return new Vector2(sourcerectangle.Width / 2, sourcerectangle.Height);
                case ReferencePoint.BottomRight: return new Vector2(sourcerectangle.Width, sourcerectangle.Height);
                default: return GetOrigin(ReferencePoint.Center, sourcerectangle);
            }
        }

        protected void CreateOrigin(ReferencePoint rp)
        {
            origin = GetOrigin(rp, sourcerectangle);
        }

        /// <summary>
        /// Ratio of drawn size to source size; starts at one.
        /// </summary>
        protected Vector2 scale = Vector2.One;
        public virtual Vector2 Scale
        {
            get { return scale; }
            set
            {
                scale = value;
                // Size truncates, and its setter recomputes scale from the resulting sizes,
                // replacing the value just stored. Example: a source 10 wide with an X scale of
                // 1.25 gives a Size width of 12.
                Size = new Point((int)(sourcerectangle.Width * value.X), (int)(sourcerectangle.Height * value.Y));
            }
        }

        public void UniformScale(float scale)
        {
            // Applies the same factor on both axes.
            Scale = new Vector2(scale);
        }

        /// <summary>
        /// Static, so every sprite shares one batch. It is read once, when the type is first
        /// initialised.
        /// </summary>
        protected static SpriteBatch spriteBatch = Component.GetService<SpriteBatch>();

        /// <summary>
        /// Sets the local sprite batch object to the one the game uses.
        /// </summary>
        public void SetGame()
        {
            // Replaces the batch for every sprite, not just this one.
            spriteBatch = Component.GetService<SpriteBatch>();
        }

        /// <summary>
        /// Scratch corners used only by UpdateBoundingBox.
        /// </summary>
        private Vector2 topleft = Vector2.Zero, topright = Vector2.Zero, bottomleft = Vector2.Zero, bottomright = Vector2.Zero;

        /// <summary>
        /// Provides transformation to the sprites.</summary>
        private void UpdateMatrix()
        {
            // The order matters: shift by the scaled origin, rotate about Z, then move to
            // position, so the sprite turns around its reference point. Depth plays no part.
            // Example: origin (16,16) with scale 2 shifts by (-32,-32).
            transformmatrix = Matrix.CreateTranslation(new Vector3(-origin * scale, 0.0f)) *
                Matrix.CreateRotationZ(rotation) *
                Matrix.CreateTranslation(position.X, position.Y, 0.0f);
            // Keeps the bounding box in step with every matrix change.
            UpdateBoundingBox();
        }

        /// <summary>
        /// Updates boundingbox using transformmatrix.</summary>
        private void UpdateBoundingBox()
        {
            // Starts at 0,0 because the matrix already adds the position.
            Rectangle rect = new Rectangle(0, 0, destinationrectangle.Width, destinationrectangle.Height);

            topleft.X = rect.Left;
            topleft.Y = rect.Top;
            topright.X = rect.Right;
            topright.Y = rect.Top;
            bottomleft.X = rect.Left;
            bottomleft.Y = rect.Bottom;
            bottomright.X = rect.Right;
            bottomright.Y = rect.Bottom;

            topleft = Vector2.Transform(topleft, transformmatrix);
            topright = Vector2.Transform(topright, transformmatrix);
            bottomleft = Vector2.Transform(bottomleft, transformmatrix);
            bottomright = Vector2.Transform(bottomright, transformmatrix);

            // The box encloses all four turned corners; a 90 degree turn swaps its width and
            // height.
            Vector2 min = Vector2.Min(Vector2.Min(topleft, topright), Vector2.Min(bottomright, bottomleft));
            Vector2 max = Vector2.Max(Vector2.Max(topleft, topright), Vector2.Max(bottomright, bottomleft));

            // The casts truncate toward zero, so -3.7 becomes -3.
            boundingbox = new Rectangle((int)min.X, (int)min.Y, (int)(max.X - min.X), (int)(max.Y - min.Y));
        }

        /// <summary>
        /// Updates the destination rectangle given the position and size of the sprite.</summary>
        protected void UpdateDestinationRectangle()
        {
            // Truncated the same way as in the constructors.
            destinationrectangle.X = (int)position.X;
            destinationrectangle.Y = (int)position.Y;
            destinationrectangle.Width = size.X;
            destinationrectangle.Height = size.Y;
            // The matrix uses the float position, not these truncated values.
            UpdateMatrix();
        }

        /// <summary>
        /// Adds or subtracts given coordinates with the sprite's current position.</summary>
        /// <param name="pointtoadd">The Point object to add to the sprite's current position.</param>
        public void MoveSprite(Vector3 pointtoadd)
        {
            // Goes through Position, so Z is clamped and the rectangles and matrix follow.
            Position = position + pointtoadd;
        }

        /// <summary>
        /// Checks if this sprite collides with a given sourcerectangle.</summary>
        /// <param name="objectrect">The rectangle to compare with.</param>
        /// <returns>True or false depending on whether this sprite
        /// collides with the supplied sourcerectangle.</returns>
        public bool DetectCollision(Rectangle objectrect)
        {
            // Tests the axis-aligned box, so a turned sprite reports hits in the empty corners
            // around it. IntersectPixels gives a per-pixel answer.
            return boundingbox.Intersects(objectrect);
        }

        /// <summary>
        /// Determines if there is overlap of the non-zero pixels between two
        /// sprites.</summary>
        public static bool IntersectPixels(Matrix matrixa, int widtha, int heighta, Color[] dataa,
                                     Matrix matrixb, int widthb, int heightb, Color[] datab)
        {
            // Calculate a matrix which transforms from A's local space into
            // world space and then into B's local space
            Matrix transformAToB = matrixa * Matrix.Invert(matrixb);

            // When a point moves in A's local space, it moves in B's local space with a
            // fixed direction and distance proportional to the movement in A.
            // This algorithm steps through A one pixel at a time along A's X and Y axes
            // Calculate the analogous steps in B:
            Vector2 stepX = Vector2.TransformNormal(Vector2.UnitX, transformAToB);
            Vector2 stepY = Vector2.TransformNormal(Vector2.UnitY, transformAToB);

            // Calculate the top left corner of A in B's local space
            // This variable will be reused to keep track of the start of each row
            Vector2 yPosInB = Vector2.Transform(Vector2.Zero, transformAToB);

            // For each row of pixels in A
            for (int yA = 0; yA < heighta; yA++)
            {
                // Start at the beginning of the row
                Vector2 posInB = yPosInB;

                // For each pixel in this row
                for (int xA = 0; xA < widtha; xA++)
                {
                    // Round to the nearest pixel
                    int xB = (int)Math.Round(posInB.X);
                    // Math.Round rounds halves to even by default: 2.5 gives 2 and 3.5 gives 4.
                    int yB = (int)Math.Round(posInB.Y);

                    // If the pixel lies within the bounds of B
                    if (0 <= xB && xB < widthb &&
                        0 <= yB && yB < heightb)
                    {
                        // Get the colors of the overlapping pixels
                        Color colourA = dataa[xA + yA * widtha];
                        // Both arrays are row-major, one entry per pixel, and must hold at least
                        // width * height entries. Work grows with widtha * heighta; the loops stop
                        // at the first overlap.
                        Color colourB = datab[xB + yB * widthb];

                        // If both pixels are not completely transparent
                        if (colourA.A != 0 && colourB.A != 0)
                        {
                            // then an intersection has been found
                            return true;
                        }
                    }

                    // Move to the next pixel in the row
                    posInB += stepX;
                }

                // Move to the next row
                yPosInB += stepY;
            }

            // No intersection found
            return false;
        }


        #region Properties

        /// <summary>
        /// Sets and gets the display size of the drawn sprite.</summary>
        public Point Size
        {
            get { return size; }
            set 
            {
                size = value;
                // Rebuilds the rectangle and matrix with the old scale. The matrix is built again
                // below, once scale is known.
                UpdateDestinationRectangle();
                // Must run after the rectangle holds the new size.
                scale = Helpers.GetScale(sourcerectangle, destinationrectangle);
                UpdateMatrix();
            }
        }

        /// <summary>
        /// Sets and gets the rotation of the drawn sprite.</summary>
        public float Rotation
        {
            get { return rotation; }
            set 
            {
                rotation = value;
                // Radians, as Matrix.CreateRotationZ takes them.
                UpdateMatrix();
            }
        }
        /// <summary>
        /// Sets and gets the source rectangle of the draw sprite
        /// i.e., the subregion containing the subregion of an image
        /// if filled, otherwise the entire loaded image.</summary>
        public Rectangle SourceRectangle
        {
            get { return sourcerectangle; }
            // Leaves origin, size, scale and the matrix unchanged. Setting ReferencePoint
            // afterwards derives the origin from the new region.
            set { sourcerectangle = value; }
        }

        /// <summary>
        /// Sets and gets the color of the drawn sprite.</summary>
        public Color Color
        {
            get { return color; }
            // Read only when drawing, so nothing else needs updating.
            set { color = value; }
        }

        /// <summary>
        /// Sets and gets the internal Texture2D object to the sprite.
        /// i.e., the display image of the sprite</summary>
        public Texture2D Image
        {
            get { return image; }
            set
            {
                image = value;
                // Resets the region to the whole new image, dropping any sub-region. Size is kept,
                // so a different-sized image is stretched to the old display size. value must not
                // be null.
                sourcerectangle = new Rectangle(0, 0, image.Width, image.Height);
                UpdateDestinationRectangle();
                CreateOrigin(referencepoint);
                // Built again because the call above used the old origin.
                UpdateMatrix();
            }
        }

        /// <summary>
        /// Sets and gets the reference position of the sprite.
        /// In terms of vertical and horizontal origin about the sprite.</summary>
        public ReferencePoint ReferencePoint
        {
            get { return referencepoint; }
            set
            {
                referencepoint = value;
                // Measured on the source rectangle, not on the drawn size.
                CreateOrigin(referencepoint);
                UpdateMatrix();
            }
        }

        /// <summary>
        /// Sets and gets the sprite effects to applied to the drawn image.
        /// </summary>
        public SpriteEffects SpriteEffects { get { return effect; } set { effect = value; } }

        /// <summary>
        /// Represents the depth of the sprite when drawn. The higher this value is the sooner they
        /// get drawn (1.0f is highly recommended for layered systems).</summary>
        public float Depth
        {
            get { return position.Z; }
            set 
            {
                value = MathHelper.Clamp(value, 0.0f, 1.0f);
                // No matrix update is needed, as the matrix ignores Z.
                position.Z = value; 
            }
        }

        public Matrix TransformMatrix { get { return transformmatrix; } }

        /// <summary>
        /// Get the the rectangle of the drawn sprite.</summary>
        public Rectangle Rect { get { return boundingbox; } }

        /// <summary>
        /// Get the destination rectangle i.e., the area in the Texture2D object
        /// to draw the sprite on.</summary>
        public Rectangle DestinationRect { get { return destinationrectangle; } }

        /// <summary>
        /// Sets and gets the origin since the origin is not position specific can be modified.
        /// By default set using reference point.
        /// </summary>
        public Vector2 Origin { get { return origin; } set { if (origin != value) { origin = value; UpdateMatrix(); } } }

        /// <summary>
        /// Sets and gets the starting location.</summary>
        public override Vector3 Position
        {
            get { return position; }
            set
            {
                // the position cannot be out of bounds since depth in 2D is non existent.
                value.Z = MathHelper.Clamp(value.Z, 0.0f, 1.0f);
                position = value;
                UpdateDestinationRectangle(); // after resetting the position, we have to fix where to draw the sprite
            }
        }
        #endregion

        /// <summary>
        /// The layer depth is Depth plus ZOffset, and the sum is not clamped. Draws with the shared
        /// static batch, so it must be called between that batch's Begin and End.
        /// </summary>
        public override void Draw(GameTime gameTime) { spriteBatch.Draw(image, destinationrectangle, sourcerectangle, color, rotation, origin, effect, position.Z + ZOffset); }
        /// <summary>
        /// Same as above, but with a batch the caller supplies and has begun.
        /// </summary>
        public void Draw(SpriteBatch sb, GameTime gameTime) { sb.Draw(image, destinationrectangle, sourcerectangle, color, rotation, origin, effect, position.Z + ZOffset); }

        public Sprite2D Clone()
        {
            // Shallow copy: the texture is shared, while the rectangles, matrix and other value
            // fields are copied.
            return (Sprite2D)this.MemberwiseClone();
        }

        /// <summary>
        /// Sets and gets the sprite if it should be disposed.
        /// Remember use this wisely.</summary>
        public override bool IsDisposable { get { return true; } set { base.IsDisposable = value; } }

        /// <summary>
        /// Releases the Texture2D object.</summary>
        public override void Dispose() { image = null; base.Dispose(); }
        /// <summary>
        /// Added to the depth only when drawing; Depth and the matrix do not include it.
        /// </summary>
        public float ZOffset = 0;
        #region Fields and Enums
        /// <summary>
        /// The Rectangle within which the object is to be drawn.</summary>
        protected Rectangle destinationrectangle;
        /// <summary>
        /// The Rectangle of the texture that is to be drawn.</summary>
        protected Rectangle sourcerectangle;
        /// <summary>
        /// Rotation of the sprite.</summary>
        protected float rotation;
        /// <summary>
        /// The Texture2D object of the texture that is to be drawn.</summary>
        protected Texture2D image;
        /// <summary>
        /// The current color blend of the sprite.</summary>
        protected Color color;
        /// <summary>
        /// The Reference Position value of the sprite, this determines the
        /// horizontal and vertical origin in the sprite.</summary>
        protected ReferencePoint referencepoint;
        /// <summary>
        /// The sprite effects to apply to the sprite when drawn.</summary>
        protected SpriteEffects effect;
        /// <summary>
        /// Size of the sprite.</summary>
        protected Point size;
        /// <summary>
        /// The bounding box for the sprite.
        /// </summary>
        protected Rectangle boundingbox;
        /// <summary>
        /// The matrix applied to the sprite object.
        /// </summary>
        protected Matrix transformmatrix;
        /// <summary>
        /// Origin of the sprite based on reference point.
        /// </summary>
        protected Vector2 origin;
        #endregion
    }
}
