/*
 * Checks how Sprite2D and AnimatedSprite2D turn a source part, size, scale and reference point
 * into the drawn rectangle, and how animations advance and end. Each test gets a 64 by 64 texture
 * that Dispose releases. Animate wraps an animation collection in a sprite on that texture. Play
 * feeds Update total game times while elapsed time stays zero.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NothingEngine;
using NothingEngine.Objects;
using Xunit;

namespace KnightsOfJadora.Tests.Engine
{
    public class SpriteTests : IDisposable
    {
        private Texture2D texture;

        public SpriteTests()
        {
            texture = new Texture2D(TestGame.Game.GraphicsDevice, 64, 64);
        }

        public void Dispose()
        {
            texture.Dispose();
        }

        [Fact]
        public void ASpriteOfPartOfItsImageIsSizedFromThatPartAndCollidesWhereItIsDrawn()
        {
            // The top-left 32 by 32 quarter of the texture.
            Rectangle part = new Rectangle(0, 0, 32, 32);
            Sprite2D sprite = new Sprite2D("sprite", new Vector3(100, 100, 0), part, 0f, SpriteEffects.None, texture,
                ReferencePoint.Center, Color.White, false);

            // Centred on (100,100), a 64 by 64 size puts the rectangle's corner at 100 − 32 = 68.
            sprite.Size = new Point(64, 64);
            Assert.Equal(new Rectangle(68, 68, 64, 64), sprite.Rect);

            // The 0.5 scale applies to the 32 by 32 source part, not to the 64 set above. That
            // gives 16 by 16 with its corner at 100 − 8 = 92.
            sprite.Scale = new Vector2(0.5f);
            Assert.Equal(new Point(16, 16), sprite.Size);
            Assert.Equal(new Rectangle(92, 92, 16, 16), sprite.Rect);

            // Passing the size to the constructor must give the same rectangle as setting it
            // afterwards.
            Sprite2D sized = new Sprite2D("sized", new Vector3(100, 100, 0), new Point(64, 64), part, 0f,
                SpriteEffects.None, texture, ReferencePoint.Center, Color.White);
            Assert.Equal(new Rectangle(68, 68, 64, 64), sized.Rect);

            // 32 by 32 frames scaled by 2 make 64 by 64, cornered again at 68.
            AnimatedSprite2D animated = Animate(AnimatedSprite2D.CreateAnimationCollection("Stand", Point.Zero,
                new Point(32, 32), new Point(64, 64), 1, 10, ReferencePoint.Center));
            animated.Position = new Vector3(100, 100, 0);
            animated.Scale = new Vector2(2);
            Assert.Equal(new Rectangle(68, 68, 64, 64), animated.Rect);

            // A sprite made with no arguments and filled in property by property: 32 by 32 around
            // (100,100) gives a corner of 84, the same as a centre reference point.
            Sprite2D empty = new Sprite2D();
            empty.Image = texture;
            empty.Position = new Vector3(100, 100, 0);
            empty.Size = new Point(32, 32);
            Assert.Equal(new Rectangle(84, 84, 32, 32), empty.Rect);
        }

        [Fact]
        public void AnAnimationRunOnceAfterOneThatWentHomeStopsOnItself()
        {
            AnimatedSprite2D sprite = Animate(new AnimationCollection(new[] { "Walk", "Attack" },
                new[] { new Point(0, 0), new Point(0, 32) }, new[] { new Point(16, 32), new Point(16, 32) },
                new[] { new Point(64, 64), new Point(64, 64) }, new[] { 4, 2 }, new[] { 10, 10 },
                new[] { ReferencePoint.BottomCenter, ReferencePoint.BottomCenter }));

            // Attack runs once with Walk and frame 3 as its follow-up. After updates at 0, 100 and
            // 200 ms, the sprite must be on Walk, frame 3.
            sprite.RunAnimationOnce("Attack", true, "Walk", 3);
            Play(sprite, 0, 100, 200);
            Assert.Equal("Walk", sprite.CurrentAnimationName);
            Assert.Equal(3, sprite.CurrentFrame);

            // Running Attack once with no follow-up, after those updates, must leave the sprite
            // paused on Attack at frame 0.
            sprite.RunAnimationOnce("Attack");
            Play(sprite, 300, 400);
            Assert.Equal("Attack", sprite.CurrentAnimationName);
            Assert.Equal(0, sprite.CurrentFrame);
            Assert.True(sprite.Paused);
        }

        [Fact]
        public void AnAnimationAtSixtyFramesASecondShowsEachFrameForSixteenAndTwoThirdsMilliseconds()
        {
            // Builds the same two-frame, 60 fps animation in three ways: frame rate first with
            // cells assigned after, cells in the constructor, and cells cut from a 64 by 16 sheet.
            Rectangle[] cells = new[] { new Rectangle(0, 0, 16, 16), new Rectangle(16, 0, 16, 16) };
            AnimationData fromFps = new AnimationData(60, ReferencePoint.Center, null);
            fromFps.cells = cells;
            AnimationData fromCells = new AnimationData(cells, 60, ReferencePoint.Center, null);
            AnimationData fromSheet = new AnimationData(Point.Zero, new Point(16, 16), new Point(64, 16), 2, 60,
                ReferencePoint.Center, null);

            foreach (AnimationData animation in new[] { fromFps, fromCells, fromSheet })
            {
                AnimatedSprite2D sprite = Animate(AnimatedSprite2D.CreateAnimationCollection("Run", animation));
                // At 60 fps a frame lasts 1000 / 60 ≈ 16.67 ms. A total time of 16 ms is still
                // frame 0, and 17 ms is frame 1.
                Play(sprite, 16);
                Assert.Equal(0, sprite.CurrentFrame);
                Play(sprite, 17);
                Assert.Equal(1, sprite.CurrentFrame);
            }
        }

        private AnimatedSprite2D Animate(AnimationCollection animations)
        {
            return new AnimatedSprite2D("sprite", Vector3.Zero, Rectangle.Empty, 0f, SpriteEffects.None, texture,
                ReferencePoint.Center, Color.White, animations);
        }

        private static void Play(AnimatedSprite2D sprite, params int[] milliseconds)
        {
            foreach (int millisecond in milliseconds)
            {
                sprite.Update(new GameTime(TimeSpan.FromMilliseconds(millisecond), TimeSpan.Zero));
            }
        }
    }
}
