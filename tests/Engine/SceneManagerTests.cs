/*
 * Checks which lifecycle methods the scene manager calls when scenes are added, updated, switched
 * and removed. It also checks that removing an object by id from a scene reaches into a child
 * scene. RecordingScene logs each override's name, so tests can compare the exact order of calls.
 * Each test makes its own SceneManager, and the first test expects it to be registered as the
 * SceneManager service.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using NothingEngine.Scenes;
using Xunit;

namespace KnightsOfJadora.Tests.Engine
{
    public class SceneManagerTests
    {
        private class RecordingScene : Scene
        {
            /// <summary>
            /// Override names in the order they were called, for example Initialize, LoadContent,
            /// Update.
            /// </summary>
            public List<string> calls = new List<string>();

            public RecordingScene(string id) : base(id, null, null, null) { }

            public override void Initialize() { calls.Add("Initialize"); }
            public override void LoadContent() { calls.Add("LoadContent"); }
            public override void UnloadContent() { calls.Add("UnloadContent"); }
            public override void Update(GameTime gameTime) { calls.Add("Update"); }
            /// <summary>
            /// Records the call and then runs the base Dispose, which the removal test expects to
            /// set IsDisposed.
            /// </summary>
            public override void Dispose() { calls.Add("Dispose"); base.Dispose(); }
        }

        /// <summary>
        /// A Scene subclass with no overrides, used as the child to show that object removal also
        /// reaches subclasses of Scene.
        /// </summary>
        private class LayerScene : Scene
        {
            public LayerScene(string id) : base(id) { }
        }

        [Fact]
        public void AddedSceneIsLoadedAndOnlyTheCurrentSceneIsUpdated()
        {
            SceneManager manager = new SceneManager("sceneManager");
            RecordingScene logo = new RecordingScene("Logo");
            RecordingScene splash = new RecordingScene("Splash");
            Assert.Same(manager, NothingEngine.Component.GetService<SceneManager>());

            manager.AddScene(logo);
            manager.AddScene(splash);
            manager.SetCurrentScene("Logo");
            manager.Update(new GameTime());

            // Adding initializes and loads each scene, but only the current scene, Logo, is
            // updated.
            Assert.Equal(new[] { "Initialize", "LoadContent", "Update" }, logo.calls);
            Assert.Equal(new[] { "Initialize", "LoadContent" }, splash.calls);
            Assert.True(manager.Contains("Splash"));
        }

        [Fact]
        public void SwitchingKeepsTheLastSceneAndRemovingDisposesTheScene()
        {
            SceneManager manager = new SceneManager("sceneManager");
            RecordingScene menu = new RecordingScene("Menu");
            RecordingScene options = new RecordingScene("Options");
            manager.AddScene(menu);
            manager.AddScene(options);
            manager.SetCurrentScene("Menu");
            // Switching from Menu to Options keeps Menu as LastScene.
            manager.SetCurrentScene("Options");

            Assert.Same(options, manager.CurrentScene);
            Assert.Same(menu, manager.LastScene);

            // Removing the current scene unloads and disposes it. Switching back to Menu then
            // records Options as LastScene, though the manager no longer contains it.
            manager.RemoveScene("Options");
            manager.SetCurrentScene("Menu");

            Assert.False(manager.Contains("Options"));
            Assert.True(options.IsDisposed);
            Assert.Equal(new[] { "Initialize", "LoadContent", "UnloadContent", "Dispose" }, options.calls);
            Assert.Same(options, manager.LastScene);
            Assert.Same(menu, manager.CurrentScene);
        }

        [Fact]
        public void RemovingAnObjectFindsItInsideAChildSceneOfAnyKind()
        {
            Scene battle = new Scene("Battle");
            LayerScene layer = new LayerScene("Layer");
            battle.AddObject(layer);
            layer.AddObject(new NothingEngine.GameBase("sleepTimer"));
            battle.Update(new GameTime());
            Assert.True(layer.ContainsObject("sleepTimer"));

            // The remove is asked of the parent Battle, though the object sits in the Layer child.
            // An Update follows before the check, as one followed the add.
            battle.RemoveObject("sleepTimer");
            battle.Update(new GameTime());

            Assert.False(layer.ContainsObject("sleepTimer"));
        }

        public SceneManagerTests()
        {
            Assert.NotNull(TestGame.Game);
        }
    }
}
