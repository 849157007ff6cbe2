/*
 * Shows one labelled setting as a button whose value from 1 to 10 is drawn as a segmented bar. The
 * constructor places a name label beside the bar and builds the bar from the starting value. After
 * that, Value is only a stored int, and Update copies it into the bar each frame, so a newly set
 * Value appears on screen after the next Update. Draw paints the button, then the label, then the
 * bar on top.
 */
using NothingEngine;
using NothingEngine.Objects;
using NothingEngine.Particles;
using NothingEngine.Effects;
using NothingEngine.User_Interface;
using NothingEngine.Managers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Tower_Defense.Battles;
using Microsoft.Xna.Framework.Audio;

namespace Tower_Defense.User_Interface
{
    public class OptionPanel : Button
    {
        private static string BackgroundAsset = "User Interface\\SkillInfoPanelBackground";
        private static string SelectedImageBackgroundAsset = "User Interface\\SkillInfoPanelBackground";
        private const string SetValueAsset = "User Interface\\Stat Points\\largepointbroken";
        private const string UnSetValueAsset = "User Interface\\Stat Points\\largepointunbroken";

        /// <summary>
        /// Bounds passed to the progress bar as its minimum and maximum.
        /// </summary>
        const int minSkill = 1;
        const int maxSkill = 10;

        private Color nameColor = Color.Black;

        private Vector3 skillNameOffset = new Vector3(138, 0, 0);
        private Vector3 progressBarOffset = new Vector3(207, 7, 0);

        const int progressBarHeight = 36;
        const int progressBarSpacing = 4;
        const int progressBarBaseWidth = 10;
        const int progressBarWidthPerStep = 9;
        private Color progressBarBorderColor = Color.Black;
        private Color progressBarCellColor = Color.White;
        private Color progressBarTextColor = Color.Black;

        private SpriteFont infoFont;
        private Label nameLabel;
        private SegmentedProgressBar progressBar;
        private Color selectedColor = Color.Green;

        private int value;

        public OptionPanel(string id, Vector3 position, string name, int startingValue, Buttons[] button, Keys[] key)
            : base(id, position,
            BackgroundAsset, BackgroundAsset, SelectedImageBackgroundAsset, button, key)
        {
            ReferencePoint = ReferencePoint.CenterLeft;
            SelectedImageColor = selectedColor;

            infoFont = Component.GetService<FontManager>()["KootneyBold22"];

            // Adds half the selected image's height to the label offset's Y before placing the
            // label at position plus offset. The label anchors at its center-right, so its text
            // ends 138 pixels to the right of position.
            skillNameOffset.Y = SelectedImage.Size.Y / 2 + skillNameOffset.Y;
            nameLabel = new Label(infoFont, name + ":", position + skillNameOffset, ReferencePoint.CenterRight, nameColor);

            progressBar = new SegmentedProgressBar(id + "progressBar", position + progressBarOffset, null,
                progressBarHeight, progressBarSpacing, progressBarBaseWidth, progressBarWidthPerStep,
                minSkill, maxSkill, startingValue, progressBarBorderColor, progressBarCellColor, progressBarTextColor,
                Game.Content.Load<Texture2D>(SetValueAsset), Game.Content.Load<Texture2D>(UnSetValueAsset), ReferencePoint.CenterLeft);


            value = startingValue;
        }

        public int Value
        {
            get { return value; }
            set { this.value = value; }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Syncs the bar from Value each frame; after construction, nothing else here writes to
            // the bar.
            progressBar.Value = value;
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            nameLabel.Draw(gameTime);

            progressBar.Draw(gameTime);
        }
    }
}
