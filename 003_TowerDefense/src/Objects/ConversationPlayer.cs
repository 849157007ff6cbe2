/*
 * Plays a branching conversation tree on a scroll. SetResources builds a node's sprites and text
 * area, wraps its text with FormatLine after expanding {script;param} placeholders, and splits it
 * into pages that fit. SetResponses keeps the children whose prefunction check passes and pages
 * their wrapped texts as ResponsePage objects. Update reads keyboard or gamepad input to turn
 * pages, move the selection and pick a response, running postfunction scripts and following single
 * children through conversationQueue. Each change of page or selection is followed by
 * UpdateDisplay, which rebuilds the strings Draw renders, and the owner hears of the end or a
 * cancel through two events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using NothingEngine;
using NothingEngine.Scripting;
using NothingEngine.Objects;
using NothingEngine.Managers;

using NothingEngine.User_Interface;

using Tower_Defense.DataTypes;

namespace Tower_Defense.Objects
{
    public class ConversationPlayer : GameBase
    {
        /// <summary>
        /// Characters after which FormatLine may break an overlong line.
        /// </summary>
        protected static char[] breakableCharacters = { ' ', '-', '\t', '\\', '/', '.'};
        /// <summary>
        /// Split treats each of these characters as a separator on its own, so on a platform whose
        /// newline is "\r\n" both '\r' and '\n' end a line; LayoutText turns "\r\n" into "\n"
        /// first, so such a pair yields no empty extra line.
        /// </summary>
        protected static char[] newLineCharacters = Environment.NewLine.ToCharArray();
        
        private const string scrollAsset = "User Interface\\ConversationScroll";
        private const string selectorAsset = "User Interface\\SelectionArrow";

        private const string aButtonAsset = "User Interface\\Buttons\\xboxControllerButtonA";
        private const string bButtonAsset = "User Interface\\Buttons\\xboxControllerButtonB";
        private const string instruction = "Press to continue";
        private const  string cancelText = " To Cancel";

        /// <summary>
        /// Gap in pixels around the text area, the instruction label and the A button; both
        /// constructors also use it as the bottom margin.
        /// </summary>
        private const int padding = 16;
        /// <summary>
        /// Distance from the scroll's top edge down to the first line of text.
        /// </summary>
        private const int conversationDialogTopMargin = 40;

        /// <summary>
        /// Responses of one page keyed by their draw offset from the top of the response rectangle.
        /// The extra keys list keeps insertion order, so this[int] maps a response's position on
        /// the page to its key. Two responses with the same offset would make Add throw, as
        /// Dictionary does on a duplicate key.
        /// </summary>
        private class ResponsePage : Dictionary<Vector2, Response>
        {
            private List<Vector2> keys = new List<Vector2>();
            public ResponsePage()
            {
            }

            public new void Add(Vector2 key, Response value)
            {
                base.Add(key, value);
                keys.Add(key);
            }

            /// <summary>
            /// Adds up the measured size of every response. Callers use only the Y total, as the
            /// page height when checking whether the responses fit under the text.
            /// </summary>
            public Vector2 MeasurePage(SpriteFont font)
            {
                Vector2 size = new Vector2();
                foreach (Response r in Values)
                {
                    size = size + font.MeasureString(r.text);
                }

                return size;
            }

            /// <summary>
            /// Returns the offset key of the index-th added response. Update passes this key to the
            /// inherited Vector2 indexer to get the Response itself, and uses its Y to place the
            /// selection arrow.
            /// </summary>
            public new Vector2 this[int index]
            {
                get
                {
                    return keys[index];
                }
            }

            /// <summary>
            /// Builds the string drawn as responseText, with each response's text followed by a
            /// newline.
            /// </summary>
            public override string ToString()
            {
                string result = "";
                foreach (Response r in Values)
                {
                    result += r.text + "\n";
                }
                return result;
            }
        }

        /// <summary>
        /// Pairs a response's wrapped text with the node it stands for, which Update runs when that
        /// response is chosen.
        /// </summary>
        private class Response
        {
            public StringBuilder text;
            public TowerDefenseConversationNode response;

            public Response(StringBuilder text, TowerDefenseConversationNode response)
            {
                this.text = text;
                this.response = response;
            }
        }

        private TowerDefenseConversationNode conversation;  //the base conversation of this conversation.
        private TowerDefenseConversationNode conversationStart; //the conversation used at any given time

        private ScriptManager scriptManager;

        /// <summary>
        /// Top-left of the scroll sprite, and also the anchor point for the left portrait.
        /// </summary>
        private Vector3 scrollPosition = new Vector3(0, 420, 0);

        /// <summary>
        /// Extra pixels added to the scroll texture's height in SetResources.
        /// </summary>
        private int scrollHeightIncrease = 60;

        private SpriteFont textFont;
        private SpriteBatch spriteBatch;

        private Color textColor = new Color(43, 34, 12);
        private Color responseColor = new Color(43, 34, 12);

        private InputHelper inputHelper;

        private Sprite2D leftEntity;
        private Sprite2D rightEntity;

        /// <summary>
        /// Replaced by padding in both constructors before the first layout.
        /// </summary>
        private int conversationDialogBottomMargin = 10;

        private Sprite2D conversationScroll;
        private Sprite2D conversationBackground;

        private Sprite2D selectionArrow;
        private int currentResponse = 0;

        private string displayText;
        private Rectangle displayTextRectangle;

        private string responseText;
        private Rectangle responseTextRectangle;

        /// <summary>
        /// Index into responsePages of the page being shown; -1 means no responses are shown.
        /// </summary>
        private int responsePage = -1;

        private Label instructionLabel;
        private Label cancelLabel;

        /// <summary>
        /// Any button in this list moves the selection up, and any in downButtons moves it down.
        /// </summary>
        private Buttons[] upButtons = new Buttons[] { Buttons.DPadUp, Buttons.LeftThumbstickUp };
        private Buttons[] downButtons = new Buttons[] { Buttons.DPadDown, Buttons.LeftThumbstickDown };

        private Sprite2D aButton;
        private Sprite2D bButton;

        /// <summary>
        /// Children of the current node that passed their prefunction check. They are kept in the
        /// same order as the response lines built from them, so CreateResponsePages can pair the
        /// two by index.
        /// </summary>
        private List<TowerDefenseConversationNode> responses;

        private List<StringBuilder> pages;
        private List<ResponsePage> responsePages;

        /// <summary>
        /// Index into pages of the text page shown; -1 hides the text so only responses appear.
        /// </summary>
        private int currentPage = 0;
        /// <summary>
        /// True while a text page is shown with no responses under it. Update then waits for A or
        /// Enter instead of handling the response selection.
        /// </summary>
        private bool showInstruction = false;

        /// <summary>
        /// Handler lists behind the custom event accessors, invoked in the order they were added.
        /// </summary>
        private List<EventHandler> ConversationDoneEventList;
        private List<EventHandler> ConversationCancelledEventList;

        /// <summary>
        /// Nodes still to run after the current one ends. Update runs and removes the head, and
        /// UpdateConversationQueue appends single follow-up children at the back.
        /// </summary>
        private List<TowerDefenseConversationNode> conversationQueue;

        private int currentResponseLevel;
        private int lastResponseLevel;


        /// <summary>
        /// Starts at the child named by startingConversationID when one is given, otherwise at the
        /// root node, and shows that node's responses right away.
        /// </summary>
        public ConversationPlayer(string id, TowerDefenseConversationNode conversationNode, string fontName, string startingConversationID = null, int lastResponseLevel = 0)
            : base(id)
        {
            conversation = conversationNode;
            this.lastResponseLevel = lastResponseLevel;

            ConversationDoneEventList = new List<EventHandler>();
            ConversationCancelledEventList = new List<EventHandler>();
            conversationQueue = new List<TowerDefenseConversationNode>();

            scriptManager = GetService<ScriptManager>();
            textFont = GetService<FontManager>()[fontName];
            spriteBatch = GetService<SpriteBatch>();
            inputHelper = GetService<InputHelper>();

            // Must be set before RunConversation, because SetResources uses it for the height of
            // the text rectangle.
            conversationDialogBottomMargin = padding;

            if (!string.IsNullOrEmpty(startingConversationID))
            {
                RunConversation(conversationNode.FindChild(startingConversationID) as TowerDefenseConversationNode, true);
            }
            else
            {
                RunConversation(conversationNode, true);
            }
        }

        /// <summary>
        /// Takes the node with startingConversationID out of the list and runs it. The rest of the
        /// same list object becomes the queue, so later removals and additions also change the
        /// caller's list.
        /// </summary>
        public ConversationPlayer(string id, List<TowerDefenseConversationNode> conversationQueue, string fontName, string startingConversationID, int lastResponseLevel = 0)
            : base(id)
        {
            conversation = conversationQueue.Find(p => p.ConversationID == startingConversationID);
            conversationQueue.Remove(conversation);

            ConversationDoneEventList = new List<EventHandler>();
            ConversationCancelledEventList = new List<EventHandler>();
            this.conversationQueue = conversationQueue;

            scriptManager = GetService<ScriptManager>();
            textFont = GetService<FontManager>()[fontName];
            spriteBatch = GetService<SpriteBatch>();
            inputHelper = GetService<InputHelper>();

            conversationDialogBottomMargin = padding;

            RunConversation(conversation, true);
        }

        /// <summary>
        /// Resets paging and selection and rebuilds the text pages for node. When displayResponses
        /// is set and node has more than one child, it builds the response pages too. Queued nodes
        /// are run with displayResponses false, so their choices only appear through
        /// UpdateConversationQueue after the last text page.
        /// </summary>
        private void RunConversation(TowerDefenseConversationNode node, bool displayResponses)
        {
            responsePage = -1;

            currentPage = 0;
            currentResponse = 0;

            pages = new List<StringBuilder>();
            responsePages = new List<ResponsePage>();

            conversationStart = node;
            SetResources(conversationStart);

            if (displayResponses && conversationStart.children.Count > 1)
            {
                SetResponses(conversationStart);

                // we may be able to display the text and the responses on the same page.
                if (responsePages.Count > 0 && pages.Count == 1)
                {
                    // Trailing newlines are trimmed so an empty last line does not add to the
                    // measured text height.
                    string t = pages[0].ToString().TrimEnd('\n', '\r');
                    if (textFont.MeasureString(t).Y + responsePages[0].MeasurePage(textFont).Y <= displayTextRectangle.Height)
                    {
                        // Text and the first response page fit together, so both are shown from
                        // the start. With more than one text page, the responses wait for the last
                        // page in Update.
                        responsePage = 0;
                    }
                }
            }
            UpdateDisplay();
        }

        /// <summary>
        /// A child with a prefunction is kept only when its script's result, as a string, equals
        /// PreResultCondition; children without one are always kept. The new list replaces
        /// responses and is laid out again.
        /// </summary>
        private void SetResponses(TowerDefenseConversationNode node)
        {
            responses = new List<TowerDefenseConversationNode>();

            foreach (TowerDefenseConversationNode n in node.children)
            {
                if (n.Prefunction)
                {
                    if (((ScriptData)scriptManager[n.PrefunctionName].Execute(n.PrefunctionParams)).Data.ToString() == n.PreResultCondition)
                    {
                        responses.Add(n);
                    }
                }
                else
                {
                    responses.Add(n);
                }
            }
            LayoutResponses();
        }
        
        /// <summary>
        /// Swaps the portraits after construction. It reads conversationScroll, so it relies on
        /// SetResources having run, which both constructors ensure. An empty or null asset removes
        /// that portrait.
        /// </summary>
        public void ChangeResources(string leftEntityAsset, string rightEntityAsset)
        {
            if (!string.IsNullOrEmpty(leftEntityAsset)) //used only if this conversation should have a left entity.
            {
                leftEntity = new Sprite2D("LeftEntity", leftEntityAsset, ReferencePoint.LeftMiddle);
                leftEntity.Position = conversationScroll.Position; //give the entity the same center as the conversation scroll bar.
            }
            else //required to clear the conversationBox of the entities from a previous conversation.
            {
                leftEntity = null;
            }

            if (!string.IsNullOrEmpty(rightEntityAsset))
            {
                rightEntity = new Sprite2D("RightEntity", rightEntityAsset, ReferencePoint.RightMiddle);

                rightEntity.Position = new Vector3(1280, conversationScroll.Position.Y, 0); //we want X to remain outside of the screen, and just force the Y to center itself with the scroll.
            }
            else
            {
                rightEntity = null;
            }
        }

        /// <summary>
        /// Builds everything drawn for node and lays out its text. A node without a background
        /// texture keeps the previous node's background, while portraits are cleared when the node
        /// has none.
        /// </summary>
        private void SetResources(TowerDefenseConversationNode node)
        {

            if (node.BackgroundTexture != null)
            {
                conversationBackground = SetupBackground(node.BackgroundTexture);
            }
            conversationScroll = new Sprite2D("Scroll", scrollAsset, ReferencePoint.TopLeft, false);
            conversationScroll.Position = scrollPosition;
            // The text rectangle below is measured from this enlarged sprite's Rect.
            conversationScroll.Size = new Point(conversationScroll.Size.X, conversationScroll.Size.Y + scrollHeightIncrease);

            

            Rectangle sa = GetService<TitleSafeArea>().SafeArea;

            // The text area spans the title-safe width minus padding on both sides, from 40 pixels
            // below the scroll's top down to the safe bottom minus the bottom margin. For example,
            // with safe X 64, width 1152, bottom 684 and a scroll top of 420, it becomes X 80, Y
            // 460, width 1120 and height 208.
            displayTextRectangle = new Rectangle(
                sa.X + padding,
                conversationScroll.Rect.Y + conversationDialogTopMargin,
                sa.Width - padding * 2,
                sa.Bottom - (conversationScroll.Rect.Y + conversationDialogTopMargin) - conversationDialogBottomMargin
                );

            // Anchored by its bottom-right corner at the text area's bottom edge, 32 pixels in
            // from its right edge.
            instructionLabel = new Label(textFont, instruction,
                new Vector3(displayTextRectangle.X + displayTextRectangle.Width - padding * 2,
                displayTextRectangle.Y + displayTextRectangle.Height, 0),
                ReferencePoint.BottomRight, Color.Black);

            
            

            aButton = new Sprite2D("AButton", aButtonAsset, ReferencePoint.BottomRight);
            // The A button sits left of the instruction label with a padding gap and is one text
            // line square.
            aButton.Position = new Vector3(instructionLabel.Position.X - instructionLabel.Size.X - padding, instructionLabel.Position.Y, 0);
            aButton.Size = new Point(textFont.LineSpacing, textFont.LineSpacing);

            bButton = new Sprite2D("BButton", bButtonAsset, ReferencePoint.TopLeft);
            // The B button and the cancel label after it start at the left edge of the safe area,
            // level with the A button.
            bButton.Position = new Vector3(GetService<TitleSafeArea>().SafeArea.Left, aButton.Position.Y, 0);
            bButton.Size = new Point(textFont.LineSpacing, textFont.LineSpacing);


            cancelLabel = new Label(textFont, cancelText,
                new Vector3(bButton.Position.X + bButton.Size.X, bButton.Position.Y, 0),
                ReferencePoint.TopLeft, Color.Black);

            if (node.LeftEntityTexture != null)
            {
                leftEntity = new Sprite2D("LeftEntity", node.LeftEntityTexture, ReferencePoint.LeftMiddle);
                leftEntity.Position = conversationScroll.Position; //give the entity the same center as the conversation scroll bar.
            }
            else
            {
                leftEntity = null;
            }

            if (node.RightEntityTexture != null)
            {
                rightEntity = new Sprite2D("RightEntity", node.RightEntityTexture, ReferencePoint.RightMiddle);
                
                rightEntity.Position = new Vector3(1280, conversationScroll.Position.Y, 0); //we want X to remain outside of the screen and just force it to center itself with the scroll.
            }
            else
            {
                rightEntity = null;
            }

            // Anchored top-right so that, when placed at the response rectangle's left edge, it
            // fills the indent left of the response text.
            selectionArrow = new Sprite2D("SelectionArrow", selectorAsset, ReferencePoint.TopRight);
            selectionArrow.Size = new Point(textFont.LineSpacing, textFont.LineSpacing);

            // Same as the text rectangle but indented by the arrow's width. UpdateDisplay moves
            // its Y below the text when both share the screen.
            responseTextRectangle = new Rectangle(  displayTextRectangle.X + selectionArrow.Size.X, 
                                                displayTextRectangle.Y, 
                                                displayTextRectangle.Width - selectionArrow.Size.X,  
                                                displayTextRectangle.Height);

            LayoutText(node.NodeText);
        }

        /// <summary>
        /// Wraps each source line to the text rectangle's width, pages the result, and replaces
        /// pages.
        /// </summary>
        private void LayoutText(string text)
        {
            text = text.Replace("\r\n", "\n");
            string[] lines = text.Split(newLineCharacters);

            List<StringBuilder> processed = new List<StringBuilder>();

            foreach (string line in lines)
            {
                processed.Add(FormatLine(line, displayTextRectangle));
            }

            pages = CreatePages(processed, displayTextRectangle);
        }

        /// <summary>
        /// Each wrapped line may already hold inserted '\n' breaks, so it is split again and its
        /// visual lines are added one by one. When the page, measured with the next line, would be
        /// taller than rect, the current page is closed and that line starts the next one. Only the
        /// last page has its trailing newlines trimmed.
        /// </summary>
        private List<StringBuilder> CreatePages(List<StringBuilder> lines, Rectangle rect)
        {
            List<StringBuilder> result = new List<StringBuilder>();

            StringBuilder page = new StringBuilder();
            for (int i = 0; i < lines.Count; i++)
            {
                StringBuilder temp = new StringBuilder(page.ToString());
                string[] toTest = lines[i].ToString().Split(newLineCharacters);
                foreach (string s in toTest)
                {
                    temp.AppendLine(s);

                    if (textFont.MeasureString(temp.ToString().TrimEnd('\n')).Y > rect.Height)
                    {
                        result.Add(page);
                        page = new StringBuilder(s + "\n");
                        temp = new StringBuilder(s + "\n");
                    }
                    else
                    {
                        page.AppendLine(s.TrimEnd('\n'));
                    }
                }
            }

            if (!string.IsNullOrEmpty(page.ToString()))
            {
                result.Add(new StringBuilder(page.ToString().TrimEnd('\n')));
            }
            return result;
        }

        /// <summary>
        /// Places responses on pages no taller than rect, with lines[i] and responses[i] describing
        /// the same response. Each key's Y is the measured height of the responses already on the
        /// page; for example, after one single-line response, the next key's Y is that line's
        /// height. A response that does not fit starts a new page at offset 0.
        /// </summary>
        private List<ResponsePage> CreateResponsePages(List<StringBuilder> lines, List<TowerDefenseConversationNode> responses, Rectangle rect)
        {
            List<ResponsePage> result = new List<ResponsePage>();

            ResponsePage page = new ResponsePage();
            for (int i = 0; i < lines.Count; i++)
            {
                StringBuilder temp = new StringBuilder();

                //append all the lines in the page so that we can test the buffer bounds.
                foreach (Response r in page.Values)
                {
                    temp.AppendLine(r.text.ToString());
                }
                    Vector2 offset = new Vector2(rect.X, textFont.MeasureString(temp.ToString().TrimEnd('\n')).Y);


                    
                    temp.AppendLine(lines[i].ToString());

                    if (textFont.MeasureString(temp.ToString().TrimEnd('\n')).Y > rect.Height)
                    {
                        result.Add(page);
                        page = new ResponsePage();
                        page.Add(new Vector2(rect.X, 0), new Response(new StringBuilder(lines[i].ToString().TrimEnd('\n')), responses[i]));
                    }
                    else
                    {
                        page.Add(offset, new Response(new StringBuilder(lines[i].ToString().TrimEnd('\n')), responses[i]));
                    }
                
            }

            if (page.Count > 0)
            {
                result.Add(page);
            }
            
            return result;
        }

        /// <summary>
        /// Wraps each response to the narrower response rectangle, then pages the responses
        /// together with their nodes.
        /// </summary>
        private void LayoutResponses()
        {
            List<StringBuilder> lines = new List<StringBuilder>();
            StringBuilder line;

            foreach (TowerDefenseConversationNode n in responses)
            {
                line = FormatLine(n.NodeText, responseTextRectangle);
                lines.Add(line);
            }
            responsePages = CreateResponsePages(lines, this.responses, responseTextRectangle);
        }

        /// <summary>
        /// Replaces each {name;param} span with the string result of running the named script with
        /// param. For example, "Gold: {score;p}!" splits at '{' into "Gold: " and "score;p}!", and
        /// in the second part "score;p}" is replaced by the script output.
        /// </summary>
        private string parseLine(string line)
        {
            string result = "";

            string[] parts = line.Split('{');

            for (int i = 0; i < parts.Count(); i++ )
            {
                string part = parts[i];
                if (part.Contains('}'))
                {
                    // A span without ';' leaves substr with one element, so substr[1] throws
                    // IndexOutOfRangeException.
                    string[] substr = part.Substring(0, part.IndexOf('}')).Split(';');

                    string s = ((ScriptData)scriptManager[substr[0]].Execute(substr[1])).Data.ToString();
                    parts[i] = part.Replace(part.Substring(0, part.IndexOf('}') + 1), s);
                }
                result += parts[i];
            }

            return result;
        }

        /// <summary>
        /// Returns the line unchanged when it fits rect's width. Otherwise it walks the break
        /// characters, measuring the text from the last inserted break through the current break
        /// character, and inserts '\n' after the last break that still fit. For example, if "aa "
        /// fits but "aa bb " does not, "aa bb cc" becomes "aa \nbb cc".
        /// </summary>
        private StringBuilder FormatLine(string line, Rectangle rect)
        {
            line = parseLine(line); //inject text.

            StringBuilder result = new StringBuilder(line);
            if (textFont.MeasureString(line).X > rect.Width)
            {
                StringBuilder buffer = new StringBuilder();
                string workingString = line;
                

                string line_buffer = "";
                int lastKnownGoodIndex = 0;
                int lastBreakIndex = 0;


                int currentBreakIndex = workingString.IndexOfAny(breakableCharacters);

                // The loop also ends when IndexOfAny finds no further break and returns -1.
                while (currentBreakIndex < result.Length && currentBreakIndex > 0) //ignore first breaks (newlines)
                {
                    line_buffer = result.ToString(lastBreakIndex, currentBreakIndex - lastBreakIndex + 1);
                    if (textFont.MeasureString(line_buffer).X < rect.Width)
                    {
                        lastKnownGoodIndex = currentBreakIndex;
                        currentBreakIndex = workingString.IndexOfAny(breakableCharacters, currentBreakIndex + 1);
                    }
                    else
                    {
                        result.Insert(lastKnownGoodIndex + 1, '\n');
                        // Up to two spaces left at the start of the new line are removed.
                        result = result.Replace("\n  ", "\n").Replace("\n ", "\n");

                        lastBreakIndex = lastKnownGoodIndex + 2; //also skip the space.
                    }
                }
                return result.Replace("\n ", "\n"); //we need to make sure nothing after a wordbreak is never allowed to be at the start of a newline.
            }
            else
            {
                return result;
            }
        }

        /// <summary>
        /// Custom accessors store handlers in ConversationDoneEventList so FireConversationDone can
        /// call them one by one.
        /// </summary>
        public event EventHandler ConversationDone
        {

            add
            {
                ConversationDoneEventList.Add(value);
            }
            remove
            {
                ConversationDoneEventList.Remove(value);
            }
        }

        public event EventHandler ConversationCancelled
        {
            add
            {
                ConversationCancelledEventList.Add(value);
            }
            remove
            {
                ConversationCancelledEventList.Remove(value);
            }
        }

        /// <summary>
        /// Update calls this when the current node leads nowhere and the queue is empty.
        /// </summary>
        public void FireConversationDone()
        {
            foreach (EventHandler e in ConversationDoneEventList)
            {
                e(this, new EventArgs());
            }
        }

        /// <summary>
        /// Update calls this whenever B or Escape is detected, in either input mode.
        /// </summary>
        public void FireConversationCancelled()
        {
            foreach (EventHandler e in ConversationCancelledEventList)
            {
                e(this, new EventArgs());
            }
        }

        /// <summary>
        /// Crops a 720-pixel-tall slice from the right of the texture, sized to the viewport's
        /// aspect ratio, and stretches it over the whole viewport, centered, at depth 1. A 1280x720
        /// viewport gives width 1280 and source (0, 0, 1280, 720); a 960x720 one gives width 960
        /// and source (320, 0, 960, 720).
        /// </summary>
        private Sprite2D SetupBackground(Texture2D background)
        {
            int width = (int)(720 * Game.GraphicsDevice.Viewport.AspectRatio);
            Vector2 center = new Vector2(Game.GraphicsDevice.Viewport.Width / 2, Game.GraphicsDevice.Viewport.Height / 2);

            //This is sort of hard coded this is the size of the game board we want to scale. It is distinct for each level.
            

            return new Sprite2D(id + "Background", //ID
                new Vector3(Game.GraphicsDevice.Viewport.Width / 2, Game.GraphicsDevice.Viewport.Height / 2, 1), //position
                new Point(Game.GraphicsDevice.Viewport.Width, Game.GraphicsDevice.Viewport.Height), //size
                new Rectangle(1280 - width, 0, width, 720), //sourceRect
                 0, SpriteEffects.None, //rotation, effects
                background, //texture
                ReferencePoint.Center, //reference point
                Color.White // tint
                );
        }

        /// <summary>
        /// Draws back to front: background, portraits, scroll, text, controller hints, then the
        /// selection arrow on top when responses are shown. Button hints appear only while a
        /// controller is in use, and the A hint only on text pages.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (conversationBackground != null)
            {
                conversationBackground.Draw(gameTime);
            }
            if (leftEntity != null)
            {
                leftEntity.Draw(gameTime);
            }
            if (rightEntity != null)
            {
                rightEntity.Draw(gameTime);
            }
            if (conversationScroll != null)
            {
                conversationScroll.Draw(gameTime);
            }

            if (!string.IsNullOrEmpty(displayText))
            {
                spriteBatch.DrawString(textFont, displayText, new Vector2(displayTextRectangle.X, displayTextRectangle.Y), textColor);
            }
            if (!string.IsNullOrEmpty(responseText))
            {
                spriteBatch.DrawString(textFont, responseText, new Vector2(responseTextRectangle.X, responseTextRectangle.Y), responseColor);
            }
            if (inputHelper.UsingController)
            {
                if (showInstruction)
                {
                    aButton.Draw(gameTime);
                    instructionLabel.Draw(gameTime);
                }

                if (bButton != null)
                {
                    bButton.Draw(gameTime);
                    cancelLabel.Draw(gameTime);
                }
            }

            if (!string.IsNullOrEmpty(responseText))
            {
                selectionArrow.Draw(gameTime);
            }
        }

        /// <summary>
        /// Derives the two strings Draw shows from currentPage and responsePage; an index outside
        /// its list leaves that string empty. When text and responses are both shown, the responses
        /// start right below the measured text.
        /// </summary>
        private void UpdateDisplay()
        {
            responseText = ""; //clear out. this will allow us to only use one tetxField.
            displayText = "";

            if(currentPage >= 0 && currentPage < pages.Count){
                displayText = pages[currentPage].ToString();
                showInstruction = true;
            }

            if(responsePage >= 0 && responsePage < responsePages.Count){
                responseText = responsePages[responsePage].ToString();
                if(!string.IsNullOrEmpty(displayText))
                {
                    responseTextRectangle.Y = displayTextRectangle.Y + (int)textFont.MeasureString(displayText).Y;
                }else{
                    responseTextRectangle.Y = displayTextRectangle.Y;
                }
                // Once responses are on screen, Update switches to selection mode.
                showInstruction = false;
            }
        }

        /// <summary>
        /// Two modes, chosen by showInstruction. On a text page, A or Enter advances; with
        /// responses shown, Up and Down move the selection and A or Enter picks one. Cancel is
        /// checked last, every frame, in both modes.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if(showInstruction){
                if (inputHelper.CheckGamePadButtonState(Buttons.A, ButtonState.Pressed) || 
                    inputHelper.CheckKeyboardState(Keys.Enter, KeyState.Down))
                {
                    // With 4 pages, pages 0 and 1 just advance; from page 2 the next branch shows
                    // the last page, and from page 3 the remaining branches run. With one page,
                    // both of the first two tests fail at once.
                    if (currentPage + 1 < pages.Count - 1) //different conversation page, but not the last one
                    {
                        currentPage++;

                    }
                    else if (currentPage + 1 == pages.Count - 1) // we have reached the last specified dialog page for this conversations.
                    {
                        currentPage++;
                        // On the last page, the first response page is shown under the text only
                        // if both fit with one line of space between them.
                        if (responsePages.Count > 0 && textFont.MeasureString(pages[currentPage]).Y + responsePages[0].MeasurePage(textFont).Y + textFont.LineSpacing <= displayTextRectangle.Height)
                        {
                            responsePage = 0;
                        }
                    }
                    else if (responsePages.Count > 0) //if there is a response page to show for this node.
                    {

                        // Text and responses did not fit together, so the text is hidden and the
                        // responses take the whole area.
                        currentPage = -1;
                        responsePage = 0;
                    }
                    else //there are no more pages left, and no responses to display. We have to close the conversation and continue on with next ones on the queue. (if any)
                    {
                        if (conversationStart.Postfunction)
                        {
                            scriptManager[conversationStart.PostfunctionName].Execute(conversationStart.PostfunctionParams);
                        }
                        // With more than one child, the children are shown as responses and true
                        // is returned. Otherwise a single child may have been queued and false is
                        // returned, so the head of the queue runs next.
                        bool result = UpdateConversationQueue(conversationStart);
                        if (!result) //no more children were found for this conversation
                        {
                            if (conversationQueue.Count == 0)
                            {
                                FireConversationDone();
                            }
                            else
                            {
                                // The head is run first and then removed, so a child queued just
                                // now runs only after nodes queued earlier.
                                RunConversation(conversationQueue[0], false);
                                conversationQueue.RemoveAt(0);
                            }
                        }
                    }
                    UpdateDisplay();
                }
            }
            else if (!string.IsNullOrEmpty(responseText))
            {
                // Positioned from the selection as it stands before this frame's input, at the
                // response rectangle's left edge.
                selectionArrow.Position = new Vector3(responseTextRectangle.X, responseTextRectangle.Y + responsePages[responsePage][currentResponse].Y, 0);
                if (inputHelper.CheckKeyboardState(Keys.Up, KeyState.Down) || inputHelper.CheckMultipleButtonStates(upButtons, ButtonState.Pressed))
                {
                    if (currentResponse > 0)
                    {
                        currentResponse--;
                    }
                    else if (responsePage > 0)
                    {
                        responsePage--; //if there are any prvious pages, move to them.
                        // Moving up from the first response lands on the last response of the
                        // previous page.
                        currentResponse = responsePages[responsePage].Values.Count - 1;
                    }
                }

                if (inputHelper.CheckKeyboardState(Keys.Down, KeyState.Down) || inputHelper.CheckMultipleButtonStates(downButtons, ButtonState.Pressed))
                {
                    if (currentResponse < (responsePages[responsePage]).Values.Count - 1)
                    {
                        currentResponse++;
                    }
                    else if (responsePage < responsePages.Count - 1)
                    {
                        responsePage++; //if this page has children to move to, move to them.
                        currentResponse = 0;
                    }
                }

                if (inputHelper.CheckGamePadButtonState(Buttons.A, ButtonState.Pressed) || inputHelper.CheckKeyboardState(Keys.Enter, KeyState.Down))
                {
                    currentResponseLevel++;
                    TowerDefenseConversationNode r = responsePages[responsePage][responsePages[responsePage][currentResponse]].response;
                    if (r.Postfunction)
                    {
                        scriptManager[r.PostfunctionName].Execute(r.PostfunctionParams);
                    }

                    // A chosen response with several children shows them as the new responses,
                    // keeping any text page above. With one child or none, its child is queued or
                    // the conversation moves on.
                    if (r.children.Count > 1)
                    {
                        SetResponses(r);
                        UpdateDisplay();
                    }
                    else
                    {
                        bool result = UpdateConversationQueue(r);
                        if (!result) //no more children were found for this conversation
                        {
                            if (conversationQueue.Count == 0)
                            {
                                FireConversationDone();
                            }
                            else
                            {
                                RunConversation(conversationQueue[0], false);
                                conversationQueue.RemoveAt(0);
                            }
                        }
                    }
                    // Selection restarts at the first response of whatever is shown next.
                    currentResponse = 0;
                }
            }
            // Only raises the event; the player's state is left unchanged, so the owner decides
            // what follows.
            if (inputHelper.CheckGamePadButtonState(Buttons.B, ButtonState.Pressed) || inputHelper.CheckKeyboardState(Keys.Escape, KeyState.Down))
            {
                FireConversationCancelled();
            }
        }

        /// <summary>
        /// Private function used to allow multiple broken up conversations to be adjacent.
        /// </summary>
        /// <param name="node">The node with queued responses.</param>
        /// <returns>Returns true if at least one more conversation transition has been found for the node.
        /// returns false if no more valid transitions have been found (all queued conversations should be set to done.</returns>
        private bool UpdateConversationQueue(TowerDefenseConversationNode node)
        {
            // With no children, false is returned and the queue is left untouched.
            if(node.children.Count > 0){
                if(node.children.Count > 1){ //we have more than 1 option. So create more possible selections and go that.
                    SetResponses(node);
                    currentPage = -1; //force loading the responses
                    currentResponse = 0;
                    responsePage = 0;
                    UpdateDisplay();
                    return true;
                }else{ //go through checkingfor prefunctions that might affect us, if they are what we wanted, add them to the queue for them to start after this node.
                    // A single child is appended to the back of the queue only if it has no
                    // prefunction or its script result matches PreResultCondition; otherwise it is
                    // dropped.
                    TowerDefenseConversationNode child = node.children[0] as TowerDefenseConversationNode;
                    if (child.Prefunction)
                    {
                        if (((ScriptData)scriptManager[child.PrefunctionName].Execute(child.PrefunctionParams)).Data.ToString() == child.PreResultCondition)
                        {
                            conversationQueue.Add(child);
                        }
                    }
                    else //no function, always add it..
                    {
                        conversationQueue.Add(child);
                    }

                }
            }
            // The single-child path also returns false, telling the caller to run the head of the
            // queue or finish.
            return false;
        }

        
    }
}
