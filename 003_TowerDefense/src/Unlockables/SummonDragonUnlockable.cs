/*
 * Provides a special ability that creates a dragon unit, adds it to the current game scene and
 * sends it along a straight horizontal path. The path runs from 100 pixels beyond the screen's
 * right edge to just past the left edge. While a dragon exists, the ability is not executable. The
 * path-finished callback removes the dragon from the scene and clears the field, and Update then
 * marks the ability executable again.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NothingEngine;
using NothingEngine.Managers;
using NothingEngine.Objects;
using NothingEngine.Pathing;
using NothingEngine.Scenes;
using Tower_Defense.Battles;
using Tower_Defense.Scenes;
using Tower_Defense.Units;
using Path = NothingEngine.Pathing.Path;

namespace Tower_Defense.Unlockables
{
    public class SummonDragonUnlockable : Unlockable
    {
        private const string assetLocation = "Unlockables\\Summon Dragon";
        private const int BaseCost = 450;
        private Dragon dragon;         
        private Path path;
        private const float dragonY = 300f;
        private const float dragonXOffset = 100f;
        /// <summary>
        /// This single delegate instance is created once and passed to every dragon, so each dragon
        /// reports the end of its path to DragonFinishedPath.
        /// </summary>
        private EventHandler dragonFinishedPathEvent;

        public SummonDragonUnlockable()
            : base("SummonDragonUnlockable", "Summon Dragon", "Summons a dragon to fight", BaseCost, Component.Game.Content.Load<Texture2D>(assetLocation), "Special Ability")
        {
            // The path has two points at the same height. The first point is rewritten in Execute,
            // so only the second one stays fixed.
            path = new Path("DragonPath",
                        new Vector3[] { 
                        new Vector3(Component.Game.GraphicsDevice.Viewport.Width + dragonXOffset, dragonY, 0), 
                        new Vector3(-50, dragonY, 0) });
            dragonFinishedPathEvent = new EventHandler(DragonFinishedPath);
        }

        void DragonFinishedPath(object sender, EventArgs e)
        {
            // When ResetCooldown has already cleared the field, the callback does nothing.
            if (dragon != null)
            {
                ((GameScene)Component.GetService<SceneManager>().CurrentScene).RemoveUnit(dragon);
                dragon = null;
            }
        }

        public override void Execute()
        {
            dragon = new Dragon(Component.GetService<MonsterManager>().CurrentGrid, dragonXOffset, dragonFinishedPathEvent);
            ((GameScene)Component.GetService<SceneManager>().CurrentScene).AddUnit(dragon);
            dragon.UnitPlaced = true;
            // The start point is recomputed on each cast, so a viewport width that changed after
            // construction still puts the dragon 100 pixels off the right edge.
            path[0] = new Vector3(Component.Game.GraphicsDevice.Viewport.Width + dragonXOffset, dragonY, 0);
            dragon.StartWalking(path);
        }

        public override void ResetCooldown()
        {
            dragon = null;
            base.ResetCooldown();
        }

        public override void Update(GameTime gameTime)
        {
            // Only one dragon can exist at a time. The ability stays disabled until
            // DragonFinishedPath or ResetCooldown sets the field to null.
            executable = dragon == null;
            base.Update(gameTime);
        }
    }
}
