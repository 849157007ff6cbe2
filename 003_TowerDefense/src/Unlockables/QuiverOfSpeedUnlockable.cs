/*
 * An equipment unlockable named Quiver Of Speed. It passes its name, description, value 1 and an
 * icon loaded at construction to the base Unlockable.
 */
using Microsoft.Xna.Framework;
using NothingEngine;
using NothingEngine.Objects;

namespace Tower_Defense.Unlockables
{
    public class QuiverOfSpeedUnlockable : Unlockable
    {
        private const string assetLocation = "Unlockables\\Quiver Of Speed";

        public QuiverOfSpeedUnlockable()
            : base("QuiverOfSpeedUnlockable", "Quiver Of Speed", "increases attack speed",
            1, Game.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(assetLocation), "Equipment")
        { 
  
        }

    }
}
