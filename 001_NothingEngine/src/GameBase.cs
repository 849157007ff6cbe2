/*
 * Base game object holding an id, a position and a velocity, with virtual hooks for subclasses to
 * override. Draw and Update do nothing here, FindObject matches by id, and the static Game and
 * GetService members forward to Component so any object can reach the running game. Disposal only
 * records a flag that callers read through IsDisposed.
 */
using System;
using Microsoft.Xna.Framework;

namespace NothingEngine
{
    public class GameBase : IGameBase, IDisposable
    {
        #region Fields

        protected string id;
        protected Vector3 position, velocity;
        protected bool isDisposable;
        protected bool isDisposed;
        protected bool isDisposing;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Omitted position and velocity default to the zero vector.
        /// </summary>
        public GameBase(string id, Vector3 position = default(Vector3), Vector3 velocity = default(Vector3))
        {
            this.id = id;
            this.position = position;
            this.velocity = velocity;
        }

        #endregion Constructors

        #region Services
        /// <summary>
        /// The running game.
        /// </summary>
        public static NothingGame Game
        {
            get { return Component.Game; }
        }

        /// <summary>
        /// Gets a service of the running game.
        /// </summary>
        public static T GetService<T>()
        {
            return Component.GetService<T>();
        }
        #endregion Services

        #region Methods
        public override string ToString()
        {
            // Goes through the objectID property rather than the field, so a subclass that
            // overrides objectID also changes this text.
            return "{" + objectID + " " + this.position.ToString() + " " + this.velocity.ToString() + "}";
        }

        #region Properties
        public virtual string objectID
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        public virtual Vector3 Position
        {
            get
            {
                return position;
            }
            set
            {
                position = value;
            }
        }

        public virtual Vector3 Velocity
        {
            get
            {
                return velocity;
            }
            set
            {
                velocity = value;
            }
        }
        #endregion Properties

        public virtual void Draw(Microsoft.Xna.Framework.GameTime gameTime)
        {

        }

        public virtual void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {

        }

        public virtual IGameBase FindObject(string id)
        {
            // Returns this object on an exact, case-sensitive id match and null otherwise; being
            // virtual, it lets container subclasses search their children too.
            return this.objectID == id ? this : null;
        }

        public GameBase Clone()
        {
            // Shallow copy: the Vector3 fields are copied by value, but any reference-type fields
            // a subclass adds stay shared with the original.
            return (GameBase)this.MemberwiseClone();
        }
        #endregion Methods

        #region Disposable
        public virtual void Dispose()
        {
            // Only marks the object as disposed; nothing is released here.
            this.isDisposed = true;
        }

        public virtual bool IsDisposed
        {
            get { return this.isDisposed; }
        }

        public virtual bool IsDisposable
        {
            get { return this.isDisposable; }
            set { this.isDisposable = value; }
        }
        #endregion Disposable
    }
}
