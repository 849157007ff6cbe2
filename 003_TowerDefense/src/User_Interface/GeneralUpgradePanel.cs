/*
 * Builds and draws an upgrade screen for one general. It shows a portrait, the name, two slot
 * icons with borders and labels, three skill panels and an info background below them. Pressing A
 * or Enter on a skill panel spends the player's experience to raise that skill one point. X or
 * Back refunds the panel's previous cost and lowers the skill, but only while the panel reports
 * itself modified. Every successful change plays a sound and raises the caller's
 * requestInfoUpdateEvent. Setting CurrentGeneral rebuilds the portrait, name, slot icons and skill
 * panels, so the constructor positions the slot borders around that call.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NothingEngine;
using NothingEngine.Managers;
using NothingEngine.Objects;
using NothingEngine.User_Interface;
using Tower_Defense.Generals;
using Tower_Defense.Generals.Skills;
using Tower_Defense.State_Machine;

namespace Tower_Defense.User_Interface
{
    public class GeneralUpgradePanel : GameBase
    {
        private const string slotImageBorderAsset = "User Interface\\UnitBorder";
        private const int padding = 4;
        private const int skillPanelPadding = 8;
        private const int infoPanelPadding = 10;
        private const string infoPanelBackgroundAsset = "User Interface\\SkillPanelBackground";
        private const string userInterfaceSoundBank = "Content\\Interface.xsb";
        private const string pointAddedSoundCueName = "rock Break";

        /// <summary>
        /// Because this field is static, the audio manager is looked up once, when the class is
        /// first used, so that service must be registered before then.
        /// </summary>
        static AudioManager audioManager = Component.GetService<AudioManager>();

        Color labelColor = Color.Black;
        Color valueColor = Color.DarkRed;
        #region Members

        StateMachine stateMachine;

        SpriteFont font;

        General general;
        Sprite2D generalImage;
        /// <summary>
        /// The portrait's bounding box. Its width also fixes the right edge where the slot 2 border
        /// is anchored, at position.X + 256.
        /// </summary>
        Point generalImageSize = new Point(256, 256);
        int panelWidth;

        Label generalName;
        Vector3 generalNamePosition;
        
        Label skillLabel;
        Label costLabel;
        Label slot1Label;
        Label slot2Label;

        Sprite2D slot1ImageBorder;
        Sprite2D slot1Image;
        Sprite2D slot2ImageBorder;
        Sprite2D slot2Image;

        SkillInfoPanel skill1Panel;
        SkillInfoPanel skill2Panel;
        SkillInfoPanel skill3Panel;

        Sprite2D infoPanelBackground;
        #endregion

        #region Offsets
        Vector3 skillLabelOffset = new Vector3(350, 49, 0);
        Vector3 costLabelOffset = new Vector3(60, 0, 0);
        Vector3 slot1LabelOffset = new Vector3(4, 287, 0);
        Vector3 slot2LabelOffset = new Vector3(-4, 0, 0);
        Vector3 slotImageBorderOffset = new Vector3(-2, 4, 0);
        Vector3 slotImageOffset = new Vector3(1, 1, 0);
        Point slotImageSize = new Point(64, 64);
        Point slotImageBorderSize = new Point(66, 66);

        Vector3 skill1PanelOffset= new Vector3(270, 52, 0);
        #endregion

        #region Input Constants

        /// <summary>
        /// Both input arrays go to every skill panel. keyevent and buttonevent send A or Enter to
        /// buying and any other button or key to refunding.
        /// </summary>
        Buttons[] skillInfoPanelButtons = { Buttons.A, Buttons.X };
        Keys[] skillInfoPanelKeys = { Keys.Enter, Keys.Back };

        #endregion

        /// <summary>
        /// Raised after each successful buy or refund with the affected SkillInfoPanel as sender.
        /// It may be null.
        /// </summary>
        EventHandler requestInfoUpdateEvent;

        public GeneralUpgradePanel(string id, Vector3 position, General general, int panelWidth, EventHandler requestInfoUpdateEvent)
            : base(id, position)
        {
            this.requestInfoUpdateEvent = requestInfoUpdateEvent;
            font = Component.GetService<FontManager>()["KootneyNormal22"];
            stateMachine = Component.GetService<StateMachine>();

            this.panelWidth = panelWidth;
            // Centres the name across the panel width. For example, position.X 100 and width 600
            // give X 400.
            generalNamePosition = new Vector3(position.X + panelWidth / 2, position.Y, position.Z);

            skillLabel = new Label(font, "Skill", position + skillLabelOffset, ReferencePoint.BottomLeft, labelColor);
            costLabel = new Label(font, "Cost (Exp)", skillLabel.Position + costLabelOffset, ReferencePoint.BottomLeft, labelColor);

            slot1Label = new Label(font, "Slot 1", position + slot1LabelOffset, ReferencePoint.BottomCenter, Color.Black);

            // The slot 1 border is placed before CurrentGeneral is set, because the setter
            // positions slot1Image against it.
            slot1ImageBorder = new Sprite2D("Slot1ImageBorder", slotImageBorderAsset, ReferencePoint.TopLeft);
            slot1ImageBorder.Position = slot1Label.Position + slotImageBorderOffset;
            slot1ImageBorder.Size = slotImageBorderSize;

            slot2Label = new Label(font, "Slot 2", Vector3.Zero, ReferencePoint.BottomCenter, Color.Black);

            // This border has no position yet, so the setter first places slot2Image against its
            // default position. The block after the CurrentGeneral call corrects that.
            slot2ImageBorder = new Sprite2D("Slot2ImageBorder", slotImageBorderAsset, ReferencePoint.TopRight);

            // This call must come after both borders exist, because the setter reads their
            // positions. A null general here leaves the portrait, name and skill panels unset, and
            // Update and Draw use them without checks.
            CurrentGeneral = general;

            // Moves the slot 1 border to the panel's left edge while keeping its height, then
            // re-anchors the image to it.
            slot1ImageBorder.Position = new Vector3(position.X, slot1ImageBorder.Position.Y, slot1ImageBorder.Position.Z);
            if (slot1Image != null)
            {
                slot1Image.Position = slot1ImageBorder.Position + slotImageOffset;
            }
            // Centres the label over the border. For example, border X 100 and width 66 give label
            // X 133.
            slot1Label.Position = new Vector3(slot1ImageBorder.Position.X + slot1ImageBorder.Size.X / 2, slot1Label.Position.Y, slot1Label.Position.Z);

            // The slot 2 border is anchored by its top-right corner at the portrait's right edge
            // and placed at the height of slot 1's label.
            Vector3 slot2Pos = new Vector3(position.X + generalImageSize.X, slot1Label.Position.Y, position.Z);
            slot2ImageBorder.Position = slot2Pos;
            slot2ImageBorder.Size = slotImageBorderSize;
            if (slot2Image != null)
            {
                slot2Image.Position = slot2ImageBorder.Position + slotImageOffset;
            }

            // The border is anchored top-right, so half its width is subtracted to centre the
            // label. For example, X 356 and width 66 give 323.
            slot2Label.Position = new Vector3(slot2ImageBorder.Position.X - slot2ImageBorder.Size.X / 2, slot1Label.Position.Y, slot1Label.Position.Z);
        }

        public SkillInfoPanel[] Skills
        {
            get
            {
                // Returns a new array on each call, in skill order.
                return new SkillInfoPanel[] { skill1Panel, skill2Panel, skill3Panel };
            }
        }

        public General CurrentGeneral
        {
            get { return general; }
            set
            {
                // A null value is ignored, which keeps the previous general and all its visuals.
                if (value != null)
                {
                    general = value;
                    generalImage = general.Icon.Clone();
                    generalImage.ReferencePoint = ReferencePoint.TopRight;
                    // The portrait is anchored top-right at position.X + 256 and scaled along the
                    // horizontal axis to fit the 256×256 box.
                    generalImage.Position = position + new Vector3(generalImageSize.X, 0, 0);
                    generalImage.Scale = Helpers.GetScaleMaintainAspect(generalImage.Rect, new Rectangle(0, 0, generalImageSize.X, generalImageSize.Y), MajorDirection.Horizontal);

                    generalName = new Label(font, general.Name, generalNamePosition, ReferencePoint.TopCenter, labelColor);
                    // Both images are cleared first, so a general with an empty slot shows only
                    // the border, and Draw skips the missing image.
                    slot1Image = null;
                    slot2Image = null;
                    if (general.Slot1 != null)
                    {
                        slot1Image = general.Slot1.Icon.Clone();
                        slot1Image.ReferencePoint = ReferencePoint.TopLeft;
                        slot1Image.Size = slotImageSize;
                        slot1Image.Position = slot1ImageBorder.Position + slotImageOffset;
                        slot1Image.Color = Color.White;
                    }
                    if (general.Slot2 != null)
                    {
                        slot2Image = general.Slot2.Icon.Clone();
                        slot2Image.ReferencePoint = ReferencePoint.TopRight;
                        slot2Image.Size = slotImageSize;
                        slot2Image.Position = slot2ImageBorder.Position + slotImageOffset;
                        slot2Image.Color = Color.White;
                    }

                    // Takes the first three entries of general.Skills in enumeration order.
                    // ElementAt throws if the general has fewer than three skills.
                    skill1Panel = new SkillInfoPanel("Skill1Panel", position + skill1PanelOffset, general.Skills.Values.ElementAt(0), skillInfoPanelButtons, skillInfoPanelKeys);
                    // Each later panel sits one panel image height plus 8 pixels below the one
                    // before it.
                    Vector3 skillPanelOffset = new Vector3(0, skill1Panel.SelectedImage.Size.Y + skillPanelPadding, 0);
                    skill2Panel = new SkillInfoPanel("Skill2Panel", skill1Panel.Position + skillPanelOffset, general.Skills.Values.ElementAt(1), skillInfoPanelButtons, skillInfoPanelKeys);
                    skill3Panel = new SkillInfoPanel("Skill3Panel", skill2Panel.Position + skillPanelOffset, general.Skills.Values.ElementAt(2), skillInfoPanelButtons, skillInfoPanelKeys);
                    // All three panels share the same two handlers, which find the panel through
                    // the sender argument.
                    skill1Panel.buttonEvent+=new buttoneventdelegate(buttonevent);
                    skill1Panel.keyEvent += new keyeventdelegate(keyevent);
                    skill2Panel.buttonEvent += new buttoneventdelegate(buttonevent);
                    skill2Panel.keyEvent += new keyeventdelegate(keyevent);
                    skill3Panel.buttonEvent += new buttoneventdelegate(buttonevent);
                    skill3Panel.keyEvent += new keyeventdelegate(keyevent);
                    // The background starts 4 pixels below the third panel. InfoPanelRect and
                    // InfoPanelPosition are both derived from it.
                    infoPanelBackground = new Sprite2D("infoPanelBackground", infoPanelBackgroundAsset, new Vector3(skill3Panel.Position.X, skill3Panel.Position.Y + skill3Panel.SelectedImage.Size.Y + padding, skill3Panel.Position.Z), ReferencePoint.TopLeft);
                }
            }
        }

        public Rectangle InfoPanelRect
        {
            get
            {
                // Insets the background by 10 pixels on each side. For example, a 300×200
                // background at (50, 400) gives (60, 410, 280, 180).
                return new Rectangle((int)infoPanelBackground.Position.X + infoPanelPadding, (int)infoPanelBackground.Position.Y + infoPanelPadding,
                infoPanelBackground.Size.X - (infoPanelPadding*2), infoPanelBackground.Size.Y - (infoPanelPadding*2));
            }
        }

        public Vector3 InfoPanelPosition
        {
            get
            {
                return infoPanelBackground.Position + new Vector3(infoPanelPadding, infoPanelPadding, 0);
            }
        }

        /// <summary>
        /// Enter buys a point, and any other key, such as Back, refunds one.
        /// </summary>
        private void keyevent(object sender, Keys key)
        {
            if (key == Keys.Enter)
            {
                AButtonPressed(sender);
            }
            else
            {
                XButtonPressed(sender);
            }
        }

        /// <summary>
        /// A buys a point, and any other button, such as X, refunds one.
        /// </summary>
        private void buttonevent(object sender, Buttons button)
        {
            if (button == Buttons.A)
            {
                AButtonPressed(sender);
            }
            else
            {
                XButtonPressed(sender);
            }
        }

        public void AButtonPressed(object sender)
        {
            // The sender must be a SkillInfoPanel; the cast throws for any other type.
            SkillInfoPanel tempPanel = (SkillInfoPanel)sender;

            // A purchase needs experience of at least the panel's Cost and a Value below MaxValue.
            // Otherwise nothing happens: no sound, no deduction and no event.
            if (stateMachine.Player.CurrentExpTotal >= tempPanel.Cost && tempPanel.Value < tempPanel.MaxValue)
            {
                audioManager.PlaySound(userInterfaceSoundBank, pointAddedSoundCueName);
                // Cost is read before Value is raised, so the charge is the price of the point
                // being bought.
                stateMachine.Player.CurrentExpTotal -= tempPanel.Cost;
                tempPanel.Value += 1;
                if (requestInfoUpdateEvent != null)
                {
                    requestInfoUpdateEvent(tempPanel, new EventArgs());
                }
            }
        }

        public void XButtonPressed(object sender)
        {
            SkillInfoPanel tempPanel = (SkillInfoPanel)sender;

            // A refund is allowed only while the panel reports Modified. It returns PreviousCost
            // rather than Cost, which matches the price paid for the point being removed.
            if (tempPanel.Modified)
            {
                audioManager.PlaySound(userInterfaceSoundBank, pointAddedSoundCueName);
                stateMachine.Player.CurrentExpTotal += tempPanel.PreviousCost;
                tempPanel.Value -= 1;

                if (requestInfoUpdateEvent != null)
                {
                    requestInfoUpdateEvent(tempPanel, new EventArgs());
                }
            }
        }

        public bool Modified
        {
            get
            {
                // True when at least one of the three skill panels reports a change.
                return skill1Panel.Modified || skill2Panel.Modified || skill3Panel.Modified;
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Only the skill panels receive Update here.
            skill1Panel.Update(gameTime);
            skill2Panel.Update(gameTime);
            skill3Panel.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            this.generalImage.Draw(gameTime);
            this.generalName.Draw(gameTime);
            this.skillLabel.Draw(gameTime);
            this.costLabel.Draw(gameTime);
            this.slot1Label.Draw(gameTime);
            this.slot2Label.Draw(gameTime);
            this.slot1ImageBorder.Draw(gameTime);
            this.slot2ImageBorder.Draw(gameTime);
            // The slot images are drawn after their borders and skipped when the slot is empty.
            if (slot1Image != null)
            {
                slot1Image.Draw(gameTime);
            }

            if (slot2Image != null)
            {
                slot2Image.Draw(gameTime);
            }

            this.skill1Panel.Draw(gameTime);
            this.skill2Panel.Draw(gameTime);
            this.skill3Panel.Draw(gameTime);

            // The info background is drawn last, after the skill panels.
            infoPanelBackground.Draw(gameTime);
        }
    }
}
