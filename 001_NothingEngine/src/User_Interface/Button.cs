/*
 * A clickable screen element that draws either one animated sprite, switching between Inactive,
 * Selected and Active animations, or three still sprites for the same states, and turns gamepad
 * and keyboard input into callbacks. isAnimated, fixed by the constructor, decides which set the
 * drawing, sizing, hit-test and positioning members use. Selection is set from outside through
 * isSelected; while it holds, Update polls the InputHelper service, raises buttonEvent or
 * keyEvent, and clears isClicked at the end of the frame. The text position is cached and
 * recomputed when text or position change, and the sound bank and cue names are static, shared by
 * every button.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NothingEngine.Managers;

namespace NothingEngine.User_Interface
{
    public class Button : GameBase
    {
        /// <summary>
        /// Used only by animated buttons; Update selects its animations by the names Inactive,
        /// Selected and Active.
        /// </summary>
        protected Objects.AnimatedSprite2D buttonImages;
        /// <summary>
        /// Still images for the three states, used when isAnimated is false; Draw and HitTest pick
        /// inactive when unselected, selected when selected, and active when selected and clicked.
        /// </summary>
        protected Objects.Sprite2D inactiveImage;
        protected Objects.Sprite2D activeImage;
        protected Objects.Sprite2D selectedImage;
        protected bool isAnimated;

        /// <summary>
        /// Set by the caller to mark focus; while false, Update ignores all click input.
        /// </summary>
        public bool isSelected;
        /// <summary>
        /// Previous frame's isSelected, compared in Update so the selection sound plays once per
        /// change to selected; only the still-image path updates it.
        /// </summary>
        public bool wasSelected;
        /// <summary>
        /// True from a click until the end of the next Update, which always clears it.
        /// </summary>
        public bool isClicked;
        
        public object Tag;
        
        protected Buttons clickButton;
        protected Buttons[] clickButtonList;
        /// <summary>
        /// Single-button mode uses clickButton and clickKey; useMultiButton switches both the
        /// gamepad and the keyboard checks to the lists.
        /// </summary>
        protected bool useMultiButton = false;
        protected Keys clickKey;
        protected Keys[] clickKeyList;
        protected Buttons? leftMouseButton;
        protected Buttons? rightMouseButton;
        protected Buttons? middleMouseButton;
        /// <summary>
        /// Fetched from the service container at construction and again by SetGame.
        /// </summary>
        protected InputHelper inputHelper;
        public buttoneventdelegate buttonEvent;
        public keyeventdelegate keyEvent;
        protected SpriteFont font;
        protected string text;
        protected Color textColor;
        protected Vector2 textPosition;
        protected ReferencePoint textReferencePoint;

        /// <summary>
        /// wasEnabled is the previous frame's isEnabled; the still-image path compares the two to
        /// tint on disable and restore the saved colors on enable.
        /// </summary>
        protected bool isEnabled = true;
        protected bool wasEnabled = true;
        /// <summary>
        /// Colors saved just before the disabled tint is applied, so re-enabling brings back
        /// whatever color each image had.
        /// </summary>
        protected Color oldInactiveImageColor = Color.White;
        protected Color oldActiveImageColor = Color.White;
        protected Color oldSelectedImageColor = Color.White;

        /// <summary>
        /// Shared by all buttons and set through SetupAudio; while the bank or a cue is null or
        /// empty that sound is skipped.
        /// </summary>
        protected static string UserInterfaceSoundBank;
        protected static string SelectionSoundCue;
        protected static string ClickSoundCue;

        public bool Enabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }

        /// <summary>
        /// Half grey at half alpha; applied only to still-image buttons.
        /// </summary>
        protected Color disabledColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        /// <summary>
        /// Create a button with a single animated look for the button.
        /// </summary>
        /// <param name="id">Name of the button</param>
        /// <param name="position">Button's screen position</param>
        /// <param name="buttonImages">Animated Button Images</param>
        /// <param name="clickButton">Gamepad button for a click</param>
        /// <param name="clickKey">Keyboard button for a click</param>
        public Button( string id, Vector3 position, Objects.AnimatedSprite2D buttonImages, Buttons clickButton, Keys clickKey)
            :
            base(id, position, new Vector3(0f, 0f, 0f))
        {
            this.buttonImages = buttonImages;
            this.buttonImages.Position = position;
            this.clickButton = clickButton;
            this.clickKey = clickKey;
            
            inputHelper = Component.GetService<InputHelper>();

            isAnimated = true;
            // Position is assigned after the images are stored because its setter pushes the value
            // into them and recomputes the text position.
            Position = position;
        }

        /// <summary>
        /// Create a button with multiple buttons. Each button needs a single Image. The button will not play
        /// animations on state changes.
        /// </summary>
        /// <param name="id">Name of the button</param>
        /// <param name="position">Position on the screen</param>
        /// <param name="buttonImages">Array of Button Images (Index 0 = inactive, 1 = active, 2 = selected)</param>
        /// <param name="clickButton">Game Pad Button used to identify a click</param>
        /// <param name="clickKey">Keyboard button used to identify a click</param>
        public Button( string id, Vector3 position, Objects.Sprite2D[] buttonImages, Buttons clickButton, Keys clickKey)
            :
            base(id, position, new Vector3(0f, 0f, 0f))
        {
            // Only the first three array entries are kept; the array itself is not stored.
            inactiveImage = buttonImages[0];
            inactiveImage.Position = position;
            activeImage = buttonImages[1];
            activeImage.Position = position;
            selectedImage = buttonImages[2];
            selectedImage.Position = position;

            this.clickButton = clickButton;
            this.clickKey = clickKey;

            inputHelper = Component.GetService<InputHelper>();

            isAnimated = false;
            Position = position;
        }

        /// <summary>
        /// Create a button with multiple buttons. Each button needs a single Image. The button will not play
        /// animations on state changes.
        /// </summary>
        /// <param name="id">Name of the button</param>
        /// <param name="position">Position on the screen</param>
        /// <param name="buttonImages">Array of Button Images (Index 0 = inactive, 1 = active, 2 = selected)</param>
        /// <param name="clickButtons">Game Pad Buttons used to identify a click</param>
        /// <param name="clickKey">Keyboard button used to identify a click</param>
        public Button( string id, Vector3 position, Objects.Sprite2D[] buttonImages, Buttons[] clickButtons, Keys clickKey)
            :
            base(id, position, new Vector3(0f, 0f, 0f))
        {
            inactiveImage = buttonImages[0];
            inactiveImage.Position = position;
            activeImage = buttonImages[1];
            activeImage.Position = position;
            selectedImage = buttonImages[2];
            selectedImage.Position = position;

            // The gamepad list replaces clickButton, which Update later overwrites with whichever
            // listed button it finds pressed.
            clickButtonList = clickButtons;
            useMultiButton = true;
            this.clickKey = clickKey;
            // A one-element list lets the multi-button keyboard check in Update work with the
            // single key.
            clickKeyList = new Keys[] { clickKey };

            inputHelper = Component.GetService<InputHelper>();

            isAnimated = false;
            Position = position;
        }

            /// <summary>
        /// Create a button with multiple buttons. Each button needs a single Image. The button will not play
        /// animations on state changes.
        /// </summary>
        /// <param name="id">Name of the button</param>
        /// <param name="position">Position on the screen</param>
        /// <param name="buttonImages">Array of Button Images (Index 0 = inactive, 1 = active, 2 = selected)</param>
        /// <param name="clickButtons">Game Pad Buttons used to identify a click</param>
        /// <param name="clickKey">Keyboard buttons used to identify a click</param>
        public Button(string id, Vector3 position, Objects.Sprite2D[] buttonImages, Buttons[] clickButtons, Keys[] clickKey)
            :
            base(id, position, new Vector3(0f, 0f, 0f))
        {
            inactiveImage = buttonImages[0];
            inactiveImage.Position = position;
            activeImage = buttonImages[1];
            activeImage.Position = position;
            selectedImage = buttonImages[2];
            selectedImage.Position = position;

            clickButtonList = clickButtons;
            useMultiButton = true;
            // clickKey itself stays at its default until Update fills it with a pressed key from
            // the list.
            clickKeyList = clickKey;

            inputHelper = Component.GetService<InputHelper>();

            isAnimated = false;
            Position = position;
        }

        /// <summary>
        /// Static: changes the sounds for every button, existing ones included, since the names are
        /// read each time a sound plays.
        /// </summary>
        public static void SetupAudio(string userInterfaceSoundBank, string selectionCueName, string clickCueName)
        {
            UserInterfaceSoundBank = userInterfaceSoundBank;
            SelectionSoundCue = selectionCueName;
            ClickSoundCue = clickCueName;
        }

        private bool selectionAudioEnabled = true;
        /// <summary>
        /// Write-only switch that sets the selection and click sound flags together.
        /// </summary>
        public bool AudioEnabled
        {
            set
            {
                selectionAudioEnabled = value;
                clickedAudioEnabled = value;
            }
        }
        public bool SelectionAudioEnabled
        {
            get { return selectionAudioEnabled; }
            set { selectionAudioEnabled = value; }
        }

        private bool clickedAudioEnabled = true;
        public bool ClickAudioEnabled
        {
            get { return clickedAudioEnabled; }
            set { clickedAudioEnabled = value; }
        }
        /// <summary>
        /// Refreshes the InputHelper and forwards SetGame to the sprites in use; does nothing while
        /// Component.Game is null.
        /// </summary>
        public void SetGame()
        {
            if (Component.Game != null)
            {
                inputHelper = Component.GetService<InputHelper>();
                if (isAnimated)
                {
                    buttonImages.SetGame();
                }
                else
                {
                    inactiveImage.SetGame();
                    activeImage.SetGame();
                    selectedImage.SetGame();
                }
            }
        }

        /// <summary>
        /// Convenience constructors: the first three wrap three sprites into the array form, the
        /// last three first build the sprites from image names, with ids formed by appending a
        /// suffix to the button id, so "ok" gives "okinactiveImage".
        /// </summary>
        public Button(string id, Vector3 position, Objects.Sprite2D inactiveImage, Objects.Sprite2D activeImage, Objects.Sprite2D selectedImage, Buttons clickButton, Keys clickKey) : this(id, position, new Objects.Sprite2D[] { inactiveImage, activeImage, selectedImage }, clickButton, clickKey) { }
        public Button(string id, Vector3 position, Objects.Sprite2D inactiveImage, Objects.Sprite2D activeImage, Objects.Sprite2D selectedImage, Buttons[] clickButtons, Keys clickKey) :this(id, position, new Objects.Sprite2D[] { inactiveImage, activeImage, selectedImage }, clickButtons, clickKey) { }
        public Button(string id, Vector3 position, Objects.Sprite2D inactiveImage, Objects.Sprite2D activeImage, Objects.Sprite2D selectedImage, Buttons[] clickButtons, Keys[] clickKey) : this(id, position,new Objects.Sprite2D[] {inactiveImage,activeImage,selectedImage},clickButtons,clickKey){}
        public Button(string id, Vector3 position, string inactiveImageName, string activeImageName, string selectedImageName, Buttons clickButton, Keys clickKey) : this(id, position, new Objects.Sprite2D(id+"inactiveImage",inactiveImageName),new Objects.Sprite2D(id+"activeImage",activeImageName),new Objects.Sprite2D(id+"selectedImage",selectedImageName), clickButton, clickKey) { }
        public Button(string id, Vector3 position, string inactiveImageName, string activeImageName, string selectedImageName, Buttons[] clickButtons, Keys clickKey) : this(id, position, new Objects.Sprite2D(id + "inactiveImage", inactiveImageName,false), new Objects.Sprite2D(id + "activeImage", activeImageName,false), new Objects.Sprite2D(id + "selectedImage", selectedImageName,false), clickButtons, clickKey) { }
        public Button(string id, Vector3 position, string inactiveImageName, string activeImageName, string selectedImageName, Buttons[] clickButtons, Keys[] clickKey) : this(id, position, new Objects.Sprite2D(id + "inactiveImage", inactiveImageName, false), new Objects.Sprite2D(id + "activeImage", activeImageName, false), new Objects.Sprite2D(id + "selectedImage", selectedImageName, false), clickButtons, clickKey) { }


        /// <summary>
        /// Stores the text settings and computes the text position once; afterwards only the Text
        /// and Position setters recompute it.
        /// </summary>
        public void SetText( SpriteFont font, string text, Color textColor, ReferencePoint referencePoint)
        {
            this.font = font;
            this.text = text;
            this.textColor = textColor;
            textReferencePoint = referencePoint;

            textPosition = GetTextLocation( referencePoint, font, text);
        }

        public Color DisabledColor
        {
            get { return disabledColor; }
            set { disabledColor = value; }
        }

        /// <summary>
        /// Hides the base Scale; reading it on a still-image button returns the active image's
        /// scale, while writing sets all three.
        /// </summary>
        public new Vector2 Scale
        {
            get
            {
                if (buttonImages != null)
                    return buttonImages.Scale;
                else
                    return activeImage.Scale;
            }
            set
            {
                if (buttonImages != null)
                {
                    buttonImages.Scale = value;
                }
                else
                {
                    inactiveImage.Scale = value;
                    activeImage.Scale = value;
                    selectedImage.Scale = value;
                }
            }
        }

        /// <summary>
        /// Determine where the text should be placed
        /// </summary>
        private Vector2 GetTextLocation( ReferencePoint rp, SpriteFont font, string text)
        {
            // Without a font or text there is nothing to measure, so the zero vector is returned.
            if (font != null && !String.IsNullOrEmpty(text))
            {
                Objects.Sprite2D tempImage;

                if (isAnimated)
                    tempImage = buttonImages;
                else
                {
                    tempImage = inactiveImage;
                }

                Vector2 textSize = font.MeasureString( text);

                    switch (rp)
                    {
                        case ReferencePoint.TopLeft:
                            return new Vector2(tempImage.DestinationRect.Left, tempImage.DestinationRect.Top) - tempImage.Origin;

                        case ReferencePoint.TopCenter:
                            // Width / 2 is integer division, so an odd width loses half a pixel
                            // before the float text offset is subtracted.
                            return new Vector2(tempImage.DestinationRect.Left + tempImage.DestinationRect.Width / 2 - textSize.X / 2, tempImage.DestinationRect.Top) - tempImage.Origin;

                        case ReferencePoint.TopRight:
                            return new Vector2(tempImage.DestinationRect.Right-textSize.X, tempImage.DestinationRect.Top) - tempImage.Origin;

                        case ReferencePoint.MiddleLeft:
                            return new Vector2(tempImage.DestinationRect.Left, tempImage.DestinationRect.Top + tempImage.DestinationRect.Height / 2 - textSize.Y / 2) - tempImage.Origin;

                        case ReferencePoint.Center:
                            // Rectangle.Center is an integer point, rounded down for odd sizes.
                            return new Vector2(tempImage.DestinationRect.Center.X-textSize.X/2, tempImage.DestinationRect.Center.Y - textSize.Y/2) - tempImage.Origin;

                        case ReferencePoint.MiddleRight:
                            return new Vector2(tempImage.DestinationRect.Right - textSize.X, tempImage.DestinationRect.Top + tempImage.DestinationRect.Height / 2 - textSize.Y / 2) - tempImage.Origin;

                        case ReferencePoint.BottomLeft:
                            return new Vector2(tempImage.DestinationRect.Left, tempImage.DestinationRect.Bottom - textSize.Y ) - tempImage.Origin;

                        case ReferencePoint.BottomCenter:
                            return new Vector2(tempImage.DestinationRect.Left + tempImage.DestinationRect.Width / 2 - textSize.X / 2, tempImage.DestinationRect.Bottom - textSize.Y) - tempImage.Origin;

                        case ReferencePoint.BottomRight:
                            return new Vector2(tempImage.DestinationRect.Right - textSize.X, tempImage.DestinationRect.Bottom - textSize.Y) - tempImage.Origin;
                        // Any other reference point is laid out as Center.
                        default:
                            return GetTextLocation(ReferencePoint.Center, font, text);
                    }
            }
            else
                return Vector2.Zero;

        }

        /// <summary>
        /// Size of the image Draw would show for the current state, so it can change when selection
        /// or clicking changes.
        /// </summary>
        public Vector2 ImageSize
        {
            get
            {
                if (isAnimated)
                {
                    return new Vector2(buttonImages.Size.X, buttonImages.Size.Y);
                }
                else
                {
                    if (isSelected)
                    {
                        if (isClicked)
                        {
                            return new Vector2(activeImage.Size.X, activeImage.Size.Y);
                        }
                        else
                        {
                            return new Vector2(selectedImage.Size.X, selectedImage.Size.Y);
                        }
                    }
                    else
                    {
                        return new Vector2(inactiveImage.Size.X, inactiveImage.Size.Y);
                    }
                }
            }
        }

        /// <summary>
        /// Tests a one-pixel rectangle at the mouse position against the image currently shown;
        /// mouse button state is not checked here.
        /// </summary>
        public bool HitTest(MouseState mouseState)
        {
            Rectangle mouseRectangle = new Rectangle(mouseState.X, mouseState.Y, 1, 1);

            if (isAnimated)
            {
                return buttonImages.DetectCollision(mouseRectangle);
            }
            else
            {
                if (isSelected)
                {
                    if (isClicked)
                    {
                        return activeImage.DetectCollision(mouseRectangle);
                    }
                    else
                        return selectedImage.DetectCollision(mouseRectangle);
                }
                else
                    return inactiveImage.DetectCollision(mouseRectangle);
            }
        }

        public Objects.Sprite2D InactiveImage
        {
            get { return inactiveImage; }
            set { inactiveImage = value; }
        }

        public Objects.Sprite2D ActiveImage
        {
            get { return activeImage; }
            set { activeImage = value; }
        }

        public Objects.Sprite2D SelectedImage
        {
            get { return selectedImage; }
            set { selectedImage = value; }
        }

        /// <summary>
        /// Write-only; while the button is disabled, a color set here is replaced by the saved
        /// color when it is enabled again.
        /// </summary>
        public Color SelectedImageColor { set { selectedImage.Color = value; } }

        public ReferencePoint ReferencePoint
        {
            // Reads only the inactive image on still-image buttons; the setter keeps all three
            // equal.
            get { return isAnimated ? buttonImages.ReferencePoint : inactiveImage.ReferencePoint; }
            set
            {
                if (isAnimated)
                {
                    buttonImages.ReferencePoint = value;
                }
                else
                {
                    inactiveImage.ReferencePoint = value;
                    activeImage.ReferencePoint = value;
                    selectedImage.ReferencePoint = value;
                }
            }
        }
        public Buttons LeftMouseButton
        {
            set
            {
                leftMouseButton = value;
            }
        }

        public Buttons RightMouseButton
        {
            set
            {
                rightMouseButton = value;
            }
        }

        public Buttons MiddleMouseButton
        {
            set
            {
                middleMouseButton = value;
            }
        }

        public string Text
        {
            get { return text; }
            // Recomputes the text position with the stored font and reference point, giving zero
            // while no font has been set.
            set { text = value; textPosition = GetTextLocation(textReferencePoint, font, text); }
        }

        /// <summary>
        /// Moves every image with the button and recomputes the text position, which depends on the
        /// images' destination rectangles.
        /// </summary>
        public override Vector3 Position
        {
            get { return position; }
            set
            {
                position = value;
                if (isAnimated)
                {
                    buttonImages.Position = position;
                }
                else
                {
                    inactiveImage.Position = position;
                    activeImage.Position = position;
                    selectedImage.Position = position;
                }
                textPosition = GetTextLocation(textReferencePoint, font, text);
            }
        }

        /// <summary>
        /// Passes velocity to the images only; the text position is not recomputed here.
        /// </summary>
        public override Vector3 Velocity
        {
            get
            {
                return velocity;
            }
            set
            {
                velocity = value;
                if (isAnimated)
                {
                    buttonImages.Velocity = velocity;
                }
                else
                {
                    inactiveImage.Velocity = velocity;
                    activeImage.Velocity = velocity;
                    selectedImage.Velocity = velocity;
                }
            }
        }

        /// <summary>
        /// Draws the image for the current state, then the text through the shared SpriteBatch
        /// service.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (isAnimated)
            {
                buttonImages.Draw(gameTime);
            }
            else
            {
                if (isSelected)
                {
                    if (isClicked)
                        activeImage.Draw( gameTime);
                    else
                        selectedImage.Draw( gameTime);
                }
                else
                    inactiveImage.Draw( gameTime);

            }

            if (text != null && text != string.Empty && font != null)
            {
                SpriteBatch spriteBatch = Component.GetService<SpriteBatch>();
                spriteBatch.DrawString( font, text, textPosition, textColor);
            }
        }

        /// <summary>
        /// Resolved once for all buttons when the type is initialised, so the AudioManager service
        /// has to be registered before any Button is used.
        /// </summary>
        protected static AudioManager audioManager = Component.GetService<AudioManager>();
        
        void playSelectionAudio()
        {
            if (selectionAudioEnabled)
            {
                if (!string.IsNullOrEmpty(UserInterfaceSoundBank) && !string.IsNullOrEmpty(SelectionSoundCue))
                {
                    audioManager.PlaySound(UserInterfaceSoundBank, SelectionSoundCue, null);
                }
            }
        }

        void playClickAudio()
        {
            if (clickedAudioEnabled)
            {
                if (!string.IsNullOrEmpty(UserInterfaceSoundBank) && !string.IsNullOrEmpty(ClickSoundCue))
                {
                    audioManager.PlaySound(UserInterfaceSoundBank, ClickSoundCue, null);
                }
            }
        }

        /// <summary>
        /// Shared path for gamepad presses and Click: does nothing on a disabled button, otherwise
        /// marks it clicked, plays the click sound and raises buttonEvent if set.
        /// </summary>
        private void ExecuteButtonPress( Buttons button)
        {
            if (isEnabled)
            {
                isClicked = true;
                playClickAudio();
                if (buttonEvent != null)
                {
                    buttonEvent.Invoke(this, button);
                }
            }
        }
        /// <summary>
        /// Presses the button from code; isClicked stays set until the next Update finishes, so a
        /// selected still-image button drawn in between shows its active image.
        /// </summary>
        public void Click( Buttons button)
        {
            ExecuteButtonPress( button);
        }

        /// <summary>
        /// Per frame: choose the look for the current state, play the selection sound on a new
        /// selection, poll the click inputs while selected, then clear isClicked.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Animated buttons only switch animations here; the disabled tint and the selection
            // sound are handled only in the still-image branch.
            if (isAnimated)
            {
                // isClicked here can only come from a Click call since the last Update, because
                // this Update has not yet polled input.
                if (isSelected)
                {
                    if (isClicked)
                    {
                        buttonImages.CurrentAnimationName = "Active";
                    }
                    else
                        buttonImages.CurrentAnimationName = "Selected";
                }
                else
                    buttonImages.CurrentAnimationName = "Inactive";

                buttonImages.Update(gameTime);
            }
            else
            {
                // Edge detection against last frame: enabling restores the saved colors, disabling
                // saves the current ones and tints all three.
                if (isEnabled && !wasEnabled)
                {
                    inactiveImage.Color = oldInactiveImageColor;
                    activeImage.Color = oldActiveImageColor;
                    selectedImage.Color = oldSelectedImageColor;
                }
                else if (!isEnabled && wasEnabled)
                {
                    oldInactiveImageColor = inactiveImage.Color;
                    oldActiveImageColor = activeImage.Color;
                    oldSelectedImageColor = selectedImage.Color;
                    inactiveImage.Color = disabledColor;
                    activeImage.Color = disabledColor;
                    selectedImage.Color = disabledColor;
                }

                if (isSelected && !wasSelected)
                {
                    playSelectionAudio();
                }

                // Recorded after the checks so the next frame compares against this frame's
                // values.
                wasSelected = isSelected;
                wasEnabled = isEnabled;
            }

            // Gamepad clicks need a buttonEvent handler and a selected button; the enabled check
            // happens in ExecuteButtonPress.
            if (buttonEvent != null && isSelected)
            {
                if (!useMultiButton)
                {
                    if (inputHelper.CheckGamePadButtonState(clickButton, ButtonState.Pressed))
                    {
                        ExecuteButtonPress(clickButton);
                    }
                }
                else
                {
                    // The out argument overwrites clickButton with the pressed button from the
                    // list, which is then passed to the handler.
                    if (inputHelper.CheckMultipleButtonStates(clickButtonList, ButtonState.Pressed, out clickButton))
                    {
                        ExecuteButtonPress(clickButton);
                    }
                }
            }

            // Keyboard clicks follow the same rules as gamepad ones but check isEnabled here and
            // raise keyEvent instead of buttonEvent.
            if (keyEvent != null && isSelected)
            {
                if (!useMultiButton)
                {
                    if (inputHelper.CheckKeyboardState(clickKey,KeyState.Down) && isEnabled)
                    {
                        isClicked = true;
                        playClickAudio();
                        keyEvent.Invoke(this, clickKey);
                    }
                }
                else
                {
                    // clickKey is overwritten with the pressed key found in clickKeyList.
                    if (inputHelper.CheckMultipleKeyStates(clickKeyList, KeyState.Down, out clickKey) && isEnabled)
                    {
                        isClicked = true;
                        playClickAudio();
                        keyEvent.Invoke(this, clickKey);
                    }
                }
            }

            // Clearing every frame makes isClicked a one-frame flag; handlers invoked above still
            // see it as true.
            isClicked = false;
        }

        /// <summary>
        /// Disposes whichever images exist and drops the references before disposing the base
        /// object.
        /// </summary>
        public override void Dispose()
        {
            if (buttonImages != null)
            {
                buttonImages.Dispose();
            }
            if (inactiveImage != null)
            {
                inactiveImage.Dispose();
            }
            if (activeImage != null)
            {
                activeImage.Dispose();
            }
            if (selectedImage != null)
            {
                selectedImage.Dispose();
            }
            buttonImages = null;
            inactiveImage = null;
            activeImage = null;
            selectedImage = null;
            base.Dispose();
        }
    }
}
