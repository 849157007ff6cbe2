namespace NothingEngine.User_Interface
{
    /// <summary>
    /// The buttons of a two-button message box, by index.
    /// </summary>
    public enum MessageBoxButtons
    {
        /// <summary>
        /// Yes is 0 and No is 1, the indices pressedevent reports for them.
        /// </summary>
        Yes,
        No
    }
}
