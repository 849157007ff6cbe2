/*
 * Shows a full-screen game over image as the scene's only child and draws it inside its own sprite
 * batch. Initialize registers the scene with the SceneManager and builds the panel from the
 * viewport size. It then adds the panel to ChildObjects, so the base Draw and Update reach it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Tower_Defense.State_Machine;
using NothingEngine.Scenes;
using NothingEngine;
using NothingEngine.Interfaces;
using NothingEngine.Managers;
using NothingEngine.Objects;

namespace Tower_Defense.Scenes
{
    /// <summary>
    /// The game over screen
    /// </summary>
    public class GameOverScene : NothingEngine.Scenes.Scene
    {
        SceneManager sceneManager;
        InputHelper inputHelper;

        const string GameOverPanel = "Game Over Panel";
        Sprite2D gameOverPanel;

        public GameOverScene(string id)
            : base(id)
        {
        }

        public GameOverScene(string id, Vector3? position, Vector3? velocity, Scene parentScene)
            : base(id, position, velocity, parentScene)
        {

        }

        public override void Initialize()
        {
            sceneManager = GetService<SceneManager>();
            sceneManager.AddScene(this);

            inputHelper = GetService<InputHelper>();

            // Takes a 720-high source region whose width follows the viewport's aspect ratio,
            // measured back from the right edge of a 1280-wide source. A 4:3 viewport gives a
            // width of about 960, so the rectangle starts near x 320; a 16:9 viewport gives about
            // the full 1280.
            int width = (int)(720 * Game.GraphicsDevice.Viewport.AspectRatio);
            Vector3 position = new Vector3(Game.GraphicsDevice.Viewport.Width / 2, Game.GraphicsDevice.Viewport.Height / 2, 0);
            gameOverPanel = new Sprite2D("gameOverPanel", position, new Point(Game.GraphicsDevice.Viewport.Width, Game.GraphicsDevice.Viewport.Height),
                new Rectangle(1280 - width, 0, width, 720), 0, SpriteEffects.None, GameOverPanel, ReferencePoint.Center, Color.White);

            ChildObjects.Add(gameOverPanel);
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = GetService<SpriteBatch>();

            spriteBatch.Begin();

            // Everything the base Draw draws goes through this one Begin/End pair.
            base.Draw(gameTime);

            spriteBatch.End();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }
    }
}
