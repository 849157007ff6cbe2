/*
 * Camera for the tower scene that only reports a fixed position and direction. View, Projection
 * and Update all throw NotSupportedException, so callers may use only Position, Forward and Up.
 * Position starts at the origin and changes only through writes to the public field.
 */
using System;

using Microsoft.Xna.Framework;

using NothingEngine.Interfaces;

namespace Tower_Defense
{
    public class TowerCamera : ICamera
    {
        public Matrix View
        {
            get { throw new NotSupportedException(); }
        }

        public Matrix Projection
        {
            get { throw new NotSupportedException(); }
        }

        public Vector3 position;
        public Vector3 Position
        {
            get { return this.position; }
        }
        public Vector3 Forward { get { return Vector3.Forward; } }
        public Vector3 Up { get { return Vector3.Up; } }

        public TowerCamera()
        {
            this.position = new Vector3();
        }

        public void Update(GameTime gameTime)
        {
            throw new NotSupportedException();
        }
    }
}
