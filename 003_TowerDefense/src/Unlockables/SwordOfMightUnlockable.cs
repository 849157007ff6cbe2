/*
 * Defines the "Sword Of Might" equipment unlockable, described as increasing Knight and Berzerker
 * damage. It loads its texture from content and passes a value of 1.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Tower_Defense.Objects;
using NothingEngine;

namespace Tower_Defense.Unlockables
{
    public class SwordOfMightUnlockable : Unlockable
    {
        private const string assetLocation = "Unlockables\\Sword Of Might";

        public SwordOfMightUnlockable()
            : base("SwordOfMightUnlockable", "Sword Of Might", "Increases damage for Knight and Berzerker", 
            1, Component.Game.Content.Load<Texture2D>(assetLocation), "Equipment")
        {

        }
    }
}
