/*
 * Declares one equipment unlockable with a fixed ID, name and description, a base cost of 1 (shown
 * as 2 when the Knowledge modifier is 0) and an icon texture loaded through the content manager
 * while it is built.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NothingEngine;
using NothingEngine.Managers;
using NothingEngine.Objects;
using Tower_Defense.Battles;
using Tower_Defense.Objects;

namespace Tower_Defense.Unlockables
{
    /// <summary>
    /// Increases damage of the novice
    /// </summary>
    public class WandOfTheUnblinkableEyeUnlockable : Unlockable
    {
        /// <summary>
        /// Content path of the icon texture loaded in the constructor.
        /// </summary>
        private const String assetLocation = "Unlockables\\Wand Of The Unblinking Eye";

        /// <summary>
        /// Ctor
        /// </summary>
        public WandOfTheUnblinkableEyeUnlockable() : base("WandOfTheUnblinkableEyeUnlockable", "Wand Of The Unblinkable Eye",
            "Increases damage of the Novice", 1, Component.Game.Content.Load<Texture2D>(assetLocation), TypeEquipment)
        {

        }
    }
}
