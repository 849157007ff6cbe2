/*
 * Runs one tower-defense battle as a game scene, from setup to win or loss. The constructor
 * records the player's gold and experience at the start and registers the audio banks. Initialize
 * subscribes to the state machine's unit-placement events, and LoadContent builds the radial unit
 * menu and the HUD, then starts the battle through the monster manager. Each Update handles
 * pausing, unlockables, the placement cursor, placed units and reward tracking, and checks for a
 * loss (LostBattleMark surviving monsters) or a finished battle, which computes rewards and shows
 * a results panel. Draw layers the background, units, particles, lightning and HUD in separate
 * sprite batches, and Dispose releases the battle and units and unsubscribes the handlers.
 */
#region Using Statements
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using NothingEngine;
using NothingEngine.Objects;
using NothingEngine.Scenes;
using NothingEngine.Managers;
using Tower_Defense.State_Machine;
using Tower_Defense.Battles;
using Tower_Defense.Generals;
using Tower_Defense.Units;
using NothingEngine.User_Interface;
using Tower_Defense.Unlockables;
using Microsoft.Xna.Framework.Media;
using NothingEngine.Scripting;
using Tower_Defense.DataTypes;
using NothingEngine.Lightning;
using Tower_Defense.User_Interface;
using NothingEngine.Particles;
using Tower_Defense.Objects;
using MessageBox = NothingEngine.User_Interface.MessageBox;
#endregion

namespace Tower_Defense.Scenes
{
    public class GameScene : Scene
    {
        /// <summary>
        /// Base delay in milliseconds between thumbstick cursor steps, divided by stick deflection
        /// in UpdateCursorUnit: full deflection (length 1) moves one cell every 150 ms, half
        /// deflection (0.5) every 300 ms.
        /// </summary>
        const float cursorFastSpeed = 150f;	
        const int padding = 4;
        /// <summary>
        /// Negative offset applied to both axes of the title-safe corner, so the selected
        /// unlockable icon sits 30 pixels above and to the left of it.
        /// </summary>
        const int unlockablePadding = - 30;
        /// <summary>
        /// Starting height of the HUD strip rectangle, replaced in LoadContent once the label
        /// layout is known; it is also the edge length of the locked-unit icon.
        /// </summary>
        const int infopanelHeight = 64;
        const int expLineNumber = 1;
        /// <summary>
        /// Height in pixels of the reward progress bar inside the HUD strip.
        /// </summary>
        const int rewardHeight = 20;
        const string dpadLegendAsset = @"User Interface\dpad legend";
        const string GameObjectsWaveBank = @"Content\GameObjects.xwb";
        const string GoldText = "Current Gold: ";
        const string CostText = "Ability Cost: ";

        const string LoadButtonInactiveAsset = @"User Interface\Menu Buttons\Load Inactive";
        const string LoadButtonSelectedAsset = @"User Interface\Menu Buttons\Load Selected";
        const string RestartButtonInactiveAsset = @"User Interface\Menu Buttons\Restart Inactive";
        const string RestartButtonSelectedAsset = @"User Interface\Menu Buttons\Restart Selected";
        const string QuitButtonInactiveAsset = @"User Interface\Menu Buttons\Quit Inactive";
        const string QuitButtonSelectedAsset = @"User Interface\Menu Buttons\Quit Selected";
        const string LockedIcon = @"User Interface\LockedIcon";
        const int MessageBoxButtonPadding = 16;
        /// <summary>
        /// Texture path that RunBattle matches against tile data to find the one tile whose depth
        /// it overrides.
        /// </summary>
        const string TamMWallFile = @"C:\game code\Tower Defense Art\tiles\wall2.png";
        const string backgroundSoundBank = @"Content\Backgrounds.xsb";
        const string victoryCueName = "Victory";
        const string defeatCueName = "Defeat";
        /// <summary>
        /// Fraction of the battle's TotalGold taken off the running reward for each surviving
        /// monster in GoldReduction. With TotalGold 1000 that is 25 gold per monster before the
        /// Diplomacy modifier.
        /// </summary>
        const float PerMonsterGoldLosss = 0.025f;
        /// <summary>
        /// Negative, so the d-pad legend's bottom edge sits 20 pixels above the bottom of the
        /// title-safe area.
        /// </summary>
        const float dpadPadding = -20;
        

        SpriteFont arial;
        string pauseText = "PAUSED";
        InputHelper inputHelper;
        StateMachine stateMachine;
        MonsterManager monsterManager;
        RadialMenu shield;
        Vector2 screenCenter;
        Vector2 pauseTextSize;
        SpriteBatch spriteBatch;
        Grid grid;        
        /// <summary>
        /// Grid cell of the placement cursor. It is clamped to the grid in UpdateCursorUnit and
        /// keeps its value between placements, so the next placement starts where the last one
        /// ended.
        /// </summary>
        Point cursor = new Point();
        /// <summary>
        /// Lets StartBackgroundMusic start the battle music only on its first call.
        /// </summary>
        bool isStarting = true;

        BattleInformation currentBattle;        

        /// <summary>
        /// Total game time in milliseconds of the last thumbstick-driven cursor step, used to space
        /// out repeated steps.
        /// </summary>
        double cursorTimeOfLastMove;

        Vector2 shadowSpacing = new Vector2(2, 2);
        /// <summary>
        /// Preview clone of the unit picked in the radial menu. It is drawn under the cursor and is
        /// null whenever no unit is being placed.
        /// </summary>
        Unit cursorUnit;
        /// <summary>
        /// Units placed on the battlefield. PlacingUnitAccepted keeps them sorted by descending Z.
        /// </summary>
        List<Unit> activeUnits;
        /// <summary>
        /// Units waiting to be taken out of activeUnits. Removal is deferred so the list is never
        /// changed while it is being enumerated.
        /// </summary>
        List<Unit> unitstoremove;
        Vector2 GoldPosition;
        Vector2 CostLocation;
        /// <summary>
        /// Set from monsterManager.RunBattle, reduced by GoldReduction for each surviving monster,
        /// and finally recomputed in BattleWon from the survivor count.
        /// </summary>
        int currentGoldReward;
        string rewardText = "Town Defenses";
        Unlockable selectedUnlockable;
        /// <summary>
        /// Index into Player.UnlockableSlots of the unlockable shown in the HUD. It starts at slot
        /// 0.
        /// </summary>
        int currentUnlockableIndex;
        Rectangle infopaneBackground;
        Rectangle infopaneBackgroundBorder;
        Texture2D singlePixelTexture;
        Point UnlockableIconSize = new Point(64, 64);
        Vector2 rewardTextPosition;        

        Color goldColor = Color.Yellow;
        Color costColor = Color.White;
        Color shadowColor = Color.Black;
        /// <summary>
        /// These delegate instances are kept so that Dispose can unsubscribe exactly the handlers
        /// Initialize subscribed.
        /// </summary>
        statechangedeventdelegate unitChangedEvent;
        statechangedeventdelegate unitAcceptedEvent;
        statechangedeventdelegate unitCancelledEvent;
        /// <summary>
        /// Any of these gamepad buttons, or any of the keys below, opens the unit picker when
        /// nothing is being picked or placed.
        /// </summary>
        Buttons[] radialCallupButtons = new Buttons[] { Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight, Buttons.DPadUp };
        Keys[] radialCallupKeys = new Keys[] { Keys.Up, Keys.Down, Keys.Left, Keys.Right, Keys.A, Keys.W, Keys.S, Keys.D };

        /// <summary>
        /// Each of these sound banks is registered with the AudioManager in the constructor.
        /// </summary>
        string[] soundBanks = new string[]{@"Content\arrows.xsb", @"Content\cannon.xsb", @"Content\golem.xsb", @"Content\griffon.xsb",
             @"Content\coins.xsb", @"Content\meteor.xsb", @"Content\spells.xsb", @"Content\swords.xsb", @"Content\traps.xsb",@"Content\Unlockables.xsb"};

        ProgressBar rewardBar;
        /// <summary>
        /// True while the game-over message box is shown. Update then routes input to the box and
        /// Draw hides the PAUSED text.
        /// </summary>
        bool displaymessage;
        MessageBox messagebox;
        /// <summary>
        /// Player gold and experience recorded in the constructor. Restart and quit after a defeat
        /// put these values back.
        /// </summary>
        int startingGold;
        int startingExp;
        /// <summary>
        /// Set on the first frame the loss limit is reached, so the game-over box is built only
        /// once.
        /// </summary>
        bool battleLost;
        LightningEngine lightningEngine;

        Rectangle displayRectangle;
        Sprite2D dpadLegend;
        /// <summary>
        /// Non-null only while the victory panel is showing. BattleWonDone clears it again.
        /// </summary>
        BattleWonResults battleWonResults;
        

        private Label goldStringLabel;
        private Label costStringLabel;
        private Label goldValueLabel;
        private Label costValueLabel;
        private Vector2 dpadScale = new Vector2(0.75f, 0.75f);
        /// <summary>
        /// Connection state seen on the previous check, so a disconnect pauses the game once and a
        /// reconnect resumes it once.
        /// </summary>
        bool wasControllerConnected = true;
        /// <summary>
        /// Value of PlacingUnit at the end of the previous Update. Accepting or cancelling needs it
        /// to be true, so the A or Enter press that picks a unit from the menu in this frame is not
        /// also read as placing it.
        /// </summary>
        bool wasPlacingUnit;
        Sprite2D lockedIcon;
        /// <summary>
        /// Number of monsters that survived. It drives the reward bar, the loss check, the
        /// excellent-battle unlock and the gold reward.
        /// </summary>
        int monstersSurvived;
        /// <summary>
        /// Depth-stencil state with a Never comparison, assigned to the device just before the HUD
        /// batches in Draw.
        /// </summary>
        DepthStencilState uiDepthState;
        

        /// <summary>
        /// Resolves the shared services, records where the player is and what they own before the
        /// battle, and loads all battle audio. Nothing is drawn or subscribed until Initialize and
        /// LoadContent run.
        /// </summary>
        public GameScene(string id, BattleInformation battle)
            : base(id)
        {            
            inputHelper = Component.GetService<InputHelper>();
            arial = Component.GetService<FontManager>()["Arial"];
            stateMachine = Component.GetService<StateMachine>();
            spriteBatch = Component.GetService<SpriteBatch>();
            lightningEngine = Component.GetService<LightningEngine>();
            currentBattle = battle;
            // Looks up the map location that owns this mission id. Its name becomes the key into
            // Player.LocationReports when BattleWon records gold and experience.
            this.stateMachine.Player.LastTownName = this.stateMachine.LookUpMapLocationByBattleID(currentBattle.BattleData.MissionId).LocationName;
            startingExp = stateMachine.Player.CurrentExpTotal;
            startingGold = stateMachine.Player.Gold;
            // The state machine's running gold total starts at the player's current gold.
            stateMachine.BattleRunningGold = startingGold;
            displayRectangle = new Rectangle(0, 0, Game.GraphicsDevice.Viewport.Width, Game.GraphicsDevice.Viewport.Height);
            

            Component.GetService<AudioManager>().AddWaveBank(GameObjectsWaveBank);
            // Registers each of the ten sound banks listed in soundBanks, after the shared wave
            // bank.
            for (int i = 0; i < soundBanks.Count(); i++)
            {
                Component.GetService<AudioManager>().AddSoundBank(soundBanks[i]);
            }
        }

        public override void Initialize()
        {
            // Built once here and reused every frame in Draw for the HUD pass.
            uiDepthState = new DepthStencilState();
            uiDepthState.DepthBufferFunction = CompareFunction.Never;
            // Viewport midpoint in integer pixels, used to centre the PAUSED text.
            screenCenter = new Vector2(Game.GraphicsDevice.Viewport.Width / 2, Game.GraphicsDevice.Viewport.Height / 2);
            
            activeUnits = new List<Unit>();
            // Wraps the three placement handlers, subscribes them to the state machine's events
            // and keeps the wrappers for Dispose.
            unitChangedEvent = new statechangedeventdelegate(stateMachine_PlacingUnitChanged);
            unitAcceptedEvent = new statechangedeventdelegate(stateMachine_PlacingUnitAccepted);
            unitCancelledEvent = new statechangedeventdelegate(stateMachine_PlacingUnitCancelled);
            stateMachine.PlacingUnitChanged += unitChangedEvent;
            stateMachine.PlacingUnitAccepted += unitAcceptedEvent;
            stateMachine.PlacingUnitCancelled += unitCancelledEvent;
            pauseTextSize = arial.MeasureString(pauseText);
            // The HUD strip spans the full viewport width. Its height is replaced in LoadContent
            // once the label layout is known.
            infopaneBackgroundBorder = new Rectangle(0, 0, Game.GraphicsDevice.Viewport.Width, infopanelHeight);
            // A single white pixel, stretched and tinted to draw the HUD rectangles and passed to
            // the reward progress bar.
            singlePixelTexture = new Texture2D(Game.GraphicsDevice, 1, 1);
            singlePixelTexture.SetData(new Color[] { Color.White });
            unitstoremove = new List<Unit>();
            // Refreshes unlockable costs before LoadContent reads the selected unlockable's cost
            // into the cost label.
            stateMachine.UpdateUnlockableCosts();
            base.Initialize();
        }


        /// <summary>
        /// Builds the UI in dependency order: the locked icon before the unit buttons, the monster
        /// manager before RunBattle, and RunBattle before the reward bar, whose position depends on
        /// the HUD height worked out above it.
        /// </summary>
        public override void LoadContent()
        {
            // Must exist before CreateButtons runs, because locked units get clones of this icon.
            lockedIcon = new Sprite2D("lockedIcon", LockedIcon);
            lockedIcon.Size = new Point(infopanelHeight, infopanelHeight);
            // One button array for each of the four General groups the player owns, in the order
            // the radial menu receives them.
            Button[] NjalButtons = CreateButtons(stateMachine.Player.Njal);
            Button[] MiscButtons = CreateButtons(stateMachine.Player.Misc);
            Button[] RichardButtons = CreateButtons(stateMachine.Player.Richard);
            Button[] RosealiaButtons = CreateButtons(stateMachine.Player.Rosealia);


            shield = new RadialMenu("radialMenu", new Vector3(Game.GraphicsDevice.Viewport.Width/2, Game.GraphicsDevice.Viewport.Height/2, 0), 
                new Sprite2D("shield", @"User Interface\Radial Menu\shield", false),
                new Sprite2D("selector", @"User Interface\Radial Menu\radial selector", ReferencePoint.CenterRight, false),
                new Sprite2D("mask", @"User Interface\Radial Menu\mask", ReferencePoint.TopLeft, false),
                NjalButtons, MiscButtons, RichardButtons, RosealiaButtons
                );
            shield.Position = new Vector3(Game.GraphicsDevice.Viewport.Width / 2, Game.GraphicsDevice.Viewport.Height / 2, 0);
            shield.RadialMenuSize = new Point(400, 400);
            monsterManager = Component.GetService<MonsterManager>();
            // Each surviving monster lowers the running reward and counts toward the loss limit.
            monsterManager.MonsterSurvived += new MonsterSurvivedDelegate(monsterManager_MonsterSurvived);
            this.ChildObjects.Add(monsterManager);
            // Shows slot 0 first. If that slot is null, UpdateSelectedUnlockable ignores it and
            // selectedUnlockable stays null, which takes the else branch below.
            UpdateSelectedUnlockable(stateMachine.Player.UnlockableSlots[currentUnlockableIndex]);
            Vector3 startPoint = new Vector3();
            int infopanelheight = 0;
            string cost = "";
            // With an unlockable, the labels start at the icon's right edge and the panel reaches
            // the icon's bottom. Example: with the icon at safe Y minus 30 and 64 pixels tall, the
            // panel height is safe Y plus 34. Without one, the labels start at the safe-area
            // corner and the panel is two text lines tall.
            if (selectedUnlockable != null)
            {
                startPoint = selectedUnlockable.Icon.Position;
                startPoint.X = startPoint.X + selectedUnlockable.Icon.Size.X;
                infopanelheight = (int)selectedUnlockable.Icon.Position.Y + selectedUnlockable.Icon.Size.Y;
                cost = selectedUnlockable.Cost.ToString();
                
            }
            else
            {
                startPoint = new Vector3(Component.GetService<TitleSafeArea>().SafeArea.X, Component.GetService<TitleSafeArea>().SafeArea.Y, 1f);
                infopanelheight = (int)startPoint.Y + arial.LineSpacing*2;
                cost = "0";
            }

            // The gold row sits 4 pixels right of the start point, and the cost row sits one font
            // line below it.
            GoldPosition = new Vector2(startPoint.X + padding, startPoint.Y);
            CostLocation = new Vector2(GoldPosition.X, GoldPosition.Y + arial.LineSpacing);

            goldStringLabel = new Label(arial, GoldText, new Vector3(GoldPosition, 0), ReferencePoint.TopLeft, goldColor);
            goldStringLabel.SetDropShadow(shadowSpacing, shadowColor);
            // Each value label starts where its caption label ends, so caption and value read as
            // one line.
            goldValueLabel = new Label(arial, stateMachine.Player.GoldString, goldStringLabel.Position + new Vector3(goldStringLabel.Size.X, 0, 0), ReferencePoint.TopLeft, goldColor);
            goldValueLabel.SetDropShadow(shadowSpacing, shadowColor);

            costStringLabel = new Label(arial, CostText, new Vector3(CostLocation, 0), ReferencePoint.TopLeft, costColor);
            costStringLabel.SetDropShadow(shadowSpacing, shadowColor);

            costValueLabel = new Label(arial,cost, costStringLabel.Position + new Vector3(costStringLabel.Size.X, 0, 0), ReferencePoint.TopLeft, costColor);
            costValueLabel.SetDropShadow(shadowSpacing, shadowColor);
                        
            

            // Needs monsterManager assigned above, because RunBattle asks it to start the battle
            // and return the initial gold reward.
            RunBattle();
            // The inner background is inset by 1 pixel on every side of the border rectangle,
            // leaving a 1-pixel frame when both are drawn.
            infopaneBackgroundBorder.Height = infopanelheight + padding;
            infopaneBackground = new Rectangle(infopaneBackgroundBorder.X + 1, infopaneBackgroundBorder.Y + 1,
                infopaneBackgroundBorder.Width - 2, infopaneBackgroundBorder.Height - 2);
            // The bar spans half the safe-area width minus padding and ends 8 pixels above the
            // strip's bottom. Example: a strip 100 pixels tall gives bar Y = 100 - 20 - 8 = 72, so
            // the bar covers 72 to 92.
            rewardBar = new ProgressBar("rewardBar", new Rectangle(Component.GetService<TitleSafeArea>().SafeArea.Width / 2, infopaneBackgroundBorder.Height - rewardHeight - padding * 2, Component.GetService<TitleSafeArea>().SafeArea.Width / 2 - padding, rewardHeight),
                singlePixelTexture, 0f, 1f, 1f);
            // Centres the reward caption horizontally over the bar, one line spacing above it.
            rewardTextPosition = new Vector2(rewardBar.Position.X + (rewardBar.Width / 2 - arial.MeasureString(rewardText).X / 2f), rewardBar.Position.Y - arial.LineSpacing);
            dpadLegend = new Sprite2D("dpadlegend", dpadLegendAsset);
            // Anchored by its bottom centre, the legend is centred horizontally in the safe area
            // and sits 20 pixels above its bottom.
            dpadLegend.Position = new Vector3(Component.GetService<TitleSafeArea>().SafeArea.X + Component.GetService<TitleSafeArea>().SafeArea.Width/2,Component.GetService<TitleSafeArea>().SafeArea.Bottom+dpadPadding,0f);
            dpadLegend.ReferencePoint = ReferencePoint.BottomCenter;
            dpadLegend.Color = new Color(1f, 1f, 1f,0.9f);
            dpadLegend.Scale = dpadScale;
            base.LoadContent();                        
        }

        public int StartingGold
        {
            get { return startingGold; }

        }

        public int StartingExp
        {
            get { return startingExp; }
        }

        /// <summary>
        /// Completion callback handed to BattleWonResults. It drops the panel, marks the battle as
        /// no longer running and switches to the map scene.
        /// </summary>
        private void BattleWonDone(object sender, EventArgs e)
        {
            battleWonResults = null;                        
            stateMachine.BattleRunning = false;
            stateMachine.CurrentScene = StateMachine.Scenes.Map;
        }

        public RadialMenu RadialMenu
        {
            get { return shield; }
        }

        public List<Point> PathMask
        {
            get { return currentBattle.Pathmask; }            
        }

        /// <summary>
        /// Adds the unit as it is, without the Z re-sort that PlacingUnitAccepted applies.
        /// </summary>
        public void AddUnit(Unit unit)
        {
            activeUnits.Add(unit);            
        }

        /// <summary>
        /// Only queues the unit. It leaves activeUnits on the next RemoveUnits call in Update, so
        /// calling this during a unit's own Update is allowed.
        /// </summary>
        public void RemoveUnit(Unit unit)
        {
            unitstoremove.Add(unit);
        }

        public int GoldPerMonster
        {
            get { return currentBattle.GoldPerMonster; }
        }

        /// <summary>
        /// Per-monster penalty with integer truncation at each step. Example: TotalGold 1000 gives
        /// 25, and a Diplomacy modifier of 0.2 gives 25 - 5 = 20.
        /// </summary>
        int GoldReduction
        {
            get 
            {
                int TotalReduction = (int)(currentBattle.TotalGold * PerMonsterGoldLosss);
                return (int)(TotalReduction - TotalReduction*stateMachine.Player.Richard.Skills["Diplomacy"].GetModifier());
            }
        }

        /// <summary>
        /// Handler for the monster manager's survival event. The adjusted currentGoldReward only
        /// lasts until BattleWon recomputes the reward from monstersSurvived.
        /// </summary>
        void monsterManager_MonsterSurvived(Monster monster)
        {
           currentGoldReward -= GoldReduction;
            monstersSurvived++;
        }
       
        /// <summary>
        /// Makes one button for each unit of the general, in the order of the Units dictionary's
        /// values. Each button's Tag holds the source Unit, which ButtonSelected and KeySelected
        /// clone to start placement.
        /// </summary>
        private Button[] CreateButtons(General general)
        {

            Button[] buttons = new Button[general.Units.Count];

            for (int i = 0; i < buttons.Count(); i++)
            {
                Unit unit = general.Units.Values.ElementAt(i);

                // Unlocked units show their own icon with a yellow cost caption such as "120g".
                // Locked units show the lock icon and, below, are disabled.
                if (unit.Unlocked)
                {
                    buttons[i] = new Button(unit.objectID + "Button", new Vector3(), unit.Icon.Clone(), unit.Icon.Clone(), unit.Icon.Clone(),
                        Buttons.A, Keys.Enter);
                    buttons[i].SetText(arial, unit.Cost.ToString() + "g", Color.Yellow, ReferencePoint.CenterRight);
                }
                else
                {
                    buttons[i] = new Button(unit.objectID + "Button", new Vector3(), lockedIcon.Clone(), lockedIcon.Clone(), lockedIcon.Clone(),
                        Buttons.A, Keys.Enter);

                }
                // Both the gamepad A and the Enter callbacks are wired, so either input starts
                // placement.
                buttons[i].buttonEvent = ButtonSelected;
                buttons[i].keyEvent = KeySelected;
                buttons[i].Enabled = unit.Unlocked;
                // Disabled buttons keep white tinting, so the lock icon shows in its own colours.
                buttons[i].DisabledColor = Color.White;
                buttons[i].SelectedImageColor = Color.White;
                buttons[i].Tag = unit;
                // Turns off the button's own audio.
                buttons[i].AudioEnabled = false;
            }

            return buttons;

        }

        /// <summary>
        /// Callback for the game-over message box. Button numbers follow the sprite arrays built in
        /// CheckForBattleLost: with save files, 0 is Load, 1 Restart and anything else Quit;
        /// without them, 0 is Restart and anything else Quit.
        /// </summary>
        void buttonPressed(object sender, int buttonnumber)
        {
            Component.GetService<AudioManager>().PauseBackground();
            if (SaveLoadScene.savefilesexist())
            {
                if (buttonnumber == 0)
                {
                    stateMachine.CurrentScene = StateMachine.Scenes.Load;
                    stateMachine.BattleRunning = false;
                }
                else if (buttonnumber == 1)
                {
                    // Restart restores the recorded gold and experience, unpauses and reruns the
                    // same mission through the RunBattle script.
                    stateMachine.Player.CurrentExpTotal = startingExp;
                    stateMachine.Player.Gold = startingGold;
                    stateMachine.SetState<bool>("paused", false);
                    displaymessage = false;
                    Component.GetService<ScriptManager>()["RunBattle"].Execute(currentBattle.BattleData.MissionId);
                }
                else
                {
                    stateMachine.BattleRunning = false;

                    // Quit restores the player's values from the recorded start values of the
                    // scene registered as "Game" before returning to the map.
                    stateMachine.Player.CurrentExpTotal = ((GameScene)(Component.GetService<SceneManager>().SceneList["Game"])).StartingExp;
                    stateMachine.Player.Gold = ((GameScene)(Component.GetService<SceneManager>().SceneList["Game"])).StartingGold;
                    JumpToMap();
                    stateMachine.SetState<bool>("paused", false);

                }
            }
            else
            {
                if (buttonnumber == 0)
                {
                    stateMachine.Player.CurrentExpTotal = startingExp;
                    stateMachine.Player.Gold = startingGold;
                    stateMachine.SetState<bool>("paused", false);
                    displaymessage = false;
                    Component.GetService<ScriptManager>()["RunBattle"].Execute(currentBattle.BattleData.MissionId);
                }
                else
                {

                    stateMachine.BattleRunning = false;
                    stateMachine.Player.CurrentExpTotal = ((GameScene)(Component.GetService<SceneManager>().SceneList["Game"])).StartingExp;
                    stateMachine.Player.Gold = ((GameScene)(Component.GetService<SceneManager>().SceneList["Game"])).StartingGold;
                    JumpToMap();                    
                    stateMachine.SetState<bool>("paused", false);
                }
            }
            // Runs for every choice, so no battle emitters carry over into the next scene or the
            // rerun battle.
            Component.GetService<ParticleEngine>().ClearEmitters();
            displaymessage = false;

        }

        private void JumpToMap()
        {
            stateMachine.CurrentScene = StateMachine.Scenes.Map;
        }

        /// <summary>
        /// Starts the battle: cancels any placement, initializes the grid, lets the monster manager
        /// start and return the initial reward, then sets up particles and tile depth before
        /// marking the battle as running.
        /// </summary>
        private void RunBattle()
        {
            stateMachine.CancelUnitPlacement();
            grid = currentBattle.Grid;
            currentBattle.Grid.Initialize();
            currentGoldReward = monsterManager.RunBattle(this.currentBattle);
            
            currentBattle.Background.Color = Color.White;
            // For this mission id the reward bar is captioned "Royal Guard" instead of "Town
            // Defenses".
            if (currentBattle.BattleData.MissionId == "TamM")
            {
                rewardText = "Royal Guard";
            }
            ParticleEngine engine = Component.GetService<ParticleEngine>();
            foreach (ParticleTileData p in currentBattle.BattleData.particledata)
            {
                // These three parameter slots are overwritten in the tile data's own array before
                // each emitter is spawned, so the changed values stay in particledata.
                p.parameters[4] = 0.1f;
                p.parameters[6] = 250;
                p.parameters[7] = 10;
                engine.SpawnEmitter(p.EmitterName,p.parameters);
            }
            // SingleOrDefault returns null when no tile uses the texture and throws if more than
            // one does.
            Tile wall = currentBattle.Tiles.SingleOrDefault(p => p.Data.texturefile == TamMWallFile);
            if (wall != null)
            {

                // Only the depth changes; the tile's X and Y stay as they were.
                wall.Position = new Vector3(wall.Position.X, wall.Position.Y, 0.8666667f);
            }
            stateMachine.BattleRunning = true;
        }

        public Microsoft.Xna.Framework.Color backgroundColor
        {            
            set { currentBattle.Background.Color = value; }
        }

        /// <summary>
        /// Runs once when the monster manager reports the battle complete. It plays the victory
        /// cue, records the mission, pays gold and new experience, and builds the results panel.
        /// </summary>
        private void BattleWon()
        {
            Component.GetService<AudioManager>().StartBackground(backgroundSoundBank, victoryCueName, AudioStopOptions.AsAuthored);
            Component.GetService<AudioManager>().StopCatagory("Effects", AudioStopOptions.Immediate);
            // A mission id is added to MissionsCompleted only once, however many times it is won.
            if (!stateMachine.Player.MissionsCompleted.Contains(currentBattle.BattleData.MissionId))
            {
                stateMachine.Player.MissionsCompleted.Add(currentBattle.BattleData.MissionId);
            }            
            stateMachine.Player.LastBattleName = currentBattle.BattleData.MissionName;
            // The share of TotalGold kept is 1 - survivors * (1 - Diplomacy) / LostBattleMark,
            // clamped to 0.2..1. Example: 3 survivors, modifier 0.5, mark 10 gives 1 - 1.5/10 =
            // 0.85, so 850 of 1000. With no survivors the full amount is paid.
            currentGoldReward = (int)(currentBattle.TotalGold * MathHelper.Clamp(1f - (monstersSurvived*(1f - stateMachine.Player.Richard.Skills["Diplomacy"].GetModifier())) / currentBattle.LostBattleMark, 0.2f, 1f));
            stateMachine.Player.Gold +=  currentGoldReward;
            stateMachine.Player.LocationReports[stateMachine.Player.LastTownName].UpdateGoldEarned(currentBattle.BattleData.MissionId, currentGoldReward);
            // Only experience above what this mission already recorded is added. Example: 40
            // recorded and 60 earned adds 20; 30 earned adds nothing.
            if (currentBattle.EarnedExp - stateMachine.Player.LocationReports[stateMachine.Player.LastTownName].MissionsCompleteStatus[currentBattle.BattleData.MissionId].ExpEarned > 0)
            {
                stateMachine.Player.CurrentExpTotal += currentBattle.EarnedExp - stateMachine.Player.LocationReports[stateMachine.Player.LastTownName].MissionsCompleteStatus[currentBattle.BattleData.MissionId].ExpEarned;
            }
            stateMachine.Player.LocationReports[stateMachine.Player.LastTownName].UpdateExpEarned(currentBattle.BattleData.MissionId, currentBattle.EarnedExp);                        
            Component.GetService<ParticleEngine>().ClearEmitters();
            stateMachine.CancelUnitPlacement();
            // The unlockable's type is read before the survivor check may null the unlockable, so
            // the panel still gets the type and whether the battle has an unlockable id.
            Unlockable unlockable = stateMachine.GetUnlockable(currentBattle.UnlockableID);
            string unlockabletype = "";
            if (unlockable != null)
            {
                unlockabletype = unlockable.Type;
            }
            // Beating the mission with more survivors than ExcellentBattleMark leaves the panel
            // without an unlockable to present.
            if (monstersSurvived > currentBattle.ExcellentBattleMark)
            {
                unlockable = null;
            }
            // Three result lines: gold earned over total, experience over total, and monsters
            // killed over total.
            string battleWonResultsText = "Gold Earned: " + currentGoldReward+"/"+currentBattle.TotalGold+"\n";
            battleWonResultsText += "Experience Earned: " + currentBattle.EarnedExp + "/" + currentBattle.TotalExp + "\n";
            battleWonResultsText += "Monsters Killed: " + currentBattle.MonstersKilled + "/" + currentBattle.TotalMonsters;
            stateMachine.ResetUnlockablesCooldowns();
            battleWonResults = new BattleWonResults(battleWonResultsText, !string.IsNullOrEmpty(this.currentBattle.UnlockableID), unlockable, unlockabletype, BattleWonDone);
            
        }
        

        /// <summary>
        /// Handler for the state machine's cancel event. Clearing cursorUnit ends the preview, and
        /// Update then resets PlacingUnit on its next placement check.
        /// </summary>
        private void stateMachine_PlacingUnitCancelled(object sender)
        {
            PlacingUnitCancelled();            
        }

        private void PlacingUnitCancelled()
        {
            cursorUnit = null;
            
        }

        /// <summary>
        /// Linear scan of the placed units. A cell is open when no placed unit has that
        /// GridLocation.
        /// </summary>
        private bool isTileOpen(Point tile)
        {
            foreach (Unit unit in activeUnits)
            {
                if (unit.GridLocation == tile)
                {
                    return false;
                }
            }
            return true;
        }

        private void stateMachine_PlacingUnitAccepted(object sender)
        {
            PlacingUnitAccepted();
        }

        /// <summary>
        /// Buys and places a fresh unit from the state machine, not the preview clone, at the
        /// selected cell when the path mask allows it and the cell is empty. A null from BuyUnit
        /// places nothing.
        /// </summary>
        private void PlacingUnitAccepted()
        {
            if (cursorUnit.Istilevalid(currentBattle.Pathmask, grid) && isTileOpen(grid.SelectedCellCoords))
            {
                Unit unit = stateMachine.BuyUnit(cursorUnit.General, cursorUnit.Name);
                if (unit != null)
                {
                    unit.CurrentGrid = grid;
                    // The new unit takes the preview's AnimationPosition, so it appears where the
                    // preview was drawn.
                    unit.SetBasePosition(grid.SelectedCellCoords, cursorUnit.AnimationPosition, false);
                    unit.UnitPlaced = true;
                    activeUnits.Add(unit);
                    // Keeps activeUnits sorted by descending Z, which is the order units are
                    // updated and drawn in.
                    activeUnits = (from p in activeUnits orderby p.Position.Z descending select p).ToList();
                }
            }
        }

        private void stateMachine_PlacingUnitChanged(object sender)
        {
            

        }

        /// <summary>
        /// Row-major index for a 12-column layout. Example: (3, 2) gives 2 * 12 + 3 = 27. The index
        /// is unique only for x from 0 to 11; (12, 0) gives the same index as (0, 1).
        /// </summary>
        private int getindex(int x, int y)
        {
            return (y * 12) + x;
        }

        /// <summary>
        /// Returns false when (x, y) is one of the listed fixed cells and true for every other
        /// cell.
        /// </summary>
        private bool CheckPoint(int x, int y)
        {
            int index = getindex(x, y);
            if (index != getindex(0, 11) && index != getindex(0, 10) && index != getindex(0, 9) && index != getindex(0, 8) && index != getindex(0, 7) && index != getindex(0, 6) && index != getindex(1, 6) && index != getindex(2, 6) &&
                index != getindex(2, 7) && index != getindex(2, 8) && index != getindex(2, 9) && index != getindex(2, 10) && index != getindex(2, 11) && index != getindex(3, 11) &&
                index != getindex(4, 11) && index != getindex(4, 10) && index != getindex(4, 9) && index != getindex(4, 8) && index != getindex(4, 7) && index != getindex(4, 6) &&
                index != getindex(5, 6) && index != getindex(6, 6) && index != getindex(7, 6) && index != getindex(8, 6) && index != getindex(9, 6) && index != getindex(9, 7) && index != getindex(8, 7) &&
                index != getindex(7, 7) && index != getindex(6, 7) && index != getindex(6, 8) && index != getindex(6, 9) &&
                index != getindex(7, 9) && index != getindex(8, 9) && index != getindex(9, 9) && index != getindex(9, 10) && index != getindex(8, 10) && index != getindex(7, 10) &&
                index != getindex(6, 10) && index != getindex(6, 11) && index != getindex(7, 11) && index != getindex(8, 11) && index != getindex(9, 11) && index != getindex(10, 11) && index != getindex(11, 11))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A null slot is ignored, so the previous selection stays. Otherwise the icon is anchored
        /// top-left at the offset safe-area corner at 64 by 64 and becomes the selection.
        /// </summary>
        private void UpdateSelectedUnlockable(Unlockable unlockable)
        {
            
            if (unlockable != null)
            {
                unlockable.Icon.ReferencePoint = ReferencePoint.TopLeft;
                unlockable.Icon.Position = new Vector3(Component.GetService<TitleSafeArea>().SafeArea.X + unlockablePadding, Component.GetService<TitleSafeArea>().SafeArea.Y + unlockablePadding, 0f);
                unlockable.Icon.Size = UnlockableIconSize;
                selectedUnlockable = unlockable;                
            }
        }

        /// <summary>
        /// Gamepad callback from a unit button. It clones the tagged unit as the cursor preview,
        /// gives it this battle's grid and path points, and switches the state machine into
        /// placement.
        /// </summary>
        private void ButtonSelected(object sender, Buttons button)
        {
            cursorUnit = ((Unit)((Button)sender).Tag).Clone(false, true);
            cursorUnit.CurrentGrid = grid;
            cursorUnit.SetPathPoints(currentBattle.Pathmask);
            stateMachine.PlacingUnit = true;
        }

        /// <summary>
        /// Keyboard counterpart of ButtonSelected with the same steps.
        /// </summary>
        private void KeySelected(object sender, Keys key)
        {
            cursorUnit = ((Unit)((Button)sender).Tag).Clone(false, true);
            cursorUnit.CurrentGrid = grid;
            cursorUnit.SetPathPoints(currentBattle.Pathmask);
            stateMachine.PlacingUnit = true;
        }

        /// <summary>
        /// Lists the Z depth of positionedPoints[0, 0] through [0, 11] of the battle grid, one line
        /// each.
        /// </summary>
        public string DebugData
        {
            get
            {
                string debugdata = "";
                debugdata = debugdata + "0: " + currentBattle.Grid.positionedPoints[0, 0].Center.Z + "\n";
                debugdata = debugdata + "1: " + currentBattle.Grid.positionedPoints[0, 1].Center.Z + "\n";
                debugdata = debugdata + "2: " + currentBattle.Grid.positionedPoints[0, 2].Center.Z + "\n";
                debugdata = debugdata + "3: " + currentBattle.Grid.positionedPoints[0, 3].Center.Z + "\n";
                debugdata = debugdata + "4: " + currentBattle.Grid.positionedPoints[0, 4].Center.Z + "\n";
                debugdata = debugdata + "5: " + currentBattle.Grid.positionedPoints[0, 5].Center.Z + "\n";
                debugdata = debugdata + "6: " + currentBattle.Grid.positionedPoints[0, 6].Center.Z + "\n";
                debugdata = debugdata + "7: " + currentBattle.Grid.positionedPoints[0, 7].Center.Z + "\n";
                debugdata = debugdata + "8: " + currentBattle.Grid.positionedPoints[0, 8].Center.Z + "\n";
                debugdata = debugdata + "9: " + currentBattle.Grid.positionedPoints[0, 9].Center.Z + "\n";
                debugdata = debugdata + "10: " + currentBattle.Grid.positionedPoints[0, 10].Center.Z + "\n";
                debugdata = debugdata + "11: " + currentBattle.Grid.positionedPoints[0, 11].Center.Z + "\n";
                return debugdata;
            }
        }

        /// <summary>
        /// Draws in layers: unit render targets, background, a depth-sorted batch of units, cursor
        /// preview and base content, unit overlays, particles, lightning, the HUD strip, HUD
        /// elements, the radial menu, and last the PAUSED text.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Each unit prepares its render targets before the first sprite batch is opened.
            foreach (Unit unit in activeUnits)
            {
                unit.DrawRenderTargets(gameTime);
            }
            spriteBatch.Begin();
            if (currentBattle != null)
            {
                currentBattle.DrawBackground(gameTime);
            }
            spriteBatch.End();
            
            // BackToFront sorts by layer depth, so units, the cursor preview and whatever
            // base.Draw renders through the shared batch interleave by depth.
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied);
            foreach (Unit unit in activeUnits)
            {
                unit.Draw(gameTime);
            }
            
            
            if (cursorUnit != null)
            {
                
                Color maskColor = Color.White;
                // The cell mask turns red when the path mask rejects the cell or a unit already
                // stands there. It checks cursorUnit.GridLocation, which UpdateCursorUnit keeps
                // equal to the grid's selected cell that acceptance checks.
                if (!cursorUnit.Istilevalid(currentBattle.Pathmask, grid) || !isTileOpen(cursorUnit.GridLocation))
                {
                    maskColor = Color.Red;
                }

                currentBattle.Grid.DrawMask(cursorUnit.GridLocation, maskColor, 0.7f);
                cursorUnit.Draw(gameTime);

            }

            
            base.Draw(gameTime);
                        
            spriteBatch.End();            

            // A separate pass after the main batch ends, so DrawOver output always lies above
            // every unit.
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied);
            foreach (Unit unit in activeUnits)
            {
                unit.DrawOver(gameTime);
            }
            spriteBatch.End();
            Component.GetService<ParticleEngine>().DrawParticles(gameTime);
            
            lightningEngine.DrawBolt(gameTime);
            // Applied to the device before the HUD batches that follow.
            Component.Game.GraphicsDevice.DepthStencilState = uiDepthState;
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            // Translucent black border rectangle first, then the 1-pixel-inset grey fill over it.
            spriteBatch.Draw(singlePixelTexture, infopaneBackgroundBorder, new Color(0, 0, 0, 50));
            spriteBatch.Draw(singlePixelTexture, infopaneBackground, new Color(128, 128, 128, 50));
            spriteBatch.End();

            spriteBatch.Begin();


            if (selectedUnlockable != null)
            {
                selectedUnlockable.Draw(gameTime);
            }
            if (displaymessage)
            {
                messagebox.Draw(gameTime);
            }
            goldStringLabel.Draw(gameTime);
            goldValueLabel.Draw(gameTime);
            costStringLabel.Draw(gameTime);
            costValueLabel.Draw(gameTime);
            // Drop shadow first, offset by shadowSpacing in black, then the yellow text on top.
            spriteBatch.DrawString(arial, rewardText, rewardTextPosition+shadowSpacing, Color.Black);
            spriteBatch.DrawString(arial, rewardText, rewardTextPosition, Color.Yellow);

            rewardBar.Draw(gameTime);
            
            dpadLegend.Draw(gameTime);
            // The victory panel is drawn in the HUD batch, above the battlefield.
            if (battleWonResults != null)
            {
                battleWonResults.Draw(gameTime);
            }

            spriteBatch.End();
            
            spriteBatch.Begin(SpriteSortMode.Deferred,BlendState.NonPremultiplied);
            // The radial menu is hidden while paused.
            if (!stateMachine.Paused)
            {
                shield.Draw(gameTime);
            }
            spriteBatch.End();
            // Keeps the PAUSED text from drawing while the game-over box is shown.
            if (!displaymessage)
            {
                if (stateMachine.Paused)
                {

                    spriteBatch.Begin();
                    spriteBatch.DrawString(arial, pauseText, screenCenter - pauseTextSize / 2f, Color.Red);
                    spriteBatch.End();
                }
            }
        }




        /// <summary>
        /// Per-frame order: labels, message box, pause and controller checks, Escape handling, then
        /// either battle logic or the end-of-battle handling, and finally the placement state
        /// snapshot used next frame.
        /// </summary>
        public override void Update(GameTime gameTime)
        {                  
            UpdateLabels();
            if (displaymessage)
            {
                messagebox.Update(gameTime);
                // The early return applies only once currentBattle has been cleared, as Dispose
                // does. Otherwise the frame goes on with the battle logic.
                if (currentBattle == null)
                {
                    return;
                }
                
            }

            UpdatePausedState();                                    
            // Escape closes the radial menu if it is visible. Otherwise it opens the pause scene,
            // but only when no unit is being placed; during placement, UpdateUnitPlacementState
            // uses Escape to cancel.
            if (inputHelper.CheckKeyboardState(Keys.Escape, KeyState.Down))            
            {
                if (RadialMenu.IsVisible)
                {
                    RadialMenu.IsEnabled = false;
                }
                else                
                {
                    if (cursorUnit == null)
                    {
                        stateMachine.CurrentScene = StateMachine.Scenes.Pause;
                    }
                }
            }

            if (!monsterManager.BattleComplete)
            {                
                if (!stateMachine.Paused)
                {
                    // Units, the cursor, unlockables, the reward bar and base.Update all skip
                    // frames while the radial menu is enabled or the system Guide is visible.
                    if (!shield.IsEnabled && !Guide.IsVisible)
                    {
                        StartBackgroundMusic();
                        ExecuteUnlockable();
                        CycleUnlockables();
                        UpdateSelectedUnlockable(gameTime);
                        CheckForBattleLost();

                        // A placement flag with no preview unit is cleared here rather than left
                        // set.
                        if (stateMachine.PlacingUnit)
                        {
                            if (cursorUnit != null)
                            {

                                UpdateCursorUnit(gameTime);
                            }
                            else
                            {
                                stateMachine.PlacingUnit = false;
                            }
                        }
                        // Dead units are queued during the update and removed right after,
                        // together with any queued through RemoveUnit.
                        UpdateActiveUnits(gameTime);
                        RemoveUnits();                        
                        // The bar falls from 1 toward 0 as survivors approach the loss limit.
                        // Example: 3 of 10 gives 0.7, and 10 gives 0, the frame the loss box
                        // appears.
                        rewardBar.Value = 1 - ((float)monstersSurvived / currentBattle.LostBattleMark);
                        rewardBar.Update(gameTime);
                        base.Update(gameTime);
                    }
                    // The menu still updates while gameplay is skipped, so it can be worked and
                    // closed, but not while the message box is shown or a unit is being placed.
                    if (!displaymessage && !stateMachine.PlacingUnit)
                    {
                        shield.Update(gameTime);
                    }
                    UpdateUnitPlacementState();
                }
            }
            else
            {
                // On the first complete frame, an excellent result (survivors at most
                // ExcellentBattleMark) unlocks the mission's unlockables before BattleWon builds
                // the panel. Later frames only update the panel until its callback fires.
                if(battleWonResults == null)
                {
                    if (monstersSurvived <= currentBattle.ExcellentBattleMark)
                    {
                        stateMachine.UnlockUnlockables(currentBattle.BattleData.UnlockableId);
                    }
                    BattleWon();
                }
                else
                {
                    battleWonResults.Update(gameTime);
                }
            }
            // Recorded last so that next frame's UpdateUnitPlacementState can tell whether
            // placement was already active before that frame's input.
            wasPlacingUnit = stateMachine.PlacingUnit;
        }

        private void UpdateMenuCallup()
        {
            
        }
        
        /// <summary>
        /// Handles picker and placement input in three steps. When idle, a d-pad, arrow or WASD
        /// press opens the picker. While placing since the previous frame, A or Enter accepts and B
        /// or Escape cancels. While picking, A or Enter closes the picker and keeps any placement
        /// just started, and B or Escape closes it and clears placement.
        /// </summary>
        public void UpdateUnitPlacementState()
        {
            if (!stateMachine.PickingUnit && !stateMachine.PlacingUnit)
            {
                if (inputHelper.CheckMultipleButtonStates(radialCallupButtons, ButtonState.Pressed) ||
                    inputHelper.CheckMultipleKeyStates(radialCallupKeys, KeyState.Down))
                {
                    stateMachine.PickingUnit = true;
                }
                
            }
            if (wasPlacingUnit && stateMachine.PlacingUnit)
            {
                if (inputHelper.CheckGamePadButtonState(Buttons.A, ButtonState.Pressed) ||
                    inputHelper.CheckKeyboardState(Keys.Enter, KeyState.Down))
                {
                    PlacingUnitAccepted();
                }
                if (inputHelper.CheckGamePadButtonState(Buttons.B, ButtonState.Pressed) ||
                    inputHelper.CheckKeyboardState(Keys.Escape, KeyState.Down))
                {
                    stateMachine.CancelUnitPlacement();
                }
            }
            if (stateMachine.PickingUnit)
            {
                if (inputHelper.CheckGamePadButtonState(Buttons.A, ButtonState.Pressed) ||
                   inputHelper.CheckKeyboardState(Keys.Enter, KeyState.Down))
                {
                    stateMachine.PickingUnit = false;
                }
                else if (inputHelper.CheckGamePadButtonState(Buttons.B, ButtonState.Pressed) ||
                    inputHelper.CheckKeyboardState(Keys.Escape, KeyState.Down))
                {
                    stateMachine.PickingUnit = false;
                    stateMachine.PlacingUnit = false;                    
                }
            }
        }

        /// <summary>
        /// Walks backward so RemoveAt never shifts entries not yet visited. List.Remove only takes
        /// out the first match and does nothing for a unit already gone, so a unit queued twice is
        /// harmless.
        /// </summary>
        private void RemoveUnits()
        {
            for (int i = unitstoremove.Count - 1; i >= 0; i--)
            {
                activeUnits.Remove(unitstoremove[i]);
                unitstoremove[i] = null;
                unitstoremove.RemoveAt(i);
            }
        }

        /// <summary>
        /// Dead units are only queued here, because removing from activeUnits inside the foreach
        /// would throw.
        /// </summary>
        private void UpdateActiveUnits(GameTime gameTime)
        {
            foreach (Unit unit in activeUnits)
            {
                unit.Update(gameTime);
                if (unit.Dead)
                {
                    
                    unitstoremove.Add(unit);
                }
            }
        }

        /// <summary>
        /// Moves the placement cursor and updates the preview. The thumbstick steps once per delay
        /// (150 ms divided by deflection), and each d-pad or arrow input moves one cell, all
        /// clamped to the grid before the cell is selected.
        /// </summary>
        private void UpdateCursorUnit(GameTime gameTime)
        {
            grid.Update(gameTime);
            GamePadState currentstate = inputHelper.CurrentPlayerState;
            GamePadThumbSticks ThumbSticks = currentstate.ThumbSticks;
            Vector2 LeftstickPosition = ThumbSticks.Left;
            if (LeftstickPosition.Length() > 0)
            {
                // Example: deflection 0.5 waits 300 ms between steps. Math.Sign turns any diagonal
                // into one cell on each axis.
                if (gameTime.TotalGameTime.TotalMilliseconds - cursorTimeOfLastMove >= cursorFastSpeed / inputHelper.CurrentPlayerState.ThumbSticks.Left.Length())
                {
                    cursorTimeOfLastMove = gameTime.TotalGameTime.TotalMilliseconds;
                    cursor.X += Math.Sign(inputHelper.CurrentPlayerState.ThumbSticks.Left.X);
                    // Stick Y is positive when pushed up, while the cell row decreases upward,
                    // hence the subtraction.
                    cursor.Y -= Math.Sign(inputHelper.CurrentPlayerState.ThumbSticks.Left.Y);

                }
            }

            if (inputHelper.CheckGamePadButtonState(Buttons.DPadLeft, ButtonState.Pressed) ||
                inputHelper.CheckKeyboardState(Keys.Left, KeyState.Down))
            {
                cursor.X--;

            }
            if (inputHelper.CheckGamePadButtonState(Buttons.DPadRight, ButtonState.Pressed) ||
                inputHelper.CheckKeyboardState(Keys.Right, KeyState.Down))
            {
                cursor.X++;
            }
            if (inputHelper.CheckGamePadButtonState(Buttons.DPadUp, ButtonState.Pressed) ||
                inputHelper.CheckKeyboardState(Keys.Up, KeyState.Down))
            {

                cursor.Y--;
            }
            if (inputHelper.CheckGamePadButtonState(Buttons.DPadDown, ButtonState.Pressed) ||
                inputHelper.CheckKeyboardState(Keys.Down, KeyState.Down))
            {
                cursor.Y++;
            }
            // Clamps each axis to 0..size-1. Example: on a 12-wide grid, X = 12 becomes 11 and X =
            // -1 becomes 0.
            if (cursor.X < 0)
            {
                cursor.X = 0;
            }
            else if (cursor.X >= grid.GridWidth)
            {
                cursor.X = grid.GridWidth - 1;
            }
            if (cursor.Y < 0)
            {
                cursor.Y = 0;
            }
            else if (cursor.Y >= grid.GridHeight)
            {
                cursor.Y = grid.GridHeight - 1;
            }
            grid.SelectCell(cursor);
            cursorUnit.GridLocation = grid.SelectedCellCoords;
            // The attack sphere is refreshed after the location changes, so the preview shows
            // range from the new cell.
            cursorUnit.UpdateAttackSphere();
            cursorUnit.Update(gameTime);
        }

        /// <summary>
        /// Fires once when survivors reach LostBattleMark. It pauses, resets cooldowns, plays the
        /// defeat cue and shows a game-over box whose button order must match the numbering in
        /// buttonPressed.
        /// </summary>
        private void CheckForBattleLost()
        {
            if (monstersSurvived >= currentBattle.LostBattleMark && !battleLost)
            {
                battleLost = true;
                stateMachine.SetState<bool>("paused", true);
                stateMachine.ResetUnlockablesCooldowns();
                Sprite2D[] unselecteditems;
                Sprite2D[] selecteditems;
                // With save files the box offers Load, Restart and Quit; without them only Restart
                // and Quit.
                if (SaveLoadScene.savefilesexist())
                {
                    unselecteditems = new Sprite2D[3] 
                { 
                    new Sprite2D("loadinactive", LoadButtonInactiveAsset), 
                    new Sprite2D("restartinactive", RestartButtonInactiveAsset),
                    new Sprite2D("quitinactive", QuitButtonInactiveAsset) 
                };
                    selecteditems = new Sprite2D[3] 
                { 
                    new Sprite2D("loadinactive", LoadButtonSelectedAsset), 
                    new Sprite2D("restartinactive", RestartButtonSelectedAsset),
                    new Sprite2D("quitinactive", QuitButtonSelectedAsset) 
                };

                }
                else
                {
                    unselecteditems = new Sprite2D[2] 
                { 
                    new Sprite2D("restartinactive", RestartButtonInactiveAsset),
                    new Sprite2D("quitinactive", QuitButtonInactiveAsset) 
                };
                    selecteditems = new Sprite2D[2] 
                { 
                    new Sprite2D("restartinactive", RestartButtonSelectedAsset),
                    new Sprite2D("quitinactive", QuitButtonSelectedAsset) 
                };
                }
                Component.GetService<AudioManager>().StartBackground(backgroundSoundBank, defeatCueName, AudioStopOptions.AsAuthored);
                Component.GetService<AudioManager>().StopCatagory("Effects", AudioStopOptions.Immediate);
                messagebox = new MessageBox(Game.Content.Load<Texture2D>(@"Backgrounds\SavePanelBackground"), unselecteditems, selecteditems, "Game Over",
                        buttonPressed, Color.White, Color.Black, MessageBoxButtonPadding);
                displaymessage = true;                
            }
        }

        private void UpdateSelectedUnlockable(GameTime gameTime)
        {
            
            
        }

        /// <summary>
        /// LeftTrigger or Tab moves to the next slot and wraps to 0 at the end or at the first
        /// empty slot. Example: slots [A, B, null, D] cycle 0, 1, 0, so slots after a gap are never
        /// reached.
        /// </summary>
        private void CycleUnlockables()
        {
            if (inputHelper.CheckGamePadButtonState(Buttons.LeftTrigger, ButtonState.Pressed) ||
                inputHelper.CheckKeyboardState(Keys.Tab, KeyState.Down))            
            {
                currentUnlockableIndex += 1;
                
                if (currentUnlockableIndex >= stateMachine.Player.UnlockableSlots.Count() || stateMachine.Player.UnlockableSlots[currentUnlockableIndex] == null)
                {
                    currentUnlockableIndex = 0;
                }
                UpdateSelectedUnlockable(stateMachine.Player.UnlockableSlots[currentUnlockableIndex]);
            }
        }

        /// <summary>
        /// RightTrigger, or Enter when no unit is being placed, uses the selected unlockable. The
        /// &amp;&amp; binds before ||, so Enter stays free for accepting a placement. The cost is
        /// paid only when the unlockable is executable and the gold covers it.
        /// </summary>
        private void ExecuteUnlockable()
        {
            if (inputHelper.CheckGamePadButtonState(Buttons.RightTrigger, ButtonState.Pressed) ||
                cursorUnit == null && inputHelper.CheckKeyboardState(Keys.Enter, KeyState.Down))
            {
                if (selectedUnlockable != null)
                {
                    if (selectedUnlockable.Executable)
                    {
                        if (stateMachine.Player.Gold >= selectedUnlockable.Cost)
                        {
                            stateMachine.Player.Gold -= selectedUnlockable.Cost;
                            selectedUnlockable.Execute();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts the battle music on the first gameplay frame only.
        /// </summary>
        private void StartBackgroundMusic()
        {
            if (isStarting)
            {
                Component.GetService<AudioManager>().StartBackground(backgroundSoundBank, "Battles", AudioStopOptions.AsAuthored);

                isStarting = false;
            }
            
        }


        /// <summary>
        /// Back toggles pause and pauses or resumes effect sounds to match. With a controller in
        /// use, a disconnect pauses once, and a reconnect clears Paused whether or not Back had
        /// paused the game before the disconnect.
        /// </summary>
        private void UpdatePausedState()
        {
            if (inputHelper.CheckGamePadButtonState(Buttons.Back, ButtonState.Pressed))
            {
                stateMachine.Paused = !stateMachine.Paused;
                if (stateMachine.Paused)
                {
                    Component.GetService<AudioManager>().PauseCatagory("Effects");
                }
                else
                {
                    Component.GetService<AudioManager>().ResumeCatagory("Effects");
                }
            }
            if (inputHelper.UsingController)
            {
                GamePadState gps = inputHelper.CurrentPlayerState;
                if (!gps.IsConnected && wasControllerConnected)
                {
                    stateMachine.Paused = true;
                    Component.GetService<AudioManager>().PauseCatagory("Effects");
                    wasControllerConnected = false;
                }
                if (!wasControllerConnected)
                {
                    if (inputHelper.CurrentPlayerState.IsConnected)
                    {
                        stateMachine.Paused = false;
                        Component.GetService<AudioManager>().ResumeCatagory("Effects");
                        wasControllerConnected = true;
                    }
                }
            }

        }

        /// <summary>
        /// Gold is refreshed every frame. The cost changes only while an unlockable is selected;
        /// otherwise the cost label keeps the "0" set in LoadContent.
        /// </summary>
        private void UpdateLabels()
        {

            goldValueLabel.Text = stateMachine.Player.GoldString;

            if (selectedUnlockable != null)
            {
                costValueLabel.Text = selectedUnlockable.CostString;
            }
        }

        /// <summary>
        /// Releases the battle, the preview unit, placed units, the results panel and the radial
        /// menu, then removes the three stored handlers and clears emitters.
        /// </summary>
        public override void Dispose()
        {
            this.displaymessage = false;
            currentBattle.Dispose();
            currentBattle = null;
            if (cursorUnit != null)
            {
                cursorUnit.Dispose();
                cursorUnit = null;
            }
            for (int i = 0; i < activeUnits.Count; i++)
            {
                // Dragon units are skipped by Dispose here but still leave the list through Clear
                // below.
                if (activeUnits[i] is Dragon)
                {
                    continue;
                }
                activeUnits[i].Dispose();
                activeUnits[i] = null;
            }
            activeUnits.Clear();
            if (battleWonResults != null)
            {
                battleWonResults.Dispose();
                battleWonResults = null;
            }
            shield.Dispose();
            shield = null;
            stateMachine.PlacingUnitChanged -= unitChangedEvent;
            stateMachine.PlacingUnitAccepted -= unitAcceptedEvent;
            stateMachine.PlacingUnitCancelled -= unitCancelledEvent;
            Component.GetService<ParticleEngine>().ClearEmitters();
            base.Dispose();
        }
    }
}
