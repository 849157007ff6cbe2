/*
 * Defines the Divine Lance equipment unlockable. It passes its id, display name, description, a
 * value of 1 and an icon texture to the Unlockable base; the icon is loaded from the content
 * pipeline on construction.
 */
using System;
using NothingEngine;
using Tower_Defense.Scenes;
using Tower_Defense.Units;
using NothingEngine.Scenes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Tower_Defense.Unlockables
{
   public class DivineLanceUnlockable : Unlockable
   {
       private const String assetLocation = "Unlockables\\Divine Lance";

       public DivineLanceUnlockable()
           : base("DivineLanceUnlockable", "Divine Lance", "Increases damage for Spearman and Halberdier", 
             1, Component.Game.Content.Load<Texture2D>(assetLocation), "Equipment")
       {
       }        
   }
}
