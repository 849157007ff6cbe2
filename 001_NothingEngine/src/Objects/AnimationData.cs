using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace NothingEngine.Objects
{
    /// <summary>
    /// Container Class for holding a set of ordinary Rectangles that need to play as an animation
    /// </summary>
    public class AnimationData
    {
        /// <summary>
        /// Holds the Array of all Cells that need to play
        /// </summary>
        public Rectangle[] cells;
        public ReferencePoint referencePoint;
        public Vector2? origin;
        /// <summary>
        /// how fast the animation plays in frames per second
        /// </summary>
        public int fps;
        /// <summary>
        /// how long a single frame should be displayed (will be calculated in the constructor)
        /// </summary>
        public double millisecondsPerFrame;
        public string name;

        /// <summary>
        /// Leaves cells null; they must be assigned before the animation is played.
        /// </summary>
        public AnimationData(int fps, ReferencePoint referencePoint, Vector2? origin)
        {
            this.fps = fps;
            this.referencePoint = referencePoint;
            // Example: fps 20 gives 50 ms per frame. fps 0 gives positive infinity rather than an
            // exception, since the division is done in double.
            millisecondsPerFrame = 1000.0 / fps;
            this.origin = origin;
        }

        public AnimationData(Rectangle[] cells, int fps, ReferencePoint referencePoint, Vector2? origin)
        {
            this.cells = cells;
            this.fps = fps;
            this.referencePoint = referencePoint;
            millisecondsPerFrame = (1000.0 / fps);
            this.origin = origin;
        }


        public AnimationData(Point startingpoint, Point cellsize, Point imagesize, int numofcells, int fps, ReferencePoint referencePoint, Vector2? origin)
        {
            this.fps = fps;
            this.referencePoint = referencePoint;
            millisecondsPerFrame = 1000.0 / fps;
            createcells(startingpoint, cellsize, imagesize, numofcells);
            this.origin = origin;
        }

        /// <summary>
        /// Lays cells left to right from startingpoint, wrapping to the next row when x reaches the
        /// image width. Example: start (0,0), cell 32x32, image width 96, 4 cells gives (0,0),
        /// (32,0), (64,0), (0,32).
        /// </summary>
        private void createcells(Point startingpoint, Point cellsize, Point imagesize, int numofcells)
        {
            cells = new Rectangle[numofcells];

            int row = startingpoint.Y;
            int cellposX = startingpoint.X;

            for (int i = 0; i < numofcells; i++)
            {
                cells[i] = new Rectangle(cellposX, row, cellsize.X, cellsize.Y);

                cellposX += cellsize.X;
                if (cellposX >= imagesize.X)
                {
                    // Wrapped rows start at x 0, not at startingpoint.X.
                    cellposX = 0;
                    row += cellsize.Y;
                }
            }
        }


        public AnimationData Clone()
        {
            // Shallow copy: the cells array is shared, so changing a cell through one copy changes
            // it in the other.
            return (AnimationData)MemberwiseClone();
        }
    }

}
