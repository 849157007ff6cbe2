/*
 * Registers a Fang Bow unlockable in the Equipment category and loads its icon texture through the
 * game's content manager when it is constructed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NothingEngine;
using NothingEngine.Objects;

namespace Tower_Defense.Unlockables
{
    public class FangBowUnlockable : Unlockable
    {
        private const string assetLocation = "Unlockables\\Fang Bow";

        /// <summary>
        /// The texture loads during base construction, so the game's content manager must already
        /// be available when this is created.
        /// </summary>
        public FangBowUnlockable()
            : base("FangBowUnlockable", "Fang Bow", "increases attack radius", 1,
            Component.Game.Content.Load<Texture2D>(assetLocation), "Equipment")
        { }
    }
}
