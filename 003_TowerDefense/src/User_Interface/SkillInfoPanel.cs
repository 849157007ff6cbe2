/*
 * Displays one Skill as a selectable button showing its name, a cost figure from the skill and a
 * segmented bar of its level. The constructor records the skill's starting value and builds the
 * labels and bar beside the button's background. Setting Value clamps the level and refreshes the
 * modified flag, cost text and tag. Update copies the skill's level into the bar each frame, and
 * Draw paints the button first, then the labels and bar over it.
 */
using NothingEngine;
using NothingEngine.Managers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Tower_Defense.Generals.Skills;
using NothingEngine.Objects;
using NothingEngine.User_Interface;

namespace Tower_Defense.User_Interface
{
    /// <summary>
    /// This class provides a visual representation of a Skill object.
    /// </summary>
    public class SkillInfoPanel : Button
    {
        private const string SetValueAsset = "User Interface\\Stat Points\\largepointbroken";
        private const string UnSetValueAsset = "User Interface\\Stat Points\\largepointunbroken";

        #region Private Constants
        private const int baseCost = 20;
        private const int minSkill = 1;
        private const int maxSkill = 10;
        #endregion

        #region Private Fields
        private Skill skill;
        private SpriteFont infoFont, valueFont;
        private static string BackgroundAsset = "User Interface\\SkillInfoPanelBackground";
        private static string SelectedImageBackgroundAsset = "User Interface\\SkillInfoPanelBackground";
        private Color nameColor = Color.Black
        , costColor = Color.DarkRed
        , valueColor = Color.Black;
        private Vector3 skillNameOffset = new Vector3(130f, 0f, 0f);
        private Vector3 costOffset = new Vector3(31f, 0f, 0f);
        private Vector3 progressBarOffset = new Vector3(207f, 7f, 0f);
        private const int progressBarHeight = 36;
        private const int progressBarSpacing = 4;
        private const int progressBarBaseWidth = 10;
        private const int progressBarWidthPerStep = 9;
        private Color progressBarBorderColor = Color.Black;
        private Color progressBarCellColor = Color.White;
        private Color progressBarTextColor = Color.Black;
        private Color selectedColor = Color.Green;
        private Label nameLabel, costLabel;
        private float padding = 4f;
        private int cost;

        // progress bar
        SegmentedProgressBar progressBar;
        
        private bool modified;
        private int baseValue;
        #endregion

        #region Public Properties
        /// <summary>
        /// The integer value of the skill between 1 and 10 (inclusive).
        /// </summary>
        public int Value
        {
            get
            {
                return skill.Value;
            }
            set
            {
                // Clamped to minSkill..maxSkill, so setting 0 stores 1 and setting 12 stores 10.
                // The change goes straight into the shared Skill object.
                skill.Value = (int)MathHelper.Clamp((float)value, (float)SkillInfoPanel.minSkill, (float)SkillInfoPanel.maxSkill);

                // Compares against the value captured at construction, so raising the level and
                // then lowering it back to the start clears the flag.
                modified = (skill.Value == baseValue) ? false : true;

                costLabel.Text = CreateCostString();

                // Tag is refreshed so anything reading it gets the description for the new level.
                Tag = skill.GetValueDescription();
            }
        }
        /// <summary>
        /// The maximum integer value the skill may have.
        /// </summary>
        public int MaxValue
        {
            get
            {
                return maxSkill;
            }
        }
        /// <summary>
        /// True if the skill has been modified at all, false otherwise.
        /// </summary>
        public bool Modified
        {
            get
            {
                return modified;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Creates a string representing the cost of the skill as it is set.
        /// </summary>
        private string CreateCostString()
        {
            string s;
            // At maxSkill the label shows "--" and CalculateCost is not called, so the cost field
            // keeps its last computed value.
            if (skill.Value < maxSkill)
                s = CalculateCost().ToString();
            else
                s = ("--");

            return s;
        }

        /// <summary>
        /// Calculates the cost of the skill as it is set.
        /// </summary>
        /// <returns>the cost of the skill as it is set</returns>
        private int CalculateCost()
        {
            // Stores the result in the cost field. The Cost property returns that field until this
            // method runs again or Cost is set directly.
            cost =  skill.CalculateCost();

            return cost;
        }
        #endregion

        #region Constructor
        public SkillInfoPanel(string id, Vector3 position, Skill skill, Buttons[] button, Keys[] key)
            : base(id, position, BackgroundAsset, BackgroundAsset, SelectedImageBackgroundAsset, button, key)
        {
            ReferencePoint = ReferencePoint.TopLeft;
            this.SelectedImageColor = selectedColor;
            this.skill = skill;

            infoFont = Component.GetService<FontManager>()["KootneyBold22"];
            valueFont = Component.GetService<FontManager>()["KootneyNormal22"];

            // Moves the name down by half the button image's height, so the right-aligned label
            // sits at the button's vertical middle.
            skillNameOffset.Y = this.SelectedImage.Size.Y / 2 + skillNameOffset.Y;
            nameLabel = new Label(infoFont,
                                    skill.Name + ":",
                                    position + skillNameOffset,
                                    ReferencePoint.Right,
                                    nameColor
                                    );

            // Captured before any Value change so Modified can tell whether the level differs from
            // its starting point.
            baseValue = skill.Value;

            // Positioned relative to the name label's anchor, 31 pixels to its right, and
            // center-aligned.
            costLabel = new Label(infoFont,
                                    CreateCostString(),
                                    nameLabel.Position + costOffset,
                                    ReferencePoint.Center,
                                    costColor
                                    );

            // The bar spans minSkill to maxSkill and starts at the skill's current level, using
            // the two point textures for set and unset cells.
            if (progressBar == null)
                progressBar = new SegmentedProgressBar(id + "progressBar",
                                position + progressBarOffset,
                                null,
                                progressBarHeight,
                                progressBarSpacing,
                                progressBarBaseWidth,
                                progressBarWidthPerStep,
                                minSkill,
                                maxSkill,
                                skill.Value,
                                progressBarBorderColor,
                                progressBarCellColor,
                                progressBarTextColor,
                                Game.Content.Load<Texture2D>(SkillInfoPanel.SetValueAsset),
                                Game.Content.Load<Texture2D>(SkillInfoPanel.UnSetValueAsset),
                                ReferencePoint.TopLeft
                            );
            
            // Set here as well as in the Value setter so the tag is valid before any change is
            // made.
            Tag = skill.GetValueDescription();
            this.ClickAudioEnabled = false;
        }
        #endregion

        #region Public Methods
        public int Cost
        {
            get
            {
                return cost;
            }
            set
            {
                cost = value;
            }
        }

        /// <summary>
        /// Delegates to the skill on every read; nothing is cached here.
        /// </summary>
        public int PreviousCost
        {
            get
            {
                return skill.CalculatePreviousCost();
            }
        }
        #endregion

        #region Event Handlers
        #region ButtonPress
        /// <summary>
        /// Bubbles up the button press events.
        /// </summary>
        void ButtonPress(object sender, Buttons button)
        {
            // Re-raises the event with this panel as sender, so listeners receive the panel
            // itself.
            this.buttonEvent(this, button);
        }
        #endregion
        #region Keypress
        /// <summary>
        /// Bubbles up the key press events.
        /// </summary>
        void KeyPress(object sender, Keys key)
        {
            this.keyEvent(this, key);
        }
        #endregion
        #endregion

        #region Overridden Methods
        #region Update Method
        /// <summary>
        /// Updates the panel and sets the progress bar to the skill's value.
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Reads the skill each frame, so changes made to the shared Skill elsewhere also
            // appear on the bar.
            progressBar.Value = skill.Value;
        }
        #endregion

        #region Draw Method
        public override void Draw(GameTime gameTime)
        {
            // The button background is drawn first so the labels and bar land on top of it.
            base.Draw(gameTime);

            nameLabel.Draw(gameTime);
            costLabel.Draw(gameTime);
            progressBar.Draw(gameTime);
        }
        #endregion
        #endregion
    }
}
