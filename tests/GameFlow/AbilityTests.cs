/*
 * Plays the game through its own key presses on the shared PlayedGame. Each test starts a new game
 * from the Menu, may own abilities and slot them on the Training page, and starts Caldonia's
 * battle from the Map. It then uses abilities or equipment and checks the gold spent, timer
 * objects and emitters, monster positions, and hit points. Private state is read by reflection:
 * the selected ability, active units, lightning bolts and emitters. Waits are measured in real
 * time, because the game clock follows it, and they are bounded loops that assert their condition
 * at the end. Every test ends in ToMenu, so the next one starts from the Menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NothingEngine;
using NothingEngine.Lightning;
using NothingEngine.Particles;
using NothingEngine.Scenes;
using NothingEngine.Scripting;
using NothingEngine.User_Interface;
using Tower_Defense.Battles;
using Tower_Defense.Generals;
using Tower_Defense.Objects;
using Tower_Defense.Scenes;
using Tower_Defense.State_Machine;
using Tower_Defense.Units;
using Tower_Defense.Unlockables;
using Xunit;

namespace KnightsOfJadora.Tests.GameFlow
{
    /// <summary>
    /// The special abilities in the unlockable slots of a running battle (Tab cycles them, Enter runs the selected one for
    /// its cost, then it cools down) and the equipment won in battles.
    /// </summary>
    public class AbilityTests
    {
        /// <summary>
        /// The abilities in the order the Training page's selection dialog shows them when all are owned.
        /// </summary>
        private static readonly string[] dialogOrder = { "SleepUnlockable", "AncientThunderStrikeUnlockable",
            "ArticBlastUnlockable", "RangersGuildUnlockable", "StopTimeUnlockable", "SummonDragonUnlockable",
            "ThievesGuildUnlockable", "WizardsGuildUnlockable", "FightersGuildUnlockable" };

        [Fact]
        public void SleepAndStopTimeHoldTheMonstersForTheirCostThenCoolDownAndTabCyclesTheSlots()
        {
            StartCaldoniaBattle("SleepUnlockable", "StopTimeUnlockable");
            GameScene battle = (GameScene)Current;
            Unlockable sleep = Machine.GetUnlockable("SleepUnlockable");
            Unlockable stopTime = Machine.GetUnlockable("StopTimeUnlockable");
            // The first slot is selected when the battle starts.
            Assert.Same(sleep, Selected(battle));
            // Waits up to 20 seconds for live monsters on the grid, since the abilities act on
            // them.
            RunUntil(() => MonstersOnGrid().Count > 0, 20);

            int gold = Machine.Player.Gold;
            List<Monster> sleeping = MonstersOnGrid();
            // Enter runs the selected ability: its cost leaves the gold, and a SleepTimer object
            // joins the scene.
            PlayedGame.Press(Keys.Enter);
            Assert.Equal(gold - sleep.Cost, Machine.Player.Gold);
            Assert.True(battle.ContainsObject("SleepTimer"));
            Vector3[] asleep = sleeping.Select(m => m.Position).ToArray();
            RunFor(0.5);
            // Half a second later, the sleeping monsters have not moved.
            Assert.Equal(asleep, sleeping.Select(m => m.Position).ToArray());
            Assert.False(sleep.Executable);
            gold = Machine.Player.Gold;
            // While Sleep cools down, pressing Enter again takes no gold.
            PlayedGame.Press(Keys.Enter);
            Assert.Equal(gold, Machine.Player.Gold);

            PlayedGame.Press(Keys.Tab);
            Assert.Same(stopTime, Selected(battle));
            // While the SleepTimer is still in the scene, Enter on Stop Time takes no gold; the
            // same press costs gold once the timer is gone.
            PlayedGame.Press(Keys.Enter);
            Assert.Equal(gold, Machine.Player.Gold);
            RunUntil(() => !battle.ContainsObject("SleepTimer"), 10);
            RunFor(0.5);
            // With the timer gone, the same monsters move again.
            Assert.NotEqual(asleep, sleeping.Select(m => m.Position).ToArray());
            // Sleep is still cooling down after its effect has ended.
            Assert.False(sleep.Executable);

            PlayedGame.Press(Keys.Enter);
            Assert.Equal(gold - stopTime.Cost, Machine.Player.Gold);
            Assert.True(battle.ContainsObject("StopTimeTimer"));
            Assert.True(Component.GetService<MonsterManager>().StopTimeActive);
            List<Monster> all = AllMonsters();
            Vector3[] stopped = all.Select(m => m.Position).ToArray();
            RunFor(0.5);
            // Stop Time holds every monster, not only those on the grid.
            Assert.Equal(stopped, all.Select(m => m.Position).ToArray());
            Assert.False(stopTime.Executable);

            PlayedGame.Press(Keys.Tab);
            // Tab from Stop Time comes back to Sleep, which is still cooling down, so Enter takes
            // no gold.
            Assert.Same(sleep, Selected(battle));
            gold = Machine.Player.Gold;
            PlayedGame.Press(Keys.Enter);
            Assert.Equal(gold, Machine.Player.Gold);
            ToMenu();
        }

        [Fact]
        public void LightningArticBlastAndTheWizardsGuildStrikeAndPushBackTheMonsters()
        {
            StartCaldoniaBattle("AncientThunderStrikeUnlockable", "ArticBlastUnlockable", "WizardsGuildUnlockable");
            GameScene battle = (GameScene)Current;
            Unlockable lightning = Machine.GetUnlockable("AncientThunderStrikeUnlockable");
            Unlockable articBlast = Machine.GetUnlockable("ArticBlastUnlockable");
            Unlockable wizards = Machine.GetUnlockable("WizardsGuildUnlockable");
            RunUntil(() => MonstersOnGrid().Count > 0, 20);

            int gold = Machine.Player.Gold;
            PlayedGame.Press(Keys.Enter);
            Assert.Equal(gold - lightning.Cost, Machine.Player.Gold);
            Assert.False(lightning.Executable);
            // Bolts must appear within 5 seconds, checked after every frame.
            RunUntil(() => Bolts() > 0, 5, 1);

            PlayedGame.Press(Keys.Tab);
            Assert.Same(articBlast, Selected(battle));
            gold = Machine.Player.Gold;
            List<Monster> blown = MonstersOnGrid();
            // Hit points are recorded before the blast, matched later by index in blown.
            int[] hitPoints = blown.Select(m => m.CurrentHitpoints).ToArray();
            PlayedGame.Press(Keys.Enter);
            Assert.Equal(gold - articBlast.Cost, Machine.Player.Gold);
            // Artic Blast starts a SnowEmitter in the particle engine.
            Assert.Contains(Emitters(), e => e is SnowEmitter);
            RunFor(0.7);
            // Every monster that was on the grid has lost hit points within 0.7 seconds.
            Assert.All(blown, m => Assert.True(m.CurrentHitpoints < hitPoints[blown.IndexOf(m)]));
            Vector3 entry = Component.GetService<MonsterManager>().CurrentPath[0];
            float[] way = blown.Select(m => Vector3.Distance(m.Position, entry)).ToArray();
            RunFor(0.5);
            // Half a second on, each of them is dead or closer to the path's first point than
            // before, so it was pushed back along the road.
            Assert.All(blown, m => Assert.True(m.Dead
                || Vector3.Distance(m.Position, entry) < way[blown.IndexOf(m)]));

            PlayedGame.Press(Keys.Tab);
            Assert.Same(wizards, Selected(battle));
            gold = Machine.Player.Gold;
            PlayedGame.Press(Keys.Enter);
            Assert.Equal(gold - wizards.Cost, Machine.Player.Gold);
            Assert.True(battle.ContainsObject("WizardsGuildSleepTimer"));
            // The Wizards' Guild adds a second SnowEmitter while the first one is still there.
            Assert.Equal(2, Emitters().Count(e => e is SnowEmitter));
            RunFor(0.5);
            Assert.False(wizards.Executable);
            ToMenu();
        }

        [Fact]
        public void LightningStrikesOnlyInTheBattleItIsCastInAndOnlyOnThatBattlesRoad()
        {
            StartCaldoniaBattle("AncientThunderStrikeUnlockable");
            Unlockable lightning = Machine.GetUnlockable("AncientThunderStrikeUnlockable");

            // cast, and the battle paused before the lightning's next update: it stops there, striking nothing
            AncientThunderStrikeUnlockable cast = new AncientThunderStrikeUnlockable();
            // A fresh instance, not the slotted one, so the slot's cooldown is untouched and Enter
            // can still cast below.
            cast.Execute();
            PlayedGame.Press(Keys.Escape);
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Pause));
            int bolts = Bolts();
            // Update is called directly while the game is paused, and the bolt count must not
            // change.
            cast.Update(new GameTime());
            Assert.Equal(bolts, Bolts());
            PlayedGame.Press(Keys.Escape);
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Game));

            // cast at Caldonia, the battle left, then cast at Tira: its bolts strike Tira's road
            PlayedGame.Press(Keys.Enter);
            Assert.False(lightning.Executable);
            RunUntil(() => Bolts() > 0, 5, 1);
            PlayedGame.Press(Keys.Escape);
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Pause));
            Choose(Current, "QuitButton");
            PlayedGame.Press(Keys.Enter);
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Map));
            // A non-null player on the Map is closed with Escape first, as in StartCaldoniaBattle.
            if (((MapScene)Current).player != null)
            {
                PlayedGame.Press(Keys.Escape);
            }
            // Caldonia's bolts die out within 5 seconds after the battle is left.
            RunUntil(() => Bolts() == 0, 5);
            // Tira's battle is started through the RunBattle script rather than from the Map.
            Component.GetService<ScriptManager>()["RunBattle"].Execute("TirM");
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Game));
            PlayedGame.Press(Keys.Enter);
            Assert.False(lightning.Executable);
            RunUntil(() => Bolts() > 0, 5, 1);
            List<Point> road = ((GameScene)Current).PathMask;
            // Every cell in the ability's pathpoints lies on Tira's PathMask, so no cell of
            // Caldonia's road is used.
            Assert.All(Field<List<Point>>(lightning, "pathpoints"), cell => Assert.Contains(cell, road));
            ToMenu();
        }

        [Fact]
        public void TheGuildsAndTheDragonTakeTheFieldAndFight()
        {
            StartCaldoniaBattle("RangersGuildUnlockable", "FightersGuildUnlockable", "ThievesGuildUnlockable",
                "SummonDragonUnlockable");
            Grid grid = Component.GetService<MonsterManager>().CurrentGrid;
            RunUntil(() => MonstersOnGrid().Count > 0, 20);

            // Hit points are captured before any guild is called, so later damage can be detected.
            Func<bool> hurt = Hurt();
            foreach (string guild in new[] { "RangersGuildUnlockable", "FightersGuildUnlockable", "ThievesGuildUnlockable" })
            {
                int gold = Machine.Player.Gold;
                PlayedGame.Press(Keys.Enter);
                Assert.Equal(gold - Machine.GetUnlockable(guild).Cost, Machine.Player.Gold);
                Assert.False(Machine.GetUnlockable(guild).Executable);
                // Tab moves to the next guild, which sits in the next slot.
                PlayedGame.Press(Keys.Tab);
            }
            foreach (List<Unit> guild in new[] { BattleUnits().OfType<Crossbowman>().ToList<Unit>(),
                BattleUnits().OfType<Warrior>().ToList<Unit>(), BattleUnits().OfType<Theif>().ToList<Unit>() })
            {
                // Each guild places 5 to 14 units, each on an open cell, and no two units share a
                // cell.
                Assert.InRange(guild.Count, 5, 14);
                Assert.All(guild, u => Assert.False(grid.CheckMask(u.GridLocation.X, u.GridLocation.Y)));
                Assert.Equal(guild.Count, guild.Select(u => u.GridLocation).Distinct().Count());
            }
            // Within 10 seconds, some monster that was present at the capture has lost hit points.
            RunUntil(hurt, 10);

            Unlockable summonDragon = Machine.GetUnlockable("SummonDragonUnlockable");
            int goldBefore = Machine.Player.Gold;
            PlayedGame.Press(Keys.Enter);
            Assert.Equal(goldBefore - summonDragon.Cost, Machine.Player.Gold);
            Dragon dragon = Assert.Single(BattleUnits().OfType<Dragon>());
            Assert.False(summonDragon.Executable);
            float x = dragon.AnimationPosition.X;
            PlayedGame.RunFrames(100);
            // After 100 frames, the dragon's animation has moved left.
            Assert.True(dragon.AnimationPosition.X < x);
            Texture2D flame = Field<Texture2D>(dragon, "flameTexture");
            Color[] breath = new Color[flame.Width * flame.Height];
            flame.GetData(breath);
            // The flame texture has at least one pixel that is not fully transparent.
            Assert.Contains(breath, c => c.A != 0);
            // Waits up to 20 seconds, drawing once per 100 frames, for the dragon to leave the
            // active units.
            RunUntil(() => !BattleUnits().Contains(dragon), 20, 100);

            // The battle may have ended by now; if so, Enter leaves the result, otherwise the
            // battle is quit through the Pause menu.
            if (Component.GetService<MonsterManager>().BattleComplete)
            {
                PlayedGame.Press(Keys.Enter);
            }
            else
            {
                PlayedGame.Press(Keys.Escape);
                Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Pause));
                Choose(Current, "QuitButton");
                PlayedGame.Press(Keys.Enter);
            }
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Map));
            RunBattleFromMap();
            // In the next battle, Placed must find a Crossbowman among Rosealia's units.
            Assert.NotNull(Placed(Machine.Player.Rosealia, "Crossbowman"));
            ToMenu();
        }

        [Fact]
        public void EquipmentWonInBattleGoesToItsGeneralAndStrengthensTheGeneralsUnits()
        {
            StartCaldoniaBattle();
            Player player = Machine.Player;
            Monster monster = null;
            // Waits for any monster to serve as the target of single attacks.
            RunUntil(() => (monster = AllMonsters().FirstOrDefault()) != null, 20);

            // Clones are taken before the equipment is won, to record the units' base values.
            Unit[] units = { Placed(player.Njal, "Novices"), Placed(player.Njal, "Meteor"), Placed(player.Njal, "Golem"),
                Placed(player.Njal, "Griffon"), Placed(player.Richard, "Berzerker"), Placed(player.Richard, "Knight"),
                Placed(player.Rosealia, "Peltist"), Placed(player.Rosealia, "Cannon") };
            int[] damage = units.Select(u => u.DamageType.damage).ToArray();
            float[] radius = units.Select(u => u.AttackRadius).ToArray();
            float[] speed = units.Select(u => u.AttackSpeed).ToArray();
            int[] cost = units.Select(u => u.Cost).ToArray();
            // Spearman and Halberdier damage, measured as hit points removed by one attack on the
            // monster.
            int[] lanceHits = { Hit(Placed(player.Richard, "Spearman"), monster),
                Hit(Placed(player.Richard, "Halberdier"), monster) };

            string[] equipment = { "WandOfTheUnblinkableEyeUnlockable", "EberonsRobeUnlockable", "DivineLanceUnlockable",
                "SwordOfMightUnlockable", "FangBowUnlockable", "QuiverOfSpeedUnlockable" };
            foreach (string id in equipment)
            {
                Machine.UnlockUnlockables(id);
            }
            // The six pieces fill the generals' two slots in order: Njal gets the first two,
            // Richard the next two, and Rosealia the last two.
            Assert.Equal(equipment, new[] { player.Njal, player.Richard, player.Rosealia }
                .SelectMany(g => new[] { g.Slot1.objectID, g.Slot2.objectID }));

            // Fresh clones taken after equipping carry the new values.
            units = new[] { Placed(player.Njal, "Novices"), Placed(player.Njal, "Meteor"), Placed(player.Njal, "Golem"),
                Placed(player.Njal, "Griffon"), Placed(player.Richard, "Berzerker"), Placed(player.Richard, "Knight"),
                Placed(player.Rosealia, "Peltist"), Placed(player.Rosealia, "Cannon") };
            // Novices gain 1 damage, and Meteor gains 1 attack radius.
            Assert.Equal(damage[0] + 1, units[0].DamageType.damage);
            Assert.Equal(radius[1] + 1, units[1].AttackRadius);
            for (int i = 1; i <= 3; i++)
            {
                // Meteor, Golem and Griffon cost 2% less, rounded up: a cost of 100 gives 98, and
                // a cost of 75 gives ceil(73.5) = 74.
                Assert.Equal((int)Math.Ceiling(cost[i] - cost[i] * 0.02f), units[i].Cost);
            }
            // Berzerker and Knight gain 2 damage, and Peltist and Cannon gain 2 radius and 1
            // attack speed.
            Assert.Equal(damage[4] + 2, units[4].DamageType.damage);
            Assert.Equal(damage[5] + 2, units[5].DamageType.damage);
            for (int i = 6; i <= 7; i++)
            {
                Assert.Equal(radius[i] + 2, units[i].AttackRadius);
                Assert.Equal(speed[i] + 1, units[i].AttackSpeed);
            }
            // Each attack now removes more hit points than before the equipment.
            Assert.True(Hit(Placed(player.Richard, "Spearman"), monster) > lanceHits[0]);
            Assert.True(Hit(Placed(player.Richard, "Halberdier"), monster) > lanceHits[1]);

            // the equipment taken off again, the units lose what it gave them
            foreach (General general in new[] { player.Njal, player.Richard, player.Rosealia })
            {
                general.Slot1 = null;
                general.Slot2 = null;
            }
            // The same clones made while equipped are checked again, so their values follow the
            // slots after the clones were made. Novices' damage and the costs are not rechecked.
            Assert.Equal(radius[1], units[1].AttackRadius);
            Assert.Equal(damage[4], units[4].DamageType.damage);
            Assert.Equal(damage[5], units[5].DamageType.damage);
            for (int i = 6; i <= 7; i++)
            {
                Assert.Equal(radius[i], units[i].AttackRadius);
                Assert.Equal(speed[i], units[i].AttackSpeed);
            }
            ToMenu();
        }

        private static StateMachine Machine
        {
            // Read from the services on each use rather than kept in a field.
            get { return Component.GetService<StateMachine>(); }
        }

        private static Scene Current
        {
            get { return Component.GetService<SceneManager>().CurrentScene; }
        }

        /// <summary>
        /// From the Map, a battle (won, lost or running) or the Menu (or the start), the Menu through the game's own keys.
        /// </summary>
        private static void ToMenu()
        {
            // From Logo or Splash, it waits for Splash and presses Enter. From a finished battle,
            // Enter returns to the Map. From the Map or a running battle, Escape opens Pause and
            // ExitGameButton is chosen. Any other scene goes straight to the final wait for the
            // Menu.
            StateMachine.Scenes scene = PlayedGame.CurrentScene;
            if (scene == StateMachine.Scenes.Logo || scene == StateMachine.Scenes.Splash)
            {
                Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Splash));
                PlayedGame.Press(Keys.Enter);
            }
            else if (scene == StateMachine.Scenes.Map || scene == StateMachine.Scenes.Game)
            {
                if (scene == StateMachine.Scenes.Game && Component.GetService<MonsterManager>().BattleComplete)
                {
                    PlayedGame.Press(Keys.Enter);
                    Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Map));
                }
                // The Map may show a player, which Escape closes before the second Escape opens
                // Pause.
                if (Current is MapScene && ((MapScene)Current).player != null)
                {
                    PlayedGame.Press(Keys.Escape);
                }
                PlayedGame.Press(Keys.Escape);
                Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Pause));
                Choose(Current, "ExitGameButton");
                PlayedGame.Press(Keys.Enter);
            }
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Menu));
        }

        /// <summary>
        /// Up through the scene's buttons to the one named, then Enter.
        /// </summary>
        internal static void Choose(Scene scene, string button)
        {
            // At most six Up presses. If the button is still not selected after them, Enter
            // presses whichever button is selected.
            for (int i = 0; i < 6 && !((Button)scene.FindObject(button)).isSelected; i++)
            {
                PlayedGame.Press(Keys.Up);
            }
            PlayedGame.Press(Keys.Enter);
        }

        /// <summary>
        /// A new game from the Menu, the abilities put into the unlockable slots from the first on, and Caldonia's battle
        /// started from its conversation on the Map.
        /// </summary>
        private static void StartCaldoniaBattle(params string[] abilities)
        {
            ToMenu();
            Choose(Current, "NewGameButton");
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Intro));
            // Four Enter presses page through the intro towards the Map.
            for (int i = 0; i < 4; i++)
            {
                PlayedGame.Press(Keys.Enter);
            }
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Map));

            // Without abilities, the slots stay as a new game leaves them.
            if (abilities.Length > 0)
            {
                MapScene map = (MapScene)Current;
                if (map.player != null)
                {
                    PlayedGame.Press(Keys.Escape);
                }
                Assert.Null(map.player);
                SlotAbilities(abilities);
            }

            RunBattleFromMap();
            // The slots, from the first on, hold the abilities in the order given.
            Assert.Equal(abilities, Machine.Player.UnlockableSlots.Take(abilities.Length).Select(u => u.objectID).ToArray());
        }

        /// <summary>
        /// From the Map, the selected town's conversation (or a battle's hook) played with Enter until its RunBattle starts
        /// the battle.
        /// </summary>
        private static void RunBattleFromMap()
        {
            // Up to 20 Enter presses, stopping once the scene is no longer the Map.
            for (int i = 0; i < 20 && PlayedGame.CurrentScene == StateMachine.Scenes.Map; i++)
            {
                PlayedGame.Press(Keys.Enter);
            }
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Game));
        }

        /// <summary>
        /// All the abilities owned (won through the game's unlock path), then the given ones chosen into the slots on the
        /// Training page: a slot, Enter, the ability in the selection dialog, Enter.
        /// </summary>
        private static void SlotAbilities(string[] abilities)
        {
            foreach (string id in dialogOrder)
            {
                Machine.UnlockUnlockables(id);
            }

            // X opens the Training page, the Upgrade scene, from the Map.
            PlayedGame.Press(Keys.X);
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Upgrade));
            // The dialog's highlighted index 0..8 in a 3x3 grid, read row by row. It is not reset
            // between slots, so the dialog's highlight must carry over from the last choice.
            int selected = 0;
            for (int slot = 0; slot < abilities.Length; slot++)
            {
                if (slot > 0)
                {
                    // Right moves to the next slot on the Training page.
                    PlayedGame.Press(Keys.Right);
                }
                PlayedGame.Press(Keys.Enter);
                int wanted = Array.IndexOf(dialogOrder, abilities[slot]);
                // Down moves one row and wraps from the last row to the first. For example,
                // reaching index 7 from 0 takes Down to 3, then Down to 6.
                while (selected / 3 != wanted / 3)
                {
                    PlayedGame.Press(Keys.Down);
                    selected = (selected + 3) % 9;
                }
                // Right moves within the row and wraps: 6 to 7 stops, and from 8 it goes to 6.
                while (selected != wanted)
                {
                    PlayedGame.Press(Keys.Right);
                    selected = selected / 3 * 3 + (selected + 1) % 3;
                }
                PlayedGame.Press(Keys.Enter);
            }
            PlayedGame.Press(Keys.Escape);
            Assert.True(PlayedGame.RunUntil(StateMachine.Scenes.Map));
        }

        /// <summary>
        /// Runs frames until the condition holds, for at most the given seconds (the game's clock follows the real one),
        /// drawing one frame in so many.
        /// </summary>
        private static void RunUntil(Func<bool> condition, double seconds, int framesPerDraw = 10)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (clock.Elapsed.TotalSeconds < seconds && !condition())
            {
                PlayedGame.RunFrames(framesPerDraw);
            }
            // The condition is checked once more after the last frames, so a timeout fails here.
            Assert.True(condition());
        }

        private static void RunFor(double seconds)
        {
            Stopwatch clock = Stopwatch.StartNew();
            // Always runs whole batches of ten frames, so it can run a little past the given time.
            while (clock.Elapsed.TotalSeconds < seconds)
            {
                PlayedGame.RunFrames(10);
            }
        }

        private static T Field<T>(object owner, string name)
        {
            // Finds only fields declared on the object's runtime type itself, not private fields
            // of a base class.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// The ability the battle's HUD shows as selected.
        /// </summary>
        private static Unlockable Selected(GameScene battle)
        {
            return Field<Unlockable>(battle, "selectedUnlockable");
        }

        private static List<Unit> BattleUnits()
        {
            return Field<List<Unit>>(Current, "activeUnits");
        }

        private static List<Monster> AllMonsters()
        {
            List<Monster> monsters = null;
            // FindAllMonsters assigns the list; ToList returns a copy the manager does not change
            // later.
            Component.GetService<MonsterManager>().FindAllMonsters(ref monsters);
            return monsters.ToList();
        }

        private static List<Monster> MonstersOnGrid()
        {
            List<Monster> monsters = new List<Monster>();
            Component.GetService<MonsterManager>().FindAllMonstersOnGrid(ref monsters);
            // Dead monsters are left out.
            return monsters.Where(m => !m.Dead).ToList();
        }

        /// <summary>
        /// Whether any of the monsters now in the battle has since lost hit points.
        /// </summary>
        private static Func<bool> Hurt()
        {
            List<Monster> monsters = AllMonsters();
            int[] hitPoints = monsters.Select(m => m.CurrentHitpoints).ToArray();
            // Monsters are matched by their index in the captured list, so only monsters present
            // when Hurt was called count.
            return () => monsters.Any(m => m.CurrentHitpoints < hitPoints[monsters.IndexOf(m)]);
        }

        private static int Bolts()
        {
            // Read as a non-generic IList, so the count works whatever the element type.
            return Field<IList>(Component.GetService<LightningEngine>(), "lightningBolts").Count;
        }

        private static List<BaseEmitter> Emitters()
        {
            return Field<List<BaseEmitter>>(Component.GetService<ParticleEngine>(), "emitters");
        }

        /// <summary>
        /// The general's unit as the battle's radial menu hands it on to be placed.
        /// </summary>
        private static Unit Placed(General general, string unit)
        {
            // A new clone on each call.
            return general.Units[unit].Clone(false, true);
        }

        /// <summary>
        /// The hit points one attack of the unit takes from the monster.
        /// </summary>
        private static int Hit(Unit unit, Monster monster)
        {
            int hitPoints = monster.CurrentHitpoints;
            // The monster is not restored afterwards, so each call wears it down further.
            unit.Attack(monster);
            return hitPoints - monster.CurrentHitpoints;
        }
    }
}
