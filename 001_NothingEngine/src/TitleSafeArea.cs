using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NothingEngine
{
    /// <summary>
    /// The part of the screen that every television shows: the viewport less a border.
    /// </summary>
    public class TitleSafeArea
    {
        #region Fields
        private Rectangle safeArea;
        #endregion Fields

        #region Constructors
        /// <param name="viewport">The full viewport.</param>
        /// <param name="percent">The share of the width and of the height left out, half on each side.</param>
        public TitleSafeArea(Viewport viewport, float percent)
        {
            // Borders are truncated to whole pixels. Example: 1280x720 at the origin with percent
            // 0.1 gives borders 64 and 36 and the rectangle (64, 36, 1152, 648).
            int borderX = (int)(viewport.Width * percent / 2);
            int borderY = (int)(viewport.Height * percent / 2);
            safeArea = new Rectangle(viewport.X + borderX, viewport.Y + borderY,
                viewport.Width - 2 * borderX, viewport.Height - 2 * borderY);
            // Registers itself as the TitleSafeArea service.
            Component.AddService<TitleSafeArea>(this);
        }
        #endregion Constructors

        #region Properties
        public Rectangle SafeArea
        {
            get { return safeArea; }
        }
        #endregion Properties
    }

    /// <summary>
    /// The largest 16:9 viewport centred in the given one.
    /// </summary>
    public class WidescreenViewport
    {
        #region Fields
        private Viewport viewport;
        #endregion Fields

        #region Constructors
        public WidescreenViewport(Viewport fullViewport)
        {
            // Viewport is a struct, so this is a copy that keeps the full viewport's depth range;
            // only the rectangle changes below.
            viewport = fullViewport;
            // Integer math. Example: 1366x768 gives height 768 and width 1365, with offset X 0.
            // 2560x1080 gives height 1080 and width 1920, with offset X 320.
            int height = System.Math.Min(fullViewport.Height, fullViewport.Width * 9 / 16);
            int width = height * 16 / 9;
            viewport.X = fullViewport.X + (fullViewport.Width - width) / 2;
            viewport.Y = fullViewport.Y + (fullViewport.Height - height) / 2;
            viewport.Width = width;
            viewport.Height = height;
        }
        #endregion Constructors

        #region Properties
        public Viewport Viewport
        {
            get { return viewport; }
        }
        #endregion Properties
    }

    /// <summary>
    /// The whole of the back buffer's viewport.
    /// </summary>
    public class FullscreenViewport
    {
        #region Fields
        private Viewport viewport;
        #endregion Fields

        #region Constructors
        public FullscreenViewport(Viewport fullViewport)
        {
            viewport = fullViewport;
        }
        #endregion Constructors

        #region Properties
        public Viewport Viewport
        {
            get { return viewport; }
        }
        #endregion Properties
    }
}
