using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NothingEngine.ContentPipeline;
using NothingEngine.Managers;
using NothingEngine.Objects;
using NothingEngine.User_Interface.DataTypes;

namespace NothingEngine.User_Interface
{
    /// <summary>
    /// Pages through the pictures of an image list one at a time. Left and right on the pad (d-pad or left stick)
    /// or on the keyboard turn the page; it stops at the first and at the last picture. The scene showing the
    /// viewer draws <see cref="CurrentImage"/>; the viewer itself draws the page controls when they are enabled.
    /// Registers itself as a game component and as the ImageViewer service; it starts hidden and disabled.
    /// </summary>
    public class ImageViewer : DrawableGameBaseComponent
    {
        #region Enums
        /// <summary>
        /// The area the page controls are placed in.
        /// </summary>
        public enum GlobalReference
        {
            /// <summary>
            /// The title safe area, the part of the screen the game lays its interface in (the viewport when there is none).
            /// </summary>
            GameSpace,
            /// <summary>
            /// The whole viewport.
            /// </summary>
            Viewport
        }
        #endregion

        #region Fields
        private const string ControlsFont = "Arial";
        private const string PreviousSign = "<";
        private const string NextSign = ">";

        private Buttons[] previousButtons = new Buttons[] { Buttons.DPadLeft, Buttons.LeftThumbstickLeft };
        private Buttons[] nextButtons = new Buttons[] { Buttons.DPadRight, Buttons.LeftThumbstickRight };

        private NothingContentManager content;
        private ImageViewerData imageData;
        private int currentImageIndex;
        private Sprite2D currentImage;

        private bool displayControls;
        private int controlsOffset;
        private GlobalReference controlsReference;
        private ReferencePoint controlsReferencePoint;
        private Vector2 shadowOffset = new Vector2(2, 2);
        #endregion

        #region Constructors
        /// <summary>
        /// Creates the viewer, adds it to the game's components and registers it as the ImageViewer service.
        /// </summary>
        /// <param name="id">Name of the viewer</param>
        public ImageViewer(string id)
            : base(id)
        {
            // The viewer has its own content manager, so Unload here releases only the viewer's
            // pictures and leaves textures loaded through Game.Content alone.
            content = new NothingContentManager(Component.Game.Services, Component.Game.Content.RootDirectory);
            Enabled = false;
            Visible = false;
            //Above the scenes (drawn at 0), below the scene fades.
            DrawOrder = 1;

            // As a game component it gets Update and Draw from the game once enabled and visible.
            // As a service, scenes can find it without holding a reference.
            Component.Game.Components.Add(this);
            Component.AddService<ImageViewer>(this);
        }
        #endregion

        #region Properties
        /// <summary>
        /// The list of pictures to page through. Setting it starts at the first picture.
        /// </summary>
        public ImageViewerData ImageData
        {
            get { return imageData; }
            set
            {
                imageData = value;
                // A new list always starts at its first picture, even if it is empty; CurrentImage
                // and Draw check ImageCount before using the index.
                currentImageIndex = 0;
                // Clearing the cached sprite makes CurrentImage load from the new list on its next
                // read.
                currentImage = null;
            }
        }

        /// <summary>
        /// The number of the picture shown, from 0; kept within the list.
        /// </summary>
        public int CurrentImageIndex
        {
            get { return currentImageIndex; }
            set
            {
                // Keeps the index within the list. With 7 pictures, -1 becomes 0 and 7 becomes 6.
                // With an empty list, Min gives -1 and Max lifts it back to 0.
                int index = Math.Max(0, Math.Min(value, ImageCount - 1));
                // The sprite is dropped only when the index really moves, so pressing past either
                // end does not reload the picture.
                if (index != currentImageIndex)
                {
                    currentImageIndex = index;
                    currentImage = null;
                }
            }
        }

        /// <summary>
        /// The picture shown, centred in the viewport (scaled down if it is larger); null when the list is empty.
        /// </summary>
        public Sprite2D CurrentImage
        {
            get
            {
                // Pictures load lazily, on the first read after the index or the list changes.
                if (currentImage == null && ImageCount > 0)
                {
                    // ContentManager caches assets by name, so going back to an earlier picture
                    // reuses its texture until UnloadContent.
                    currentImage = LoadImage(imageData.ContentFiles[currentImageIndex].Location);
                }
                return currentImage;
            }
        }

        /// <summary>
        /// True once the page controls have been enabled.
        /// </summary>
        public bool DisplayControls
        {
            get { return displayControls; }
        }

        private int ImageCount
        {
            get { return imageData == null ? 0 : imageData.ContentFiles.Count; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Shows the page controls ("&lt; 2 / 7 &gt;") at a reference point of the viewport or of the game space.
        /// </summary>
        /// <param name="offset">Distance in pixels the controls are kept in from the edges at the reference point</param>
        /// <param name="reference">The area the reference point belongs to</param>
        /// <param name="referencePoint">Where in that area the controls go</param>
        public void EnableControlDisplay(int offset, GlobalReference reference, ReferencePoint referencePoint)
        {
            controlsOffset = offset;
            controlsReference = reference;
            controlsReferencePoint = referencePoint;
            displayControls = true;
        }

        /// <summary>
        /// Releases the loaded pictures and hides and disables the viewer, so that it is not left showing its
        /// controls over the next scene. The current picture is loaded again when it is next asked for.
        /// </summary>
        public new void UnloadContent()
        {
            Enabled = false;
            Visible = false;
            currentImage = null;
            content.Unload();
        }

        private Sprite2D LoadImage(string location)
        {
            Sprite2D image = new Sprite2D(Id + "Image", content.Load<Texture2D>(location));
            Viewport viewport = Game.GraphicsDevice.Viewport;
            // Shrinks to fit but never enlarges. A 1920x1080 picture in a 1280x720 viewport gets
            // min(0.667, 0.667), so it becomes 1280x720; a 640x480 picture keeps scale 1.
            float scale = Math.Min(1f, Math.Min((float)viewport.Width / image.Size.X, (float)viewport.Height / image.Size.Y));
            image.Size = new Point((int)(image.Size.X * scale), (int)(image.Size.Y * scale));
            image.Position = new Vector3(viewport.X + viewport.Width / 2, viewport.Y + viewport.Height / 2, 0);
            return image;
        }

        private Rectangle GetControlsArea()
        {
            // Without a TitleSafeArea service, GameSpace falls back to the viewport.
            if (controlsReference == GlobalReference.GameSpace && Component.GetService<TitleSafeArea>() != null)
            {
                return Component.GetService<TitleSafeArea>().SafeArea;
            }
            return Game.GraphicsDevice.Viewport.Bounds;
        }

        /// <summary>
        /// The point of the area at the reference point, moved in from its edges by the offset.
        /// </summary>
        private Vector2 GetControlsAnchor(Rectangle area)
        {
            Vector2 anchor = new Vector2(area.X, area.Y) + Sprite2D.GetOrigin(controlsReferencePoint, area);
            // Each axis moves towards the area's centre, or not at all when the point lies on the
            // centre line. In a 1280x720 area at 0,0 with offset 20, an anchor at (1280, 720)
            // becomes (1260, 700), and one at (640, 0) becomes (640, 20).
            Vector2 inwards = new Vector2(Math.Sign(area.Center.X - anchor.X), Math.Sign(area.Center.Y - anchor.Y));
            return anchor + inwards * controlsOffset;
        }
        #endregion

        #region GameComponent Overrides
        public override void Update(GameTime gameTime)
        {
            InputHelper inputHelper = Component.GetService<InputHelper>();

            // Only one step per update, and "previous" wins when both directions are held.
            if (inputHelper.CheckMultipleButtonStates(previousButtons, ButtonState.Pressed) ||
                inputHelper.CheckKeyboardState(Keys.Left, KeyState.Down))
            {
                CurrentImageIndex = currentImageIndex - 1;
            }
            else if (inputHelper.CheckMultipleButtonStates(nextButtons, ButtonState.Pressed) ||
                inputHelper.CheckKeyboardState(Keys.Right, KeyState.Down))
            {
                CurrentImageIndex = currentImageIndex + 1;
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            FontManager fontManager = Component.GetService<FontManager>();
            // Nothing to draw when the controls are off, the list is empty or no font manager is
            // registered.
            if (!displayControls || ImageCount == 0 || fontManager == null)
            {
                return;
            }

            SpriteFont font = fontManager[ControlsFont];
            // At the ends the arrow is replaced by a space. The third of seven pictures reads "<
            // 3 / 7  >", the first "   1 / 7  >".
            string controls = (currentImageIndex > 0 ? PreviousSign : " ") + "  " + (currentImageIndex + 1) + " / " + ImageCount +
                "  " + (currentImageIndex < ImageCount - 1 ? NextSign : " ");
            Vector2 size = font.MeasureString(controls);
            // The same reference point of the text is taken off the anchor, so a bottom-right
            // placement puts the text's bottom-right corner on the anchor.
            Vector2 origin = Sprite2D.GetOrigin(controlsReferencePoint, new Rectangle(0, 0, (int)size.X, (int)size.Y));
            Vector2 position = GetControlsAnchor(GetControlsArea()) - origin;

            SpriteBatch spriteBatch = Component.GetService<SpriteBatch>();
            // Draw has its own Begin and End because it runs as a component, separate from the
            // scene's drawing.
            spriteBatch.Begin();
            // The black copy goes first, 2 pixels down and right, so the white text lies over it
            // as a shadow.
            spriteBatch.DrawString(font, controls, position + shadowOffset, Color.Black);
            spriteBatch.DrawString(font, controls, position, Color.White);
            spriteBatch.End();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Pictures are released before their content manager is disposed.
                UnloadContent();
                content.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
