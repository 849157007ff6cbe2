/*
 * Checks positions and angles along a two-leg path: one leg along x from (0,0) to (100,0), then
 * one along y to (100,100).
 */
using System;
using Microsoft.Xna.Framework;
using NothingEngine.Pathing;
using Xunit;

namespace KnightsOfJadora.Tests.Engine
{
    public class PathTests
    {
        [Fact]
        public void LocationMovesAlongTheFirstLegAndStopsAtItsEnd()
        {
            Path path = new Path("flight", new Vector3[] { new Vector3(0, 0, 0), new Vector3(100, 0, 0), new Vector3(100, 100, 0) });

            // On leg 1, GetLocation(0.5, 50) gives x = 25 (0.5 × 50), and a distance of 1000 stops
            // at the leg's end, (100,0). On leg 2, 0.5 × 100 gives (100,50). The angles are 0
            // along x and π/2 along y.
            Assert.Equal(new Vector3(25, 0, 0), path.GetLocation(0.5f, 50));
            Assert.Equal(new Vector3(100, 0, 0), path.GetLocation(0.5f, 1000));
            Assert.Equal(new Vector3(100, 50, 0), path.GetLocation(0.5f, 100, 2));
            Assert.Equal(0f, path.GetAngle());
            Assert.Equal(MathHelper.PiOver2, path.GetAngle(2), 5);
        }
    }
}
