namespace Tower_Defense.Scenes
{
    /// <summary>
    /// The main menu's buttons, by their index in the menu.
    /// </summary>
    public enum MenuButtons
    {
        NewGameButton,
        ContinueGameButton,
        OptionsButton,
        UnlockFullGameButton,
        /// <summary>
        /// Exit is index 4 only while the unlock button exists; otherwise it is 3.
        /// </summary>
        ExitGameButton
    }
}
