using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using NothingEngine;
using NothingEngine.Objects;
using NothingEngine.User_Interface;
using Tower_Defense.Unlockables;

namespace Tower_Defense.User_Interface
{
    /// <summary>
    /// A button showing the unlockable held in one of a general's slots (or offered for one).
    /// </summary>
    public class UnlockableSlotPanel : Button
    {
        #region Fields
        private const string SlotAsset = "User Interface\\UnitBorder";
        /// <summary>
        /// Every icon is resized to 64×64, whatever its texture size.
        /// </summary>
        private static readonly Point IconSize = new Point(64, 64);
        private int slotNumber;
        private Unlockable unlockable;
        #endregion Fields

        #region Constructors
        public UnlockableSlotPanel(string id, Vector3 position, int slotNumber, Unlockable unlockable, Buttons clickButton, Keys clickKey)
            : base(id, position, SlotAsset, SlotAsset, SlotAsset, clickButton, clickKey)
        {
            // With TopLeft, Position is the slot's corner; Draw centres the icon by adding half
            // the image size.
            ReferencePoint = ReferencePoint.TopLeft;
            SelectedImageColor = Color.Green;
            this.slotNumber = slotNumber;
            // Set through the property so the Tag text is filled in even for an empty slot.
            Unlockable = unlockable;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// The slot's number, from 1; 0 for an unlockable offered for any slot.
        /// </summary>
        public int SlotNumber
        {
            get { return slotNumber; }
        }

        /// <summary>
        /// The unlockable shown, or null for an empty slot; its name and description are the button's Tag, the text the
        /// upgrade page shows for the selected button.
        /// </summary>
        public Unlockable Unlockable
        {
            get { return unlockable; }
            set
            {
                unlockable = value;
                Tag = unlockable != null ? unlockable.Name + "\n" + unlockable.Description : "Empty Slot";
            }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Draws the slot and the unlockable's icon in its middle, at the size the battle and map panels give it.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            if (unlockable != null)
            {
                // The unlockable's own sprite is changed here. Anything else drawing the same icon
                // has to set its own reference point, size and position.
                Sprite2D icon = unlockable.Icon;
                icon.ReferencePoint = ReferencePoint.Center;
                icon.Size = IconSize;
                icon.Position = Position + new Vector3(ActiveImage.Size.X / 2, ActiveImage.Size.Y / 2, 0.01f);
                icon.Draw(gameTime);
            }
        }
        #endregion Methods
    }
}
