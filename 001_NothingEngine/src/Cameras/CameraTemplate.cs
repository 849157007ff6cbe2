using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NothingEngine.Interfaces;

namespace NothingEngine.Cameras
{
    /// <summary>
    /// This is a template of the bare-bones implementation of a 
    /// game's camera.  Use this for a guide in how to write your 
    /// own custom camera.
    /// </summary>
    public class CameraTemplate : GameBaseComponent, ICamera
    {
        /// <summary>
        /// This constructer gives the id to the GameBase object's constructer
        /// This is required to have a camera in the engine - if you want to add extra stuff
        /// </summary>
        /// <param name="Id">Unique ID required for GameBase related objects</param>
        public CameraTemplate(String Id)
            : base(Id)
        {

        }

        /// <summary>
        /// The bare-bones implmentation to Initialization overridden from the 
        /// GameBaseComponent - not required, but useful when needing to process startup code
        /// in a component
        /// </summary>
        public override void Initialize()
        {
            // Keep the base call when adding startup code so GameBaseComponent's Initialize is not
            // skipped.
            base.Initialize();
        }

        /// <summary>
        /// The update loop for the camera - can be used for calulating various things, such
        /// as an update to the View and Projection matrix, the position of the camera, etc.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values</param>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        /// <summary>
        /// This is the view matrix of the camera - it represents
        /// where the camera is looking, and the position of the camera
        /// </summary>
        Matrix ICamera.View
        {
            // Explicit interface member, so it is only reachable through an ICamera reference;
            // Identity leaves world positions untransformed, so nothing follows the camera.
            get { return Matrix.Identity; }
        }

        /// <summary>
        /// This is the projection matrix of hte camera - it represents
        /// the placement of our viewing eyes, such that we can now use 
        /// the view to automatically calculate our screen coordinates
        /// </summary>
        Matrix ICamera.Projection
        {
            // Identity adds no perspective, so only points already inside the -1..1 clip range
            // would land on screen.
            get { return Matrix.Identity; }
        }

        /// <summary>
        /// Returns a normalized vector representing which direction
        /// the camera is forwarding
        /// </summary>
        public Vector3 Forward
        {
            // XNA's Vector3.Forward is (0, 0, -1), so this camera looks down negative Z, and it
            // never turns because Update changes nothing.
            get { return Vector3.Forward; }
        }

        /// <summary>
        /// This returns a normalized vector representing which direction
        /// is considered "Up"
        /// </summary>
        public Vector3 Up
        {
            get { return Vector3.Up; }
        }


    }
}
