/*
 * A selectable save-slot button that shows one SaveFileInfo as labelled fields in two columns plus
 * an optional location image, or a text message when there is no info. Both setting FileInfo and
 * setting Position rebuild all labels through UpdateDisplay, so the layout always follows the
 * panel. Each field pairs a right-aligned bold label with a left-aligned value placed at the same
 * point, so labels and values meet at one column line. SetText stores its message so a panel with
 * no info keeps showing that message after it is moved.
 */
#region Using Statements

using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using NothingEngine;
using NothingEngine.User_Interface;
using NothingEngine.Managers;
using NothingEngine.Objects;

using Tower_Defense.State_Machine;

#endregion

namespace Tower_Defense.User_Interface
{
    public class SaveLoadFilePanel : Button
    {
        #region Constants

        /// <summary>
        /// One background asset is used for all three button states, tinted light gray, white and
        /// light yellow.
        /// </summary>
        const string backgroundImageAsset = @"Backgrounds\SavePanelBackground";

        const int VerticalPadding = 10;

        //interval between the left/right sides and the beginning of the fields
        const int HorizontalPadding = 10;

        //fields numbers and locations, there are 6 numbers from 0-5, the name is an exception where it doesn't have to follow a grid
        const int NameLineNumber = -1;
        const int NameColumnNumber = -1;

        //gold position in left column on third line
        const int GoldLineNumber = 2;
        const int GoldColumnNumber = 0;

        //time on the left column second line
        const int TimeLineNumber = 1;
        const int TimeColumnNumber = 0;

        //last history on the right column second line
        const int LastBattleLineNumber = 1;
        const int LastBattleColumnNumber = 1;

        //last town on the right column third line
        const int LastTownLineNumber = 2;
        const int LastTownColumnNumber = 1;

        //played time on the rightr column fourth line
        const int PlayTimeLineNumber = 3;
        const int PlayTimeColumnNumber = 1;

        //interavl between the beginning of the left/right column
        const int ColumnWidth = 524;
        #endregion

        #region Class Variables

        SaveFileInfo fileInfo;

        SpriteFont labelFont;
        SpriteFont textFont;

        int StartingX;

        //fields
        Label NameLabel;
        Label GoldLabel;
        Label TimeLabel;
        Label LastBattleLabel;
        Label LastTownLabel;
        Label PlayTimeLabel;

        //texts
        Label NameText;
        Label GoldText;
        Label TimeText;
        Label LastBattleText;
        Label LastTownText;
        Label PlayTimeText;

        Sprite2D locationImage;

        /// <summary>
        /// Last message given to SetText; UpdateDisplay shows it in place of "No Data" when there
        /// is no file info.
        /// </summary>
        string cachedText;

        Point Size;

        #endregion
        
        #region Initialization
        /// <summary>
        /// A panel showing a saved game's details, or "No Data" when info is null.
        /// </summary>
        public SaveLoadFilePanel(string id, Vector3 position, SaveFileInfo info)
            : base(id, position, new Sprite2D[] {
                new Sprite2D(id + "inactiveImage", position, 0, backgroundImageAsset, ReferencePoint.TopLeft, Color.LightGray),
                new Sprite2D(id + "activeImage", position, 0, backgroundImageAsset, ReferencePoint.TopLeft, Color.White),
                new Sprite2D(id + "selectedImage", position, 0, backgroundImageAsset, ReferencePoint.TopLeft, Color.LightYellow) },
                new Buttons[] { Buttons.A, Buttons.X }, new Keys[] { Keys.Enter, Keys.Delete })
        {
            labelFont = Component.GetService<FontManager>()["PescaderoBold"];
            textFont = Component.GetService<FontManager>()["Pescadero"];
            // The label edge sits past the widest label, "Time Played:", so right-aligned labels
            // never cross the left padding.
            StartingX = HorizontalPadding + (int)labelFont.MeasureString("Time Played:").X;
            // Set through the property after the fonts are loaded, because UpdateDisplay measures
            // and draws with them.
            FileInfo = info;
        }

        void UpdateDisplay()
        {
            
            if (fileInfo != null)
            {

                GoldLabel = new Label(labelFont, "Gold:", 
                    Position + new Vector3(StartingX, VerticalPadding + GoldLineNumber*labelFont.LineSpacing, 0), ReferencePoint.TopRight, Color.Black);

                // Shares the label's position with the other anchor, so the value starts where the
                // label ends.
                GoldText = new Label(textFont, fileInfo.CurrentGold.ToString(), GoldLabel.Position, ReferencePoint.TopLeft, Color.Black);

                TimeLabel = new Label(labelFont, "Time:",
                    Position + new Vector3(StartingX, VerticalPadding + labelFont.LineSpacing, 0), ReferencePoint.TopRight, Color.Black);

                // The date and time of the save, in short form.
                TimeText = new Label(textFont, fileInfo.TimeStamp.ToShortDateString() + " " + fileInfo.TimeStamp.ToShortTimeString(), TimeLabel.Position, ReferencePoint.TopLeft, Color.Black);

                LastBattleLabel = new Label(labelFont, "Last Battle:",
                    Position + new Vector3(StartingX + ColumnWidth, VerticalPadding + labelFont.LineSpacing, 0), ReferencePoint.TopRight, Color.Black);

                LastBattleText = new Label(textFont, fileInfo.LastBattle, LastBattleLabel.Position, ReferencePoint.TopLeft, Color.Black);

                LastTownLabel = new Label(labelFont, "Last Town:",
                    Position + new Vector3(StartingX + ColumnWidth, VerticalPadding + LastTownLineNumber*labelFont.LineSpacing, 0), ReferencePoint.TopRight, Color.Black);

                LastTownText = new Label(textFont, fileInfo.LastTown, LastTownLabel.Position, ReferencePoint.TopLeft, Color.Black);

                PlayTimeLabel = new Label(labelFont, "Time Played:",
                    Position + new Vector3(StartingX + ColumnWidth, VerticalPadding + PlayTimeLineNumber * labelFont.LineSpacing, 0), ReferencePoint.TopRight, Color.Black);

                // Hours come from the total ticks, so they can pass 24, while minutes and seconds
                // come from the DateTime fields, e.g. 1 day 2h 5m 9s shows as "26hrs 05min 09sec".
                PlayTimeText = new Label(textFont, 
                    (fileInfo.TotalTimePlayed.Ticks / TimeSpan.TicksPerHour).ToString("D2") + "hrs " + 
                    fileInfo.TotalTimePlayed.Minute.ToString("D2") + "min " + 
                    fileInfo.TotalTimePlayed.Second.ToString("D2") + "sec",
                    PlayTimeLabel.Position, ReferencePoint.TopLeft, Color.Black);

                if (!String.IsNullOrEmpty(fileInfo.ImageAsset))
                {
                    locationImage = new Sprite2D("locationImage", fileInfo.ImageAsset, ReferencePoint.Center);
                    locationImage.Size = new Point(160, 160);
                    // The image is centred at the title-safe area's right edge, measured from the
                    // panel's position, and halfway down the background's height.
                    locationImage.Position = 
                        Position + new Vector3(
                        Component.GetService<TitleSafeArea>().SafeArea.X + Component.GetService<TitleSafeArea>().SafeArea.Width,
                        inactiveImage.Size.Y / 2,
                        0);

                }

                // Clears the inherited button text so a message is not drawn over the details.
                text = "";


            }
            else
            {
                // With no info, the last SetText message is kept rather than reset to "No Data".
                SetText(labelFont, cachedText != null ? cachedText : "No Data", Color.Black, ReferencePoint.Center);

            }
        }

        public void SetText(SpriteFont font, string text, Color textColor, ReferencePoint referencePoint)
        {

            // Cached before passing on so UpdateDisplay can restore it.
            cachedText = text;
            base.SetText(font, text, textColor, referencePoint);

        }
        #endregion

        #region Public Settings

        public override Vector3 Position
        {
            get { return base.Position; }
            set
            {
                base.Position = value;
                // The labels hold absolute positions, so they are rebuilt whenever the panel
                // moves.
                UpdateDisplay();
            }
        }
        #endregion


        #region Drawing

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            // Labels exist only when info is set, so they are drawn only then.
            if (fileInfo != null)
            {
                GoldLabel.Draw(gameTime);
                TimeLabel.Draw(gameTime);
                LastBattleLabel.Draw(gameTime);
                LastTownLabel.Draw(gameTime);
                PlayTimeLabel.Draw(gameTime);

                GoldText.Draw(gameTime);
                TimeText.Draw(gameTime);
                LastBattleText.Draw(gameTime);
                LastTownText.Draw(gameTime);
                PlayTimeText.Draw(gameTime);

                if (locationImage != null)
                {
                    locationImage.Draw(gameTime);
                }

            }

            
        }
        #endregion

        public SaveFileInfo FileInfo
        {
            get { return fileInfo; }
            // Setting this (null included) rebuilds the display right away.
            set
            {
                fileInfo = value;
                UpdateDisplay();
            }
        }
    }
}
