namespace Tower_Defense
{
#if WINDOWS || XBOX || LINUX
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            NothingEngine.NothingGame.Run<Game1>();
        }
    }
#endif
}
