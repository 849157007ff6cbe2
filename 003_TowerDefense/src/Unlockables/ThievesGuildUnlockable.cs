/*
 * Implements the Thieves Guild special ability. Execute spawns a random batch of Theif units on
 * the monster manager's current grid and starts a stopwatch, and Update removes them later. The
 * stopwatch also serves as the active-state flag. ResetCooldown clears it before the base cooldown
 * reset.
 */
using System;
using System.Collections.Generic;
using NothingEngine;
using NothingEngine.Scenes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Tower_Defense.Scenes;
using Tower_Defense.Units;
using Tower_Defense.Battles;
using System.Diagnostics;

namespace Tower_Defense.Unlockables
{
   public class ThievesGuildUnlockable : Unlockable
   {
       private const String assetLocation = "Unlockables\\Theives Guild";
       private Stopwatch runTimeTimer = new Stopwatch();
       private const long StopTime = 15000; //In milliseconds

       private List<Theif> theives = new List<Theif>();
       private const int minTheives = 5;
       private const int maxTheives = 15;
       private static Random random = new Random();
       private const int BaseCost = 150;

       
       public ThievesGuildUnlockable()
           : base("ThievesGuildUnlockable", "Thieves Guild", "Thieves appear to deal damage and steal gold",
           BaseCost, Component.Game.Content.Load<Texture2D>(assetLocation), "Special Ability")
       {
       }



       public override void Execute()
       {
           // Random.Next excludes its upper bound, so 5 to 14 thieves spawn.
           int amt = random.Next(minTheives, maxTheives);
           // Gives Theif a new static usedPoints list before this batch is created.
           Theif.usedPoints = new List<Point>();
           for (int i = 0; i < amt; i++)
           {
               Theif theif = new Theif(Component.GetService<MonsterManager>().CurrentGrid);
               theives.Add(theif);
               ((GameScene)Component.GetService<SceneManager>().CurrentScene).AddUnit(theif);
           }

           runTimeTimer.Start();
       }

       public override void ResetCooldown()
       {
           runTimeTimer.Reset();
           base.ResetCooldown();
       }
       public override void Update(GameTime gameTime)
       {
           // True only while the stopwatch reads zero, so Execute is blocked while thieves are
           // out.
           executable = ((runTimeTimer.ElapsedMilliseconds == 0));
           
           // After 15000 ms the stopwatch resets, and each tracked thief is removed only if the
           // current scene is a GameScene.
           if (runTimeTimer.ElapsedMilliseconds >= StopTime)
           {
               runTimeTimer.Reset();

               if (NothingEngine.Component.GetService<NothingEngine.Scenes.SceneManager>().CurrentScene.GetType() == typeof(GameScene))
               {
                   foreach (Theif theif in theives)
                   {
                       ((GameScene)NothingEngine.Component.GetService<NothingEngine.Scenes.SceneManager>().CurrentScene).RemoveUnit(theif);
                   }
               }
           }

           // Leaving the game scene mid-run resets the stopwatch without removing units, which
           // makes the ability executable again.
           if (NothingEngine.Component.GetService<NothingEngine.Scenes.SceneManager>().CurrentScene.GetType() != typeof(GameScene) && runTimeTimer.ElapsedMilliseconds > 0)
           {
               runTimeTimer.Reset();
           }
           base.Update(gameTime);
       }
   }
}
