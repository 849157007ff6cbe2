using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NothingEngine.Objects;
using NothingEngine.Managers;

namespace NothingEngine.User_Interface
{
    /// <summary>
    /// A box centred in the viewport with a text at its top and rows of buttons at its bottom. The
    /// pad or arrow keys move the selection; pressing pad A or Enter reports the selected index to
    /// pressedevent.
    /// </summary>
    public class MessageBox:Sprite2D
    {
        private Label message;
        private List<Button> buttons;
        private messageboxbuttonpressdelegate pressedevent;
        private int currentbuttonindex = 0;
        private Sprite2D buttontexture;
        private InputHelper inputhelper;
        /// <summary>
        /// Pixels between the text and the top edge, and between buttons.
        /// </summary>
        private int padding = 4;

        private Buttons[] downButtons = { Buttons.DPadDown, Buttons.LeftThumbstickDown };
        private Buttons[] upButtons = { Buttons.DPadUp, Buttons.LeftThumbstickUp };
        private Buttons[] leftButtons = { Buttons.DPadLeft, Buttons.LeftThumbstickLeft };
        private Buttons[] rightButtons = { Buttons.DPadRight, Buttons.LeftThumbstickRight };

        public MessageBox(Texture2D texture, Sprite2D buttontexture, string text, string[] buttons, 
            messageboxbuttonpressdelegate pressedevent, Color selectedbuttoncolor, Color textcolor)
            : base("message box", texture)
        {
            this.pressedevent = pressedevent;
            this.buttontexture = buttontexture;


            this.Position = new Vector3(Component.Game.GraphicsDevice.Viewport.Width / 2, Component.Game.GraphicsDevice.Viewport.Height / 2, 0);
            // Rect.X plus half the texture width is the box's horizontal centre; the label hangs
            // from there, padding below the top edge.
            message = new Label(Component.GetService<FontManager>()["HeaderFont"], text, new Vector3(this.Rect.X + texture.Width / 2, this.Rect.Y + padding, 0), ReferencePoint.TopCenter, textcolor);

            
            int count = 0;
            this.buttons = new List<Button>();
            
            foreach (string s in buttons)
            {
                Button b = new Button(s+"button", Vector3.Zero, buttontexture.Clone(), buttontexture.Clone(), buttontexture.Clone(), Microsoft.Xna.Framework.Input.Buttons.A, Microsoft.Xna.Framework.Input.Keys.Enter);
                b.ReferencePoint = ReferencePoint.TopLeft;
                b.SelectedImageColor = selectedbuttoncolor;
                b.SetText(Component.GetService<FontManager>()["Arial"], s, textcolor, ReferencePoint.Center);
                b.keyEvent = Keyclick;
                b.buttonEvent = Buttonclick;
                // Tag holds the button's index in the list; updateselected reads it back, so it
                // must always match the button's position.
                b.Tag = count++;
                this.buttons.Add(b);
            }
            // Needs at least one button: with an empty array this index fails.
            this.buttons[this.currentbuttonindex].isSelected = true;
            this.layoutbuttons();
            this.inputhelper = Component.GetService<InputHelper>();

            this.isDisposable = true;


        }

        /// <summary>
        /// The inactive and selected textures are paired by index; the selected array must be at
        /// least as long as the inactive one.
        /// </summary>
        public MessageBox(Texture2D texture, Sprite2D[] inactivebuttontexture, Sprite2D[] selectedbuttontexture, string text, 
            messageboxbuttonpressdelegate pressedevent, Color selectedbuttoncolor, Color textcolor, int padding)
            : base("message box", texture)
        {
            this.pressedevent = pressedevent;
            this.buttontexture = inactivebuttontexture[0];
            this.padding = padding;

            this.Position = new Vector3(Component.Game.GraphicsDevice.Viewport.Width / 2, Component.Game.GraphicsDevice.Viewport.Height / 2, 0);
            message = new Label(Component.GetService<FontManager>()["HeaderFont"], text, new Vector3(this.Rect.X + texture.Width / 2, this.Rect.Y+padding, 0), ReferencePoint.TopCenter, textcolor);


            int count = 0;
            this.buttons = new List<Button>();
            //for each button texture pair ad a new button
            for (int index = 0; index < inactivebuttontexture.Count(); index++)
            {
                //find biggest button texture
                if (inactivebuttontexture[index].Size.X > buttontexture.Size.X || inactivebuttontexture[index].Size.Y > buttontexture.Size.Y)
                {
                    this.buttontexture = inactivebuttontexture[index];
                }

                Button b = new Button(index + "button", Vector3.Zero, inactivebuttontexture[index], inactivebuttontexture[index], selectedbuttontexture[index], Microsoft.Xna.Framework.Input.Buttons.A, Microsoft.Xna.Framework.Input.Keys.Enter);
                b.ReferencePoint = ReferencePoint.TopLeft;
                b.SelectedImageColor = selectedbuttoncolor;
                b.keyEvent = Keyclick;
                b.buttonEvent = Buttonclick;
                b.LeftMouseButton = Microsoft.Xna.Framework.Input.Buttons.A;
                b.Tag = count++;
                this.buttons.Add(b);
            }
            this.buttons[this.currentbuttonindex].isSelected = true;
            this.layoutbuttons();
            this.inputhelper = Component.GetService<InputHelper>();
            this.isDisposable = true;
        }

        /// <summary>
        /// Lays the buttons left to right from the box's top-left, starting a new row when the next
        /// one would pass the right edge. Each row is centred, then all rows are moved down to the
        /// bottom of the box.
        /// </summary>
        private void layoutbuttons()
        {            
            int numRows = 1;
            int buttonHeight = this.buttontexture.Image.Height;
            buttonHeight += this.padding;
            int buttonWidth = this.buttontexture.Image.Width;

            List<Button> currentRow = new List<Button>();

            //set up for the first button
            buttons[0].Position = new Vector3(Rect.X, Rect.Y, 0);
            currentRow.Add(buttons[0]);

            //go through the rest of the buttons seeing if they fit area
            for (int i = 1; i < buttons.Count; i++)
            {
                //adjust the button height to whatever the height of the current button is
                buttonHeight = (int)buttons[i].ImageSize.Y + padding;
                buttonWidth = (int)buttons[i].ImageSize.X;

                // Fit test. With the previous button at X 100 and 80 wide, padding 4 and this one
                // 80 wide, its right edge of 264 must not pass Rect.Right.
                if (buttons[i - 1].Position.X + buttons[i - 1].ImageSize.X + padding + buttons[i].ImageSize.X <= this.Rect.Right)
                {
                    buttons[i].Position = new Vector3(buttons[i - 1].Position.X + buttons[i - 1].ImageSize.X + padding, buttons[i - 1].Position.Y, 0);
                    currentRow.Add(buttons[i]);
                }
                //then move back and center it and have to make this button the first of the next row
                else
                {
                    centerpreviousrow(currentRow);
                    // A new row starts at the left edge, padding below the previous button.
                    buttons[i].Position = new Vector3(Rect.X, buttons[i - 1].Position.Y + buttons[i - 1].ImageSize.Y + padding, 0);
                    currentRow.Clear();
                    currentRow.Add(buttons[i]);
                    numRows++;
                }
            }
            //if the last row hasn't been layed out then center   
            if (currentRow.Count > 0)
            {
                centerpreviousrow(currentRow);
            }

            //then align all the buttons to below the messagebox
            bottomalignbuttons(buttonHeight, buttons, numRows);
        }

        private void centerpreviousrow(List<Button> currentrow)
            {
            // Row width runs from the first button's left edge to the last one's right edge. In a
            // 400 wide box, a row 180 wide is moved right by 110.
            int rowSize = (int)(currentrow[currentrow.Count - 1].Position.X + currentrow[currentrow.Count - 1].ImageSize.X) - (int)currentrow[0].Position.X;
            int Adjust = (this.Size.X - rowSize) / 2;
            foreach (Button b in currentrow)
            {
                b.Position = new Vector3(b.Position.X + Adjust, b.Position.Y, 0);

            }
        }

        private void bottomalignbuttons(int height, List<Button> allbuttons, int numrows)
        {
            // The height passed in already includes one padding, so each row counts as button
            // height plus twice the padding. For 2 rows of 36 pixel buttons with padding 4 that is
            // 88, and in a 200 high box the buttons move down by 112.
            int rowSize = numrows * (height+padding);
            int Adjust = this.Size.Y - rowSize;
            foreach (Button b in allbuttons)
            {
                b.Position = new Vector3(b.Position.X, b.Position.Y + Adjust, 0);

            }
        }

        public void Keyclick(object sender, Keys key)
        {
            // The selected index is reported, not the button that raised the event; sender and key
            // are not used.
            pressedevent(this, this.currentbuttonindex);
        }
        public void Buttonclick(object sender, Buttons button)
        {
            pressedevent(this, this.currentbuttonindex);
        }

        public string Text
        {
            get { return this.message.Text; }
            set { this.message.Text = value; }
        }

        private Button LookLeft(Button current)
        {
            //start off by setting target equal to current
            Button target = current;

            //start with a distance larger than any on screen
            float currentdistance = 99999;
            float distance;

            foreach (Button b in buttons)
            {
                //is it left of the current button
                if (b.Position.X < current.Position.X)
                {
                    //if it is get the distance between it and the current button
                    distance = Vector3.Distance(b.Position, current.Position);
                    //if its the closest so far then set target to it
                    if (distance < currentdistance)
                    {
                        currentdistance = distance;
                        target = b;
                    }
                }
            }
            return target;
        }
        private Button LookRight(Button current)
        {
            //start off by setting target equal to current
            Button target = current;

            //start with a distance larger than any on screen
            float currentdistance = 99999;
            float distance;

            foreach (Button b in buttons)
            {
                //is it right of the current button
                if (b.Position.X > current.Position.X)
                {
                    //if it is get the distance between it and the current button
                    distance = Vector3.Distance(b.Position, current.Position);
                    //if its the closest so far then set target to it
                    if (distance < currentdistance)
                    {
                        currentdistance = distance;
                        target = b;
                    }
                }
            }
            return target;
        }
        private Button LookUp(Button current)
        {
            //start off by setting target equal to current
            Button target = current;

            //start with a distance larger than any on screen
            float currentdistance = 99999;
            float distance;

            foreach (Button b in buttons)
            {
                // Any button higher up counts, including ones off to the side; the nearest by
                // straight distance wins.
                if (b.Position.Y < current.Position.Y)
                {
                    //if it is get the distance between it and the current button
                    distance = Vector3.Distance(b.Position, current.Position);
                    //if its the closest so far then set target to it
                    if (distance < currentdistance)
                    {
                        currentdistance = distance;
                        target = b;
                    }
                }
            }
            return target;
        }
        private Button LookDown(Button current)
        {
            //start off by setting target equal to current
            Button target = current;

            //start with a distance larger than any on screen
            float currentdistance = 99999;
            float distance;

            foreach (Button b in buttons)
            {
                if (b.Position.Y > current.Position.Y)
                {
                    //if it is get the distance between it and the current button
                    distance = Vector3.Distance(b.Position, current.Position);
                    //if its the closest so far then set target to it
                    if (distance < currentdistance)
                    {
                        currentdistance = distance;
                        target = b;
                    }
                }
            }
            return target;
        }

        public int SelectedButtonIndex
        {
            get { return this.currentbuttonindex; }
            // The value is not range checked; it must be a valid index into the buttons.
            set { buttons[currentbuttonindex].isSelected = false; this.currentbuttonindex = value; buttons[currentbuttonindex].isSelected = true; }
        }

        private void updateselected(Button button)
        {
            buttons[this.currentbuttonindex].isSelected = false;
            this.currentbuttonindex = (int)button.Tag;
            buttons[this.currentbuttonindex].isSelected = true;
        }

        public override void Draw(GameTime gameTime)
        {
            // The box is drawn first, then the text and the buttons on top of it.
            base.Draw(gameTime);

            message.Draw(gameTime);
            foreach(Button b in this.buttons)
            {
                b.Draw(gameTime);
            }
        }

        public override void Update(GameTime gameTime)
        {
            foreach (Button b in this.buttons)
            {
                b.Update(gameTime);

                // A button's handler may dispose the box. Dispose sets isDisposing, then nulls and
                // clears the list, so the loop has to stop before foreach moves on over the
                // changed list.
                if (this.isDisposing)
                {
                    return;
                }
            }
            
            //move the selected button in the direction pressed
            if (this.inputhelper.CheckMultipleButtonStates(upButtons, ButtonState.Pressed) ||
                this.inputhelper.CheckKeyboardState(Keys.Up, KeyState.Down))
            {
                this.updateselected(this.LookUp(this.buttons[this.currentbuttonindex]));
            }
            if (this.inputhelper.CheckMultipleButtonStates(rightButtons, ButtonState.Pressed) ||
                this.inputhelper.CheckKeyboardState(Keys.Right, KeyState.Down))
            {
                this.updateselected(this.LookRight(this.buttons[this.currentbuttonindex]));
            }
            if (this.inputhelper.CheckMultipleButtonStates(leftButtons, ButtonState.Pressed) ||
                this.inputhelper.CheckKeyboardState(Keys.Left, KeyState.Down))
            {
                this.updateselected(this.LookLeft(this.buttons[this.currentbuttonindex]));
            }
            if (this.inputhelper.CheckMultipleButtonStates(downButtons, ButtonState.Pressed) ||
                this.inputhelper.CheckKeyboardState(Keys.Down, KeyState.Down))
            {
                this.updateselected(this.LookDown(this.buttons[this.currentbuttonindex]));
            }

        }

       

        public override void Dispose()
        {
            // Set first so that a running Update sees it as soon as a button's Update returns.
            this.isDisposing = true;
            this.buttontexture.Dispose();
            this.buttontexture = null;
            for (int i = 0; i < this.buttons.Count; i++)
            {
                this.buttons[i].Dispose();
                this.buttons[i] = null;
            }
            this.buttons.Clear();
            base.Dispose();
        }
    }
}
