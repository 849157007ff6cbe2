using Microsoft.Xna.Framework;

namespace NothingEngine
{
    /// <summary>
    /// Base for drawable engine objects. It carries an id used for lookup, plus a position and
    /// velocity.
    /// </summary>
    public class DrawableGameBaseComponent : DrawableGameComponent, IGameBase
    {
        protected string Id;
        /// <summary>
        /// 3d Scene position
        /// </summary>
        protected Vector3 position;
        /// <summary>
        /// 3d Scene velocity - used for movement / or physics
        /// </summary>
        protected Vector3 velocity;
        protected bool isDisposed;
        protected bool isDisposable;

        /// <summary>
        /// Every instance attaches to Component.Game, so that must be set before any component is
        /// constructed.
        /// </summary>
        public DrawableGameBaseComponent(string Id) : base(Component.Game)
        {
            //each game base component has it's unique identifier, so that it can be found in any component
            this.Id = Id;
            
            //all game base components can be located and moved in 3d space
            this.position = new Vector3(0, 0, 0);
            this.velocity = new Vector3(0, 0, 0);
        }

        #region Overrideables for Interface IIEngineComponent
            public override void Initialize() { base.Initialize(); }
            public override void Update(GameTime gameTime) { base.Update(gameTime); }
            /// <summary>
            /// Draw does nothing by default and does not call base, so subclasses supply all
            /// drawing.
            /// </summary>
            public override void Draw(GameTime gameTime) { return; }

        #endregion
        
        #region Implementation of IGameBase

        public string objectID
        {
            get { return Id; }
            set { this.Id = value; }
        }

        public Vector3 Position
        {   
            set { this.position = value; }
            get { return this.position; }
            
        }

        /// <summary>
        /// Velocity parameter - used to move the object in space - physics step
        /// </summary>
        public Vector3 Velocity
        {
            set { this.velocity = value; }
            get { return this.velocity; }
        }

        /// <summary>
        /// Virtual find object, returns this object when its id matches
        /// </summary>
        /// <param name="id">the object to find</param>
        /// <returns>the unique object</returns>
        public virtual IGameBase FindObject(string id)
        {
            // Matching is exact, case-sensitive string equality. Null is returned when the id
            // differs.
            if (this.objectID == id)
            {
                return this;
            }
            return null;
        }

        public bool IsDisposed
        {
            get { return this.isDisposed; }
        }
        public bool IsDisposable
        {
            get { return isDisposable; }
            set { this.isDisposable = value; }
        }
        protected override void Dispose(bool disposing)
        {
            // The flag is set before calling base, so IsDisposed reads true even if base disposal
            // throws.
            isDisposed = true;
            base.Dispose(disposing);
        }
        #endregion
    }
}
