/*
 * An equipment unlockable named Eberons Robe whose icon texture is loaded when it is constructed.
 * Its costReduction value is static, so every instance shares one value of 0.02.
 */
using Microsoft.Xna.Framework;
using NothingEngine;
using NothingEngine.Objects;

namespace Tower_Defense.Unlockables
{
    public class EberonsRobeUnlockable : Unlockable
    {
        private const string assetLocation = "Unlockables\\Eberons Robe";

        public static float costReduction = .02f;

        public EberonsRobeUnlockable()
            : base("EberonsRobeUnlockable", "Eberons Robe", "Reduces summoning cost of Meteor, Golem, and Griffon",
            1, Game.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(assetLocation), "Equipment")
        {  }

    }
}
