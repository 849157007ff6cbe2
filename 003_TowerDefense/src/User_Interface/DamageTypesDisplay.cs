/*
 * Draws a background panel with a "Damage Types:" heading centred at a fixed offset from the
 * panel's corner. Below that it draws a label listing the keywords of the given DamageType, one
 * per line. The labels are built once in the constructor, so the text does not follow later
 * changes to the damage type.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NothingEngine;
using NothingEngine.Objects;
using NothingEngine.Managers;
using NothingEngine.User_Interface;

namespace Tower_Defense.User_Interface
{
    public class DamageTypesDisplay : Sprite2D
    {
        private const string BackgroundAsset = "User Interface\\DamageTypesBackground";

        private Label nameLabel;
        private Label typesLabel;

        private Vector3 nameLabelOffset = new Vector3(135, 8, 0);
        private Color nameLabelColor = Color.Black;
        private Vector3 typesLabelOffset = new Vector3(1, 0, 0);
        private Color typesLabelColor = Color.Black;

        public DamageTypesDisplay(string id, Vector3 position, DamageType damage)
            : base(id, BackgroundAsset, position, ReferencePoint.LeftTop)
        {
            SpriteFont font = Component.GetService<FontManager>()["KootneyBold18"];

            nameLabel = new Label(font, "Damage Types:", position + nameLabelOffset, ReferencePoint.Center, nameLabelColor);
            // The list is anchored by its top-left corner one pixel right of the heading's centre
            // point.
            typesLabel = new Label(font, BuildTypesString(damage), nameLabel.Position + typesLabelOffset, ReferencePoint.LeftTop, typesLabelColor);
        }

        /// <summary>
        /// Joins the keywords with newlines and trims the trailing one. For example, {"range",
        /// "pierce"} gives "range\npierce", and no keywords gives an empty string.
        /// </summary>
        private string BuildTypesString(DamageType damage)
        {
            string output = "";

            foreach (string str in damage.keywords)
                output += str + "\n";

            output = output.TrimEnd(new char[] { '\n' });

            return output;
        }
        
        /// <summary>
        /// The background is drawn first so both labels appear on top of it.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            nameLabel.Draw(gameTime);
            typesLabel.Draw(gameTime);
        }
    }
}
