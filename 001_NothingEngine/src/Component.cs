using Microsoft.Xna.Framework;

namespace NothingEngine
{
    /// <summary>
    /// The engine's service locator: holds the running game and its services.
    /// </summary>
    public static class Component
    {
        #region Fields
        /// <summary>
        /// This is null until SetGame is called, and GetService and AddService dereference it, so
        /// SetGame must come first.
        /// </summary>
        private static NothingGame game;
        #endregion Fields

        #region Properties
        /// <summary>
        /// The running game.
        /// </summary>
        public static NothingGame Game
        {
            get { return game; }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Sets the running game whose services the engine uses.
        /// </summary>
        public static void SetGame(NothingGame theGame)
        {
            game = theGame;
        }

        /// <summary>
        /// Gets the service of type T, or its default when none is registered.
        /// </summary>
        public static T GetService<T>()
        {
            object service = game.Services.GetService(typeof(T));
            // When nothing is registered, a reference type gives null and a value type gives its
            // zero value.
            return service == null ? default(T) : (T)service;
        }

        /// <summary>
        /// Registers a service under its type T, replacing one already registered.
        /// </summary>
        public static void AddService<T>(T service)
        {
            // The service container refuses a second registration of one type, so any old one is
            // dropped first. Removing a type that is not there does nothing.
            game.Services.RemoveService(typeof(T));
            game.Services.AddService(typeof(T), service);
        }
        #endregion Methods
    }
}
