/*
 * A dragon unit that walks a path while breathing fire, damaging every monster that the
 * MonsterManager reports in range on its own attack timer instead of picking one target.
 * StartWalking places the fire effect and its bounding sphere at the grid's rightmost column,
 * middle row, shifted by the dragon's horizontal offset, and starts the looping breath sound. Each
 * walking step moves the fire effect and sphere by the distance the dragon moved. Drawing takes
 * two passes: DrawRenderTargets renders the flames into a texture, and DrawOver draws the dragon
 * and stretches that texture over the screen. When the path ends, the finished event is raised and
 * the sound is stopped.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using NothingEngine;
using NothingEngine.Managers;
using NothingEngine.Objects;
using NothingEngine.Particles;
using NothingEngine.Pathing;

using Tower_Defense.Battles;
using Tower_Defense.Objects;

#endregion

namespace Tower_Defense.Units
{
    public class Dragon : Unit
    {

        #region Constants

        const string animationCollectionAsset = @"Units\Dragon\GreenDragon";
        const string iconAsset = @"spritemanImage";

        const string unlockablesSoundBank = "Content\\Unlockables.xsb";

        const string breathCueName = "dragon breath";

        #endregion

        #region Class Variables

        EventHandler finishedPathEvent;

        FireBreath fireBreath;

        List<Monster> monsters = new List<Monster>();

        Vector3 lastPosition;

        /// <summary>
        /// Static, so one SpriteBatch is created by the first dragon and shared by every later one.
        /// </summary>
        static SpriteBatch spriteBatch;

        /// <summary>
        /// Offset handed to FireBreath, with the constructor's xOffset added to its X.
        /// </summary>
        Vector3 dragonOffset = new Vector3(1250, 170, 0);

        /// <summary>
        /// Half-extents of the fire area; the larger one, 320, becomes the radius of the hit
        /// sphere.
        /// </summary>
        Point fireSize = new Point(80, 320);
        Rectangle fireRectangle;

        float dragonXOffset;

        Vector3 groundLocation;

        BoundingSphere fireSphere;

        Cue breathCue;

        Texture2D flameTexture;

        #endregion


        #region Initialization

        public Dragon(Grid grid, float xOffset, EventHandler finishedPathEvent)
            : base(
            "Dragon",
            "Dragon",
            NothingEngine.Component.Game.Content.Load<AnimationCollection>(animationCollectionAsset),
            new Texture2D(Component.Game.GraphicsDevice, 1, 1),
            grid)
        {
            maxAttackRadius = 0;
            maxAttackSpeed = 4;
            maxDamage = 10;
            maxSpeed = 5;

            BaseAttackRadius = 0;
            BaseAttackSpeed = 5;
            BaseDamageType = new DamageType(new string[] { "incendiary", }, 2);
            BaseSpeed = 5;


            this.dragonXOffset = xOffset;
            dragonOffset.X += dragonXOffset;
            this.finishedPathEvent = finishedPathEvent;
            if (spriteBatch == null)
            {
                spriteBatch = new SpriteBatch(Component.Game.GraphicsDevice);
            }

            // The flame texture is stretched over this full 1280 by 720 rectangle when drawn.
            fireRectangle = new Rectangle(0, 0, 1280, 720);
        }

        public override void StartWalking(NothingEngine.Pathing.Path path)
        {
            base.StartWalking(path);

            // Rightmost column and middle row, e.g. GridHeight 9 gives row (9 - 1) / 2 = 4.
            groundLocation = currentGrid.positionedPoints[currentGrid.GridWidth - 1, (currentGrid.GridHeight - 1) / 2].Center;
            groundLocation.X += dragonXOffset;

            fireBreath = new FireBreath(Component.Game, "DragonBreath", groundLocation, fireSize.X, fireSize.Y, dragonOffset);

            // Starting point for the per-step movement delta in UpdateWalkingPosition.
            lastPosition = path[0];

            Vector3 min = groundLocation;
            min.X -= fireSize.X;
            min.Y -= fireSize.Y;
            min.Z = -1;
            Vector3 max = groundLocation;
            max.X += fireSize.X;
            max.Y += fireSize.Y;
            max.Z = +1;

            fireSphere = new BoundingSphere(groundLocation, Math.Max(fireSize.X, fireSize.Y));

            // The cue is passed by ref so this unit keeps a handle to it, which FinishedPath and
            // Dispose use to stop it.
            Component.GetService<AudioManager>().PlaySound(unlockablesSoundBank, breathCueName, unitAnimation, ref breathCue);
        }

        protected override void FinishedPath(GameTime gameTime)
        {
            base.FinishedPath(gameTime);

            if (finishedPathEvent != null)
            {
                // Raised before the breath sound is stopped.
                finishedPathEvent(this, new EventArgs());
            }

            breathCue.Stop(AudioStopOptions.AsAuthored);
        }
        #endregion

        #region Updating

        protected override void UpdateWalkingPosition(GameTime gameTime)
        {
            base.UpdateWalkingPosition(gameTime);

            // This is the old position minus the new one, so the negated value is the step taken,
            // e.g. moving from X 100 to 105 gives -5 and the fire moves +5.
            Vector3 distaceTraveled = lastPosition - unitAnimation.Position;
            fireBreath.Move(-distaceTraveled);
            // Subtracting the reversed delta moves the ground point forward by the step, so the
            // hit sphere follows the flames.
            groundLocation -= distaceTraveled;
            fireSphere.Center = groundLocation;
            lastPosition = unitAnimation.Position;

        }

        public override bool IsInAttackRange(Monster monster)
        {
            // A monster whose CurrentGridTile.X is -1 is never in range.
            if (monster.CurrentGridTile.X == -1)
            {
                return false;
            }
            // Only monsters fully contained in the sphere count.
            return fireSphere.Contains(monster.Position) == ContainmentType.Contains;
        }
        #endregion

        #region Attacks

        /// <summary>
        /// The target is ignored; every monster the MonsterManager returns for this unit takes the
        /// dragon's damage, and the method always returns 0.
        /// </summary>
        public override int Attack(Monster target)
        {

            Component.GetService<MonsterManager>().FindAllMonstersInRange(this, ref monsters);

            foreach (var monster in monsters)
            {
                monster.Damage(DamageType);
            }

            return 0;
        }
        #endregion

        #region Drawing

        public override void DrawRenderTargets(GameTime gameTime)
        {
            if (fireBreath != null)
            {
                // The texture is passed by ref so FireBreath can fill in or replace it; DrawOver
                // draws nothing of the flames until it is set.
                fireBreath.DrawTexture(ref flameTexture, gameTime);
            }
        }

        public override void DrawOver(GameTime gameTime)
        {
            // The unit is drawn here, above the flames' pass, because Draw is overridden to draw
            // nothing.
            base.Draw(gameTime);

            if (flameTexture != null)
            {
                spriteBatch.Begin();
                spriteBatch.Draw(flameTexture, fireRectangle, Color.White);
                spriteBatch.End();
            }

        }

        public override void Draw(GameTime gameTime)
        {
            //nothing
        }
        #endregion

        public override void Dispose()
        {
            base.Dispose();
            if (flameTexture != null)
            {
                flameTexture.Dispose();
            }
            // Always set to null so DrawOver stops drawing the disposed texture.
            flameTexture = null;

            if (breathCue != null)
            {
                // Stops immediately here, while a normally finished path lets the cue stop as
                // authored.
                breathCue.Stop(AudioStopOptions.Immediate);
                breathCue.Dispose();
                breathCue = null;
            }
        }
        #region Overrides

        public override void Update(GameTime gameTime)
        {

            // Attack timing is kept here and runs before base.Update, calling Attack with no
            // target once enough milliseconds have passed.
            millsSinceLastAttack = millsSinceLastAttack + gameTime.ElapsedGameTime.TotalMilliseconds;


            if (millsSinceLastAttack >= millsPerAttack)
            {
                millsSinceLastAttack = 0;
                Attack(null);
            }

            base.Update(gameTime);

            if (fireBreath != null)
            {
                fireBreath.Update(gameTime);
            }
        }

        /// <summary>
        /// Returns no single target, since Attack hits every monster in range.
        /// </summary>
        public override Monster FindTarget()
        {
            return null;
        }
        #endregion
    }
}
