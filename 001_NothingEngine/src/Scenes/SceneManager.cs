using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace NothingEngine.Scenes
{
    /// <summary>
    /// Holds the game's scenes and updates and draws the current one.
    /// </summary>
    public class SceneManager : DrawableGameBaseComponent
    {
        #region Fields
        private Dictionary<string, Scene> sceneList = new Dictionary<string, Scene>();
        private Scene currentScene;
        private Scene lastScene;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Registers itself as a game component and as a service.
        /// </summary>
        public SceneManager(string id)
            : base(id)
        {
            Component.Game.Components.Add(this);
            Component.AddService<SceneManager>(this);
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// The scenes by id.
        /// </summary>
        public Dictionary<string, Scene> SceneList
        {
            get { return sceneList; }
        }

        /// <summary>
        /// The scene being updated and drawn.
        /// </summary>
        public Scene CurrentScene
        {
            get { return currentScene; }
        }

        /// <summary>
        /// The scene that was current before the current one.
        /// </summary>
        public Scene LastScene
        {
            get { return lastScene; }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Adds a scene, initialising it and loading its content.
        /// </summary>
        public void AddScene(Scene scene)
        {
            // A duplicate id throws before Initialize runs. Initialize always precedes
            // LoadContent.
            sceneList.Add(scene.objectID, scene);
            scene.Initialize();
            scene.LoadContent();
        }

        /// <summary>
        /// Unloads, disposes and removes the scene with the id.
        /// </summary>
        public void RemoveScene(string id)
        {
            Scene scene;
            if (sceneList.TryGetValue(id, out scene))
            {
                sceneList.Remove(id);
                // Removing the current scene leaves none current, so Update and Draw do nothing
                // until SetCurrentScene. LastScene then holds the disposed scene.
                if (scene == currentScene)
                {
                    lastScene = currentScene;
                    currentScene = null;
                }
                scene.UnloadContent();
                scene.Dispose();
            }
        }

        /// <summary>
        /// Makes the scene with the id the current one.
        /// </summary>
        public void SetCurrentScene(string id)
        {
            // An unknown id throws KeyNotFoundException. Reselecting the current scene leaves
            // LastScene unchanged.
            Scene scene = sceneList[id];
            if (currentScene != null && currentScene != scene)
            {
                lastScene = currentScene;
            }
            currentScene = scene;
        }

        public bool Contains(string id)
        {
            return sceneList.ContainsKey(id);
        }

        public override void Update(GameTime gameTime)
        {
            if (currentScene != null)
            {
                currentScene.Update(gameTime);
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (currentScene != null)
            {
                currentScene.Draw(gameTime);
            }
        }

        public override IGameBase FindObject(string id)
        {
            // Searches the manager's own objects, then only the current scene. Other listed scenes
            // are not searched.
            IGameBase found = base.FindObject(id);
            if (found == null && currentScene != null)
            {
                found = currentScene.FindObject(id);
            }
            return found;
        }
        #endregion Methods
    }
}
