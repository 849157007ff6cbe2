/*
 * Tracks the monsters of the running battle. It spawns them from a table of monster data when the
 * battle raises AddMonster, scales their HP for the mission, and updates and draws them each
 * frame. It also answers the targeting queries that units use to pick victims. RunBattle must be
 * called before any spawn or reward getter, since those read the stored BattleInformation. Removal
 * takes two steps: RemoveMonster and ClearMonsters only queue monsters, and the next Update takes
 * them out of the active list and disposes them, so activeMonsters is not changed while the
 * queries here loop over it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NothingEngine;
using Tower_Defense.Objects;
using NothingEngine.Pathing;
using Microsoft.Xna.Framework;
using Tower_Defense.Units;
using Microsoft.Xna.Framework.Graphics;
using Tower_Defense.DataTypes;
using Tower_Defense.State_Machine;

namespace Tower_Defense.Battles
{
    public class MonsterManager : GameBase
    {
        /// <summary>
        /// Monster definitions keyed by MonsterID. AddMonster and the indexer look them up here,
        /// and the gold and reward calculations receive the whole table.
        /// </summary>
        private Dictionary<string, MonsterData> MonsterList;
        /// <summary>
        /// Set by ClearBattle. The next Update that runs the battle disposes the battle and its
        /// path, then resets this flag.
        /// </summary>
        bool clearBattle = false;
        private List<Monster> activeMonsters;
        private Path currentPath;
        private bool stopTimeActive = false;
        /// <summary>
        /// Monsters paused by SleepMonsters. When a removal in Update empties this list,
        /// SleepCancelEvent is raised.
        /// </summary>
        private List<Monster> sleepingMonsters = new List<Monster>();
        private Texture2D hitpointTexture;
        private float battleScale = 1f;
        /// <summary>
        /// Monsters queued for removal. Update takes them out of activeMonsters, disposes them and
        /// then empties this list.
        /// </summary>
        List<Monster> removedMonsters;
        private Grid currentGrid;
        private BattleInformation currentBattle;
        private StateMachine stateMachine;
        private MonsterSurvivedDelegate monsterSurvivedEvent;
        private bool battleWavesComplete = false;
        public EventHandler SleepCancelEvent;

        /// <summary>
        /// Starting time stop pauses every active monster, including those off the grid, and ending
        /// it wakes them all. While this is true, Update also skips the battle, so no new spawns
        /// arrive, but monsters still get their own Update.
        /// </summary>
        public bool StopTimeActive 
        {
            get
            {
                return stopTimeActive;
            }
            set
            {
                stopTimeActive = value;
                SleepMonsters(value, false);
            }
        }

        public MonsterManager(string id)
            : base(id, Vector3.Zero, Vector3.Zero)
        {
            activeMonsters = new List<Monster>();
            removedMonsters = new List<Monster>();
            // Registers itself as a service, so other components can reach this manager through
            // Component.GetService.
            Component.AddService(this);
            stateMachine = Component.GetService<StateMachine>();
            MonsterList = stateMachine.MonsterList;
            // A single white pixel, passed to each spawned Monster as its hitpoint texture.
            hitpointTexture = new Texture2D(Component.Game.GraphicsDevice, 1, 1);
            hitpointTexture.SetData<Color>(new Color[] { Color.White });
        }

        public MonsterManager(string id, MonsterDatabase monsterDatabase, Texture2D pixelTexture) : base(id, Vector3.Zero, Vector3.Zero)
        {
            activeMonsters = new List<Monster>();
            removedMonsters = new List<Monster>();
            Component.AddService(this);
            stateMachine = Component.GetService<StateMachine>();
            MonsterList = new Dictionary<string, MonsterData>();
            foreach(KeyValuePair<string,MonsterDatabaseRecord> kv in monsterDatabase.Monsters)
            {
                // Keys come from each record's MonsterID, not from the database's own keys. A
                // repeated MonsterID makes Dictionary.Add throw.
                MonsterList.Add(kv.Value.MonsterID, kv.Value.MonsterData);
            }
            hitpointTexture = pixelTexture;
        }

        public void SleepMonsters(bool enable, bool gridOnly)
        {
            float speedReduction = 0;
            foreach (Monster monster in activeMonsters)
            {
                // A tile X of -1 marks a monster that is not on the grid. With gridOnly set, those
                // monsters are left as they are.
                if (gridOnly && monster.CurrentGridTile.X == -1)
                {
                    continue;
                }
                if (enable == false)
                {
                    speedReduction = 0;
                    monster.StartWalking(true);
                }
                else
                {
                    // Sleeping passes 1 to ReduceSpeed and waking passes 0, after the walk is
                    // paused or restarted.
                    speedReduction = 1f;
                    monster.PauseWalking(true);
                    sleepingMonsters.Add(monster);
                }
                monster.ReduceSpeed(speedReduction);
            }
            // Waking empties the sleeping list in one step, so SleepCancelEvent is not raised for
            // these monsters.
            if (enable == false && sleepingMonsters.Count > 0)
            {
                sleepingMonsters.Clear();
            }
        }

        public List<Point> CurrentPathMask
        {
            get
            {
                return currentBattle.Pathmask;
            }
        }

        /// <summary>
        /// Spawn jitter: X and Y offsets come from Next(-10, 10), which gives -10 to 9, and Z falls
        /// between 0.00001 and 0.00009, so monsters spawned together do not share one point.
        /// </summary>
        private static Random randomNumber = new Random();
        private static int monsterOffsetModifier = 10;
        private static float minMonsterZOffset = 0.000010f;
        private static float maxMonsterZOffset = 0.000090f;

        public Path CurrentPath
        {
            get
            {
                return currentPath;
            }
            set
            {
                currentPath = value;
            }
        }

        public int GetTotalExp()
        {
            return currentBattle.TotalExp;
        }

        public int GetTotalMonsters()
        {
            return currentBattle.TotalMonsters;
        }

        /// <summary>
        /// Returns a fresh Monster built from the stored data at the origin. It has no hitpoint
        /// texture and no path, is not added to the active list and is not tracked here. An unknown
        /// ID throws.
        /// </summary>
        public Monster this[string MonsterID] 
        { 
            get
            {
                if (MonsterList.Keys.Contains(MonsterID))
                {
                    return new Monster(Vector3.Zero, MonsterList[MonsterID]);
                }
                else
                {
                    throw new Exception("MonsterID does not exist in database");
                }
            } 
        }

        public void AddMonster(string MonsterID, bool startWalking)
        {
            // The index argument is the active count at spawn time; for example, it is 3 when
            // three monsters are already active. An unknown MonsterID throws from the dictionary
            // lookup.
            Monster newMonster = new Monster(Vector3.Zero, MonsterList[MonsterID], activeMonsters.Count, hitpointTexture);
            newMonster.PositionOffset = new Vector3(randomNumber.Next(-monsterOffsetModifier, monsterOffsetModifier), randomNumber.Next(-monsterOffsetModifier, monsterOffsetModifier), minMonsterZOffset + ((float)randomNumber.NextDouble() * (maxMonsterZOffset-minMonsterZOffset)));
            newMonster.IgnoreZOffGrid = currentBattle.BattleData.MissionId == "TamM";
            newMonster.MonsterDead += new monsterdeaddelegate(newMonster_MonsterDead);
            newMonster.Path = currentPath;
            // battleScale is set by RunBattle, so it applies to monsters spawned after that call.
            // It stays at 1 when there is no StateMachine.
            newMonster.ScaleHP(battleScale);
            if (startWalking)
            {
                newMonster.StartWalking();
            }
            activeMonsters.Add(newMonster);
        }

        /// <summary>
        /// Raised by a monster when it dies. It tells the StateMachine, then credits the monster's
        /// experience and one kill to the current battle.
        /// </summary>
        void newMonster_MonsterDead(Monster monster)
        {
            stateMachine.MonsterDied(monster);
            currentBattle.EarnedExp += monster.Experience;
            currentBattle.MonstersKilled ++;
        }

        /// <summary>
        /// Holds a single handler. Adding one replaces any earlier handler, and removing clears it
        /// whichever handler is passed.
        /// </summary>
        public event MonsterSurvivedDelegate MonsterSurvived
        {
            add
            {
                monsterSurvivedEvent = value;
            }
            remove
            {
                monsterSurvivedEvent = null;
            }
        }

        /// <summary>
        /// Queues the previous battle's monsters for removal, then hooks this battle's spawn and
        /// completion events. Returns the battle's gold reward, computed from the monster table.
        /// </summary>
        public int RunBattle(BattleInformation battle)
        {
            ClearMonsters();
            currentBattle = battle;
            currentGrid = battle.Grid;
            currentPath = battle.Path;
            battleWavesComplete = false;
            battle.AddMonster += new AddMonsterDelegate(battle_AddMonster);
            battle.BattleComplete += new BattleCompleteDelegete(battle_BattleComplete);
            if (stateMachine != null)
            {
                battleScale = stateMachine.GetBattleScale(battle.BattleData.MissionId);
            }
            return battle.CalculateGoldReward(MonsterList);
        }

        public int GetGoldPerMonster()
        {
            return currentBattle.GoldPerMonster;
        }

        public int GetTotalGold()
        {
            return currentBattle.CalculateGoldReward(MonsterList);
        }

        public int[] GetBattleMarks()
        {
            return new int[] { currentBattle.ExcellentBattleMark, currentBattle.LostBattleMark };
        }

        public List<MonsterRewards> GetMonsterRewards()
        {
            return currentBattle.GetRewardsPerMonster(MonsterList);
        }

        void battle_BattleComplete(BattleInformation battleInformation)
        {
            battleWavesComplete = true;
        }

        void battle_AddMonster(string monsterID)
        {
            AddMonster(monsterID, true);
        }

        public Grid CurrentGrid
        {
            get
            {
                return currentGrid;
            }
            set
            {
                currentGrid = value;
            }
        }

        public bool BattleComplete
        {
            get
            {
                // Needs both the end of the waves and an empty active list. Because removals take
                // effect in the next Update, this turns true at the earliest one Update after the
                // last monster is removed.
                return battleWavesComplete && activeMonsters.Count == 0;
            }
        }

        public void RemoveMonster(Monster monster)
        {
            // The survived event fires only for monsters that leave while not dead.
            if (!monster.Dead && monsterSurvivedEvent != null)
            {
                monsterSurvivedEvent(monster);
            }
            // Any monster whose objectID contains "zul", in any letter case, switches the scene to
            // the finale when it is removed.
            if (monster.objectID.ToLower().Contains("zul"))
            {
                stateMachine.CurrentScene = StateMachine.Scenes.Finale;
            }
            removedMonsters.Add(monster);
        }

        /// <summary>
        /// Queues every active monster. They are disposed on the next Update, not here.
        /// </summary>
        public void ClearMonsters()
        {
            removedMonsters.AddRange(activeMonsters);
        }

        public void ClearBattle()
        {
            clearBattle = true;
        }

        /// <summary>
        /// Returns the first in-range monster in spawn order, without checking Dead, or null if
        /// none is in range.
        /// </summary>
        public Monster FindFirstMonsterInRange(Unit unit)
        {
            foreach (Monster monster in activeMonsters)
            {
                if (unit.IsInAttackRange(monster))
                {
                    return monster;
                }
            }
            return null;
        }

        public int NumberOfActiveMonsters
        {
            get
            {
                return activeMonsters.Count;
            }
        }

        /// <summary>
        /// Measures from the unit's AnimationPosition to each in-range monster's Position and keeps
        /// the smallest distance. On equal distance the earlier monster wins, and the result is
        /// null when none is in range.
        /// </summary>
        public Monster FindClosestMonsterInRange(Unit unit)
        {
            Monster closestMonster = null;
            float distance = float.MaxValue;
            foreach (Monster monster in activeMonsters)
            {
                if (unit.IsInAttackRange(monster))
                {
                    float tempDistance;
                    tempDistance = Vector3.Distance(unit.AnimationPosition, monster.Position);
                    if (tempDistance < distance)
                    {
                        closestMonster = monster;
                        distance = tempDistance;
                    }
                }
            }
            return closestMonster;
        }

        [ObsoleteAttribute]
        public List<Monster> FindAllMonstersInRange(Unit unit)
        {
            List<Monster> monstersInRange = new List<Monster>();
            foreach (Monster monster in activeMonsters)
            {
                if (unit.IsInAttackRange(monster) && !monster.Dead)
                {
                    monstersInRange.Add(monster);
                }
            }
            return monstersInRange;
        }

        /// <summary>
        /// Refills the caller's list in place, keeping only living monsters that are in attack
        /// range.
        /// </summary>
        public void FindAllMonstersInRange(Unit unit, ref List<Monster> monstergroup)
        {
            monstergroup.Clear();
            foreach (Monster monster in activeMonsters)
            {
                if (unit.IsInAttackRange(monster) && !monster.Dead)
                {
                    monstergroup.Add(monster);
                }
            }
        }

        public void FindAllMonsters(ref List<Monster> monstergroup)
        {
            // Hands back the manager's own active list, not a copy. The caller therefore sees
            // later adds and removals, and any change it makes alters this manager's list.
            monstergroup = activeMonsters;
        }

        public void FindAllMonstersOnGrid(ref List<Monster> monstergroup)
        {
            monstergroup.Clear();
            monstergroup.AddRange(activeMonsters.Where(p => p.CurrentGridTile.X != -1));
        }

        public List<Monster> FindAllMonstersOnTile(Point tile)
        {
            List<Monster> monsters = new List<Monster>();
            // Matches by exact grid tile, whether the monster is dead or alive.
            monsters.AddRange(activeMonsters.Where(p => p.CurrentGridTile == tile));
            return monsters;
        }

        /// <summary>
        /// Picks the in-range monster with the most neighbours. A sphere of the given radius around
        /// its grid tile counts every other active monster whose GridBox it touches, in range or
        /// not. For example, if A has 1 neighbour and B has 2, B is returned and monstergroup holds
        /// B's two neighbours but not B itself. Because the best count starts at -1, the first
        /// in-range monster is chosen even with no neighbours. Ties keep the earlier monster, and
        /// the result is null when none is in range.
        /// </summary>
        public Monster FindMonsterGroupInRange(Unit unit,float radius, ref List<Monster> monstergroup)
        {
            monstergroup.Clear();
            Monster pivotPoint = null;
            int closestNumberOfNeighbors = -1;
            BoundingSphere testsphere = new BoundingSphere();
            testsphere.Radius = radius;

            List<Monster> neighbors;
            int newNumberOfNeighbors;
            foreach (Monster monster in activeMonsters)
            {
                if (unit.IsInAttackRange(monster) == false)
                {
                    continue;
                }
                testsphere.Center = new Vector3(monster.CurrentGridTile.X,monster.CurrentGridTile.Y, 0);
                newNumberOfNeighbors = 0;
                neighbors = new List<Monster>();
                foreach (Monster neighbor in activeMonsters)
                {
                    if (neighbor != monster 
                        && testsphere.Intersects(neighbor.GridBox))
                    {
                        newNumberOfNeighbors++;
                        neighbors.Add(neighbor);
                    }
                }
                if (newNumberOfNeighbors > closestNumberOfNeighbors)
                {
                    pivotPoint = monster;
                    closestNumberOfNeighbors = newNumberOfNeighbors;
                    // Replaces the caller's reference with the new list rather than filling the
                    // cleared one.
                    monstergroup = neighbors;
                }
            }
            return pivotPoint;
        }

        /// <summary>
        /// Per frame, the battle advances first, which may spawn monsters or mark the waves
        /// complete. Queued removals are carried out next, and then the remaining monsters move and
        /// refresh their grid tiles.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (!stopTimeActive && currentBattle != null)
            {
                currentBattle.Update(gameTime);
                // Disposal waits until after this frame's battle Update and happens only while
                // time is not stopped.
                if (clearBattle)
                {
                    currentBattle.Dispose();
                    currentPath.Dispose();
                    currentBattle = null;
                    currentPath = null;
                    clearBattle = false;
                }
            }
            if (removedMonsters.Count > 0)
            {
                foreach (Monster monster in removedMonsters)
                {
                    activeMonsters.Remove(monster);
                    if (sleepingMonsters.Contains(monster))
                    {
                        sleepingMonsters.Remove(monster);
                        if (sleepingMonsters.Count == 0)
                        {
                            // Fires when the last sleeping monster is removed, for example when
                            // the final paused monster dies during time stop.
                            SleepCancelEvent(this, new EventArgs());
                        }
                    }
                    monster.Dispose();
                }
                removedMonsters.Clear();
            }
            foreach (Monster monster in activeMonsters)
            {
                monster.Update(gameTime);
                if (currentGrid != null)
                {
                    monster.UpdateTileLocation(currentGrid);
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (currentPath != null)
            {
                currentPath.Draw(gameTime);
            }
            if (currentBattle != null)
            {
                currentBattle.Draw(gameTime);
            }
            foreach (Monster monster in activeMonsters)
            {
                monster.Draw(gameTime);
            }
        }

        /// <summary>
        /// Disposes monsters from last to first and nulls each slot before clearing the list. The
        /// path is not disposed here.
        /// </summary>
        public override void Dispose()
        {
            if (currentBattle != null)
            {
                currentBattle.Dispose();
            }
            for (int i = activeMonsters.Count - 1; i >= 0; i--)
            {
                activeMonsters[i].Dispose();
                activeMonsters[i] = null;
            }
            activeMonsters.Clear();
            base.Dispose();
        }
    }
}
