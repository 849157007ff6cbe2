/*
 * Presents a scrolling list of save files on the storage device and lets the player create,
 * overwrite, load or delete them, with saveMode choosing between save and load behaviour.
 * Initialize builds three fixed on-screen panels and, once a storage device is available, reads an
 * index file into activePanels, one backing panel per SaveFileInfo. PositionPanels copies a window
 * of those backing panels into the visible ones. Choosing a panel opens a yes/no MessageBox whose
 * callback queues work on the ThreadManager; that work writes through the StateMachine, rebuilds
 * the index from activePanels and lays the panels out again. While a message box or a
 * saving/loading message is up, Update ignores list navigation.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Media;
using NothingEngine;
using NothingEngine.Scenes;
using Tower_Defense.State_Machine;
using NothingEngine.Objects;
using Tower_Defense.User_Interface;
using NothingEngine.User_Interface;
using NothingEngine.Managers;
using System.IO;
using NothingEngine.Threading;
using MessageBox = NothingEngine.User_Interface.MessageBox;
#endregion

namespace Tower_Defense.Scenes
{
    /// <summary>
    /// Scene that allows player to save a battle or load one.
    /// </summary>
    public class SaveLoadScene : Scene
    {
        #region Constansts
        private const string SaveLoadPanel = @"Backgrounds\Parchment Background";
        private const string LoadGameMessageAsset = @"Messages\Loading Game Message";
        private const string SaveGameMessageAsset = @"Messages\Saving Game Message";

        private const int TopMargin = 5;
        private const int LeftMargin = 10;
        private const int BottomMargin = 5;
        private const int RightMargin = 10;
        /// <summary>
        /// Vertical gap in pixels between the title and the first panel, and between stacked
        /// panels.
        /// </summary>
        private const int padding = 4;

        private const string SaveFileContainer = "Knights Of Jadora SaveData";
        private const string SaveFileExtension = ".sav";
        private const string SaveFilePrefix = "save";
        /// <summary>
        /// Standard numeric format giving a zero-padded four-digit index, so index 7 becomes "0007"
        /// and the file name "save0007.sav".
        /// </summary>
        private const string SaveFileIndexFormat = "D4";
        /// <summary>
        /// Container that holds both the individual save files and the index file.
        /// </summary>
        private const string FileContainer = "Knights Of Jadora SaveData";
        /// <summary>
        /// Index file holding the XML-serialized SaveFileList that describes every save, read at
        /// startup and rewritten after each save or delete.
        /// </summary>
        private const string FileInfoFile = "fileInfo.dat";
        /// <summary>
        /// Number of panel slots shown at once; longer lists scroll through them.
        /// </summary>
        private const int NumberOfPanels = 3;
        #endregion

        #region Constants
        private const string messageBoxBackgroundAsset = @"Backgrounds\SavePanelBackground";
        private const string YesInactiveAsset = @"User Interface\Menu Buttons\Yes Inactive";
        private const string YesSelectedAsset = @"User Interface\Menu Buttons\Yes Selected";
        private const string NoInactiveAsset = @"User Interface\Menu Buttons\No Inactive";
        private const string NoSelectedAsset = @"User Interface\Menu Buttons\No Selected";

        private const int MessageBoxButtonPadding = 16;
        #endregion

        #region Fields
        private InputHelper inputHelper;

        private StateMachine stateMachine;

        private Sprite2D saveLoadPanel;
        private SpriteFont headerFont;

        private Sprite2D SaveGameMessage;
        private Sprite2D LoadGameMessage;
        /// <summary>
        /// True in save mode, false in load mode; it picks the title, the confirmation text,
        /// whether a new-save panel is added and whether a confirmed choice overwrites or loads.
        /// </summary>
        private bool isSave;

        private String title = "";
        private Color titleColor = Color.Black;
        private Vector2 screenCenter;


        Vector2 textSize;
        Vector2 textPosition;

        /// <summary>
        /// In-memory copy of the index; new saves take their file number from its count.
        /// </summary>
        private SaveFileList fileList;

        private StorageDevice storageDevice;

        /// <summary>
        /// Backing list of one panel per save, plus a leading new-save panel with null FileInfo in
        /// save mode, kept sorted newest first.
        /// </summary>
        private List<SaveLoadFilePanel> activePanels;

        /// <summary>
        /// Index into activePanels of the entry shown in the top visible slot.
        /// </summary>
        private int currentPanelIndex = 0;
        /// <summary>
        /// Index into visiblePanels (0 to NumberOfPanels - 1) of the highlighted slot.
        /// </summary>
        private int selectedPanelIndex = 0;

        /// <summary>
        /// While either message flag is set, Draw shows the matching message and Update blocks list
        /// input until the queued work clears it.
        /// </summary>
        private bool showSaveMessage = false;
        private bool showLoadMessage = false;

        private ThreadManager threadManager;

        /// <summary>
        /// Panel whose save or load is pending, read later by the queued thread methods and the
        /// device-recovery callbacks.
        /// </summary>
        private SaveLoadFilePanel SaveGamePanel;
        /// <summary>
        /// Fixed set of on-screen slots reused while scrolling; each is refilled from activePanels
        /// by PositionPanels.
        /// </summary>
        private SaveLoadFilePanel[] visiblePanels;
        /// <summary>
        /// Set during LayoutPanels so Draw and Update skip the visible panels while their contents
        /// are being rebuilt.
        /// </summary>
        private bool updatingPanels = false;

        private Buttons[] downButtons = new Buttons[] { Buttons.DPadDown, Buttons.LeftThumbstickDown };
        private Buttons[] upButtons = new Buttons[] { Buttons.DPadUp, Buttons.LeftThumbstickUp };

        private MessageBox messageBox;
        private string[] yesnocancel = new string[] { "Yes", "No" };
        /// <summary>
        /// Panel that the open yes/no question refers to; the delete and select callbacks act on it
        /// once the player answers.
        /// </summary>
        private SaveLoadFilePanel messageBoxButton;
        /// <summary>
        /// Cleared when a message box is created and restored at the end of Update, so a new box is
        /// first updated on the following frame rather than the one in which it opened.
        /// </summary>
        private bool allowMessageBoxUpdate = true;

        // Error Handling Devices and buttons
        private SaveLoadFilePanel errorButton = null;
        /// <summary>
        /// File name of a failed save, kept so the recovery callback can retry with the same name.
        /// </summary>
        private string errorFileName = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Main constructor of the save load scene.
        /// </summary>
        /// <param name="id">Id of the scene.</param>
        /// <param name="saveMode">True if saving, false if loading.</param>
        public SaveLoadScene(String id, bool saveMode)
            : base(id)
        {
            // Both constructors share Initialize, so all setup lives in one place.
            Initialize(saveMode);
        }

        /// <summary>
        /// A more complicated constructor of the save load scene
        /// </summary>
        /// <param name="id">Id of the scene.</param>
        /// <param name="position">The Position of the Scene in the game.</param>
        /// <param name="velocity">The Velocity of the scene in the game.</param>
        /// <param name="parentScene">The parent scene of the scene.</param>
        /// <param name="saveMode">True if saving, false if loading.</param>
        public SaveLoadScene(String id, Vector3? position, Vector3? velocity, Scene parentScene, bool saveMode)
            : base(id, position, velocity, parentScene)
        {
            Initialize(saveMode);
        }
        #endregion

        #region Initialization

        private void CancelButtonPressed(Object sender, Buttons button)
        {
            stateMachine.Back();
        }
        private void CancelKeyPressed(Object sender, Keys key)
        {
            stateMachine.Back();
        }

        /// <summary>
        /// Initializes the scene.
        /// </summary>
        /// <param name="saveMode">True if saving, false if loading.</param>
        public void Initialize(bool saveMode)
        {
            // Created before anything else because CreatePanels and the recovery callback fill it.
            activePanels = new List<SaveLoadFilePanel>();

            isSave = saveMode;

            if (isSave)
            {
                title = "Save Game";
            }
            else
            {
                title = "Load Game";
            }

            // Integer division of the viewport size gives the centre used for the saving and
            // loading messages.
            screenCenter = new Vector2(Component.Game.GraphicsDevice.Viewport.Width / 2, Component.Game.GraphicsDevice.Viewport.Height / 2);

            inputHelper = Component.GetService<InputHelper>();

            headerFont = Component.GetService<FontManager>()["HeaderFont"];
            threadManager = Component.GetService<ThreadManager>();

            // The title's measured size sets both its centred X and the top of the panel stack.
            textSize = headerFont.MeasureString(title);

            stateMachine = Component.GetService<StateMachine>();

            // Width of the texture region matching the screen's aspect at 720 pixels tall; at 16:9
            // this is 1280, at 4:3 it is 960.
            int width = (int)(720f * Component.Game.GraphicsDevice.Viewport.AspectRatio);

            // The source rectangle is right-aligned in a 1280-wide region: at 4:3 it starts at x
            // 320 and spans 960 pixels, and the result is stretched to fill the viewport.
            saveLoadPanel = new Sprite2D("saveLoadPanel",
                                          new Vector3(Component.Game.GraphicsDevice.Viewport.Width / 2,
                                                      Component.Game.GraphicsDevice.Viewport.Height / 2, 1.0f),
                                          new Point(Component.Game.GraphicsDevice.Viewport.Width, Component.Game.GraphicsDevice.Viewport.Height),
                                          new Rectangle(1280 - width, 
                                                        0, 
                                                        width, 
                                                        720),
                                          0f, 
                                          SpriteEffects.None, 
                                          SaveLoadPanel, 
                                          ReferencePoint.Center, 
                                          Color.White);
            SaveGameMessage = new Sprite2D("SaveGameMessage", new Vector3(screenCenter,0f), 0f, SaveGameMessageAsset, ReferencePoint.Center, Color.White, false);
            LoadGameMessage = new Sprite2D("LoadGameMessage", new Vector3(screenCenter,0f), 0f, LoadGameMessageAsset, ReferencePoint.Center, Color.White, false);
            // Added as a child so the scene's base drawing paints it behind the title and panels.
            ChildObjects.Add(saveLoadPanel);

            // Centres the title horizontally and places it halfway into the top of the title-safe
            // area.
            textPosition = new Vector2(Component.Game.GraphicsDevice.Viewport.Width / 2 - textSize.X / 2, Component.GetService<TitleSafeArea>().SafeArea.Y / 2);

            storageDevice = Component.GetService<StorageDevice>();

            visiblePanels = new SaveLoadFilePanel[NumberOfPanels];

            // Panels start at the left margin just below the title, with a small depth value.
            Vector3 position = new Vector3(LeftMargin, textPosition.Y + textSize.Y + padding, 0.01f);

            for (int i = 0; i < visiblePanels.Count(); i++)
            {
                visiblePanels[i] = new SaveLoadFilePanel("nofilepanel" + i, position, null);

                // Each slot is placed one selected-image height plus padding below the previous
                // one, so slot spacing follows the panel art.
                position += new Vector3(0, visiblePanels[i].SelectedImage.Size.Y + padding, 0);
            }

            // Highlights the first slot so something is selected before any input.
            visiblePanels[selectedPanelIndex].isSelected = true;

            // Reading the index needs a storage device; without one the player is asked first and
            // panels are built only from the recovery callback.
            if (!stateMachine.StorageDeviceSet)
            {
                stateMachine.AskNoDeviceQuestion(InitializeNoDeviceRecovery);
            }
            else
            {
                CreatePanels();
            }
        }

        /// <summary>
        /// A non-null EventArgs is taken as the player agreeing to pick a device, so the panels are
        /// built then; null sends the game back to the menu.
        /// </summary>
        private void InitializeNoDeviceRecovery(Object sender, EventArgs e)
        {
            if (e != null)
            {
                CreatePanels();
            }
            else
            {
                // They chose not to save, we have to head back to the menu :'(
                stateMachine.CurrentScene = StateMachine.Scenes.Menu;
            }
        }

        /// <summary>
        /// Builds one backing panel per entry in the index file, wires them to the file-selection
        /// handlers, then sorts and shows them; in save mode LayoutPanels also prepends the
        /// new-save panel.
        /// </summary>
        private void CreatePanels()
        {
            fileList = GetFileInfoFile();

            foreach (SaveFileInfo s in fileList)
            {
                SaveLoadFilePanel panel = new SaveLoadFilePanel(s.Name + "Panel", new Vector3(), s);
                panel.buttonEvent = SelectFileButtonClick;
                panel.keyEvent = SelectFileKeyClick;
                activePanels.Add(panel);
            }

            LayoutPanels(true);
        }

        /// <summary>
        /// Sorts activePanels newest first. The new-save panel at index 0 has no FileInfo to sort
        /// by, so it is given a temporary one stamped with the current time, which makes it outrank
        /// every saved file and stay at index 0; its FileInfo is then set back to null. Any other
        /// panel with null FileInfo would fail here.
        /// </summary>
        private void SortPanelsByTime()
        {
            bool needToDeleteFirstPanel = false;

            if (activePanels.Count > 0 && activePanels[0].FileInfo == null)
            {
                activePanels[0].FileInfo = new SaveFileInfo();
                activePanels[0].FileInfo.TimeStamp = DateTime.Now;

                needToDeleteFirstPanel = true;
            }

            activePanels = activePanels.OrderByDescending(p => p.FileInfo.TimeStamp).ToList();

            if (needToDeleteFirstPanel)
            {
                activePanels[0].FileInfo = null;
            }
        }

        /// <summary>
        /// Fills the visible slots from activePanels starting at startingIndex. With five backing
        /// panels and startingIndex 2, the slots show entries 2, 3 and 4; with two backing panels
        /// and startingIndex 0, the third slot gets null FileInfo and no handlers, so it does
        /// nothing.
        /// </summary>
        private void PositionPanels(int startingIndex)
        {
            for (int i = 0, j = startingIndex; i < visiblePanels.Count(); i++)
            {
                if (j < activePanels.Count)
                {
                    // Copies the data and both handlers so input on a slot behaves like the
                    // backing panel it shows.
                    visiblePanels[i].FileInfo = activePanels[j].FileInfo;
                    visiblePanels[i].buttonEvent = activePanels[j].buttonEvent;
                    visiblePanels[i].keyEvent = activePanels[j].keyEvent;

                    if (activePanels[j].FileInfo == null)
                    {
                        visiblePanels[i].SetText(headerFont, "New Saved Game", Color.Black, ReferencePoint.Center);
                    }

                    // Tag links the slot back to its backing panel; SaveGame writes through it so
                    // both copies hold the new FileInfo.
                    visiblePanels[i].Tag = activePanels[j];
                }
                else
                {
                    visiblePanels[i].FileInfo = null;
                    visiblePanels[i].buttonEvent = null;
                    visiblePanels[i].keyEvent = null;
                }

                j++;
            }
        }

        /// <summary>
        /// Sorts the backing panels, optionally prepends a fresh new-save panel in save mode, and
        /// refreshes the visible slots at the current scroll position. Pass false when the existing
        /// new-save panel is still in the list, as after a delete, so a second one is not added.
        /// </summary>
        private void LayoutPanels(bool createNewSaveButton)
        {
            updatingPanels = true;

            SortPanelsByTime();

            if (isSave)
            {
                if (createNewSaveButton)
                {
                    SaveLoadFilePanel panel = new SaveLoadFilePanel("NewSaveButton", new Vector3(), null);
                    panel.SetText(headerFont, "New Saved Game", Color.Black, ReferencePoint.Center);
                    panel.buttonEvent = NewGameButtonClick;
                    panel.keyEvent = NewGameKeyClick;
                    // Inserted after sorting so it always sits at the top of the list.
                    activePanels.Insert(0, panel);
                }
            }
            
            PositionPanels(currentPanelIndex);

            updatingPanels = false;
        }

        /// <summary>
        /// Gamepad handler for the new-save panel; only the A button starts a save.
        /// </summary>
        private void NewGameButtonClick(Object sender, Buttons button)
        {
            if (button == Buttons.A)
            {
                NewSaveFile((SaveLoadFilePanel)sender);
            }
        }

        /// <summary>
        /// Keyboard handler for the new-save panel; any key it receives starts a save.
        /// </summary>
        private void NewGameKeyClick(Object sender, Keys key)
        {
            NewSaveFile((SaveLoadFilePanel)sender);
        }

        /// <summary>
        /// Gamepad handler for an existing save: A asks to overwrite or load it, X asks to delete
        /// it.
        /// </summary>
        private void SelectFileButtonClick(Object sender, Buttons button)
        {
            if (button == Buttons.A)
            {
                SelectFile((SaveLoadFilePanel)sender);
            }
            else if (button == Buttons.X)
            {
                AskDeleteFileQuestion((SaveLoadFilePanel)sender);
            }
        }

        /// <summary>
        /// Keyboard handler for an existing save: Enter asks to overwrite or load it, Delete asks
        /// to delete it.
        /// </summary>
        private void SelectFileKeyClick(Object sender, Keys key)
        {
            if (key == Keys.Enter)
            {
                SelectFile((SaveLoadFilePanel)sender);
            }
            else if (key == Keys.Delete)
            {
                AskDeleteFileQuestion((SaveLoadFilePanel)sender);
            }
        }


        private void AskDeleteFileQuestion(SaveLoadFilePanel button)
        {
            string text = "This will permanently delete this save data!\nAre you sure?";

            SetupMessageBox(text, DeleteButtonPressed, button);
        }

        /// <summary>
        /// Builds a two-button yes/no box from the scene's art, records which panel it concerns and
        /// holds off its updates for the current frame. Update blocks list input while messageBox
        /// is non-null.
        /// </summary>
        private void SetupMessageBox(string text, messageboxbuttonpressdelegate buttondelegate, SaveLoadFilePanel button)
        {
            messageBoxButton = button;
            Sprite2D[] inactive = new Sprite2D[]{new Sprite2D("yesInactive", YesInactiveAsset), new Sprite2D("noInactive", NoInactiveAsset)};
            Sprite2D[] selected = new Sprite2D[] { new Sprite2D("yesSelected", YesSelectedAsset), new Sprite2D("noSelected", NoSelectedAsset) };
            messageBox = new MessageBox(Component.Game.Content.Load<Texture2D>(messageBoxBackgroundAsset), inactive, selected, text, buttondelegate, Color.White, Color.Black, MessageBoxButtonPadding);
            allowMessageBoxUpdate = false;
        }

        /// <summary>
        /// Runs the delete only on Yes; any answer closes the box by clearing messageBox.
        /// </summary>
        private void DeleteButtonPressed(Object sender, int button)
        {
            if (button == (int)MessageBoxButtons.Yes)
            {
                DeleteFile(messageBoxButton);
            }
            messageBox = null;
        }
        /// <summary>
        /// Removes the backing panel by matching file name, because the panel passed in is a
        /// visible slot rather than the backing instance. The file is then deleted, the index
        /// rebuilt from the remaining panels and rewritten, and the list laid out again without
        /// adding a second new-save panel.
        /// </summary>
        private void DeleteFile(SaveLoadFilePanel button)
        {
            if (stateMachine.StorageDeviceSet)
            {
                activePanels.Remove(activePanels.Find(p => p.FileInfo != null && p.FileInfo.FileName == button.FileInfo.FileName));

                StorageContainer container = Helpers.OpenContainer(storageDevice, FileContainer);

                container.DeleteFile(button.FileInfo.FileName);

                // Disposing the container commits the deletion.
                container.Dispose();

                fileList = RebuildSaveFileList();

                SaveFileInfoList(fileList);

                LayoutPanels(false);
            }
            else
            {
                // Remembers the panel so the recovery callback can retry the same delete.
                errorButton = button;
                stateMachine.AskNoDeviceQuestion(DeleteFileNoDeviceRecovery);
            }
        }
        private void DeleteFileNoDeviceRecovery(Object sender, EventArgs e)
        {
            if (e != null)
            {
                // They are ready for the storage device, let's try to delete
                DeleteFile(errorButton);
            }
            else
            {
                // They are not ok with that, head back to the menu :'(
                stateMachine.CurrentScene = StateMachine.Scenes.Menu;
            }
        }

        /// <summary>
        /// Only the question text depends on the mode; the answer goes to SelectFilePressed.
        /// </summary>
        private void SelectFile(SaveLoadFilePanel button)
        {
            string text;

            if (isSave)
            {
                text = "Save file already exists. Overwrite it?";
            }
            else
            {
                text = "All unsaved changes will be lost!\nDo you wish to continue?";
            }

            SetupMessageBox(text,SelectFilePressed,button);
        }
        /// <summary>
        /// On Yes, overwrites the chosen save in save mode or loads it in load mode; any answer
        /// closes the box.
        /// </summary>
        private void SelectFilePressed(Object sender, int button)
        {
            if (button == (int)MessageBoxButtons.Yes)
            {
                if (isSave)
                {
                    OverwriteFile(messageBoxButton);
                }
                else
                {
                    LoadFile(messageBoxButton);
                }
            }
            messageBox = null;
        }

        private void EndDisplayMessageBox(IAsyncResult result)
        {
            int? choice = Guide.EndShowMessageBox(result);

            if (choice == 0)
            {
                DisplayGuideState state = (DisplayGuideState)result.AsyncState;

                state.CallbackEvent(state.Panel);
            }
        }

        /// <summary>
        /// Shows the loading message, which also blocks list input, and queues the load on the
        /// thread manager.
        /// </summary>
        private void LoadFile(SaveLoadFilePanel button)
        {
            showLoadMessage = true;

            SaveGamePanel = button;

            threadManager.AddThread(LoadGameThread, 0, true);
        }

        /// <summary>
        /// Loads the chosen save through the state machine from a freshly opened container; without
        /// a device it asks for one and leaves the loading message up until the recovery callback
        /// decides.
        /// </summary>
        private void LoadGameThread(GameTime gameTime)
        {
            if (stateMachine.StorageDeviceSet)
            {
                StorageContainer container = Helpers.OpenContainer(Component.GetService<StorageDevice>(), FileContainer);

                stateMachine.LoadGame(container, SaveGamePanel.FileInfo);

                showLoadMessage = false;

                container.Dispose();
            }
            else
            {
                stateMachine.AskNoDeviceQuestion(LoadGameNoDeviceRecovery);
            }
        }

        /// <summary>
        /// On agreement repeats LoadFile with the remembered panel; otherwise clears the loading
        /// message and returns to the menu.
        /// </summary>
        private void LoadGameNoDeviceRecovery(Object sender, EventArgs e)
        {
            if (e != null)
            {
                // They are ready for the storage device, let's try to load
                LoadFile(SaveGamePanel);
            }
            else
            {
                // They are not ok with that, head back to the menu :'(
                showLoadMessage = false;
                stateMachine.CurrentScene = StateMachine.Scenes.Menu;
            }
        }

        /// <summary>
        /// Shows the saving message and queues an overwrite of the chosen save.
        /// </summary>
        private void OverwriteFile(SaveLoadFilePanel button)
        {
            showSaveMessage = true;

            SaveGamePanel = button;

            threadManager.AddThread(OverwriteSaveGameThread, 0, true);
        }

        /// <summary>
        /// Rewrites the save in place under its existing file name. On success the index is rebuilt
        /// from activePanels, which already hold the new FileInfo through SaveGame, and written
        /// out. The list is re-sorted so the just-saved file moves up to sit right after the
        /// new-save panel. On failure the file name is kept and the device question is asked,
        /// leaving the saving message up.
        /// </summary>
        private void OverwriteSaveGameThread(GameTime gameTime)
        {
            if (SaveGame(SaveGamePanel.FileInfo.FileName))
            {
                fileList = RebuildSaveFileList();
                SaveFileInfoList(fileList);
            }
            else
            {
                errorFileName = SaveGamePanel.FileInfo.FileName;
                // there was a problem with the storage device, 
                stateMachine.AskNoDeviceQuestion(OverwriteGameErrorRecovery);
                // Returns early so the recovery callback, not this method, finishes the layout and
                // clears the message.
                return;
            }

            SortPanelsByTime();

            PositionPanels(currentPanelIndex);

            showSaveMessage = false;
        }

        /// <summary>
        /// Retries the save only if the player agreed; either way it re-sorts, refreshes the slots
        /// and clears the saving message.
        /// </summary>
        private void OverwriteGameErrorRecovery(Object sender, EventArgs e)
        {
            if (e != null)
            {
                // They are ready for the storage device, let's try to save
                if (SaveGame(errorFileName))
                {
                    fileList = RebuildSaveFileList();
                    SaveFileInfoList(fileList);
                }
            }
            SortPanelsByTime();

            PositionPanels(currentPanelIndex);

            showSaveMessage = false;
        }

        /// <summary>
        /// On first call the panel has no FileInfo, so one is created with a name built from the
        /// current long date and time, and the method calls itself. On that second call the name is
        /// non-empty, so the save is queued. A FileInfo with an empty name is discarded instead.
        /// </summary>
        private void NewSaveFile(SaveLoadFilePanel button)
        {
            if (button.FileInfo == null)
            {
                button.FileInfo = new SaveFileInfo();
                button.FileInfo.Name = DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString();
                NewSaveFile(button);
            }
            else
                if (!String.IsNullOrEmpty(button.FileInfo.Name))
                {
                    showSaveMessage = true;

                    SaveGamePanel = button;

                    threadManager.AddThread(NewSaveGameThread, 0, true);
                }
                else
                {
                    button.FileInfo = null;
                }
        }

        /// <summary>
        /// Picks the next free file name: with four indexed saves it first tries "save0004.sav",
        /// and if that exists tries 0005, 0006 and so on until the container has no such file.
        /// </summary>
        private void NewSaveGameThread(GameTime gameTime)
        {
            string newFileName = SaveFilePrefix + fileList.Count.ToString(SaveFileIndexFormat) + SaveFileExtension;

            if (stateMachine.StorageDeviceSet)
            {
                int i = 1;
                while (CheckFileName(newFileName))
                {
                    newFileName = SaveFilePrefix + (fileList.Count + i).ToString(SaveFileIndexFormat) + SaveFileExtension;
                    i++;
                }

                if (SaveGame(newFileName))
                {
                    // The new panel's FileInfo now comes from SaveGame, so it is appended to the
                    // index before writing.
                    fileList.Add(SaveGamePanel.FileInfo);
                    // The new-save panel at index 0 now represents a real file, so it gets the
                    // same handlers as any other save.
                    activePanels[0].buttonEvent = SelectFileButtonClick;
                    activePanels[0].keyEvent = SelectFileKeyClick;
                    SaveFileInfoList(fileList);
                }
                else
                {
                    errorFileName = newFileName;
                    // there was a problem with the storage device, 
                    stateMachine.AskNoDeviceQuestion(NewGameSaveErrorRecovery);
                    return;
                }
                // Passing true adds a fresh new-save panel above the one just turned into a save.
                LayoutPanels(true);

                showSaveMessage = false;
            }
            else
            {
                stateMachine.AskNoDeviceQuestion(NewGameNoDeviceRecovery);
            }
        }

        /// <summary>
        /// On agreement shows the saving message again and re-queues the new-save work; otherwise
        /// clears the message and returns to the menu.
        /// </summary>
        public void NewGameNoDeviceRecovery(Object sender, EventArgs e)
        {
            if (e != null)
            {
                // They are ready for the storage device, let's try to save again
                showSaveMessage = true;
                threadManager.AddThread(NewSaveGameThread, 0, true);
            }
            else
            {
                // They are not ok with that
                showSaveMessage = false;
                stateMachine.CurrentScene = StateMachine.Scenes.Menu;
            }
        }

        /// <summary>
        /// Retries with the file name chosen before the failure, then lays the list out with a
        /// fresh new-save panel and clears the saving message whether or not the retry worked.
        /// </summary>
        public void NewGameSaveErrorRecovery(Object sender, EventArgs e)
        {
            if (e != null)
            {
                // They are ready for the storage device, let's try to save
                if (SaveGame(errorFileName))
                {
                    fileList.Add(SaveGamePanel.FileInfo);
                    SaveFileInfoList(fileList);
                }
            }
            LayoutPanels(true);

            showSaveMessage = false;
        }

        /// <summary>
        /// Builds a SaveFileInfo from the player's current state, attaches it to the pending panel
        /// and its backing panel, then writes the game through the state machine. Returns true only
        /// if a device is set and the state machine reports success; the panel is updated before
        /// the write either way.
        /// </summary>
        private bool SaveGame(string saveFileName)
        {
            SaveFileInfo info = new SaveFileInfo();
            info.FileName = saveFileName;
            info.CurrentExp = stateMachine.Player.CurrentExpTotal;

            if (stateMachine.BattleRunning)
            {
                // During a battle the gold comes from the battle's running total rather than the
                // player's stored gold.
                info.CurrentGold = stateMachine.BattleRunningGold;
            }
            else
            {
                info.CurrentGold = stateMachine.Player.Gold;
            }

            // The preview image is chosen by the last town's name inside the location image
            // folder.
            info.ImageAsset = @"Kingdom Map\Location Images\" + stateMachine.Player.LastTownName;
            info.TimeStamp = DateTime.Now;
            info.TotalTimePlayed = stateMachine.GameClock;
            info.LastBattle = stateMachine.Player.LastBattleName;
            info.LastTown = stateMachine.Player.LastTownName;
            // Keeps the name the panel already had, such as the date-and-time name given to a new
            // save.
            info.Name = SaveGamePanel.FileInfo.Name;

            SaveGamePanel.FileInfo = info;
            ((SaveLoadFilePanel)SaveGamePanel.Tag).FileInfo = info;

            // Clears any "New Saved Game" label so the panel now shows the file's details.
            SaveGamePanel.Text = string.Empty;

            // Rewiring here makes the panel act as an existing save from now on.
            SaveGamePanel.buttonEvent = SelectFileButtonClick;
            SaveGamePanel.keyEvent = SelectFileKeyClick;

            bool success;
            if (stateMachine.StorageDeviceSet)
            {

                StorageContainer container = Helpers.OpenContainer(storageDevice, FileContainer);

                success = stateMachine.SaveGame(container, saveFileName);

                container.Dispose();
            }
            else
            {
                success = false;
            }

            return success;
        }

        private void DisplayKeyboardReturned(IAsyncResult result)
        {
            DisplayGuideState state = (DisplayGuideState)result.AsyncState;

            state.Panel.FileInfo.Name = Guide.EndShowKeyboardInput(result);

            state.CallbackEvent(state.Panel);
        }

        /// <summary>
        /// Collects the FileInfo of every backing panel in list order, skipping the new-save panel
        /// whose FileInfo is null.
        /// </summary>
        private SaveFileList RebuildSaveFileList()
        {
            SaveFileList list = new SaveFileList();

            foreach (SaveLoadFilePanel s in activePanels)
            {
                if (s.FileInfo != null)
                {
                    list.Add(s.FileInfo);
                }
            }

            return list;
        }

        /// <summary>
        /// FileMode.Create replaces any existing index, so the written list becomes the whole
        /// index.
        /// </summary>
        private void SaveFileInfoList(SaveFileList list)
        {
            // Open a storage container
            StorageContainer container = Helpers.OpenContainer(storageDevice, FileContainer);

            // Open the file, creating it if necessary
            Stream stream = container.OpenFile(FileInfoFile, FileMode.Create);

            // Write the data to the file
            XmlSerializer serializer = new XmlSerializer(typeof(SaveFileList), new Type[] { typeof(SaveFileInfo) });
            // SaveFileInfo is passed as an extra type so the serializer can handle the list's
            // items.
            serializer.Serialize(stream, list);

            // Close the file
            stream.Close();

            // Dispose the container, to commit changes
            container.Dispose();
        }

        /// <summary>
        /// Returns whether a file with this name is already in the save container; used to avoid
        /// reusing a save file name.
        /// </summary>
        private bool CheckFileName(string name)
        {
            StorageContainer container = Helpers.OpenContainer(storageDevice, FileContainer);

            // Check to see whether the save exists
            bool fileExists = container.FileExists(name);

            container.Dispose();

            return fileExists;
        }
        /// <summary>
        /// Reads the index file, returning an empty list when the container has no index yet, as on
        /// first run.
        /// </summary>
        private SaveFileList GetFileInfoFile()
        {
            SaveFileList output = new SaveFileList();

            // Open a storage container
            StorageContainer container = Helpers.OpenContainer(storageDevice, FileContainer);

            // Check to see whether the save exists
            if (container.FileExists(FileInfoFile))
            {
                // Open the file
                Stream stream = container.OpenFile(FileInfoFile, FileMode.Open);

                // Read the data from the file
                XmlSerializer serializer = new XmlSerializer(typeof(SaveFileList), new Type[] { typeof(SaveFileInfo) });
                output = (SaveFileList)serializer.Deserialize(stream);

                // Close the file
                stream.Close();
            }

            // Dispose the container, to commit changes
            container.Dispose();

            return output;
        }
        #endregion

        #region Draw
        /// <summary>
        /// Draws the scene.
        /// </summary>
        /// <param name="gameTime">Snapshot of the game's timing state.</param>
        public override void Draw(GameTime gameTime)
        {
            // Get the spritebatch component
            SpriteBatch spriteBatch = Component.GetService<SpriteBatch>();

            // Sets the graphics device to opaque blending
            Component.Game.GraphicsDevice.BlendState = BlendState.Opaque;

            // Begin the spritebatch with these options
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            // Have the background be drawn behind most everything
            base.Draw(gameTime);

            // The title is drawn after the base scene so it sits over the background panel.
            spriteBatch.DrawString(headerFont, title, textPosition, titleColor);

            // Skipped while LayoutPanels is rebuilding the slots.
            if (visiblePanels != null && !updatingPanels)
            {
                foreach (SaveLoadFilePanel panel in visiblePanels)
                {
                    panel.Draw(gameTime);
                }
            }

            // Only one message is drawn; loading takes precedence if both flags are set.
            if (showLoadMessage)
            {
                LoadGameMessage.Draw(gameTime);
            }
            else if (showSaveMessage)
            {
                SaveGameMessage.Draw(gameTime);
            }

            spriteBatch.End();

            // Drawn in its own batch after the first ends, so the box appears on top of the panels
            // and messages.
            if (messageBox != null)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                messageBox.Draw(gameTime);
                spriteBatch.End();
            }
        }

        /// <summary>
        /// Lets other code check for saves before opening this scene: false when no device is
        /// registered or it is disconnected, otherwise whether the index file exists.
        /// </summary>
        public static bool savefilesexist()
        {
            StorageDevice device = Component.GetService<StorageDevice>();

            if (device == null || !device.IsConnected)
            {
                return false;
            }

            // Open a storage container
            StorageContainer container = Helpers.OpenContainer(device, FileContainer);

            bool check = false;

            // Check to see whether the save exists
            check = container.FileExists(FileInfoFile);

            container.Dispose();

            return check;
        }
        #endregion

        #region Update
        /// <summary>
        /// List input, Escape and panel updates only run when no message box, saving or loading
        /// message or system guide is showing. Up and down move the highlight and scroll the window
        /// at its edges; the panels' own updates deliver selection keys and buttons to the
        /// handlers.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (messageBox == null && !showSaveMessage && !showLoadMessage && !Guide.IsVisible)
            {
                if (inputHelper.CheckMultipleButtonStates(upButtons, ButtonState.Pressed) || inputHelper.CheckKeyboardState(Keys.Up, KeyState.Down))
                {
                    visiblePanels[selectedPanelIndex].isSelected = false;
                    // Moving above the top slot keeps the highlight there and scrolls up one
                    // entry, stopping at entry 0.
                    selectedPanelIndex--;
                    if (selectedPanelIndex < 0)
                    {
                        selectedPanelIndex = 0;
                        currentPanelIndex--;
                        if (currentPanelIndex < 0)
                        {
                            currentPanelIndex = 0;
                        }
                        PositionPanels(currentPanelIndex);
                    }
                    visiblePanels[selectedPanelIndex].isSelected = true;
                }
                if (inputHelper.CheckMultipleButtonStates(downButtons, ButtonState.Pressed) || inputHelper.CheckKeyboardState(Keys.Down, KeyState.Down))
                {
                    visiblePanels[selectedPanelIndex].isSelected = false;
                    selectedPanelIndex++;
                    // The highlight cannot go past the last filled slot; with two saves and three
                    // slots, available is 2.
                    int available = Math.Min(visiblePanels.Count(), activePanels.Count);
                    if (selectedPanelIndex >= available)
                    {
                        // With five entries and three slots, pressing down on slot 2 keeps the
                        // highlight there and scrolls currentPanelIndex up by one, capped at 5 - 3
                        // = 2 so the last slot always shows the last entry.
                        selectedPanelIndex = Math.Max(available - 1, 0);
                        if (activePanels.Count - visiblePanels.Count() > 0)
                        {
                            currentPanelIndex++;
                            if (currentPanelIndex > activePanels.Count - visiblePanels.Count())
                            {
                                currentPanelIndex = activePanels.Count - visiblePanels.Count();
                            }
                            PositionPanels(currentPanelIndex);
                        }
                    }
                    visiblePanels[selectedPanelIndex].isSelected = true;
                }
                // Escape leaves the scene through the state machine.
                if (inputHelper.CheckKeyboardState(Keys.Escape, KeyState.Down))
                {
                    stateMachine.Back();
                }

                if (visiblePanels != null && !updatingPanels)
                {
                    for (int i = 0; i < visiblePanels.Count(); i++)
                    {
                        visiblePanels[i].Update(gameTime);
                    }
                }
                base.Update(gameTime);
            }
            // The message box updates even though list input is blocked, so the player can answer
            // it; the flag check delays its first update by one frame.
            if (messageBox != null && allowMessageBoxUpdate)
            {
                messageBox.Update(gameTime);
            }
            // Restored at the end of each frame so the box created this frame starts updating next
            // frame.
            if (!allowMessageBoxUpdate)
            {
                allowMessageBoxUpdate = true;
            }
        }
        #endregion
    }
}
