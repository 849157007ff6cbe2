/*
 * Upgrade panel for one unit that shows its name, icon and current upgrade cost. Below these it
 * shows either three stat panels plus its damage types, when the unit is unlocked, or a single
 * Unlock button. A or Enter on a stat panel spends the unit's upgrade cost to raise that stat by
 * one. X or Back on a panel that reports itself modified lowers the stat and refunds the cost. A
 * purchase goes ahead only if the player's gold would stay above a reserve; otherwise the owner's
 * low-gold handler is called instead. The owner reads Stats to know which buttons can be selected
 * and Modified to learn whether anything changed.
 */
using System;
using Tower_Defense.Units;
using NothingEngine.User_Interface;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NothingEngine;
using NothingEngine.Objects;
using NothingEngine.Managers;
using Microsoft.Xna.Framework.Input;
using Tower_Defense.State_Machine;

namespace Tower_Defense.User_Interface
{
    public class UnitInfoPanel : GameBase
    {
        private const String UnitBorderAsset = "User Interface\\UnitBorder";
        private const String lockedIconAsset = "User Interface\\LockedIcon";

        private const int padding = 4;
        /// <summary>
        /// Gold reserve for purchases through ButtonEvent and KeyEvent: gold 2000 with cost 400
        /// leaves 1600 and buys, while cost 600 leaves 1400 and raises the low-gold event instead.
        /// </summary>
        private const int unsafeGoldLevel = 1500;

        private const string userInterfaceSoundBank = "Content\\Interface.xsb";
        private const string pointAddedSoundCueName = "rock Break";

        private StateMachine stateMachine;
        private Unit unit;

        private Label nameLabel;
        private Vector3 nameOffset = new Vector3(242, -2, 0);
        private Color nameColor = Color.DarkRed;

        private Sprite2D unitBorder;
        private Vector3 unitBorderOffset = new Vector3(0, 24, 0);
        private Sprite2D unitIcon;
        private Vector3 unitIconOffset = new Vector3(1, 1, 0);
        private Point unitIconSize = new Point(128,128);

        private Label costNameLabel;
        private Label costValueLabel;
        private Color costNameColor = Color.Black;
        private Color costValueColor = Color.DarkRed;

        private Vector3 infoPanelOffset = new Vector3(0, 0, 0);
        private StatInfoPanel damageInfoPanel;
        private StatInfoPanel attackSpeedInfoPanel;
        private StatInfoPanel attackRadiusInfoPanel;
        private DamageTypesDisplay damageTypesDisplay;
        private Button lockedButton;
        private Boolean wasLocked;
        /// <summary>
        /// Fetched from the service container when the panel is constructed, so the audio service
        /// must already be registered.
        /// </summary>
        private AudioManager audioManager = Component.GetService<AudioManager>();

        /// <summary>
        /// Supplied by the owner: one is called after an unlock, the other when a purchase would
        /// cut into the gold reserve.
        /// </summary>
        EventHandler HandleUnlockEvent, HandleLowGoldEvent;

        public UnitInfoPanel(String id, Vector3 position, Unit unit, EventHandler HandleUnlockEvent, EventHandler HandleLowGoldEvent)
            : base(id, position, Vector3.Zero)
        {
            this.unit = unit;

            stateMachine = Component.GetService<StateMachine>();

            SpriteFont font = Component.GetService<FontManager>()["KootneyBold22"];
            nameLabel = new Label(font, unit.Name, position + nameOffset, ReferencePoint.TopCenter, nameColor);

            unitBorder = new Sprite2D(id + "UnitBorder", position + unitBorderOffset, Component.Game.Content.Load<Texture2D>(UnitBorderAsset));
            unitBorder.ReferencePoint = ReferencePoint.TopLeft;

            unitIcon = unit.Icon.Clone();
            // The icon is centred in the border and scaled to fit 128 pixels wide with its aspect
            // kept.
            unitIcon.Position = unitBorder.Position + new Vector3(unitBorder.Size.X / 2, unitBorder.Size.Y/ 2, 0);
            unitIcon.Scale = Helpers.GetScaleMaintainAspect(unitIcon.Rect, new Rectangle(0, 0, unitIconSize.X, unitIconSize.Y), MajorDirection.Horizontal);
            unitIcon.ReferencePoint = ReferencePoint.Center;

            // The cost caption sits below the border by the padding, and the cost value sits one
            // caption height plus padding below that.
            Vector3 costNamePosition = unitBorder.Position + new Vector3(unitBorder.Size.X / 2, (unitBorder.Size.Y + padding), 0);
            costNameLabel = new Label(font, "Cost (Gold)", costNamePosition, ReferencePoint.TopCenter, costNameColor);

            Vector3 costValuePosition = costNamePosition + new Vector3(0, costNameLabel.Size.Y + padding, 0);
            costValueLabel = new Label(font, unit.UpgradeCost.ToString(), costValuePosition, ReferencePoint.TopCenter, costValueColor);

            

            Vector3 statPanelPosition = unitBorder.Position + new Vector3(unitBorder.Size.X+4, 0, 0) + infoPanelOffset;
            // Starting level handed to the damage panel: 12 when the unit's name is "Meteor",
            // otherwise 1.
            int level = 1;
            if (unit.Name == "Meteor")
                level = 12;
            damageInfoPanel = new StatInfoPanel("DamagePanel", statPanelPosition, "Damage", level, (int)unit.MaxDamage, unit.BaseDamage);
            damageInfoPanel.buttonEvent = ButtonEvent;
            damageInfoPanel.keyEvent = KeyEvent;

            // The Unlock button takes the place of the stat panels: it sits 4 pixels to their
            // right, halfway down the border, and is anchored at its left-centre.
            lockedButton = new Button("LockedButton", statPanelPosition + new Vector3(4, unitBorder.Size.Y/2, 0), lockedIconAsset, lockedIconAsset, lockedIconAsset, Buttons.A, Keys.Enter);
            lockedButton.ReferencePoint = ReferencePoint.CenterLeft;
            lockedButton.SetText(Component.GetService<FontManager>()["KootneyBold18"], "Unlock", Color.White, ReferencePoint.Center);
            lockedButton.SelectedImageColor = Color.Green;
            lockedButton.buttonEvent = ButtonEvent;
            lockedButton.keyEvent = KeyEvent;
            // Mouse left clicks on this button are reported as A, so they follow the same buy path
            // in ButtonEvent.
            lockedButton.LeftMouseButton = Buttons.A;
            
            // The stat panels stack downward, each placed one panel-image height below the one
            // before.
            statPanelPosition.Y += damageInfoPanel.SelectedImage.Size.Y;

            attackSpeedInfoPanel = new StatInfoPanel("AttackSpeedPanel", statPanelPosition, "Attack Speed", 1, (int)unit.MaxAttackSpeed, (int)unit.BaseAttackSpeed);
            attackSpeedInfoPanel.buttonEvent = ButtonEvent;
            attackSpeedInfoPanel.keyEvent = KeyEvent;

            statPanelPosition.Y += attackSpeedInfoPanel.SelectedImage.Size.Y;

            attackRadiusInfoPanel = new StatInfoPanel("AttackRadiusPanel", statPanelPosition, "Attack Radius", 1, (int)unit.MaxAttackRadius, (int)unit.BaseAttackRadius);
            attackRadiusInfoPanel.buttonEvent = ButtonEvent;
            attackRadiusInfoPanel.keyEvent = KeyEvent;

            statPanelPosition.Y += attackRadiusInfoPanel.SelectedImage.Size.Y;

            damageTypesDisplay = new DamageTypesDisplay("DamageTypesDisplay", statPanelPosition, unit.BaseDamageType);
            // Records whether the unit started locked, so Modified can report an unlock made while
            // this panel is open.
            wasLocked = !unit.Unlocked;

            this.HandleUnlockEvent = HandleUnlockEvent;
            this.HandleLowGoldEvent = HandleLowGoldEvent;
        }

        /// <summary>
        /// Goes straight to AButtonPressed, skipping the affordability and gold-reserve checks that
        /// ButtonEvent and KeyEvent apply.
        /// </summary>
        public void UpgradeStatButtonPressed(System.Object sender)
        {
            AButtonPressed(sender);
        }

        public Boolean Modified
        {
            get
            {
                // True when any stat panel reports a change or the unit was unlocked during this
                // panel's life.
                return damageInfoPanel.Modified || attackSpeedInfoPanel.Modified || attackRadiusInfoPanel.Modified || (wasLocked && unit.Unlocked);
            }
        }

        /// <summary>
        /// Gamepad route: A buys only when the player can afford it and the stat is below its
        /// maximum, and buys outright only if more than the reserve would remain. X tries a refund,
        /// and any other button is ignored.
        /// </summary>
        private void ButtonEvent(System.Object sender, Buttons button)
        {
            if (button == Buttons.A)
            {
                if (stateMachine.Player.Gold >= unit.UpgradeCost && StatNotMaxed(sender))
                {
                    if (stateMachine.Player.Gold - unit.UpgradeCost > unsafeGoldLevel)
                    {
                        AButtonPressed(sender);
                        return;
                    }
                    else
                    {
                        // The purchase is not made here; the owner's handler receives the same
                        // sender and decides what happens next.
                        HandleLowGoldEvent.Invoke(sender, EventArgs.Empty);
                        return;
                    }
                }
            }
            else if (button == Buttons.X)
            {
                XButtonPressed(sender);
            }
        }

        /// <summary>
        /// Keyboard twin of ButtonEvent: Enter follows the A path and Back follows the X path.
        /// </summary>
        private void KeyEvent(System.Object sender, Keys key)
        {
            if (key == Keys.Enter)
            {
                if (stateMachine.Player.Gold >= unit.UpgradeCost && StatNotMaxed(sender))
                {
                    if (stateMachine.Player.Gold - unit.UpgradeCost > unsafeGoldLevel)
                    {
                        AButtonPressed(sender);
                        return;
                    }
                    else
                    {
                        HandleLowGoldEvent.Invoke(sender, EventArgs.Empty);
                        return;
                    }
                }
            }
            else if (key == Keys.Back)
            {
                XButtonPressed(sender);
            }
        }

        private void PlayPointAddedSound()
        {
            audioManager.PlaySound(userInterfaceSoundBank, pointAddedSoundCueName, null);
        }

        /// <summary>
        /// Acts only on panels that report themselves modified. The stat is lowered first and the
        /// refund is read afterwards, so the player gets back the cost at the lowered level. That
        /// equals what AButtonPressed charged, because it charges before raising the stat.
        /// </summary>
        private void XButtonPressed(System.Object sender)
        {
            StatInfoPanel b = (StatInfoPanel)sender;
            if (b.Modified)
            {
                switch (b.objectID)
                {
                    case "DamagePanel":
                        {
                            PlayPointAddedSound();
                            unit.BaseDamage--;
                            damageInfoPanel.Value = unit.BaseDamage;
                            costValueLabel.Text = unit.UpgradeCost.ToString();
                            stateMachine.Player.Gold += unit.UpgradeCost;
                            break;
                        }
                    case "AttackSpeedPanel":
                        {
                            PlayPointAddedSound();
                            unit.BaseAttackSpeed--;
                            attackSpeedInfoPanel.Value = (int)unit.BaseAttackSpeed;
                            costValueLabel.Text = unit.UpgradeCost.ToString();
                            stateMachine.Player.Gold += unit.UpgradeCost;
                            break;
                        }
                    case "AttackRadiusPanel":
                        {
                            PlayPointAddedSound();
                            unit.BaseAttackRadius--;
                            attackRadiusInfoPanel.Value = (int)unit.BaseAttackRadius;
                            costValueLabel.Text = unit.UpgradeCost.ToString();
                            stateMachine.Player.Gold += unit.UpgradeCost;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Checks the stat behind the sender against its maximum. The Unlock button always passes
        /// and any unknown ID fails.
        /// </summary>
        private Boolean StatNotMaxed(System.Object sender)
        {
            Button b = (Button)sender;
            switch (b.objectID)
            {
                case "DamagePanel":
                    {
                        return unit.BaseDamage < unit.MaxDamage;
                    }
                case "AttackSpeedPanel":
                    {
                        return unit.BaseAttackSpeed < unit.MaxAttackSpeed;
                    }
                case "AttackRadiusPanel":
                    {
                        return unit.BaseAttackRadius < unit.MaxAttackRadius;
                    }
                case "LockedButton":
                    {
                        return true;
                    }
            }
            return false;
        }

        /// <summary>
        /// Each stat case re-checks its maximum, charges the current upgrade cost, raises the stat
        /// by one and refreshes both the panel value and the cost label. Unlocking charges the
        /// cost, marks the unit unlocked and notifies the owner, passing the damage panel as
        /// sender.
        /// </summary>
        private void AButtonPressed(System.Object sender)
        {
            Button b = (Button)sender;
            switch (b.objectID)
            {
                case "DamagePanel":
                    {
                        if (unit.BaseDamage < unit.MaxDamage)
                        {
                            PlayPointAddedSound();
                            stateMachine.Player.Gold -= unit.UpgradeCost;
                            unit.BaseDamage++;
                            damageInfoPanel.Value = unit.BaseDamage;
                            costValueLabel.Text = unit.UpgradeCost.ToString();
                            
                        }
                        break;
                    }
                case "AttackSpeedPanel":
                    {
                        if (unit.BaseAttackSpeed < unit.MaxAttackSpeed)
                        {
                            PlayPointAddedSound();
                            stateMachine.Player.Gold -= unit.UpgradeCost;
                            unit.BaseAttackSpeed++;
                            attackSpeedInfoPanel.Value = (int)unit.BaseAttackSpeed;
                            costValueLabel.Text = unit.UpgradeCost.ToString();
                        }
                        break;
                    }
                case "AttackRadiusPanel":
                    {
                        if (unit.BaseAttackRadius < unit.MaxAttackRadius)
                        {
                            PlayPointAddedSound();
                            stateMachine.Player.Gold -= unit.UpgradeCost;
                            unit.BaseAttackRadius++;
                            attackRadiusInfoPanel.Value = (int)unit.BaseAttackRadius;
                            costValueLabel.Text = unit.UpgradeCost.ToString();
                        }
                        break;
                    }
                case "LockedButton":
                    {
                        stateMachine.Player.Gold -= unit.UpgradeCost;
                        unit.Unlocked = true;
                        HandleUnlockEvent(damageInfoPanel, null);
                        break;
                    }
            }
        }

        /// <summary>
        /// The selectable buttons: the three stat panels when the unit is unlocked, otherwise only
        /// the Unlock button.
        /// </summary>
        public Button[] Stats
        {
            get
            {
                if(unit.Unlocked)
                    return new StatInfoPanel[] { damageInfoPanel, attackSpeedInfoPanel, attackRadiusInfoPanel };
                else
                    return new Button[] { lockedButton };
            }
        }

        /// <summary>
        /// All four buttons update whether or not the unit is locked; only drawing depends on the
        /// lock state.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            damageInfoPanel.Update(gameTime);
            attackSpeedInfoPanel.Update(gameTime);
            attackRadiusInfoPanel.Update(gameTime);
            lockedButton.Update(gameTime);

        }

        /// <summary>
        /// The name, icon and cost are always drawn, followed by either the stat panels with damage
        /// types or the Unlock button.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            nameLabel.Draw(gameTime);
            unitBorder.Draw(gameTime);
            unitIcon.Draw(gameTime);
            costNameLabel.Draw(gameTime);
            costValueLabel.Draw(gameTime);

            if (unit.Unlocked)
            {
                damageInfoPanel.Draw(gameTime);
                attackSpeedInfoPanel.Draw(gameTime);
                attackRadiusInfoPanel.Draw(gameTime);
                damageTypesDisplay.Draw(gameTime);
            }
            else
            {
                lockedButton.Draw(gameTime);
            }
        }
    }
}
