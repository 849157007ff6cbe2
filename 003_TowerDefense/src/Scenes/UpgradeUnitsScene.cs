/*
 * Runs the upgrade screen for the player's three generals, switching between a general page and a
 * unit page and guarding exit with a save prompt. The constructor snapshots the player with Clone
 * so that CancelChanges can restore it. LoadContent must run before Update or Draw: it fixes the
 * general order, builds the exp and gold labels and creates both pages on the current general.
 * Each Update refreshes the currency labels, then sends input either to the active page and
 * navigation or, while the prompt is open, only to the message box. Leaving goes to Pause, or to
 * Map when jumpToMap is set.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;
using NothingEngine;
using NothingEngine.Scenes;
using NothingEngine.Objects;
using NothingEngine.Managers;
using NothingEngine.Console;
using NothingEngine.User_Interface;
using Tower_Defense.DataTypes;
using Tower_Defense.Objects;
using Tower_Defense.User_Interface;
using Tower_Defense.State_Machine;
using Tower_Defense.Generals;
using MessageBox = NothingEngine.User_Interface.MessageBox;

namespace Tower_Defense.Scenes
{
    public class UpgradeUnitsScene : Scene
    {
        // The max width allowed on the text for gold and exp
        const int fieldWidth = 125;

        // Asset names for the message box
        const string messageBoxBackgroundAsset = "Backgrounds\\SavePanelBackground";
        const string saveStatsMessageUnsavedPart = "There Are Unsaved Stat Changes\n";
        const string saveStatsMessageAreYouSurePart = "Do you wish to save them?";
        const string saveStatsMessageWarningPart = "WARNING: Your current gold is low. The game may be unplayable!\n";
        const string YesInactiveAsset = "User Interface\\Menu Buttons\\Yes Inactive";
        const string YesSelectedAsset = "User Interface\\Menu Buttons\\Yes Selected";
        const string NoInactiveAsset = "User Interface\\Menu Buttons\\No Inactive";
        const string NoSelectedAsset = "User Interface\\Menu Buttons\\No Selected";
        const string CancelInactiveAsset = "User Interface\\Menu Buttons\\Cancel Inactive";
        const string CancelSelectedAsset = "User Interface\\Menu Buttons\\Cancel Selected";
        const int MessageBoxButtonPadding = 16;
        const int unsafeGoldLevel = 1500;

        static string ExpString = "Exp: ";
        static string GoldString = "Gold: ";

        // Engine helpers
        InputHelper inputHelper = null;
        StateMachine stateMachine = null;
        SpriteBatch spriteBatch = null;

        // General selection
        int currentGeneral = 0;
        List<General> generals = new List<General>();
        Label nextGeneralLabel = null;
        Label lastGeneralLabel = null;
        Vector3 nextGeneralLabelPosition = new Vector3(246, 624, 1.0f);
        Vector3 lastGeneralLabelPosition = new Vector3(411, 624, 1.0f);

        // labels for currency
        SpriteFont generalNameFont = null;
        Color generalNameColor = Color.DarkRed;
        Label ExpStringLabel = null;
        Label expLabel = null;
        Color expColor = Color.DarkRed;
        Label GoldStringLabel = null;
		Label goldLabel = null;
		Color goldColor = Color.DarkRed;
        GeneralUpgradePage generalUpgradePage = null;
        UnitUpgradePage unitUpgradePage = null;
        /// <summary>
        /// Selects which page is updated and drawn; true shows the general page.
        /// </summary>
        bool upgradeGeneralMode = true;
        // Copy of the player - just in case they cancel
        Player oldPlayer = null;
		
		
		MessageBox messageBox = null;
		/// <summary>
		/// While true, Update sends input only to the message box, and Draw shows it on top.
		/// </summary>
		bool displayMessageBox = false;
		string[] yesnocancel = { "Yes", "No", "Cancel" };
		/// <summary>
		/// Chooses where every exit goes: Map when true, Pause otherwise.
		/// </summary>
		public bool jumpToMap = false;
 		
        public UpgradeUnitsScene(string id)
            : base(id)
        {
            inputHelper = NothingEngine.Component.GetService<InputHelper>();
            stateMachine = NothingEngine.Component.GetService<StateMachine>();
            spriteBatch = NothingEngine.Component.GetService<SpriteBatch>();

            Sprite2D[] buttondata = new Sprite2D[]{   new Sprite2D("yesInactive",YesInactiveAsset),
                                                      new Sprite2D("noInactive",NoInactiveAsset),
                                                      new Sprite2D("cancelInactive",CancelInactiveAsset)
                                                    };
            // Create the sprites for the buttons pressed - same order is set buttondata
            Sprite2D[] buttondatapressed = new Sprite2D[]{    new Sprite2D("yesSelected", YesSelectedAsset),
                                                              new Sprite2D("noSelected", NoSelectedAsset),
                                                              new Sprite2D("cancelSelected", CancelSelectedAsset)
                                                            };
            // The prompt text joins the unsaved and are-you-sure parts on two lines; the chosen
            // button is handled by SaveStatsButtonsPressed.
            messageBox = new MessageBox(NothingEngine.Component.Game.Content.Load<Texture2D>(messageBoxBackgroundAsset), buttondata,buttondatapressed, 
                                       saveStatsMessageUnsavedPart + saveStatsMessageAreYouSurePart, SaveStatsButtonsPressed, Color.White, Color.Black, MessageBoxButtonPadding);
			// Index 2 is the third entry, Cancel, so the prompt opens with cancelling preselected.
			messageBox.SelectedButtonIndex = 2;
			
			// Taken once, when the scene is constructed; CancelChanges puts this same object back
			// as the player.
			oldPlayer = stateMachine.Player.Clone();
        }

        public  override void Initialize()
        {
        }

        public override void LoadContent()
        {
        

            generalNameFont = NothingEngine.Component.GetService<FontManager>()["KootneyBold22"];

            // Cleared first so that reloading content does not add the generals twice; indices 0
            // to 2 follow these three player properties in this order, and all the wrapping logic
            // below relies on it.
            generals.Clear();
            generals.Add(stateMachine.Player.Richard);
            generals.Add(stateMachine.Player.Rosealia);
            generals.Add(stateMachine.Player.Njal);
            // The initial labels match UpdateNextLastGeneral(0): generals[2] at the next position
            // and generals[1] at the last.
            nextGeneralLabel = new Label(generalNameFont, generals[2].FirstName, nextGeneralLabelPosition, ReferencePoint.TopLeft, generalNameColor);
            lastGeneralLabel = new Label(generalNameFont, generals[1].FirstName, lastGeneralLabelPosition, ReferencePoint.TopLeft, generalNameColor);


            ChildObjects.Add(nextGeneralLabel);
            ChildObjects.Add(lastGeneralLabel);

            Rectangle asRect = NothingEngine.Component.GetService<TitleSafeArea>().SafeArea;



            // Anchored bottom-left at the safe area's bottom edge, at half the safe area's left
            // inset; the value label starts where the Exp text ends.
            Vector3 pos = new Vector3(asRect.X / 2, asRect.Y+asRect.Height, position.Z);
            ExpStringLabel = new Label(generalNameFont, ExpString, pos, ReferencePoint.BottomLeft, expColor);
            expLabel = new Label(generalNameFont, stateMachine.Player.CurrentExpTotalString, ExpStringLabel.Position + new Vector3(ExpStringLabel.Size.X, 0, 0), ReferencePoint.BottomLeft, expColor);

            ChildObjects.Add(expLabel);
            ChildObjects.Add(ExpStringLabel);

            // Mirrors the exp labels: anchored bottom-right at the safe area's right edge plus
            // half its left inset, with the Gold text placed to the left of the value by the
            // value's width at load time.
            pos = new Vector3(asRect.X + asRect.Width + (asRect.X / 2), asRect.Y + asRect.Height, position.Z);
			goldLabel = new Label(generalNameFont, stateMachine.Player.GoldString, pos, ReferencePoint.BottomRight, goldColor);
			GoldStringLabel = new Label(generalNameFont, GoldString, goldLabel.Position + new Vector3(-goldLabel.Size.X, 0, 0), ReferencePoint.BottomRight, goldColor);

            ChildObjects.Add(goldLabel);
            ChildObjects.Add(GoldStringLabel);

            // Both pages start on generals[currentGeneral], which is 0 on first load.
            generalUpgradePage = new GeneralUpgradePage("GeneralUpgradePage", generals[currentGeneral]);
            unitUpgradePage = new UnitUpgradePage("upgradeUnitsPage", generals[currentGeneral]);
            base.LoadContent();
        }

        void UpdateChangeTypeButton()
        {
        }
        /// <summary>
        /// Yes leaves the scene keeping the player as edited; No restores the snapshot and leaves;
        /// any other button only closes the prompt and stays here.
        /// </summary>
        public void SaveStatsButtonsPressed (object sender, int button)
		{
			if (button == (int)MessageBoxButtons.Yes)
			{
				// Save the stats
				if (!jumpToMap)
                    stateMachine.CurrentScene = StateMachine.Scenes.Pause;
                else
                    stateMachine.CurrentScene = StateMachine.Scenes.Map;
			}
			else if (button == (int)MessageBoxButtons.No)
			{
				CancelChanges();
			}
			displayMessageBox = false;
		}
		
		/// <summary>
		/// Replaces the player object with the clone taken in the constructor, then exits the same
		/// way as a normal leave.
		/// </summary>
		void CancelChanges()
		{
            // Copy the player back to before hand
            stateMachine.Player = oldPlayer;

            // Then leave the scene as normal
            if (!jumpToMap)
                stateMachine.CurrentScene = StateMachine.Scenes.Pause;
            else
                stateMachine.CurrentScene = StateMachine.Scenes.Map;
		}

        /// <summary>
        /// One sprite batch wraps the page, the child labels drawn by base.Draw, and the prompt
        /// last so it sits above them.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin();

            if (upgradeGeneralMode)
                generalUpgradePage.Draw(gameTime);
            else
                unitUpgradePage.Draw(gameTime);

            base.Draw(gameTime);
			
			if (displayMessageBox)
				messageBox.Draw(gameTime);
			
            spriteBatch.End();


        }

        public override void Update(GameTime gameTime)
        {
            // Read from the player every frame, so any change to its totals shows on the next
            // frame.
            expLabel.Text = stateMachine.Player.CurrentExpTotalString;
            goldLabel.Text = stateMachine.Player.GoldString;

            // Text wider than fieldWidth gets a scale from the engine helper, which is given the
            // current size and a target fieldWidth wide with X as the major direction; narrower
            // text keeps its existing scale.
            if (goldLabel.Size.X > fieldWidth)
            {
                goldLabel.Scale = NothingEngine.Helpers.GetScaleMaintainAspect(new Rectangle(0, 0, (int)goldLabel.Size.X,(int)goldLabel.Size.Y), new Rectangle(0, 0, fieldWidth, (int)goldLabel.Size.Y), MajorDirection.X);
            }
            if (expLabel.Size.X > fieldWidth)
            {
                expLabel.Scale = NothingEngine.Helpers.GetScaleMaintainAspect(new Rectangle(0, 0, (int)expLabel.Size.X, (int)expLabel.Size.Y), new Rectangle(0, 0, fieldWidth, (int)expLabel.Size.Y), MajorDirection.X);
            }

            // Update interface

            if (!displayMessageBox)
            {
                // Left trigger or minus moves to the previous general; right trigger, plus or Tab
                // moves to the next. Both wrap over the three generals.
                if (inputHelper.CheckGamePadButtonState(Buttons.LeftTrigger, ButtonState.Pressed) || inputHelper.CheckKeyboardState(Keys.OemMinus, KeyState.Down))
                {
                    DecrementGeneral();
                }
                if (inputHelper.CheckGamePadButtonState(Buttons.RightTrigger, ButtonState.Pressed) || inputHelper.CheckKeyboardState(Keys.OemPlus, KeyState.Down) || inputHelper.CheckKeyboardState(Keys.Tab, KeyState.Down))
                {
                    IncrementGeneral();
                }
                // Y swaps between the general and unit pages.
                if (inputHelper.CheckGamePadButtonState(Buttons.Y, ButtonState.Pressed) || inputHelper.CheckKeyboardState(Keys.Y, KeyState.Down))
                {
                    upgradeGeneralMode = !upgradeGeneralMode;
                    UpdateChangeTypeButton();
                }
                // Back clears the state machine's CancelEnabled flag. On the general page it tries
                // to leave; on the unit page it only returns to the general page.
                if (inputHelper.CheckGamePadButtonState(Buttons.B, ButtonState.Pressed) || inputHelper.CheckKeyboardState(Keys.Escape, KeyState.Down))
                {
                    stateMachine.CancelEnabled = false;
                    if (upgradeGeneralMode)
                    {
                        CheckForModifications();
                    }
                    else
                    {
                        upgradeGeneralMode = true;
                        UpdateChangeTypeButton();
                    }
                }
                // Only the visible page receives updates.
                if (upgradeGeneralMode)
                    generalUpgradePage.Update(gameTime);
                else
                    unitUpgradePage.Update(gameTime);
            }
            else
            {
                messageBox.Update(gameTime);
            }

            // The base update runs in both modes, so child labels keep updating under the prompt.
            base.Update(gameTime);
        }
        /// <summary>
        /// Does nothing while the general page shows its unlockable selection. Otherwise a change
        /// on either page opens the prompt, and with no change the scene is left directly.
        /// </summary>
        void CheckForModifications ()
		{
			if (!generalUpgradePage.ShowUnlockableSelection)
			{
				if (generalUpgradePage.Modified || unitUpgradePage.Modified)
				{

					displayMessageBox = true;
				}
				else
				{
                    if (!jumpToMap)
                        stateMachine.CurrentScene = StateMachine.Scenes.Pause;
                    else
                        stateMachine.CurrentScene = StateMachine.Scenes.Map;
				}
			}
		}

        /// <summary>
        /// Wraps 2 to 0; both pages follow the new general, and the side labels are refreshed.
        /// </summary>
        void IncrementGeneral()
        {
            currentGeneral++;

            if (currentGeneral > 2)
                currentGeneral = 0;

            generalUpgradePage.CurrentGeneral = generals[currentGeneral];
            unitUpgradePage.CurrentGeneral = generals[currentGeneral];

            UpdateNextLastGeneral(currentGeneral);
        }

        /// <summary>
        /// Wraps 0 to 2, mirroring IncrementGeneral.
        /// </summary>
        void DecrementGeneral()
        {
            currentGeneral--;

            if (currentGeneral < 0)
                currentGeneral = 2;

            generalUpgradePage.CurrentGeneral = generals[currentGeneral];
            unitUpgradePage.CurrentGeneral = generals[currentGeneral];

            UpdateNextLastGeneral(currentGeneral);
        }
        /// <summary>
        /// The next label shows the index before current and the last label the index after, modulo
        /// 3: current 0 gives 2 and 1, current 1 gives 0 and 2, and current 2 gives 1 and 0.
        /// </summary>
        void UpdateNextLastGeneral(int current)
        {
            if (current == 0)
            {
                nextGeneralLabel.Text = generals[2].FirstName;
                lastGeneralLabel.Text = generals[1].FirstName;
                return;
            }
            if (current == 1)
            {
                nextGeneralLabel.Text = generals[0].FirstName;
                lastGeneralLabel.Text = generals[2].FirstName;
                return;
            }
            nextGeneralLabel.Text = generals[1].FirstName;
            lastGeneralLabel.Text = generals[0].FirstName;
        }
        /// <summary>
        /// Disposes the scene base first, then the unit page.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            unitUpgradePage.Dispose();
        }
    }
}
