using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NothingEngine;
using NothingEngine.Pathing;
using NothingEngine.Pathing.AStar;
using Tower_Defense.DataTypes;

namespace Tower_Defense.Objects
{
    /// <summary>
    /// The placement grid of a battle, laid over the map picture in screen pixels. It is built from a GridData:
    /// its points are the corners of the cells, a lattice of (GridWidth + 1) x (GridHeight + 1) points stored row by
    /// row from the top (farthest) row down and left to right within a row, each relative to the data's position;
    /// a row ends where the next point lies left of the one before. A point's Z is its depth (0 nearest, 1 farthest),
    /// used as the layer depth and the scale of what stands there. The cell mask holds one flag a cell, row by row;
    /// true marks a cell nothing may be placed on or walk through. The indicies are not needed: the cells come from the
    /// lattice itself.
    /// </summary>
    public class Grid : GameBase
    {
        #region Fields
        /// <summary>
        /// The corners and centre of every cell, in screen pixels, indexed [x, y].
        /// </summary>
        public PositionedPoint[,] positionedPoints;

        /// <summary>
        /// The box around the corners of every cell, in screen pixels, indexed [x, y].
        /// </summary>
        public BoundingBox[,] boundingBoxes;

        private int gridWidth;
        private int gridHeight;
        private bool[] cellMask;
        private Point selectedCellCoords;

        private SpriteBatch spriteBatch;
        private Texture2D blankTexture;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Builds the cells of the grid from its data.
        /// </summary>
        public Grid(string id, GridData data)
            : base(id, data.position, Vector3.Zero)
        {
            Vector3[] points = data.points;
            int rowLength = points.Length;
            for (int i = 1; i < points.Length; i++)
            {
                if (points[i].X < points[i - 1].X)
                {
                    rowLength = i;
                    break;
                }
            }
            // Tested before the modulo, so an empty point list never divides by a zero row length.
            // With 12 points in rows of 4, the grid is 3 cells across and 2 down.
            if (points.Length > 0 && points.Length % rowLength != 0)
            {
                throw new ArgumentException("Grid " + id + ": " + points.Length + " points do not make rows of " + rowLength);
            }
            // A single row or column of points makes no cell, so width and height stay 0 and the
            // grid has no cells.
            if (rowLength > 1 && points.Length / rowLength > 1)
            {
                gridWidth = rowLength - 1;
                gridHeight = points.Length / rowLength - 1;
            }
            // An empty mask is allowed and leaves every cell open.
            if (data.cellMask.Length != 0 && data.cellMask.Length != gridWidth * gridHeight)
            {
                throw new ArgumentException("Grid " + id + ": the mask holds " + data.cellMask.Length + " cells, the points make " + gridWidth + " x " + gridHeight);
            }
            cellMask = data.cellMask;

            positionedPoints = new PositionedPoint[gridWidth, gridHeight];
            boundingBoxes = new BoundingBox[gridWidth, gridHeight];
            for (int y = 0; y < gridHeight; y++)
            {
                for (int x = 0; x < gridWidth; x++)
                {
                    PositionedPoint cell = new PositionedPoint();
                    // With rows of 4 points, cell 1, 1 takes points 5, 6, 9 and 10.
                    cell.TopLeft = position + points[y * rowLength + x];
                    cell.TopRight = position + points[y * rowLength + x + 1];
                    cell.BottomLeft = position + points[(y + 1) * rowLength + x];
                    cell.BottomRight = position + points[(y + 1) * rowLength + x + 1];
                    // The centre is the mean of the four corners, not the crossing of the
                    // diagonals.
                    cell.Center = (cell.TopLeft + cell.TopRight + cell.BottomLeft + cell.BottomRight) / 4f;
                    positionedPoints[x, y] = cell;
                    boundingBoxes[x, y] = BoundingBox.CreateFromPoints(new Vector3[] { cell.TopLeft, cell.TopRight, cell.BottomLeft, cell.BottomRight });
                }
            }
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// The number of cells across.
        /// </summary>
        public int GridWidth
        {
            get { return gridWidth; }
        }

        /// <summary>
        /// The number of cells down.
        /// </summary>
        public int GridHeight
        {
            get { return gridHeight; }
        }

        /// <summary>
        /// The cell last chosen with SelectCell.
        /// </summary>
        public Point SelectedCellCoords
        {
            get { return selectedCellCoords; }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Gets what drawing the masks needs: the SpriteBatch service and a blank texture.
        /// </summary>
        public void Initialize()
        {
            spriteBatch = Component.GetService<SpriteBatch>();
            // The texture is made only once, so calling Initialize again does not create another.
            if (blankTexture == null)
            {
                blankTexture = new Texture2D(Component.Game.GraphicsDevice, 1, 1);
                blankTexture.SetData(new Color[] { Color.White });
            }
        }

        /// <summary>
        /// Chooses a cell; a cell off the grid is moved to the nearest cell on it.
        /// </summary>
        public void SelectCell(Point cell)
        {
            selectedCellCoords.X = (int)MathHelper.Clamp(cell.X, 0, gridWidth - 1);
            selectedCellCoords.Y = (int)MathHelper.Clamp(cell.Y, 0, gridHeight - 1);
        }

        /// <summary>
        /// Whether the cell is masked (nothing may be placed on it); cells off the grid count as masked.
        /// </summary>
        public bool CheckMask(int x, int y)
        {
            // Off-grid cells count as masked, so pathing treats the grid's edge as a wall.
            if (x < 0 || y < 0 || x >= gridWidth || y >= gridHeight)
            {
                return true;
            }
            // The mask is read row by row: cell x, y is at y * gridWidth + x.
            return cellMask.Length != 0 && cellMask[y * gridWidth + x];
        }

        /// <summary>
        /// Gets a point of a cell: a corner, the middle of an edge or the centre.
        /// </summary>
        public void GetPoint(Point cell, ReferencePoint referencePoint, out Vector3 point)
        {
            point = Vector3.Zero;
            GetPoint(cell.X, cell.Y, referencePoint, ref point);
        }

        /// <summary>
        /// Gets a point of the cell x, y: a corner, the middle of an edge or the centre.
        /// </summary>
        public void GetPoint(int x, int y, ReferencePoint referencePoint, ref Vector3 point)
        {
            // A cell off the grid throws IndexOutOfRangeException, so callers must pass a cell on
            // the grid.
            PositionedPoint cell = positionedPoints[x, y];
            switch (referencePoint)
            {
                case ReferencePoint.TopLeft:
                    point = cell.TopLeft;
                    break;
                case ReferencePoint.TopCenter:
                    point = (cell.TopLeft + cell.TopRight) / 2f;
                    break;
                case ReferencePoint.TopRight:
                    point = cell.TopRight;
                    break;
                case ReferencePoint.MiddleLeft:
                    point = (cell.TopLeft + cell.BottomLeft) / 2f;
                    break;
                case ReferencePoint.MiddleRight:
                    point = (cell.TopRight + cell.BottomRight) / 2f;
                    break;
                case ReferencePoint.BottomLeft:
                    point = cell.BottomLeft;
                    break;
                case ReferencePoint.BottomCenter:
                    point = (cell.BottomLeft + cell.BottomRight) / 2f;
                    break;
                case ReferencePoint.BottomRight:
                    point = cell.BottomRight;
                    break;
                default:
                    // Any other reference point falls back to the centre.
                    point = cell.Center;
                    break;
            }
        }

        /// <summary>
        /// Gets the cell a screen position lies in (its depth is ignored), or -1, -1 when it lies off the grid.
        /// </summary>
        public void GetCell(Vector3 position, ref Point cell)
        {
            for (int y = 0; y < gridHeight; y++)
            {
                for (int x = 0; x < gridWidth; x++)
                {
                    BoundingBox box = boundingBoxes[x, y];
                    if (position.X >= box.Min.X && position.X <= box.Max.X && position.Y >= box.Min.Y && position.Y <= box.Max.Y)
                    {
                        PositionedPoint p = positionedPoints[x, y];
                        // The quad is split along the TopLeft to BottomRight diagonal into two
                        // triangles; the box test before it only rejects cheaply. Edges count as
                        // inside, so a point on a shared edge goes to the first cell scanned, top
                        // row first, then leftmost.
                        if (InTriangle(position, p.TopLeft, p.TopRight, p.BottomRight) || InTriangle(position, p.TopLeft, p.BottomRight, p.BottomLeft))
                        {
                            cell.X = x;
                            cell.Y = y;
                            return;
                        }
                    }
                }
            }
            cell.X = -1;
            cell.Y = -1;
        }

        /// <summary>
        /// Fills cells with the cells inside a box given in cell coordinates (X and Y are the cell's column and row).
        /// </summary>
        public void GetRadius(BoundingBox box, ref List<PositionedPoint> cells)
        {
            if (cells == null)
            {
                cells = new List<PositionedPoint>();
            }
            cells.Clear();
            // Ceiling and Floor keep only whole cell indices inside the box: Min.X 1.2 and Max.X
            // 3.8 give columns 2 and 3. A box off the grid leaves min above max and the list
            // empty.
            int minX = Math.Max(0, (int)Math.Ceiling(box.Min.X));
            int maxX = Math.Min(gridWidth - 1, (int)Math.Floor(box.Max.X));
            int minY = Math.Max(0, (int)Math.Ceiling(box.Min.Y));
            int maxY = Math.Min(gridHeight - 1, (int)Math.Floor(box.Max.Y));
            for (int y = minY; y <= maxY; y++)
            {
                for (int x = minX; x <= maxX; x++)
                {
                    cells.Add(positionedPoints[x, y]);
                }
            }
        }

        /// <summary>
        /// Gets the cells a path crosses, in the order it crosses them.
        /// </summary>
        public List<Point> GetPathCells(Path path)
        {
            List<Point> cells = new List<Point>();
            Point cell = new Point();
            for (int i = 0; i < path.TotalWaypoints; i++)
            {
                // On the first leg start and end are both the first waypoint, so the cell it lies
                // on is still taken.
                Vector3 start = path[Math.Max(0, i - 1)];
                Vector3 end = path[i];
                // look once a pixel along each leg
                int steps = Math.Max(1, (int)Math.Ceiling(Vector2.Distance(new Vector2(start.X, start.Y), new Vector2(end.X, end.Y))));
                for (int step = 0; step <= steps; step++)
                {
                    GetCell(Vector3.Lerp(start, end, (float)step / steps), ref cell);
                    // Samples off the grid are skipped; a cell met again later keeps its first
                    // place in the list.
                    if (cell.X != -1 && !cells.Contains(cell))
                    {
                        cells.Add(cell);
                    }
                }
            }
            return cells;
        }

        /// <summary>
        /// Finds the shortest way from one cell to another through cells that are not masked, moving to any of the
        /// eight neighbours (diagonally only between two open cells). The path runs through the centres of the cells,
        /// both ends included; null when there is no way.
        /// </summary>
        public Path GetAStarPath(Point from, Point to)
        {
            if (from.X < 0 || from.Y < 0 || from.X >= gridWidth || from.Y >= gridHeight ||
                to.X < 0 || to.Y < 0 || to.X >= gridWidth || to.Y >= gridHeight)
            {
                return null;
            }

            NodeState[,] states = new NodeState[gridWidth, gridHeight];
            float[,] costs = new float[gridWidth, gridHeight];
            Point[,] parents = new Point[gridWidth, gridHeight];
            PriorityQueue<Point, float> open = new PriorityQueue<Point, float>();

            states[from.X, from.Y] = NodeState.Opened;
            open.Enqueue(from, Distance(from, to));
            while (open.Count > 0)
            {
                Point node = open.Dequeue();
                // A cell can sit in the queue several times once a cheaper way to it is found.
                // Only its first, cheapest dequeue counts, and later copies are dropped here.
                if (states[node.X, node.Y] == NodeState.Closed)
                {
                    continue;
                }
                states[node.X, node.Y] = NodeState.Closed;
                if (node == to)
                {
                    List<Vector3> points = new List<Vector3>();
                    // Walks the parents back from the target and inserts at the front, so the
                    // points run from start to end. When from equals to, the loop is skipped and
                    // the path holds the one centre.
                    for (Point p = to; p != from; p = parents[p.X, p.Y])
                    {
                        points.Insert(0, positionedPoints[p.X, p.Y].Center);
                    }
                    points.Insert(0, positionedPoints[from.X, from.Y].Center);
                    return new Path(id + "AStarPath", points);
                }

                for (int dy = -1; dy <= 1; dy++)
                {
                    for (int dx = -1; dx <= 1; dx++)
                    {
                        Point next = new Point(node.X + dx, node.Y + dy);
                        // The mask test must come before the states lookup. A neighbour off the
                        // grid counts as masked and is never the target, so it is skipped before
                        // states is indexed out of range. The target is let in even when masked,
                        // so a path can end on a blocked cell.
                        if ((dx == 0 && dy == 0) || (next != to && CheckMask(next.X, next.Y)) || states[next.X, next.Y] == NodeState.Closed)
                        {
                            continue;
                        }
                        // A diagonal step needs both orthogonal neighbours open, so the path never
                        // cuts the corner of a masked cell or of the grid's edge.
                        if (dx != 0 && dy != 0 && (CheckMask(node.X + dx, node.Y) || CheckMask(node.X, node.Y + dy)))
                        {
                            continue;
                        }
                        float cost = costs[node.X, node.Y] + (dx != 0 && dy != 0 ? 1.41421356f : 1f);
                        // costs holds 0 for a cell never reached, so an undetermined cell is taken
                        // without comparing costs.
                        if (states[next.X, next.Y] == NodeState.Undetermined || cost < costs[next.X, next.Y])
                        {
                            states[next.X, next.Y] = NodeState.Opened;
                            costs[next.X, next.Y] = cost;
                            parents[next.X, next.Y] = node;
                            open.Enqueue(next, cost + Distance(next, to));
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Whether two segments cross on the screen (their depth is ignored); touching counts.
        /// </summary>
        public bool Intersects(Vector3 startA, Vector3 endA, Vector3 startB, Vector3 endB)
        {
            float d1 = Cross(startB, endB, startA);
            float d2 = Cross(startB, endB, endA);
            float d3 = Cross(startA, endA, startB);
            float d4 = Cross(startA, endA, endB);
            // Each segment's ends lie strictly on opposite sides of the other: a proper crossing.
            if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0)))
            {
                return true;
            }
            // A zero cross product means the point is in line with the other segment, so the box
            // test in OnSegment is enough to say it lies on it.
            return (d1 == 0 && OnSegment(startB, endB, startA)) || (d2 == 0 && OnSegment(startB, endB, endA)) ||
                   (d3 == 0 && OnSegment(startA, endA, startB)) || (d4 == 0 && OnSegment(startA, endA, endB));
        }
        #endregion Methods

        #region Drawing
        /// <summary>
        /// Shades a cell with a colour at an opacity (0 to 1), just behind what stands on it. Call it between the
        /// SpriteBatch's Begin and End.
        /// </summary>
        public void DrawMask(Point cell, Color color, float opacity)
        {
            if (cell.X >= 0 && cell.Y >= 0 && cell.X < gridWidth && cell.Y < gridHeight)
            {
                DrawMask(positionedPoints[cell.X, cell.Y], color, opacity);
            }
        }

        /// <summary>
        /// Shades a cell with a colour at an opacity (0 to 1), just behind what stands on it. Call it between the
        /// SpriteBatch's Begin and End.
        /// </summary>
        public void DrawMask(PositionedPoint cell, Color color, float opacity)
        {
            // Drawing before Initialize gets the service and the texture here.
            if (spriteBatch == null || blankTexture == null)
            {
                Initialize();
            }
            // Opacity 0.5 gives alpha 127, as the cast to byte drops the fraction.
            Color shade = new Color(color.R, color.G, color.B, (byte)(MathHelper.Clamp(opacity, 0f, 1f) * 255));
            // The farthest corner's depth is used, clamped to the 0 to 1 layer depth SpriteBatch
            // takes.
            float depth = MathHelper.Clamp(Math.Max(Math.Max(cell.TopLeft.Z, cell.TopRight.Z), Math.Max(cell.BottomLeft.Z, cell.BottomRight.Z)), 0f, 1f);
            Vector3[] corners = new Vector3[] { cell.TopLeft, cell.TopRight, cell.BottomRight, cell.BottomLeft };

            // the quad is filled a pixel row at a time; rows of the same span are drawn as one rectangle
            int top = (int)Math.Floor(Math.Min(Math.Min(cell.TopLeft.Y, cell.TopRight.Y), Math.Min(cell.BottomLeft.Y, cell.BottomRight.Y)));
            int bottom = (int)Math.Ceiling(Math.Max(Math.Max(cell.TopLeft.Y, cell.TopRight.Y), Math.Max(cell.BottomLeft.Y, cell.BottomRight.Y)));
            Rectangle run = Rectangle.Empty;
            for (int row = top; row < bottom; row++)
            {
                float y = row + 0.5f;
                float left = float.MaxValue;
                float right = float.MinValue;
                for (int i = 0; i < 4; i++)
                {
                    Vector3 a = corners[i];
                    Vector3 b = corners[(i + 1) % 4];
                    // An edge is used only where the row's centre lies in its half-open Y span. A
                    // shared corner is thus counted once per edge pair, and flat edges, whose
                    // divisor would be zero, are never used.
                    if ((a.Y <= y && b.Y > y) || (b.Y <= y && a.Y > y))
                    {
                        float x = a.X + (y - a.Y) * (b.X - a.X) / (b.Y - a.Y);
                        // Only the leftmost and rightmost crossings are kept, which spans the
                        // whole row of a convex quad.
                        left = Math.Min(left, x);
                        right = Math.Max(right, x);
                    }
                }
                int x0 = (int)Math.Round(left);
                int x1 = (int)Math.Round(right);
                // No crossing leaves left above right; a span that rounds to no pixel is skipped
                // too.
                if (left > right || x1 <= x0)
                {
                    continue;
                }
                // A row that continues the run with the same span only grows it: a square from 10,
                // 10 to 20, 20 is drawn as one 10 x 10 rectangle.
                if (run.Height > 0 && run.X == x0 && run.Width == x1 - x0 && run.Bottom == row)
                {
                    run.Height++;
                }
                else
                {
                    if (run.Height > 0)
                    {
                        spriteBatch.Draw(blankTexture, run, null, shade, 0f, Vector2.Zero, SpriteEffects.None, depth);
                    }
                    run = new Rectangle(x0, row, x1 - x0, 1);
                }
            }
            if (run.Height > 0)
            {
                spriteBatch.Draw(blankTexture, run, null, shade, 0f, Vector2.Zero, SpriteEffects.None, depth);
            }
        }
        #endregion Drawing

        #region Helpers
        private static float Distance(Point a, Point b)
        {
            int dx = Math.Abs(a.X - b.X);
            int dy = Math.Abs(a.Y - b.Y);
            // Octile distance: with dx 3 and dy 1 it gives 3 + 0.414 = 3.414, the cost of two
            // straight steps and one diagonal. It never overestimates the step costs used below,
            // so the first time the target is dequeued its cost is the least.
            return Math.Max(dx, dy) + 0.41421356f * Math.Min(dx, dy);
        }

        private static float Cross(Vector3 a, Vector3 b, Vector3 p)
        {
            // The Z of the 2D cross product: positive on one side of a to b, negative on the
            // other, zero in line.
            return (b.X - a.X) * (p.Y - a.Y) - (b.Y - a.Y) * (p.X - a.X);
        }

        private static bool OnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            return p.X >= Math.Min(a.X, b.X) && p.X <= Math.Max(a.X, b.X) && p.Y >= Math.Min(a.Y, b.Y) && p.Y <= Math.Max(a.Y, b.Y);
        }

        private static bool InTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            float d1 = Cross(a, b, p);
            float d2 = Cross(b, c, p);
            float d3 = Cross(c, a, p);
            // Signs of both kinds mean the point is outside. A point on an edge gives a zero and
            // still counts as inside, whatever the winding of a, b, c.
            bool negative = d1 < 0 || d2 < 0 || d3 < 0;
            bool positive = d1 > 0 || d2 > 0 || d3 > 0;
            return !(negative && positive);
        }
        #endregion Helpers

        #region Disposable
        /// <summary>
        /// Frees the blank texture and the cells.
        /// </summary>
        public override void Dispose()
        {
            if (blankTexture != null)
            {
                blankTexture.Dispose();
                blankTexture = null;
            }
            // The SpriteBatch comes from the services and is only dropped, not disposed; only the
            // texture made here is freed.
            spriteBatch = null;
            positionedPoints = null;
            boundingBoxes = null;
            cellMask = null;
            base.Dispose();
        }
        #endregion Disposable
    }
}
