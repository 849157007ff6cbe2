/*
 * Loads the game databases once for the run into a shared StateMachine and checks that the pieces
 * agree. The map's towns must match the kingdom map domain, and the map's battles must match the
 * loaded battles. Monsters and conversations must match what the battles and towns name, and units
 * must have the animations they need. A battle's copy must not dispose its source's path. It also
 * walks the unlock chain by hand and checks CopyTo at an offset for three collections. Later tests
 * reuse the machine and the services the first one added, so the chain test clears the completed
 * list it fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NothingEngine;
using NothingEngine.Objects;
using NothingEngine.Scripting;
using NothingEngine.User_Interface.DataTypes;
using Tower_Defense.Battles;
using Tower_Defense.DataTypes;
using Tower_Defense.Generals.Skills;
using Tower_Defense.Objects;
using Tower_Defense.Scenes;
using Tower_Defense.State_Machine;
using Tower_Defense.Units;
using Xunit;

namespace KnightsOfJadora.Tests.TowerDefense
{
    /// <summary>
    /// The game data of Content/Data, read by the 002 readers through the game's content manager and joined as the game
    /// joins it: SplashScene's databases, then StateMachine.LoadDatabases (kingdom map, battles, generals and their units,
    /// battle-scale table).
    /// </summary>
    public class DataTests
    {
        /// <summary>
        /// The animations required of any unit not named in AnimationNames.
        /// </summary>
        private static readonly string[] AttackingAndWalking = { "Attacking", "Walking" };
        private static readonly string[] WalkingOnly = { "Walking" };

        /// <summary>
        /// The animations each unit asks for, by its key; the units not named here attack and walk.
        /// </summary>
        private static readonly Dictionary<string, string[]> AnimationNames = new Dictionary<string, string[]>
        {
            { "Knight", new[] { "Slash", "Stab", "Walking" } },
            { "Warrior", new[] { "Slash", "Walking" } },
            { "Barricade", new[] { "Side", "Front" } },
            { "Meteor", WalkingOnly },
            { "LitOil", WalkingOnly },
            { "TarPit", WalkingOnly },
            { "PitTrap", WalkingOnly },
            { "Dragon", WalkingOnly }
        };

        /// <summary>
        /// Null until Loaded first runs. It is static, so the databases load once for all tests of
        /// the class in the process.
        /// </summary>
        private static StateMachine stateMachine;

        /// <summary>
        /// Loads the databases as SplashScene.LoadGame does, once for the run.
        /// </summary>
        private static StateMachine Loaded()
        {
            NothingGame game = TestGame.Game;
            // Services are added only on the first call, so no type is registered twice.
            if (stateMachine == null)
            {
                Component.AddService<MonsterDatabase>(game.Content.Load<MonsterDatabase>("Data\\Monster Database"));
                Component.AddService<BattleCollection>(game.Content.Load<BattleCollection>("Data\\Battle Collection"));
                Component.AddService<ConversationCollection>(game.Content.Load<ConversationCollection>("Data\\Conversation Collection"));
                Component.AddService<KeyWords>(game.Content.Load<KeyWords>("Data\\KeyWords"));
                Component.AddService<SkillDatabase>(new SkillDatabase());
                // Built for its registration as a service; the tests fetch it later with
                // Component.GetService<ScriptManager>().
                new ScriptManager(new Type[] { typeof(SplashScene) }, new string[] { "Tower_Defense.Scripting.Scripts" }, true);

                StateMachine machine = new StateMachine("stateMachine");
                // Removed from the game's components, so the game loop does not update it; only
                // its loaded data is used.
                game.Components.Remove(machine);
                machine.LoadDatabases(new GameTime());
                stateMachine = machine;
            }
            return stateMachine;
        }

        private static KingdomMapData Map
        {
            // Loaded on each access. XNA's ContentManager returns its cached object for a name it
            // has already loaded.
            get { return TestGame.Game.Content.Load<KingdomMapData>("Kingdom Map\\tower defense kingdom"); }
        }

        private static List<string> MapBattleIds
        {
            // Every location's battle ids in map order, duplicates kept.
            get { return Map.mapLocations.SelectMany(l => l.battleids).ToList(); }
        }

        [Fact]
        public void TheMapHoldsTheTownsAndTheirBattlesInOneChainFromCaldonia()
        {
            StateMachine machine = Loaded();
            List<string> battleIds = MapBattleIds;

            // Only domain cells whose names are longer than one character count as towns here.
            string[] domainTowns = machine.KingdomMapDomain.SelectMany(row => row).Where(name => name.Length > 1).ToArray();
            Assert.Equal(domainTowns.OrderBy(t => t), Map.mapLocations.Select(l => l.locationname).OrderBy(t => t));
            // Each battle id has an unlock condition at the same index.
            Assert.All(Map.mapLocations, l => Assert.Equal(l.battleids.Length, l.battleconditions.Length));
            Assert.Equal(battleIds.OrderBy(id => id), machine.Battles.Keys.OrderBy(id => id));

            foreach (string id in battleIds)
            {
                Assert.Equal(id, machine.Battles[id].BattleData.MissionId);
                // The id is the assert message, so a failure names the battle.
                Assert.True(machine.GetBattleScale(id) > 0, id);
            }

            ScriptManager scripts = Component.GetService<ScriptManager>();
            // Asks the BattleUnlocked script about one battle id. Its answers change as the loop
            // below adds to the player's completed missions.
            Func<string, bool> unlocked = id => (bool)((ScriptData)scripts["BattleUnlocked"].Execute(id)).Data;
            List<string> completed = machine.Player.MissionsCompleted;
            // With nothing completed, CalM is the only open battle.
            Assert.Equal(new[] { "CalM" }, battleIds.Where(unlocked));
            Assert.Equal("Caldonia", machine.LookUpMapLocationByBattleID("CalM").LocationName);
            List<string> open;
            // Completes the open battles in rounds until no new battle opens. Round one adds CalM,
            // round two the battles CalM opens, and so on. A battle that never opens stays out of
            // completed and fails the next assert.
            while ((open = battleIds.Where(id => !completed.Contains(id) && unlocked(id)).ToList()).Count > 0)
            {
                completed.AddRange(open);
            }
            Assert.Equal(battleIds.OrderBy(id => id), completed.OrderBy(id => id));
            // Cleared because the machine and its player are shared with the other tests of the
            // class.
            completed.Clear();
        }

        [Fact]
        public void EveryBattleFightsMonstersOfTheDatabaseAndOneIsTheFinale()
        {
            StateMachine machine = Loaded();
            List<MonsterHorde> hordes = new List<MonsterHorde>();

            foreach (BattleInformation battle in machine.BattleInfoList.Values)
            {
                // Every horde of every wave of this battle.
                List<MonsterHorde> battleHordes = battle.BattleData.Monsters.SelectMany(w => w.Hordes).ToList();
                Assert.All(battleHordes, h => Assert.True(machine.MonsterList.ContainsKey(h.MonsterID), battle.BattleData.MissionId + ": " + h.MonsterID));
                // Called before the check, so LostBattleMark and TotalGold are computed from the
                // monster list.
                battle.CalculateGoldReward(machine.MonsterList);
                Assert.True(battle.LostBattleMark >= 1 && battle.TotalGold > 0, battle.BattleData.MissionId);
                hordes.AddRange(battleHordes);
            }

            Assert.All(machine.MonsterList.Values, m => Assert.True(m.animations.Count > 0, m.objectid));
            // At least one horde in some battle fights a monster whose object id contains "zul" in
            // any case.
            Assert.Contains(hordes, h => machine.MonsterList[h.MonsterID].objectid.ToLower().Contains("zul"));
        }

        [Fact]
        public void EveryTownAndBattleHasItsConversation()
        {
            Loaded();
            ConversationCollection conversations = Component.GetService<ConversationCollection>();

            foreach (string key in Map.mapLocations.Select(l => l.locationname).Concat(MapBattleIds))
            {
                // The key must name a conversation and also appear as a child inside that
                // conversation's tree.
                Assert.True(conversations.collection.ContainsKey(key), key);
                Assert.NotNull(conversations.collection[key].Conversation.FindChild(key));
            }
        }

        [Fact]
        public void EveryUnitHasTheAnimationsItAsksFor()
        {
            StateMachine machine = Loaded();
            // CalM's grid is needed only to build the units made here that take a grid.
            Grid grid = machine.BattleInfoList["CalM"].Grid;
            // The four generals' units keyed by unit key; ToDictionary throws if two generals
            // share a key.
            Dictionary<string, Unit> units = new[] { machine.Player.Njal, machine.Player.Richard, machine.Player.Rosealia, machine.Player.Misc }
                .SelectMany(general => general.Units).ToDictionary(pair => pair.Key, pair => pair.Value);
            // Add throws on a duplicate key, so these three units must not be among the generals'
            // units.
            units.Add("Warrior", new Warrior(grid));
            units.Add("Theif", new Theif(grid));
            units.Add("Dragon", new Dragon(grid, 0, null));

            foreach (KeyValuePair<string, Unit> unit in units)
            {
                AnimationCollection animations = unit.Value.Animation.AnimationCollection;
                string[] names = Enumerable.Range(0, animations.Count).Select(i => animations[i].name).ToArray();
                // Units that are not listed need Attacking and Walking.
                string[] asked = AnimationNames.ContainsKey(unit.Key) ? AnimationNames[unit.Key] : AttackingAndWalking;
                Assert.True(!asked.Except(names).Any(), unit.Key + " lacks " + string.Join(", ", asked.Except(names)));
            }
            // Novices' Attacking animation must have at least 12 cells.
            Assert.True(units["Novices"].Animation.AnimationCollection["Attacking"].cells.Length >= 12);
        }

        [Fact]
        public void DisposingARunBattlesCopyLeavesTheDatabasesPathInUse()
        {
            BattleData original = Loaded().Battles["CalM"].BattleData;
            BattleData copy = original.Clone();
            // The clone starts out with the same path points as the original.
            Assert.Equal(original.currentpath.Points, copy.currentpath.Points);

            copy.Dispose();
            // Disposing the copy must leave the original's path undisposed.
            Assert.False(original.currentpath.IsDisposed);
        }

        [Fact]
        public void TheDictionariesCopyTheirPairsFromTheGivenIndex()
        {
            MonsterCollection monsters = new MonsterCollection();
            monsters.Add("Goblin", "Monsters\\Goblin");
            monsters.Add("Orc", "Monsters\\Orc");
            ConversationDatabase conversations = new ConversationDatabase();
            conversations.Add("Caldonia", "Conversations\\Caldonia");

            AssertCopiesFromIndex(TestGame.Game.Content.Load<KeyWords>("Data\\KeyWords"));
            AssertCopiesFromIndex(monsters);
            AssertCopiesFromIndex(conversations);
        }

        /// <summary>
        /// Copies the pairs into an array one longer at each end and checks they land between the ends in order.
        /// </summary>
        private static void AssertCopiesFromIndex<TValue>(ICollection<KeyValuePair<string, TValue>> pairs)
        {
            // For two pairs the array has four slots: slots 0 and 3 stay default, and slots 1 and
            // 2 take the pairs in enumeration order.
            KeyValuePair<string, TValue>[] array = new KeyValuePair<string, TValue>[pairs.Count + 2];
            pairs.CopyTo(array, 1);
            // The expected array is one default pair, then the pairs as enumerated, then one
            // default pair.
            Assert.Equal(new KeyValuePair<string, TValue>[1].Concat(pairs.Select(pair => pair)).Append(default), array);
        }

        [Fact]
        public void TheImageViewerListsNamePagesThatLoad()
        {
            foreach (string list in new[] { "User Interface\\HowToPlay\\HowToPlayImageList", "User Interface\\Bestiary\\BestiaryImageList" })
            {
                ImageViewerData pages = TestGame.Game.Content.Load<ImageViewerData>(list);
                // Each list must name at least one page, and every page's Location must load as a
                // texture.
                Assert.NotEmpty(pages.ContentFiles);
                Assert.All(pages.ContentFiles, page => Assert.NotNull(TestGame.Game.Content.Load<Texture2D>(page.Location)));
            }
        }
    }
}
