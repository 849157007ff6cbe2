/*
 * Central state hub: the StateMachine registers itself as a game component and service, and owns
 * the current scene, the Player, the kingdom map, the unlockables and a set of boolean state flags
 * whose setters notify listener lists. Scene changes go through the CurrentScene setter. A few
 * scenes switch at once; the rest start a black fade, and Update performs the real SwitchScene
 * when the overlay reaches full opacity. Saves and options are written to a storage container with
 * XmlSerializer, and the storage device is picked through Guide dialogs whose async callbacks
 * chain back into a caller-supplied EventHandler. The expected call order is: construction,
 * Initialize (loads the fade texture), LoadDatabases (map, monsters, skills, battles, generals,
 * unlockables), and then NewGame or LoadGame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using NothingEngine;
using Microsoft.Xna.Framework.Graphics;
using Tower_Defense.Objects;
using Tower_Defense.Generals;
using Microsoft.Xna.Framework.Input;
using NothingEngine.Scenes;
using Tower_Defense.Scenes;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Tower_Defense.Generals.Skills;
using Tower_Defense.Units;
using NothingEngine.Managers;
using Tower_Defense.Unlockables;
using NothingEngine.Particles;
using NothingEngine.Objects;
using Tower_Defense.Battles;
using NothingEngine.User_Interface;
using Tower_Defense.DataTypes;
using Microsoft.Xna.Framework.GamerServices;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using System.Reflection;
using System.Collections;


namespace Tower_Defense.State_Machine
{
    /// <summary>
    /// DrawOrder is set to Int32.MaxValue in the constructor, so this component draws after the
    /// others and its fade overlay lands on top of every scene.
    /// </summary>
    public class StateMachine : DrawableGameBaseComponent
    {
        #region Enumerations

        /// <summary>
        /// Each member's ToString() is used as the scene id in sceneManager.SceneList, and
        /// Enum.Parse turns sceneManager.LastScene.objectID back into a member. A scene's objectID
        /// therefore has to spell a member name exactly, or StartButton and JumpToLastScene throw.
        /// </summary>
        public enum Scenes
        {
            Game,
            Logo,
            Map,
            Menu,
            Pause,
            Save,
            Load,
            Splash,
            Upgrade,
            HowToPlay,
            Intro,
            Bestiary,
            Credits,
            Finale,
            Options,
            BuyItNow,
            HelpAndOptions
        }
        #endregion
        #region Constant Values
        /// <summary>
        /// Content-pipeline asset paths for the general portraits. LoadGame reuses them when it
        /// rebuilds each General from saved data.
        /// </summary>
        private const string njalImage = "Characters\\Generals\\Njal";
        private const string rosealiaImage = "Characters\\Generals\\Rosealia";
        private const string richardImage = "Characters\\Generals\\Richard";
        private const string miscImage = "spritemanImage";
        /// <summary>
        /// Loaded as KingdomMapData by SetupKingdomMap, and again by LoadGame when kingdomMap is
        /// still null.
        /// </summary>
        private const string KingdomMapProject = "Kingdom Map\\tower defense kingdom";
        private const string IntroPanel = "User Interface\\Intro Page";
        private const string SaveLoadPanel = "Backgrounds\\Parchment Background";
        private const string LoadGameMessageAsset = "Messages\\Loading Game Message";
        private const string SaveGameMessageAsset = "Messages\\Saving Game Message";

        /// <summary>
        /// Gold for a fresh game in NewGame, and the starting value of the public BattleRunningGold
        /// field.
        /// </summary>
        private const int startingGold = 3000;
        private const float Gamma = -0.2f;
        private const string BlackTextureAsset = "User Interface\\Black Texture";
        /// <summary>
        /// Fade parameters, trace: alpha starts at 1 and rises 5 per step, and 0.001 s is shorter
        /// than a normal frame, so one step happens per Update. 1 + 5*51 = 256 is clamped to 255
        /// after 51 frames; the fade back down then takes 51 more frames, since 255 - 5*51 = 0.
        /// </summary>
        private const int startingAlpha = 1;
        private const int startingFadeIncrement = 5;
        private const double startingFadeDelay = 0.001;
        /// <summary>
        /// Container name opened by SetupOptions, SaveOptions and DestroyOptions. It holds
        /// Options.xml.
        /// </summary>
        private const string FileContainer = "Knights Of Jadora SaveData";
        #endregion
        #region Constructor
        /// <summary>
        /// Field initializers run before the constructor body, so the SpriteBatch service must
        /// already be registered when the StateMachine is created, or Draw has no batch to use.
        /// </summary>
        SpriteBatch spriteBatch = Component.GetService<SpriteBatch>();
        /// <summary>
        /// The constructor wires this instance into the engine: it caches the scene manager and
        /// input helper, adds itself to Game.Components so Update and Draw are called, registers
        /// itself and a placeholder Player as services, and hooks the console and gamer sign-in
        /// events.
        /// </summary>
        public StateMachine(string id)
            : base(id)
        {
            sceneManager = Component.GetService<SceneManager>();
            inputHelper = Component.GetService<InputHelper>();
            Component.Game.Components.Add(this);
            Component.AddService<StateMachine>(this);
            // Every listener list is created here, before any subscriber can reach the custom
            // event accessors below; those accessors dereference the lists directly.
            PauseEvents = new List<statechangedeventdelegate>();
            ConsoleUpEvents = new List<statechangedeventdelegate>();
            PickingUnitEvents = new List<statechangedeventdelegate>();
            PlacingUnitEvents = new List<statechangedeventdelegate>();
            PickingUnlockEvents = new List<statechangedeventdelegate>();
            SavingEvents = new List<statechangedeventdelegate>();
            LoadingEvents = new List<statechangedeventdelegate>();
            SceneChangedEvents = new List<statechangedeventdelegate>();
            PlacingUnitAcceptedEvents = new List<statechangedeventdelegate>();
            PlacingUnitCancelledEvents = new List<statechangedeventdelegate>();
            player = new Player("Player");
            Component.AddService<Player>(player);
            // When a console service exists, its visibility is mirrored into ConsoleUp, so
            // ConsoleUpChanged listeners fire on every show or hide.
            NothingEngine.Console.ConsoleManager console = Component.GetService<NothingEngine.Console.ConsoleManager>();
            if (console != null)
            {
                console.VisibleChanged += delegate { ConsoleUp = console.Visible; };
            }
            DrawOrder = Int32.MaxValue;
            // On sign-out the gamer's slot is cleared. If the signed-out gamer was the active
            // player, there is no active player any more: the menu's unlock button is refreshed
            // and the game returns to Splash, which switches at once without a fade.
            Microsoft.Xna.Framework.GamerServices.SignedInGamer.SignedOut += new EventHandler<Microsoft.Xna.Framework.GamerServices.SignedOutEventArgs>(
                delegate(object s, Microsoft.Xna.Framework.GamerServices.SignedOutEventArgs e)
                {
                    inputHelper.CurrentGamers[e.Gamer.PlayerIndex] = null;
                    if (inputHelper.CurrentPlayer != null)
                    {
                        // CurrentPlayer is a nullable PlayerIndex, so this comparison only matches
                        // after the null check above has passed.
                        if (e.Gamer.PlayerIndex == inputHelper.CurrentPlayer)
                        {
                            inputHelper.CurrentPlayer = null;
                            if (sceneManager.Contains(Scenes.Menu.ToString()))
                            {
                                ((MenuScene)sceneManager.SceneList[Scenes.Menu.ToString()]).
                                    UpdateUnlockGameButton();
                            }
                            CurrentScene = Scenes.Splash;
                        }
                    }
                });
            // On sign-in the gamer is stored in their slot. Only a sign-in by the active player
            // refreshes the menu's unlock button, and only if the Menu scene has already been
            // built.
            Microsoft.Xna.Framework.GamerServices.SignedInGamer.SignedIn += new EventHandler<Microsoft.Xna.Framework.GamerServices.SignedInEventArgs>(
                delegate(Object s, Microsoft.Xna.Framework.GamerServices.SignedInEventArgs e)
                {
                    inputHelper.CurrentGamers[e.Gamer.PlayerIndex] = e.Gamer;
                    if (inputHelper.CurrentPlayer != null)
                    {
                        if (e.Gamer.PlayerIndex == inputHelper.CurrentPlayer && sceneManager.Contains(Scenes.Menu.ToString()))
                        {
                            ((MenuScene)sceneManager.SceneList[Scenes.Menu.ToString()]).
                                UpdateUnlockGameButton();
                        }
                    }
                });
        }
        #endregion
        #region Pause Event

        /// <summary>
        /// The custom accessors keep handlers in plain lists instead of a multicast delegate.
        /// FireEvent calls them in subscription order, and subscribing the same handler twice makes
        /// it run twice.
        /// </summary>
        public event statechangedeventdelegate PauseChanged
        {
            add 
            {
                PauseEvents.Add(value);
            }
            remove
            {
                PauseEvents.Remove(value);
            }
        }

        public event statechangedeventdelegate ConsoleUpChanged
        {
            add
            {
                ConsoleUpEvents.Add(value);
            }
            remove
            {
                ConsoleUpEvents.Remove(value);
            }
        }

        public event statechangedeventdelegate PickingUnitChanged
        {
            add
            {
                PickingUnitEvents.Add(value);
            }
            remove
            {
                PickingUnitEvents.Remove(value);
            }
        }

        public event statechangedeventdelegate PlacingUnitChanged
        {
            add
            {
                PlacingUnitEvents.Add(value);
            }
            remove
            {
                PlacingUnitEvents.Remove(value);
            }
        }

        public event statechangedeventdelegate PickingUnlockChanged
        {
            add
            {
                PickingUnlockEvents.Add(value);
            }
            remove
            {
                PickingUnlockEvents.Remove(value);
            }
        }
        public event statechangedeventdelegate SavingChanged
        {
            add
            {
                SavingEvents.Add(value);
            }
            remove
            {
                SavingEvents.Remove(value);
            }
        }
        public event statechangedeventdelegate LoadingChanged
        {
            add
            {
                LoadingEvents.Add(value);
            }
            remove
            {
                LoadingEvents.Remove(value);
            }
        }
        public event statechangedeventdelegate SceneChanged
        {
            add
            {
                SceneChangedEvents.Add(value);
            }
            remove
            {
                SceneChangedEvents.Remove(value);
            }

        }

        /// <summary>
        /// This is the one event whose add accessor skips a handler that is already in the list, so
        /// repeated subscription still yields a single call per fire.
        /// </summary>
        public event statechangedeventdelegate PlacingUnitAccepted
        {
            add
            {
                if (!(PlacingUnitAcceptedEvents.Contains(value)))
                {
                    PlacingUnitAcceptedEvents.Add(value);
                }
            }
            remove
            {
                PlacingUnitAcceptedEvents.Remove(value);
            }
        }

        public event statechangedeventdelegate PlacingUnitCancelled
        {
            add
            {
                PlacingUnitCancelledEvents.Add(value);
            }
            remove
            {
                PlacingUnitCancelledEvents.Remove(value);
            }
        }


        /// <summary>
        /// Every handler receives this StateMachine as its argument. The list is enumerated
        /// directly, so a handler that subscribes or unsubscribes on the same event while it fires
        /// makes List enumeration throw InvalidOperationException.
        /// </summary>
        private void FireEvent(List<statechangedeventdelegate> events)
        {
            foreach (statechangedeventdelegate e in events)
            {
                e(this);
            }
        }
        #endregion
        #region Keys and Buttons
        private Buttons[] radialCallupButtons = { Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight, Buttons.DPadUp };
        private Keys[] radialCallupKeys = { Keys.Up, Keys.Down, Keys.Left, Keys.Right };
        private Keys[] backKeys = { Keys.Back, Keys.Escape };
        #endregion
        #region Battle Scale List
        /// <summary>
        /// Maps a battle id to a float factor. setBattleScale fills it, AdjustScale overrides
        /// single entries, and GetBattleScale reads it.
        /// </summary>
        private Dictionary<string, float> battlescale = new Dictionary<string, float>();
        
        /// <summary>
        /// The indexer assignment adds the id when it is absent and overwrites it when present, so
        /// this never throws on duplicates.
        /// </summary>
        public void AdjustScale(string id, float value)
        {
            battlescale[id] = value;
        }

        /// <summary>
        /// Clearing first means a repeated call rebuilds the table instead of throwing
        /// ArgumentException from Add on keys that already exist. Any values set through
        /// AdjustScale are lost when this runs.
        /// </summary>
        private void setBattleScale()
        {
            battlescale.Clear();
            battlescale.Add("CalM", 1f);
            battlescale.Add("Del1", 1f);
            battlescale.Add("Kaz1", 1f);
            battlescale.Add("MerM", 1.1f);
            battlescale.Add("Kaz2", 2.15f);
            battlescale.Add("Cal1", 1.55f);
            battlescale.Add("Rhe1", 1.5f);
            battlescale.Add("SarM", 2.4f);
            battlescale.Add("Myo1", 2.5f);
            battlescale.Add("Tam1", 2.5f);
            battlescale.Add("Per1", 2.6f);
            battlescale.Add("Sil1", 2.5f);
            battlescale.Add("Sle1", 2.5f);
            battlescale.Add("PerM", 2.8f);
            battlescale.Add("Grim1", 2.75f);
            battlescale.Add("Sha1", 3f);
            battlescale.Add("Sha2", 3.35f);
            battlescale.Add("Cal2", 2.55f);
            battlescale.Add("Myo2", 2.95f);
            battlescale.Add("Tir1", 2.55f);
            battlescale.Add("Mer1", 2.5f);
            battlescale.Add("ShaM", 2.4f);
            battlescale.Add("Del2", 2.75f);
            battlescale.Add("Mer2", 3.15f);
            battlescale.Add("Sar1", 3.3f);
            battlescale.Add("Sil2", 3.15f);
            battlescale.Add("Rhe2", 3.1f);
            battlescale.Add("Per2", 3.2f);
            battlescale.Add("TirM", 3.15f);
            battlescale.Add("Sle2", 3.1f);
            battlescale.Add("Grim2", 2.85f);
            battlescale.Add("Tir2", 2.85f);
            battlescale.Add("Sar2", 2.65f);
            battlescale.Add("Tam2", 1.75f);
            battlescale.Add("TamM", 1.5f);
            
            
        }

        /// <summary>
        /// An id that is not in the table throws KeyNotFoundException; there is no fallback value.
        /// </summary>
        public float GetBattleScale(string id)
        {
            return battlescale[id];
        }
        #endregion
        #region Member Variables


        /// <summary>
        /// Until the first SwitchScene, this holds Game, the enum's zero value.
        /// </summary>
        private Scenes currentScene;
        private SceneManager sceneManager;
        private InputHelper inputHelper;
        private bool consoleUp = false;
        private bool pickingUnit = false;
        private bool placingUnit = false;
        private bool pickingUnlock = false;
        private bool saving = false;
        private bool loading = false;
        private bool paused = false;
        /// <summary>
        /// Set by StartClock. While true, Update advances gameClock by each frame's elapsed time.
        /// </summary>
        private bool clockRunning = false;
        /// <summary>
        /// Used as an elapsed play-time counter: NewGame starts it from new DateTime(), and
        /// LoadGame starts it from the saved TotalTimePlayed.
        /// </summary>
        private DateTime gameClock;
        private List<statechangedeventdelegate> PauseEvents;
        private List<statechangedeventdelegate> ConsoleUpEvents;
        private List<statechangedeventdelegate> PickingUnitEvents;
        private List<statechangedeventdelegate> PlacingUnitEvents;
        private List<statechangedeventdelegate> PickingUnlockEvents;
        private List<statechangedeventdelegate> SavingEvents;
        private List<statechangedeventdelegate> LoadingEvents;
        private List<statechangedeventdelegate> SceneChangedEvents;
        private List<statechangedeventdelegate> PlacingUnitAcceptedEvents;
        private List<statechangedeventdelegate> PlacingUnitCancelledEvents;
        private Player player;
        private string errorFilename;
        public int BattleRunningGold = startingGold;
        /// <summary>
        /// Keyed by each unlockable's type name in CreateUnlockables. LoadGame resolves saved
        /// unlockable and slot ids through this dictionary.
        /// </summary>
        private Dictionary<string, Unlockable> Unlockables;
        /// <summary>
        /// Extra types handed to XmlSerializer so the SaveData graph, including the skill
        /// subclasses stored behind the Skill base type, can be written and read. SaveGame and
        /// LoadGame must use the same list, or files written by one will not read in the other.
        /// </summary>
        private Type[] saveDataTypes = { typeof(LocationReport), typeof(GeneralData), typeof(UnitData), typeof(Skill), typeof(DamageType), typeof(DictionaryEntry), typeof(LocationReport.GoldStat), typeof(string[]),typeof(DiplomacySkill)
                                           , typeof(DisciplineSkill), typeof(DutySkill), typeof(BarterSkill), typeof(LeadershipSkill), typeof(AccuracySkill), typeof(KnowledgeSkill), typeof(LoreSkill), typeof(FocusSkill)};

        private KingdomMap kingdomMap;
        private SkillDatabase skillDatabase;
        /// <summary>
        /// Set by SwitchScene when leaving Map or Game. Back and StartButton use it to return from
        /// Pause and to decide whether effects audio should resume.
        /// </summary>
        private Scenes lastPlayScene;
        /// <summary>
        /// Set when leaving Menu or Pause. It is read by JumpToLastMenu.
        /// </summary>
        private Scenes lastMenuScene;
        /// <summary>
        /// The target of a pending fade. Update passes it to SwitchScene once alpha reaches 255.
        /// </summary>
        private Scenes nextScene;
        /// <summary>
        /// CancelEnabled reads true only when this flag and its copy from the previous Update are
        /// both true. A flag turned back on during a frame therefore lets Start and Back act one
        /// frame later.
        /// </summary>
        private bool cancelEnabled = true;
        private bool oldCancelEnabled = true;
        public Dictionary<string, MonsterData> MonsterList;
        /// <summary>
        /// Starts true, so if the first Update already finds the game out of trial mode, the unlock
        /// branch runs once.
        /// </summary>
        private bool wasInTrialMode = true;
        /// <summary>
        /// Filled in LoadDatabases with one BattleInformation per BattleCollectionRecord, keyed by
        /// BattleID.
        /// </summary>
        private Dictionary<string, BattleInformation> battleInfoList = new Dictionary<string, BattleInformation>();
        private Texture2D blackTexture;
        private bool fadeOut;
        private bool fadeIn;
        /// <summary>
        /// Update ticks unlockables only once CreateUnlockables has built the dictionary, so frames
        /// before LoadDatabases skip it.
        /// </summary>
        private bool unlockablesCreated = false;
        private int alphaValue = startingAlpha;
        private int fadeIncrement = startingFadeIncrement;
        private double fadeDelay = startingFadeDelay;
        private Buttons[] backButtons = { Buttons.B, Buttons.Back };
        /// <summary>
        /// Four rows of five names. MapDomainWidth (4) and MapDomainHeight (5) match the row count
        /// and the row length respectively. LoadMap's new-game coordinate Point(0, 2) points at
        /// "Caldonia" in row 0, column 2.
        /// </summary>
        public string[][] KingdomMapDomain = {
            new string[]{"Mercia", "Myoria", "Caldonia", "Kaz-Ur", "Sarpur"}, 
            new string[]{"Delmoor", "U", "Perusia", "Werndor", "R"}, 
            new string[]{"Silvos", "U", "Slevin", "U", "Rhems"}, 
            new string[]{"Grimwold", "U", "Shadowmist", "U", "Tira"}
        };
        public const int MapDomainWidth = 4;
        public const int MapDomainHeight = 5;
        public bool BattleRunning = false;
        public OptionsData Options;
        /// <summary>
        /// Extra serializer types used only when SetupOptions reads Options.xml.
        /// </summary>
        private Type[] optionsTypes = { typeof(float)};
        public bool DisplayMouse = false;

        #endregion

        #region Accessors

        public Dictionary<string, BattleInformation> BattleInfoList
        {
            get { return battleInfoList; }
            set { battleInfoList = value; }
        }
        /// <summary>
        /// Each setter below stores the value and then fires its listener list on every assignment,
        /// even when the value did not change.
        /// </summary>
        public bool ConsoleUp
        {
            get { return consoleUp; }
            set 
            { 
                consoleUp = value;
                FireEvent(ConsoleUpEvents);
            }
        }
        /// <summary>
        /// Reads and writes the same consoleUp field as ConsoleUp and fires the same
        /// ConsoleUpChanged listeners.
        /// </summary>
        public bool ConsoleUp2
        {
            get { return consoleUp; }
            set
            {
                consoleUp = value;
                FireEvent(ConsoleUpEvents);
            }
        }
        public bool PickingUnit
        {
            get { return pickingUnit; }
            set 
            { 
                pickingUnit = value;
                FireEvent(PickingUnitEvents);
            }
        }
        public bool PlacingUnit
        {
            get { return placingUnit; }
            set 
            {
                placingUnit = value;
                FireEvent(PlacingUnitEvents);
            }
        }
        public bool PickingUnlock
        {
            get { return pickingUnlock; }
            set
            {
                pickingUnlock = value;
                FireEvent(PickingUnlockEvents);
            }
        }

        public bool Saving
        {
            get { return saving; }
            set
            {
                saving = value;
                FireEvent(SavingEvents);
            }
        }

        public bool Loading
        {
            get { return loading; }
            set
            {
                loading = value; 
                FireEvent(LoadingEvents);
            }
        }
        public bool Paused
        {
            get { return paused; }
            set 
            { 
                paused = value;
                FireEvent(PauseEvents);
            }
        }

        #endregion

        /// <summary>
        /// Loads options in one of three ways. With a connected device and Options.xml present, it
        /// deserializes the file. With a connected device but no file, it creates defaults and
        /// writes them back. With no device, it uses defaults without saving. In every case the
        /// music and effects categories of the AudioManager are then set from the result, so that
        /// service must exist.
        /// </summary>
        public void SetupOptions()
        {
            if (Component.GetService<StorageDevice>() != null  && Component.GetService<StorageDevice>().IsConnected)
            {
                StorageContainer container = Helpers.OpenContainer(Component.GetService<StorageDevice>(),
                    FileContainer);
                // Inside the try, the stream is closed after a successful read. The catch closes
                // it too, so a failed deserialization does not leave the file open before the
                // deletion attempt.
                if (container.FileExists("Options.xml"))
                {
                    Stream fileStream = null;
                    try
                    {
                        fileStream = container.OpenFile("Options.xml", FileMode.Open);
                        XmlSerializer xmlSaver = new XmlSerializer(typeof(OptionsData), this.optionsTypes);
                        this.Options = (OptionsData)xmlSaver.Deserialize(fileStream);

                        fileStream.Close();
                        
                    }
                    catch (Exception)
                    {
                        // Recovery from an unreadable file: close the stream, try to delete
                        // Options.xml while the device is still connected (ignoring any failure),
                        // fall back to default options, and tell the player with an error box. The
                        // next SaveOptions writes a valid file again.
                        if (fileStream != null)
                        {
                            fileStream.Close();
                        }
                        if (container != null)
                        {
                            if (Component.GetService<StorageDevice>() != null && Component.GetService<StorageDevice>().IsConnected)
                            {
                                try
                                {
                                    container.DeleteFile("Options.xml");
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                        Options = new OptionsData();
                        DisplayErrorMessage("Load Error", "Unable to load options file. Your settings have been reset!");
                    }
                    // Reached after both the success path and the catch, so the container is
                    // released in either case.
                    container.Dispose();
                    
                }
                else
                {
                    container.Dispose();
                    Options = new OptionsData();
                    // A first run with a device writes the default options at once, so the next
                    // SetupOptions finds the file.
                    SaveOptions();
                }
                
            }
            else
            {
                this.Options = new OptionsData();
            }
            Component.GetService<AudioManager>().SetCatagoryVolume("Music", Options.MusicLevel);
            Component.GetService<AudioManager>().SetCatagoryVolume("Effects", Options.EffectsLevel);
        }

        /// <summary>
        /// Does nothing without a connected device. The serialization itself is done by
        /// OptionsData.Save.
        /// </summary>
        public void SaveOptions()
        {
            if (this.StorageDeviceSet)
            {

                StorageContainer container = Helpers.OpenContainer(
                    Component.GetService<StorageDevice>(), FileContainer);
                this.Options.Save(container, "Options.xml");
                container.Dispose();
            }
        }

        /// <summary>
        /// Overwrites Options.xml with a JunkData document. Its root element is not an OptionsData,
        /// so the next SetupOptions fails to deserialize it, deletes it and restores defaults
        /// through the catch path.
        /// </summary>
        public void DestroyOptions()
        {
            if (this.StorageDeviceSet)
            {

                StorageContainer container = Helpers.OpenContainer(Component.GetService<StorageDevice>(),
                    FileContainer);
                Stream src = container.OpenFile("Options.xml", FileMode.Create);
                XmlSerializer xmlSaver = new XmlSerializer(typeof(JunkData));
                xmlSaver.Serialize(src, new JunkData());
                src.Close();

                container.Dispose();
            }
        }
        /// <summary>
        /// Requires LoadDatabases to have run, because it uses skillDatabase, the Unlockables
        /// dictionary and kingdomMap. It replaces the player, builds the four generals and their
        /// unit rosters, grants and equips the Sleep unlockable, sets starting gold, creates one
        /// empty report per map location, starts the clock at zero and hands over to LoadMap in
        /// new-game mode.
        /// </summary>
        public void NewGame()
        {
            
            this.Paused = false;
            this.BattleRunning = false;
            player = new Player("Player");
            // Each general must exist before its AddUnitsTo call, because the unit constructors
            // receive the player's General object.
            CreateRichard();
            CreateNjal();
            CreateRosealia();
            CreateMisc();
            AddUnitsToRichard();
            AddUnitsToNjal();
            AddUnitsToRosealia();
            AddUnitsToMisc();
            // The Sleep unlockable is both owned and placed in slot 0 of a fresh four-slot array;
            // the other three slots start null.
            player.Unlockables.Add(this.Unlockables[typeof(SleepUnlockable).Name]);
            player.UnlockableSlots = new Unlockable[4];
            player.UnlockableSlots[0] = GetUnlockable(typeof(SleepUnlockable).Name);
            player.Gold = startingGold;
            player.LocationReports = new Dictionary<string, LocationReport>();
            LocationReport thisReport;
            // One report per map location keyed by LocationName. Two locations with the same name
            // would make Add throw.
            foreach (MapLocation thisLocation in kingdomMap.MapLocations)
            {
                thisReport = new LocationReport();
                thisReport.LocationName = thisLocation.LocationName;
                player.LocationReports.Add(thisReport.LocationName, thisReport);
            }
            // Fills every report's mission table with a fresh GoldStat per battle id of that
            // location.
            this.InitializeLocationReports();
            player.LastBattleName = "Intro";
            StartClock(new DateTime());
            // newGame true makes LoadMap select Caldonia and route to the Intro scene instead of
            // the map.
            this.LoadMap(kingdomMap, true, null);
            
        }

        /// <summary>
        /// Builds the map from content, places it at depth 1 and updates it once with the given
        /// game time before any scene uses it.
        /// </summary>
        private void SetupKingdomMap(GameTime gameTime)
        {
            this.kingdomMap = new KingdomMap("kindomMap", Component.Game.Content.Load<KingdomMapData>(KingdomMapProject));
            this.kingdomMap.Position = new Vector3(0, 0, 1);
            this.kingdomMap.Update(gameTime);
        }

        /// <summary>
        /// The skill dictionary keys are display names, and each value comes from the shared
        /// SkillDatabase. Both equipment slots start empty.
        /// </summary>
        private void CreateNjal()
        {
            General myGeneral = new General("Njal", "Njal", "Spellbringer", 
                Component.Game.Content.Load<Texture2D>(njalImage), Generals.Generals.Njal);
            myGeneral.Skills.Add("Knowledge", skillDatabase.GetSkill<KnowledgeSkill>());
            myGeneral.Skills.Add("Lore", skillDatabase.GetSkill<LoreSkill>());
            myGeneral.Skills.Add("Focus", skillDatabase.GetSkill<FocusSkill>());
            myGeneral.Slot1 = null;
            myGeneral.Slot2 = null;
            player.Njal = myGeneral;
        }

        /// <summary>
        /// Unit dictionary keys are what lookups by unit name use; each unit is tied to Njal
        /// through its constructor.
        /// </summary>
        private void AddUnitsToNjal()
        {
            player.Njal.Units.Add("Novices", new Novices("NovicesGeneralUnit", player.Njal, null));
            player.Njal.Units.Add("Griffon", new Griffon("GriffonGeneralUnit", player.Njal, null));
            player.Njal.Units.Add("Golem", new Golem("GolemGeneralUnit", player.Njal, null));
            player.Njal.Units.Add("Meteor", new Meteor("MeteorGeneralUnit", player.Njal, null));
        }

        private void CreateRichard()
        {
            General myGeneral = new General("Richard", "Sir Richard", "The Paladin", 
                Component.Game.Content.Load<Texture2D>(richardImage), Generals.Generals.Richard);
            myGeneral.Skills.Add("Diplomacy", skillDatabase.GetSkill<DiplomacySkill>());
            myGeneral.Skills.Add("Discipline", skillDatabase.GetSkill<DisciplineSkill>());
            myGeneral.Skills.Add("Duty", skillDatabase.GetSkill<DutySkill>());
            myGeneral.Slot1 = null;
            myGeneral.Slot2 = null;
            player.Richard = myGeneral;
        }

        /// <summary>
        /// Three of the four keys differ from the class they hold: "Halberdier" holds a Lancer and
        /// "Berzerker" a Swordsman. Callers must use the key, not the class name.
        /// </summary>
        private void AddUnitsToRichard()
        {
            player.Richard.Units.Add("Spearman", new Spearman("SpearmanGeneralUnit", player.Richard, null));
            player.Richard.Units.Add("Halberdier", new Lancer("LancerGeneralUnit", player.Richard, null));
            player.Richard.Units.Add("Berzerker", new Swordsman("SwordsmanGeneralUnit", player.Richard, null));
            player.Richard.Units.Add("Knight", new Knight("KnightGeneralUnit", player.Richard, null));
        }
        private void CreateRosealia()
        {
            General myGeneral = new General("Rosealia", "Rosealia", "Julii", 
                Component.Game.Content.Load<Texture2D>(rosealiaImage), Generals.Generals.Rosealia);
            myGeneral.Skills.Add("Barter", skillDatabase.GetSkill<BarterSkill>());
            myGeneral.Skills.Add("Leadership", skillDatabase.GetSkill<LeadershipSkill>());
            myGeneral.Skills.Add("Accuracy", skillDatabase.GetSkill<AccuracySkill>());
            myGeneral.Slot1 = null;
            myGeneral.Slot2 = null;
            player.Rosealia = myGeneral;
        }
        /// <summary>
        /// The "Peltist" key holds a MountedArcher. The other keys match their classes.
        /// </summary>
        private void AddUnitsToRosealia()
        {
            player.Rosealia.Units.Add("Peltist", new MountedArcher("MountedArcherGeneralUnit", player.Rosealia, null));
            player.Rosealia.Units.Add("Archers", new Archers("ArchersGeneralUnit", player.Rosealia, null));
            player.Rosealia.Units.Add("Crossbowman", new Crossbowman("CrossbowmanGeneralUnit", player.Rosealia, null));
            player.Rosealia.Units.Add("Cannon", new Cannon("CannonGeneralUnit", player.Rosealia, null));
        }
        /// <summary>
        /// The Misc general gets Rosealia's portrait and no skills, and SaveGame does not write it;
        /// LoadGame rebuilds it only when the player has none.
        /// </summary>
        private void CreateMisc()
        {
            General myGeneral = new General("Misc", "Misc", "Misc", Component.Game.Content.Load<Texture2D>(
                rosealiaImage), Generals.Generals.Misc);
            myGeneral.Slot1 = null;
            myGeneral.Slot2 = null;
            player.Misc = myGeneral;
        }
        private void AddUnitsToMisc()
        {
            player.Misc.Units.Add("LitOil", new LitOil("LitOilMiscUnit", player.Misc, null));
            player.Misc.Units.Add("TarPit", new TarPit("TarPitMiscUnit", player.Misc, null));
            player.Misc.Units.Add("PitTrap", new PitTrap("PitTrapMiscUnit", player.Misc, null));
            player.Misc.Units.Add("Barricade", new Barricade("BarricadeMiscUnit", player.Misc, null));
        }

        public DateTime GameClock
        {
            get { return gameClock; }
            set { gameClock = value; }
        }

        /// <summary>
        /// Restores a saved game from the container. It clears pause and battle flags, resets
        /// cooldowns and deserializes SaveData with the same extra types SaveGame uses. It then
        /// rebuilds the three generals with their equipped slots, the owned unlockables and the
        /// slot array, and copies exp, gold and last battle and town from fileInfo rather than from
        /// the file. Errors opening or parsing the file are not caught here. It always returns true
        /// once it gets to the end.
        /// </summary>
        public bool LoadGame(StorageContainer container, SaveFileInfo fileInfo)
        {
            this.Paused = false;
            this.BattleRunning = false;
            this.ResetUnlockablesCooldowns();
            Stream src = container.OpenFile(fileInfo.FileName, FileMode.Open);
            XmlSerializer deserializer = new XmlSerializer(typeof(SaveData), saveDataTypes);
            SaveData loadData = (SaveData)deserializer.Deserialize(src);
            src.Close();
            player.LocationReports = loadData.LocationReports;
            player.MissionsCompleted = loadData.MissionsCompleted;
            Unlockable slot1;
            Unlockable slot2;
            // An empty or null saved slot id means an empty slot. Any other id must be a key in
            // Unlockables, or KeyNotFoundException is thrown.
            if (!string.IsNullOrEmpty(loadData.Njal.slot1ID))
            {
                slot1 = Unlockables[loadData.Njal.slot1ID];
            }
            else
            {
                slot1 = null;
            }
            if (!string.IsNullOrEmpty(loadData.Njal.slot2ID))
            {
                slot2 = Unlockables[loadData.Njal.slot2ID];
            }
            else
            {
                slot2 = null;
            }
            player.Njal = new General("Njal", Component.Game.Content.Load<Texture2D>(njalImage), Generals.Generals.Njal, loadData.Njal, slot1, slot2);

            if (!string.IsNullOrEmpty(loadData.Richard.slot1ID))
            {
                slot1 = Unlockables[loadData.Richard.slot1ID];
            }
            else
            {
                slot1 = null;
            }
            if (!string.IsNullOrEmpty(loadData.Richard.slot2ID))
            {
                slot2 = Unlockables[loadData.Richard.slot2ID];
            }
            else
            {
                slot2 = null;
            }
            player.Richard = new General("Richard", Component.Game.Content.Load<Texture2D>(richardImage), Generals.Generals.Richard, loadData.Richard, slot1, slot2);

            if (!string.IsNullOrEmpty(loadData.Rosealia.slot1ID))
            {
                slot1 = Unlockables[loadData.Rosealia.slot1ID];
            }
            else
            {
                slot1 = null;
            }
            if (!string.IsNullOrEmpty(loadData.Rosealia.slot2ID))
            {
                slot2 = Unlockables[loadData.Rosealia.slot2ID];
            }
            else
            {
                slot2 = null;
            }

            player.Rosealia = new General("Rosealia", Component.Game.Content.Load<Texture2D>(rosealiaImage), Generals.Generals.Rosealia, loadData.Rosealia, slot1, slot2);
            // Misc data is not part of SaveData, so an existing Misc general and its units carry
            // over from the current player unchanged.
            if (player.Misc == null)
            {
                CreateMisc();
                AddUnitsToMisc();
            }
            // Owned unlockables are replaced, not merged, so anything held before the load is
            // dropped.
            player.Unlockables.Clear();
            foreach (string id in loadData.UnlockablesIDs)
            {
                player.Unlockables.Add(this.Unlockables[id]);
            }

            // The slot array takes the saved length. A null saved entry stays null because new
            // arrays start with null elements.
            player.UnlockableSlots = new Unlockable[loadData.UnlockableSlotsIDs.Count()];
            for (int i = 0; i < player.UnlockableSlots.Count(); i++)
            {
                if (loadData.UnlockableSlotsIDs[i] != null)
                {
                    player.UnlockableSlots[i] = this.Unlockables[loadData.UnlockableSlotsIDs[i]];
                }
            }
            
            player.CurrentExpTotal = fileInfo.CurrentExp;
            player.Gold = fileInfo.CurrentGold;
            player.LastBattleName = fileInfo.LastBattle;
            player.LastTownName = fileInfo.LastTown;
            // Loading straight from the menu may happen before NewGame; the map is created here if
            // LoadDatabases has not left one.
            if (this.kingdomMap == null)
            {
                this.kingdomMap = new KingdomMap("kindomMap", Component.Game.Content.Load<KingdomMapData>(KingdomMapProject));
            }
            // LoadMap with newGame false selects the saved town and switches to the Map scene.
            this.LoadMap(kingdomMap, false, fileInfo);
            this.StartClock(fileInfo.TotalTimePlayed);
            // Emitters left from the previous session are cleared, so they do not carry into the
            // loaded game.
            Component.GetService<ParticleEngine>().ClearEmitters();
            return true;
        }

        private void StartClock(DateTime startTime)
        {
            this.gameClock = startTime;
            clockRunning = true;
        }

        /// <summary>
        /// Builds the SaveData in memory from the player, then writes it only when a device is
        /// connected; otherwise nothing is written and false is returned. FileMode.Create replaces
        /// any existing file of that name. Exp, gold, town and play time are not stored in SaveData
        /// here; LoadGame reads them from SaveFileInfo.
        /// </summary>
        public bool SaveGame(StorageContainer container, string fileName)
        {
            SaveData saveData = new SaveData();
            saveData.LocationReports = player.LocationReports;
            saveData.MissionsCompleted = player.MissionsCompleted;
            saveData.Njal = player.Njal.GetData();
            saveData.Richard = player.Richard.GetData();
            saveData.Rosealia = player.Rosealia.GetData();
            // Saves each unlockable's objectID. LoadGame looks these ids up in Unlockables, which
            // is keyed by type name, so an unlockable's objectID must equal its type name for a
            // save to load.
            foreach (Unlockable thisUnlockable in player.Unlockables)
            {
                saveData.UnlockablesIDs.Add(thisUnlockable.objectID);
            }
            // The array keeps the slot count and positions, with null left for empty slots, so
            // LoadGame can rebuild the same layout.
            string[] unlockableSlotsIDs = new string[player.UnlockableSlots.Count()];
            for (int i = 0; i < unlockableSlotsIDs.Count(); i++)
            {
                if (player.UnlockableSlots[i] != null)
                {
                    unlockableSlotsIDs[i] = player.UnlockableSlots[i].objectID;
                }
            }
            saveData.UnlockableSlotsIDs = unlockableSlotsIDs;

            if (this.StorageDeviceSet)
            {
                Stream src = container.OpenFile(fileName, FileMode.Create);
                XmlSerializer serializer = new XmlSerializer(typeof(SaveData), saveDataTypes);
                serializer.Serialize(src, saveData);
                src.Close();
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Recurses through InnerException, appending each level after its outer one. An exception
        /// with one inner exception yields four lines: outer message, outer trace, inner message,
        /// inner trace.
        /// </summary>
        private string BuildErrorMessage(Exception e)
        {
            string result = "";
            result += "Message: " + e.Message + "\n";
            result += "Stack Trace: " + e.StackTrace + "\n";
            if (e.InnerException != null)
            {
                result += BuildErrorMessage(e.InnerException);
            }
            return result;
        }

        public Unit BuyUnit(Generals.Generals general, string unitType)
        {
            return this.player.BuyUnit(general, unitType);
        }

        /// <summary>
        /// Every battle id listed under a location gets a fresh GoldStat, replacing any existing
        /// entry, so calling this on loaded reports would wipe their mission progress. Each map
        /// location must already have a report keyed by its name, or the lookup throws.
        /// </summary>
        public void InitializeLocationReports()
        {
            LocationReport thisReport;
            foreach (MapLocation thisLocation in kingdomMap.MapLocations)
            {
                thisReport = player.LocationReports[thisLocation.LocationName];
                foreach (string thisBattleID in thisLocation.BattleIDs)
                {
                    if (!thisReport.MissionsCompleteStatus.Keys.Contains(thisBattleID))
                    {
                        thisReport.MissionsCompleteStatus.Add(thisBattleID, new LocationReport.GoldStat());
                    }
                    else
                    {
                        thisReport.MissionsCompleteStatus[thisBattleID] = new LocationReport.GoldStat();
                    }
                }
            }
        }
        /// <summary>
        /// Performs the actual scene change. It records where it came from, drops transient scenes
        /// (Load, Save, Upgrade, HowToPlay, Bestiary) so they are rebuilt on the next visit,
        /// creates the target if the scene manager lacks it, refreshes Pause and Menu state,
        /// activates the target and fires SceneChanged.
        /// </summary>
        private void SwitchScene(Scenes value)
        {
            // Leaving Game or Map updates lastPlayScene. Going from Game to Map also removes the
            // battle scene, so the next battle needs StartBattle to add a new one.
            if (currentScene == Scenes.Map || currentScene == Scenes.Game)
            {
                lastPlayScene = currentScene;
                if (currentScene == Scenes.Game && value == Scenes.Map)
                {
                    sceneManager.RemoveScene(currentScene.ToString());
                    
                }
            }
            if (currentScene == Scenes.Menu || currentScene == Scenes.Pause)
            {
                lastMenuScene = currentScene;
            }
            
            // Removal happens before the existence check below. Switching from one of these scenes
            // to itself therefore removes it and then builds a fresh instance.
            if (currentScene == Scenes.Load  || currentScene ==Scenes.Save ||
                currentScene == Scenes.Upgrade || currentScene == Scenes.HowToPlay
                || currentScene == Scenes.Bestiary)
            {
                sceneManager.RemoveScene(currentScene.ToString());
            }
            

            if (!(sceneManager.SceneList.ContainsKey(value.ToString())))
            {
                switch (value)
                {
                    // Game (and Map, via default) is never created here; StartBattle and LoadMap
                    // must add those scenes before switching to them, or SetCurrentScene has
                    // nothing to find.
                    case Scenes.Game:
                        
                        break;
                    case Scenes.Logo:
                        sceneManager.AddScene(new LogoScene(value.ToString()));
                        break;
                    case Scenes.Menu:
                        sceneManager.AddScene(new MenuScene(value.ToString()));
                        break;
                    case Scenes.Pause:
                        sceneManager.AddScene(new PauseScene(value.ToString(),!BattleRunning));
                        break;
                    case Scenes.Save:
                        sceneManager.AddScene(new SaveLoadScene(value.ToString(),true));
                        break;
                    case Scenes.Load:
                        sceneManager.AddScene(new SaveLoadScene(value.ToString(),false));
                        break;
                    case Scenes.Splash:
                        // When the Logo scene is showing, it is removed here, so Splash replaces
                        // it and Logo is not kept for a later return.
                        if (sceneManager.CurrentScene.objectID == Scenes.Logo.ToString())
                        {
                            sceneManager.RemoveScene(Scenes.Logo.ToString());
                        }
                        sceneManager.AddScene(new SplashScene(value.ToString()));
                        break;
                    // jumpToMap records whether the upgrade screen was entered from the map, which
                    // is only possible here while currentScene still holds the scene being left.
                    case Scenes.Upgrade:
                        sceneManager.AddScene(new UpgradeUnitsScene(value.ToString()));
                        if (currentScene == Scenes.Map)
                        {
                            ((Tower_Defense.Scenes.UpgradeUnitsScene)(sceneManager.SceneList[value.ToString()])).jumpToMap = true;
                        }
                        else
                        {
                            ((Tower_Defense.Scenes.UpgradeUnitsScene)(sceneManager.SceneList[value.ToString()])).jumpToMap = false;
                        }
                        break;
                    case Scenes.HowToPlay:
                        sceneManager.AddScene(new HowToPlayScene(value.ToString()));
                        break;

                    case Scenes.Bestiary:
                        sceneManager.AddScene(new BestiaryScene(value.ToString()));
                        break;

                    case Scenes.Intro:
                        sceneManager.AddScene(new IntroScene(value.ToString()));
                        break;
                    case Scenes.Credits:
                        sceneManager.AddScene(new CreditsScene(value.ToString()));
                        break;

                    case Scenes.Finale:
                        sceneManager.AddScene(new FinaleScene(value.ToString()));
                        break;
                    case Scenes.Options:
                        sceneManager.AddScene(new OptionsScene(value.ToString()));
                        break;
                    case Scenes.BuyItNow:
                        sceneManager.AddScene(new BuyItNowScene(value.ToString()));
                        break;
                    case Scenes.HelpAndOptions:
                        sceneManager.AddScene(new HelpAndOptionsScene(value.ToString()));
                        break;
                    default:
                        break;
                }
            }
            // Runs even when the Pause scene already existed, so its upgrade option always matches
            // the current battle state: enabled only when no battle is running.
            if (value.ToString() == Scenes.Pause.ToString())
            {
                ((PauseScene)(sceneManager.SceneList[Scenes.Pause.ToString()]))
                    .SetUpgradeEnabledState(!this.BattleRunning);
            }
            if (value == Scenes.Menu)
            {
                ((MenuScene)sceneManager.SceneList[value.ToString()]).UpdateContinueGameState();
            }
            // currentScene changes only after the scene manager has switched, so SceneChanged
            // listeners see the new scene both in the manager and in CurrentScene.
            sceneManager.SetCurrentScene(value.ToString());
            currentScene = value;
            FireEvent(SceneChangedEvents);
            
        }

        /// <summary>
        /// Game, Logo, Map, Pause and Splash switch immediately. Every other scene arms the fade
        /// and stores nextScene, and the getter keeps returning the old scene until Update reaches
        /// full black. A second fading request during a fade restarts it from alpha 1 and replaces
        /// the target.
        /// </summary>
        public Scenes CurrentScene
        {
            get { return currentScene; }
            set
            {
                switch (value)
                {
                    case Scenes.Game:
                        SwitchScene(value);
                        break;
                    case Scenes.Logo:
                        SwitchScene(value);
                        break;
                    case Scenes.Map:
                        SwitchScene(value);
                        break;
                    case Scenes.Menu:
                        fadeOut = true;
                        fadeIn = false;
                        alphaValue = startingAlpha;
                        fadeDelay = startingFadeDelay;
                        fadeIncrement = startingFadeIncrement;
                        nextScene = value;
                        break;
                    case Scenes.Pause:
                        SwitchScene(value);
                        break;
                    case Scenes.Save:
                        fadeOut = true;
                        fadeIn = false;
                        alphaValue = startingAlpha;
                        fadeDelay = startingFadeDelay;
                        fadeIncrement = startingFadeIncrement;
                        nextScene = value;
                        break;
                    case Scenes.Load:
                        fadeOut = true;
                        fadeIn = false;
                        alphaValue = startingAlpha;
                        fadeDelay = startingFadeDelay;
                        fadeIncrement = startingFadeIncrement;
                        nextScene = value;
                        break;
                    case Scenes.Splash:
                        SwitchScene(value);
                        break;
                    case Scenes.Upgrade:
                        fadeOut = true;
                        fadeIn = false;
                        alphaValue = startingAlpha;
                        fadeDelay = startingFadeDelay;
                        fadeIncrement = startingFadeIncrement;
                        nextScene = value;
                        break;
                    case Scenes.HowToPlay:
                        fadeOut = true;
                        fadeIn = false;
                        alphaValue = startingAlpha;
                        fadeDelay = startingFadeDelay;
                        fadeIncrement = startingFadeIncrement;
                        nextScene = value;
                        break;
                    case Scenes.Intro:
                        fadeOut = true;
                        fadeIn = false;
                        alphaValue = startingAlpha;
                        fadeDelay = startingFadeDelay;
                        fadeIncrement = startingFadeIncrement;
                        nextScene = value;
                        break;
                    case Scenes.Bestiary:
                        fadeOut = true;
                        fadeIn = false;
                        alphaValue = startingAlpha;
                        fadeDelay = startingFadeDelay;
                        fadeIncrement = startingFadeIncrement;
                        nextScene = value;
                        break;
                    case Scenes.Credits:
                        fadeOut = true;
                        fadeIn = false;
                        alphaValue = startingAlpha;
                        fadeDelay = startingFadeDelay;
                        fadeIncrement = startingFadeIncrement;
                        nextScene = value;
                        break;
                    case Scenes.Finale:
                        fadeOut = true;
                        fadeIn = false;
                        alphaValue = startingAlpha;
                        fadeDelay = startingFadeDelay;
                        fadeIncrement = startingFadeIncrement;
                        nextScene = value;
                        break;
                    case Scenes.Options:
                        fadeOut = true;
                        fadeIn = false;
                        alphaValue = startingAlpha;
                        fadeDelay = startingFadeDelay;
                        fadeIncrement = startingFadeIncrement;
                        nextScene = value;
                        break;
                    case Scenes.BuyItNow:
                        fadeOut = true;
                        fadeIn = false;
                        alphaValue = startingAlpha;
                        fadeDelay = startingFadeDelay;
                        fadeIncrement = startingFadeIncrement;
                        nextScene = value;
                        break; 
                    case Scenes.HelpAndOptions:
                        fadeOut = true;
                        fadeIn = false;
                        alphaValue = startingAlpha;
                        fadeDelay = startingFadeDelay;
                        fadeIncrement = startingFadeIncrement;
                        nextScene = value;
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// The new GameScene is built before any old battle scene is removed, and then replaces it
        /// under the same id. The switch to Game is immediate, without a fade.
        /// </summary>
        public void StartBattle(BattleInformation theBattle)
        {
            GameScene thisPlayScene = new GameScene(Scenes.Game.ToString(), theBattle);
            if (sceneManager.Contains(Scenes.Game.ToString()))
            {
                sceneManager.RemoveScene(Scenes.Game.ToString());
            }
            sceneManager.AddScene(thisPlayScene);
            CurrentScene = StateMachine.Scenes.Game;
        }

        /// <summary>
        /// Replaces the map scene with a fresh one. Selection flags are cleared on every location
        /// of the kingdomMap field (not the map argument), and the selected town is chosen. A new
        /// game then goes to Intro through a fade; otherwise the switch to Map is immediate.
        /// </summary>
        public void LoadMap(KingdomMap map, bool newGame, SaveFileInfo fileInfo)
        {
            MapScene thisMapScene = new MapScene(Scenes.Map.ToString(), map);
            if (sceneManager.Contains(Scenes.Map.ToString()))
            {
                sceneManager.RemoveScene(Scenes.Map.ToString());
            }
            foreach (MapLocation thisLocation in kingdomMap.MapLocations)
            {
                thisLocation.LocationButton.isSelected = false;
            }
            if (newGame)
            {
                // New games always start at Caldonia, with coordinates (0, 2) matching its row and
                // column in KingdomMapDomain. Loaded games select the saved LastTown and leave the
                // coordinates untouched.
                thisMapScene.SelectLocation("Caldonia");
                thisMapScene.SelectedCityCoords = new Point(0, 2);
            }
            else if (fileInfo != null)
            {
                thisMapScene.SelectLocation(fileInfo.LastTown);
            }
            sceneManager.AddScene(thisMapScene);
            if (!newGame)
            {
                CurrentScene = Scenes.Map;
            }
            else
            {
                CurrentScene = Scenes.Intro;
            }
        }

        /// <summary>
        /// Read from the BattleCollection service on every access, so it reflects that service's
        /// current contents rather than a copy held here.
        /// </summary>
        public Dictionary<string, BattleCollectionRecord> Battles
        {
            get
            {
                return Component.GetService<BattleCollection>().Battles;
            }
        }

        public void UpdateUnlockableCosts()
        {
            foreach(Unlockable thisUnlockable in this.Unlockables.Values)
            {
                thisUnlockable.UpdateCostString();
            }
        }
        /// <summary>
        /// Start opens Pause from Game or Map, pausing effects audio only when coming from a
        /// battle. From Pause it resumes those effects if the last play scene was Game, and returns
        /// to whatever scene the manager recorded as last. All other scenes ignore Start.
        /// </summary>
        private void StartButton()
        {
            switch (currentScene)
            {
                case Scenes.Game:
                    Component.GetService<AudioManager>().PauseCatagory("Effects");
                    this.CurrentScene = Scenes.Pause;
                    break;
                case Scenes.Map:
                    this.CurrentScene = Scenes.Pause;
                    break;
                case Scenes.Logo:
                    break;
                case Scenes.Pause:
                    if (lastPlayScene == Scenes.Game)
                    {
                        Component.GetService<AudioManager>().ResumeCatagory("Effects");
                    }
                    this.CurrentScene = (Scenes)Enum.Parse(typeof(Scenes), sceneManager.LastScene.objectID, false);
                    break;
                case Scenes.Menu:
                    break;
                case Scenes.Upgrade:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Runs jumpEvent once a connected storage device exists. When one is already set,
        /// jumpEvent is called immediately with this as sender. Otherwise the device selector is
        /// opened, unless the Guide is already visible, in which case nothing happens and jumpEvent
        /// is not called. FindStorageDevice then continues the chain, passing jumpEvent through
        /// AsyncState.
        /// </summary>
        public void SetStorageDevice(EventHandler jumpEvent)
        {
            if (Component.GetService<StorageDevice>() == null ||
                (Component.GetService<StorageDevice>() != null && !Component.GetService<StorageDevice>().IsConnected))
            {
                if (!Guide.IsVisible)
                {
                    try
                    {
                        StorageDevice.BeginShowSelector(new AsyncCallback(FindStorageDevice), jumpEvent);
                    }
                    catch (Exception)
                    {
                        // A selector that fails to open is retried by calling this method again
                        // with the same continuation.
                        SetStorageDevice(jumpEvent);
                    }
                }
                
            }
            else
            {
                jumpEvent(this, new EventArgs());
            }
        }

        /// <summary>
        /// Shows a two-button Guide message box, "Choose Device" or "Continue Anyway", for the
        /// current player. EndDisplayMessageBox gets the choice and the jumpEvent through
        /// AsyncState.
        /// </summary>
        public void AskNoDeviceQuestion(EventHandler jumpEvent)
        {
            
                string message = "No Device Selected";
                string tip = "You cannot save your progress if you don't choose a device";

            
                // Blocks in a busy loop until the Guide closes, because a new message box cannot
                // be opened while another Guide window is showing.
                while (Guide.IsVisible) { }
                if (!Guide.IsVisible)
                {
                    try
                    {

                        Guide.BeginShowMessageBox(Component.GetService<InputHelper>().CurrentPlayer.Value, message, 
                            tip, new string[] { "Choose Device", "Continue Anyway" }, 0, MessageBoxIcon.Alert, 
                            new AsyncCallback(EndDisplayMessageBox),jumpEvent);
                    }
                    catch (InvalidOperationException)
                    {
                        // InvalidOperationException from opening the box leads to another attempt
                        // through recursion.
                        this.AskNoDeviceQuestion(jumpEvent);
                    }
                }

        }

        /// <summary>
        /// Button 0 reopens the device selector after the Guide closes. Any other button, or
        /// dismissing the box (null result), calls jumpEvent with null arguments, so the flow
        /// continues without a device.
        /// </summary>
        private void EndDisplayMessageBox(IAsyncResult result)
        {
            int? returnValue = Guide.EndShowMessageBox(result);
            if (returnValue.HasValue)
            {
                if (returnValue.Value == 0)
                {
                    while (Guide.IsVisible) { }
                    SetStorageDevice((EventHandler)result.AsyncState);
                }
                else
                {
                    ((EventHandler)result.AsyncState)(null, null);
                }
            }
            else
            {
                ((EventHandler)result.AsyncState)(null, null);
            }
        }

        /// <summary>
        /// True only when a StorageDevice service is registered and reports IsConnected. SaveGame,
        /// SaveOptions and DestroyOptions all depend on it.
        /// </summary>
        public bool StorageDeviceSet
        {
            get
            {
                return Component.GetService<StorageDevice>() != null && Component.GetService<StorageDevice>().IsConnected;
            }
        }
        /// <summary>
        /// Back-button routing per scene. Pause returns to the last play scene, resuming effects if
        /// that was a battle. Upgrade ignores Back. HowToPlay hides the image viewer first. Menu
        /// returns to Splash. In a battle, Back only closes an open radial menu. HelpAndOptions
        /// returns to the last menu. Options saves before leaving. Any other scene except Map and
        /// Splash returns to the previously active scene.
        /// </summary>
        public void Back()
        {
            if (currentScene == Scenes.Pause)
            {
                if (lastPlayScene == Scenes.Game)
                {
                    Component.GetService<AudioManager>().ResumeCatagory("Effects");
                }
                this.CurrentScene = lastPlayScene;
            }
            else if (this.CurrentScene == Scenes.Upgrade)
            {
            }
            else if (this.CurrentScene == Scenes.HowToPlay)
            {
                Component.GetService<ImageViewer>().Enabled = false;
                Component.GetService<ImageViewer>().Visible = false;
                this.JumpToLastScene();
            }
            else if (this.CurrentScene == Scenes.Bestiary)
            {
                this.JumpToLastScene();
            }
            else if (this.CurrentScene == Scenes.Menu)
            {
                this.CurrentScene = Scenes.Splash;
            }
            else if (this.CurrentScene == Scenes.Game)
            {
                // This cast assumes the scene manager's current scene is the GameScene whenever
                // CurrentScene reports Game.
                if (((GameScene)Component.GetService<SceneManager>().CurrentScene).RadialMenu.IsVisible)
                {
                    ((GameScene)Component.GetService<SceneManager>().CurrentScene).RadialMenu.IsEnabled = false;
                }
            }
            else if (this.CurrentScene == Scenes.HelpAndOptions)
            {
                this.JumpToLastMenu();
            }
            else if (this.CurrentScene == Scenes.Options)
            {
                SaveOptions();
                this.JumpToLastScene();
            }
                    else if (this.CurrentScene != Scenes.Map && this.CurrentScene != Scenes.Game && 
                        this.CurrentScene != Scenes.Splash)
                    {
                        
                        this.JumpToLastScene();
                    }
        }
        /// <summary>
        /// Parses the manager's last scene id back into a Scenes member and routes it through the
        /// CurrentScene setter, so fading targets still fade.
        /// </summary>
        public void JumpToLastScene()
        {
            this.CurrentScene = (Scenes)Enum.Parse(typeof(Scenes), sceneManager.LastScene.objectID, false);
        }
        /// <summary>
        /// Goes to Menu or Pause, whichever SwitchScene last recorded when leaving one of them.
        /// </summary>
        public void JumpToLastMenu()
        {
            this.CurrentScene = lastMenuScene;
        }
        /// <summary>
        /// Requires CreateUnlockables to have run, because it iterates the Unlockables dictionary.
        /// </summary>
        public void ResetUnlockablesCooldowns()
        {
            foreach (Unlockable thisUnlockable in Unlockables.Values)
            {
                thisUnlockable.ResetCooldown();
            }
        }
        public bool CancelEnabled
        {
            get { return cancelEnabled && oldCancelEnabled; }
            set { cancelEnabled = value; }
        }

        /// <summary>
        /// Only loads the fade overlay texture. Draw uses it, so Initialize must run before the
        /// first fade is drawn.
        /// </summary>
        public override void Initialize()
        {
            this.blackTexture = Component.Game.Content.Load<Texture2D>(BlackTextureAsset);
        }
        /// <summary>
        /// Must run once before NewGame or LoadGame. It builds the kingdom map, copies monster data
        /// keyed by MonsterID, grabs the skill database, builds battle information, creates a
        /// starting player with all generals and units, preloads four textures into the content
        /// cache, then creates unlockables and the battle scale table. skillDatabase is assigned
        /// before the Create calls, which need it. A second call throws from battleInfoList.Add on
        /// repeated battle ids.
        /// </summary>
        public void LoadDatabases(GameTime gameTime)
        {
            SetupKingdomMap(gameTime);
            MonsterDatabase monsterDatabase = Component.GetService<MonsterDatabase>();
            MonsterList = new Dictionary<string, MonsterData>();
            foreach (KeyValuePair<string, MonsterDatabaseRecord> thisPair in monsterDatabase.Monsters)
            {
                MonsterList.Add(thisPair.Value.MonsterID, thisPair.Value.MonsterData);
            }
            skillDatabase = Component.GetService<SkillDatabase>();
            foreach (BattleCollectionRecord thisRecord in Battles.Values)
            {
                battleInfoList.Add(thisRecord.BattleID, new BattleInformation(thisRecord.BattleData));
            }
            player = new Player("player");
            CreateMisc();
            CreateNjal();
            CreateRichard();
            CreateRosealia();
            AddUnitsToMisc();
            AddUnitsToNjal();
            AddUnitsToRichard();
            AddUnitsToRosealia();
            
            Component.Game.Content.Load<Texture2D>(IntroPanel);
            Component.Game.Content.Load<Texture2D>(SaveLoadPanel);
            Component.Game.Content.Load<Texture2D>(LoadGameMessageAsset);
            Component.Game.Content.Load<Texture2D>(SaveGameMessageAsset);
            this.CreateUnlockables();
            setBattleScale();
        }

        

        /// <summary>
        /// Every unlockable is keyed by its own type name. NewGame, LoadGame, GetUnlockable and the
        /// equip-slot updates all look up by that name.
        /// </summary>
        private void CreateUnlockables()
        {
            this.Unlockables = new Dictionary<string, Unlockable>();
            Unlockables.Add(typeof(AncientThunderStrikeUnlockable).Name, new AncientThunderStrikeUnlockable());
            Unlockables.Add(typeof(ArticBlastUnlockable).Name, new ArticBlastUnlockable());
            Unlockables.Add(typeof(DivineLanceUnlockable).Name, new DivineLanceUnlockable());
            Unlockables.Add(typeof(EberonsRobeUnlockable).Name, new EberonsRobeUnlockable());
            Unlockables.Add(typeof(FangBowUnlockable).Name, new FangBowUnlockable());
            Unlockables.Add(typeof(FightersGuildUnlockable).Name, new FightersGuildUnlockable());
            Unlockables.Add(typeof(QuiverOfSpeedUnlockable).Name, new QuiverOfSpeedUnlockable());
            Unlockables.Add(typeof(RangersGuildUnlockable).Name, new RangersGuildUnlockable());
            Unlockables.Add(typeof(SleepUnlockable).Name, new SleepUnlockable());
            Unlockables.Add(typeof(StopTimeUnlockable).Name, new StopTimeUnlockable());
            Unlockables.Add(typeof(SummonDragonUnlockable).Name, new SummonDragonUnlockable());
            Unlockables.Add(typeof(SwordOfMightUnlockable).Name, new SwordOfMightUnlockable());
            Unlockables.Add(typeof(ThievesGuildUnlockable).Name, new ThievesGuildUnlockable());
            Unlockables.Add(typeof(WandOfTheUnblinkableEyeUnlockable).Name, new WandOfTheUnblinkableEyeUnlockable());
            Unlockables.Add(typeof(WizardsGuildUnlockable).Name, new WizardsGuildUnlockable());
            // From here on Update ticks each unlockable every frame.
            this.unlockablesCreated = true;
        }

        /// <summary>
        /// Null or empty ids are ignored. Otherwise the last town's report is flagged as having
        /// granted an unlockable, and the item is added only if it is not already owned; the
        /// generals' slots are updated only on that first grant. player.LastTownName must be a
        /// report key.
        /// </summary>
        public void UnlockUnlockables(string id)
        {
            if (!string.IsNullOrEmpty(id))
            {
                player.LocationReports[player.LastTownName].UnlockableUnlocked = true;
                if (!player.Unlockables.Contains(Unlockables[id]))
                {
                    player.Unlockables.Add(Unlockables[id]);
                    UpdateGeneralSlots(id);
                }
            }
        }

        /// <summary>
        /// Each of the three generals whose EquipIds list contains the id gets the unlockable
        /// offered to its slots. The Misc general is not checked.
        /// </summary>
        public void UpdateGeneralSlots(string id)
        {
            if (player.Njal.EquipIds.Contains(id))
            {
                player.Njal.UpdateSlots(Unlockables[id]);
            }
            if (player.Richard.EquipIds.Contains(id))
            {
                player.Richard.UpdateSlots(Unlockables[id]);
            }
            if (player.Rosealia.EquipIds.Contains(id))
            {
                player.Rosealia.UpdateSlots(Unlockables[id]);
            }
        }

        /// <summary>
        /// Reads a field by name through reflection. Type.GetField(string) finds public instance
        /// fields only, such as BattleRunning or Options. An unknown name makes GetField return
        /// null and the call throw NullReferenceException, and T must match the field's type for
        /// the cast.
        /// </summary>
        public T GetState<T>(string state)
        {
            return (T)GetType().
                GetField(state).GetValue(this);
        }
        /// <summary>
        /// The public-property counterpart to GetState; this also runs the property's getter.
        /// </summary>
        public T GetStateProperty<T>(string state)
        {
            return (T)GetType().
                GetProperty(state).GetValue(this,null);
        }

        /// <summary>
        /// Unlike GetState, this also reaches private fields. Writing a backing field such as
        /// "paused" this way skips the listener notification that the matching property setter
        /// performs.
        /// </summary>
        public void SetState<T>(string state, T value)
        {
            GetType().
                GetField(state, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).
                SetValue(this, value);
        }
        /// <summary>
        /// Setting a property such as "Paused" goes through its setter, so the related listeners
        /// fire, which differs from SetState on the backing field.
        /// </summary>
        public void SetStateProperty<T>(string state, T value)
        {
            GetType().
                GetProperty(state, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).
                SetValue(this, value,null);
        }

        /// <summary>
        /// Waits for any open Guide window to close, then shows a one-button error box.
        /// EndErrorMessage completes the async call.
        /// </summary>
        private void DisplayErrorMessage(string title, string message)
        {
            while (Guide.IsVisible) { }
            if (!Guide.IsVisible)
            {
                Guide.BeginShowMessageBox(title, message, new string[] { "OK" }, 0, MessageBoxIcon.Error, EndErrorMessage, null);
            }
        }

        private void EndErrorMessage(IAsyncResult result)
        {
            Guide.EndShowMessageBox(result);
        }
        #region Update and Draw
        /// <summary>
        /// Only while a fade runs, the black texture is drawn at the origin with alpha 0 to 255. A
        /// white tint leaves the texture's colour unchanged, and NonPremultiplied blending treats
        /// alpha as plain opacity.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (fadeIn || fadeOut)
            {
                spriteBatch.Begin(
                    SpriteSortMode.Deferred,
                    BlendState.NonPremultiplied);
                spriteBatch.Draw(this.blackTexture, new Vector2(0, 0), new Color(255, 255, 255, alphaValue));

                spriteBatch.End();
            }
            base.Draw(gameTime);

        }
        public override void Update(GameTime gameTime)
        {

            // Input and the game clock are frozen while a Guide window is open, so play time does
            // not count that time.
            if (!Guide.IsVisible)
            {
                // Start and Back are ignored during fades and when no player is signed in, so a
                // scene cannot be changed again halfway through a transition.
                if (inputHelper.CurrentPlayer!=null && !fadeOut && !fadeIn)
                {
                    if (CancelEnabled &&
                    inputHelper.CheckGamePadButtonState(Buttons.Start,
                    ButtonState.Pressed))
                    {
                        StartButton();
                    }
                    if (CancelEnabled && inputHelper.CheckMultipleButtonStates(backButtons,
                        ButtonState.Pressed))

                    {
                        Back();
                    }
                }
                if (clockRunning)
                {
                    gameClock=gameClock.AddMilliseconds(gameTime.ElapsedGameTime.TotalMilliseconds);
                }
            }
                // Unlockable updates run regardless of the Guide and the fade state.
                if (unlockablesCreated)
                {
                    foreach (Unlockable thisUnlockable in Unlockables.Values)
                    {
                        thisUnlockable.Update(gameTime);
                    }
                }
            
            // Saved after input handling, so next frame's CancelEnabled sees whether cancel was
            // enabled during this frame.
            oldCancelEnabled = cancelEnabled;
            
            // Moving from trial to full version unlocks the menu, either the active one or the
            // stored one, and the pause scene if it is active, and leaves the buy screen for Menu.
            if (wasInTrialMode && !Guide.IsTrialMode)
            {
                if (currentScene == Scenes.Menu)
                {
                    ((MenuScene)sceneManager.CurrentScene).UnlockGame();
                }
                else if (sceneManager.Contains(Scenes.Menu.ToString()))
                {
                    ((MenuScene)sceneManager.SceneList[Scenes.Menu.ToString()]).UnlockGame();
                }
                if (currentScene == Scenes.Pause)
                {
                    ((PauseScene)sceneManager.CurrentScene).UnlockGame();
                }
                if (currentScene == Scenes.BuyItNow)
                {
                    this.CurrentScene = Scenes.Menu;
                }
            }
            // Moving back into trial mode relocks the menu only when it is the active scene.
            if (!wasInTrialMode && Guide.IsTrialMode && currentScene == Scenes.Menu)
            {
                ((MenuScene)sceneManager.CurrentScene).LockGame();
            }
            wasInTrialMode = Guide.IsTrialMode;

            // Fade stepping, trace: at alpha 251 a step gives 256, which is clamped to 255. The
            // step flips the increment to -5, performs SwitchScene while the screen is fully
            // covered and starts the fade-in. From 5, a step gives 0, which is clamped and ends
            // the fade, so Draw stops drawing the overlay.
            if (fadeOut || fadeIn)
            {
                fadeDelay -= gameTime.ElapsedGameTime.TotalSeconds;
                if (fadeDelay <= 0)
                {
                    fadeDelay = startingFadeDelay;
                    alphaValue += fadeIncrement;
                    if (alphaValue >= 255)
                    {
                        alphaValue = 255;
                        fadeIncrement = -startingFadeIncrement;
                        this.SwitchScene(nextScene);
                        fadeOut = false;
                        fadeIn = true;
                    }
                    if (alphaValue <= 0)
                    {
                        alphaValue = 0;
                        fadeIncrement = startingFadeIncrement;
                        fadeIn = false;

                    }

                }
            }
            base.Update(gameTime);
        }
        #endregion
        /// <summary>
        /// Setting PlacingUnit fires PlacingUnitChanged listeners first; the PlacingUnitCancelled
        /// listeners run after them.
        /// </summary>
        public void CancelUnitPlacement()
        {
            this.PlacingUnit = false;
            FireEvent(this.PlacingUnitCancelledEvents);
        }
        #region  Event Handling
        /// <summary>
        /// Callback of the device selector. A chosen device replaces any registered one, because
        /// the service container does not accept a second service of the same type. The flow then
        /// continues through jumpEvent with null arguments. A cancelled selection (null device)
        /// leads to the no-device question instead.
        /// </summary>
        private void FindStorageDevice(IAsyncResult result)
        {
            StorageDevice returnDevice = StorageDevice.EndShowSelector(result);
            if (returnDevice != null)
            {
                if (Component.GetService<StorageDevice>() != null)
                {
                    Component.Game.Services.RemoveService(typeof(StorageDevice));
                }
                Component.AddService<StorageDevice>(returnDevice);
                ((EventHandler)result.AsyncState)(null, null);
            }
            else
            {
                this.AskNoDeviceQuestion((EventHandler)result.AsyncState);
            }
        }

        /// <summary>
        /// Its signature matches EventHandler, so it can be passed as the jumpEvent continuation to
        /// SetStorageDevice to end at the menu.
        /// </summary>
        private void JumpToMenu(object sender, EventArgs e)
        {
            this.CurrentScene = Scenes.Menu;
        }
        #endregion
        public Player Player
        {
            get { return player; }
            set { player = value; }
        }

        public void MonsterDied(Monster monster)
        {
        }

        /// <summary>
        /// A null or empty id returns null, which NewGame and loaded slots treat as an empty slot.
        /// Any other id must exist in Unlockables, or KeyNotFoundException is thrown.
        /// </summary>
        public Unlockable GetUnlockable(string id)
        {
            if (!string.IsNullOrEmpty(id))
            {
                return this.Unlockables[id];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the first location, in MapLocations order, whose battle list contains the id, or
        /// null when none does.
        /// </summary>
        public MapLocation LookUpMapLocationByBattleID(string battleid)
        {
            foreach (MapLocation thisLocation in kingdomMap.MapLocations)
            {
                if (thisLocation.BattleIDs.Contains(battleid))
                {
                    return thisLocation;
                }
            }
            return null;
        }
        /// <summary>
        /// Serialized only by DestroyOptions, as a document that cannot be read back as
        /// OptionsData.
        /// </summary>
        public class JunkData
        {
            public int junk1 = 5;
            public string junk2 = "Fuck You";

            public JunkData()
            {
            }
        }



    }

}
