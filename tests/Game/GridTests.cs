/*
 * Builds perspective grids from generated point lattices and checks the Grid made from them. The
 * checks cover cell corners and boxes taken from the lattice plus the grid's position,
 * point-to-cell lookup, the cell mask and clamping at the edges, the cells a path crosses, A*
 * paths around a wall, segment crossing, and box queries in cell coordinates. Each test builds its
 * own grid, so no state is shared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using NothingEngine;
using NothingEngine.Pathing;
using Tower_Defense.DataTypes;
using Tower_Defense.Objects;
using Xunit;

namespace KnightsOfJadora.Tests.TowerDefense
{
    public class GridTests
    {
        /// <summary>
        /// A perspective grid: rows get taller and wider towards the bottom, depth runs from 0.9 (top) to 0.1 (bottom).
        /// </summary>
        private static GridData MakeData(int width, int height, Vector3 position)
        {
            GridData data = new GridData();
            List<Vector3> points = new List<Vector3>();
            // Lays out (width + 1) x (height + 1) points row by row, so cell (x, y) has its
            // top-left corner at index y * (width + 1) + x.
            for (int row = 0; row <= height; row++)
            {
                // Half the row's width: 300 on the top row, growing by 25 per row, centred on x =
                // 640.
                float half = 300 + 25 * row;
                for (int column = 0; column <= width; column++)
                {
                    // x spreads the columns evenly across 640 ± half. y = 150 + 30·row + 1.5·row²,
                    // so rows 0, 1 and 2 sit at 150, 181.5 and 216 and grow taller downwards. z
                    // falls from 0.9 to 0.1.
                    points.Add(new Vector3(640 - half + column * 2 * half / width, 150 + 30 * row + 1.5f * row * row, 0.9f - 0.8f * row / height));
                }
            }
            data.points = points.ToArray();
            // One flag per cell, row by row: cell (x, y) is at y * width + x, and false means
            // open.
            data.cellMask = new bool[width * height];
            data.position = position;
            return data;
        }

        private static List<Point> Cells(Grid grid, Path path)
        {
            // Maps each path point back to its cell; a point off the grid gives (-1, -1).
            return path.Points.Select(p => { Point cell = new Point(); grid.GetCell(p, ref cell); return cell; }).ToList();
        }

        [Fact]
        public void CellsComeFromTheLatticeOfPoints()
        {
            Vector3 offset = new Vector3(10, 5, 0);
            GridData data = MakeData(12, 4, offset);
            Grid grid = new Grid("grid", data);

            Assert.Equal(12, grid.GridWidth);
            Assert.Equal(4, grid.GridHeight);
            // positionedPoints is indexed [x, y], and each corner is the lattice point plus the
            // grid's position.
            Assert.Equal(data.points[0] + offset, grid.positionedPoints[0, 0].TopLeft);
            // Cell (2, 1)'s bottom-right corner is lattice row 2, column 3, which is index 2 * 13
            // + 3 with 13 points per row.
            Assert.Equal(data.points[2 * 13 + 3] + offset, grid.positionedPoints[2, 1].BottomRight);
            Assert.Equal(grid.positionedPoints[2, 1].TopLeft.Y, grid.boundingBoxes[2, 1].Min.Y);
            // Cells higher on screen have greater depth.
            Assert.True(grid.positionedPoints[0, 0].Center.Z > grid.positionedPoints[0, 3].Center.Z);

            Vector3 point = Vector3.Zero;
            grid.GetPoint(5, 2, ReferencePoint.BottomMiddle, ref point);
            Assert.Equal((grid.positionedPoints[5, 2].BottomLeft + grid.positionedPoints[5, 2].BottomRight) / 2, point);
            grid.GetPoint(5, 2, ReferencePoint.TopLeft, ref point);
            Assert.Equal(grid.positionedPoints[5, 2].TopLeft, point);
        }

        [Fact]
        public void GetCellFindsTheCellOfEveryPointOfIt()
        {
            Grid grid = new Grid("grid", MakeData(12, 12, Vector3.Zero));
            Point cell = new Point();
            for (int y = 0; y < grid.GridHeight; y++)
            {
                for (int x = 0; x < grid.GridWidth; x++)
                {
                    Vector3 center;
                    grid.GetPoint(new Point(x, y), ReferencePoint.MiddleCenter, out center);
                    grid.GetCell(center, ref cell);
                    Assert.Equal(new Point(x, y), cell);

                    // A point 5% of the way from the bottom-right corner towards the centre, near
                    // the edges shared with neighbours, must still fall in this cell.
                    grid.GetCell(Vector3.Lerp(grid.positionedPoints[x, y].BottomRight, center, 0.05f), ref cell);
                    Assert.Equal(new Point(x, y), cell);
                }
            }
            // (5, 5) lies left of and above the lattice, which starts at x 340 and y 150, so no
            // cell holds it.
            grid.GetCell(new Vector3(5, 5, 0), ref cell);
            Assert.Equal(new Point(-1, -1), cell);
        }

        [Fact]
        public void MaskedAndOffGridCellsAreBlocked()
        {
            GridData data = MakeData(12, 12, Vector3.Zero);
            data.cellMask[3 * 12 + 4] = true;
            Grid grid = new Grid("grid", data);

            Assert.True(grid.CheckMask(4, 3));
            // The swapped coordinates are open, which shows the mask is read as (x, y) and not
            // transposed.
            Assert.False(grid.CheckMask(3, 4));
            // Columns outside 0..11 count as blocked.
            Assert.True(grid.CheckMask(-1, 0));
            Assert.True(grid.CheckMask(12, 0));
            // An out-of-range selection is clamped: x 20 becomes 11, and y -2 becomes 0.
            grid.SelectCell(new Point(20, -2));
            Assert.Equal(new Point(11, 0), grid.SelectedCellCoords);
        }

        [Fact]
        public void PathCellsFollowThePath()
        {
            Grid grid = new Grid("grid", MakeData(12, 12, Vector3.Zero));
            Vector3 start = Vector3.Zero, turn = Vector3.Zero, end = Vector3.Zero;
            grid.GetPoint(0, 3, ReferencePoint.MiddleLeft, ref start);
            grid.GetPoint(10, 3, ReferencePoint.Center, ref turn);
            grid.GetPoint(10, 11, ReferencePoint.BottomCenter, ref end);
            // The start is pushed 50 left off the grid and the end 50 below it, so the path's ends
            // lie off the grid and add no cells of their own.
            start.X -= 50;
            end.Y += 50;

            List<Point> cells = grid.GetPathCells(new Path("path", new Vector3[] { start, turn, end }));

            // Row 3 from x 0 to 10 (11 cells), then column 10 from y 4 to 11 (8 cells); the corner
            // cell (10, 3) appears once.
            List<Point> expected = Enumerable.Range(0, 11).Select(x => new Point(x, 3))
                .Concat(Enumerable.Range(4, 8).Select(y => new Point(10, y))).ToList();
            Assert.Equal(expected, cells);
        }

        [Fact]
        public void AStarPathGoesAroundMaskedCells()
        {
            GridData data = MakeData(12, 12, Vector3.Zero);
            // Walls column 5 from y 0 to 10, leaving (5, 11) as its only open cell.
            for (int y = 0; y < 11; y++)
            {
                data.cellMask[y * 12 + 5] = true;
            }
            Grid grid = new Grid("grid", data);

            Path path = grid.GetAStarPath(new Point(2, 2), new Point(8, 2));
            List<Point> cells = Cells(grid, path);

            Assert.Equal(new Point(2, 2), cells.First());
            // The path ends on the goal cell's centre.
            Assert.Equal(grid.positionedPoints[8, 2].Center, path.Points.Last());
            Assert.Contains(new Point(5, 11), cells);
            Assert.DoesNotContain(cells, c => grid.CheckMask(c.X, c.Y));
            for (int i = 1; i < cells.Count; i++)
            {
                // Consecutive cells touch, diagonally included.
                Assert.True(Math.Abs(cells[i].X - cells[i - 1].X) <= 1 && Math.Abs(cells[i].Y - cells[i - 1].Y) <= 1);
            }
            // The exact length pins the route, which the assertions above only bound.
            Assert.Equal(21, cells.Count);

            // Closing (5, 11) as well cuts the grid in two, and GetAStarPath then returns null.
            data.cellMask[11 * 12 + 5] = true;
            Assert.Null(new Grid("walled", data).GetAStarPath(new Point(2, 2), new Point(8, 2)));
        }

        [Fact]
        public void IntersectsTellsWhetherSegmentsCross()
        {
            Grid grid = new Grid("grid", MakeData(2, 2, Vector3.Zero));

            // In order: crossing diagonals cross; segments meeting at an end point (10, 0) count
            // as crossing; parallel segments do not; nor does a segment that stops at x 4, short
            // of the one at x 5.
            Assert.True(grid.Intersects(new Vector3(0, 0, 0), new Vector3(10, 10, 0), new Vector3(0, 10, 0), new Vector3(10, 0, 0)));
            Assert.True(grid.Intersects(new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(10, 0, 0), new Vector3(10, 10, 0)));
            Assert.False(grid.Intersects(new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(0, 1, 0), new Vector3(10, 1, 0)));
            Assert.False(grid.Intersects(new Vector3(0, 0, 0), new Vector3(4, 0, 0), new Vector3(5, -5, 0), new Vector3(5, 5, 0)));
        }

        [Fact]
        public void RadiusHoldsTheCellsInsideTheBox()
        {
            Grid grid = new Grid("grid", MakeData(12, 12, Vector3.Zero));
            List<PositionedPoint> cells = new List<PositionedPoint>();

            // The box is read in cell coordinates: x -1..1 and y 2..4 hold cells x 0..1 and y
            // 2..4, six in all, with column -1 off the grid.
            grid.GetRadius(new BoundingBox(new Vector3(-1, 2, -1), new Vector3(1, 4, 1)), ref cells);
            Assert.Equal(6, cells.Count);
            // After the second call the list holds only this call's cells.
            grid.GetRadius(new BoundingBox(new Vector3(4.5f, 4.5f, -1), new Vector3(6.5f, 6.5f, 1)), ref cells);
            // x and y 4.5..6.5 hold cells 5..6 each way, listed row by row.
            Assert.Equal(new[] { grid.positionedPoints[5, 5], grid.positionedPoints[6, 5], grid.positionedPoints[5, 6], grid.positionedPoints[6, 6] }, cells);
        }
    }
}
