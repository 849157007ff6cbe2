/*
 * Checks word wrapping against a pixel width with the game's Arial font, and the Z value given to
 * the intersection of two lines by the line chosen for projection.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NothingEngine;
using NothingEngine.Managers;
using Xunit;

namespace KnightsOfJadora.Tests.Engine
{
    public class HelpersTests
    {
        public HelpersTests()
        {
            Assert.NotNull(TestGame.Game);
        }

        [Fact]
        public void WrappedTextBreaksBetweenWordsAndKeepsAWordWiderThanTheBoundsWhole()
        {
            SpriteFont font = Component.GetService<FontManager>()["Arial"];
            Rectangle bounds = new Rectangle(0, 0, 120, 400);
            string text = "Unbelievably unstoppable warriors guard the old roads of the kingdom against the night";
            // The first word alone is wider than the 120-pixel bounds, so wrapping must still put
            // it whole on the first line.
            Assert.True(font.MeasureString("Unbelievably").X > bounds.Width);

            // Wrapping runs on a task with a 10-second limit, so a wrap that never ends fails the
            // test instead of hanging it.
            Task<string> wrapping = Task.Run(() => Helpers.WrapText(text, font, bounds));
            Assert.True(wrapping.Wait(10000));
            string[] lines = wrapping.Result.Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0).ToArray();

            // Rejoining the trimmed lines must give back exactly the original words, so no word
            // was split or lost.
            Assert.Equal(text.Split(' '), string.Join(" ", lines).Split(' '));
            Assert.Equal("Unbelievably", lines[0]);
            Assert.All(lines.Skip(1), line => Assert.True(font.MeasureString(line).X <= bounds.Width, line));
        }

        [Fact]
        public void AnIntersectionTakesItsHeightFromTheLineItIsProjectedOn()
        {
            Vector3 rising = Helpers.FindIntersect(new Vector3(0, 0, 0), new Vector3(100, 0, 100),
                new Vector3(25, -50, 0), new Vector3(25, 50, 0), Helpers.RealZProjection.Line1);
            Assert.Equal(25f, rising.Z, 3);

            Vector3 crossed = Helpers.FindIntersect(new Vector3(25, -50, 0), new Vector3(25, 50, 0),
                new Vector3(0, 0, 0), new Vector3(100, 0, 100), Helpers.RealZProjection.Line2);
            Assert.Equal(25f, crossed.Z, 3);
        }
    }
}
