/*
 * Checks that an animation collection finds its animations by name and by index and builds frame
 * rectangles from its arrays, and that clones get lists of their own.
 */
using Microsoft.Xna.Framework;
using NothingEngine;
using NothingEngine.Objects;
using Xunit;

namespace KnightsOfJadora.Tests.Engine
{
    public class AnimationCollectionTests
    {
        [Fact]
        public void AnimationsAreFoundByNameAndIndexAndClonesDoNotShareTheirList()
        {
            AnimationCollection walkAndAttack = new AnimationCollection(new[] { "Walk", "Attack" },
                new[] { new Point(0, 0), new Point(0, 32) }, new[] { new Point(32, 32), new Point(32, 32) },
                new[] { new Point(128, 64), new Point(128, 64) }, new[] { 4, 2 }, new[] { 10, 5 },
                new[] { ReferencePoint.BottomCenter, ReferencePoint.Center });

            Assert.Equal(2, walkAndAttack.Count);
            Assert.Same(walkAndAttack[1], walkAndAttack["Attack"]);
            Assert.Equal("Attack", walkAndAttack["Attack"].name);
            // Attack starts at (0,32) with 32x32 cells, so its frame 1 sits one cell to the right:
            // (32,32,32,32).
            Assert.Equal(new Rectangle(32, 32, 32, 32), walkAndAttack["Attack"].cells[1]);

            AnimationCollection shared = walkAndAttack.Clone(false);
            AnimationCollection copied = walkAndAttack.Clone(true);
            // Clearing a clone made with false leaves the original's two animations, though such a
            // clone holds the same animation objects; a clone made with true holds new ones with
            // equal cells.
            shared.Clear();

            Assert.Equal(2, walkAndAttack.Count);
            Assert.Same(walkAndAttack["Walk"], walkAndAttack.Clone(false)["Walk"]);
            Assert.NotSame(walkAndAttack["Walk"], copied["Walk"]);
            Assert.Equal(walkAndAttack["Walk"].cells, copied["Walk"].cells);
        }
    }
}
