/*
 * An XNA GameComponent form of the game object, bound to Component.Game at construction and
 * exposing the same id, position and velocity as GameBase. Initialize and Update just call the
 * GameComponent base, FindObject matches by id, and disposing through GameComponent sets the
 * IsDisposed flag before the base disposal runs.
 */
using System;
using Microsoft.Xna.Framework;

namespace NothingEngine
{
    public class GameBaseComponent : GameComponent, IGameBase
    {
        #region Fields
        protected String Id;
        protected Vector3 position,velocity;
        protected bool isDisposed;
        protected bool isDisposable;
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Component.Game must already be set, because it is handed to the GameComponent base
        /// constructor; position and velocity start at zero.
        /// </summary>
        public GameBaseComponent(String Id)
            : base(Component.Game)
        {
            this.Id = Id;
            this.position = new Vector3(0.0f,0.0f,0.0f);
            this.velocity = new Vector3(0.0f,0.0f,0.0f);
            
        }

        #endregion Constructors

        #region Methods

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        #region Properties

        public String objectID
        {
            get
            {
                return Id;
            }
            set
            {
                Id = value;
            }
        }
        public Vector3 Position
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
        public Vector3 Velocity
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

        public void Draw(GameTime gameTime)
        {

        }

        public virtual IGameBase FindObject(string id)
        {
            // An exact, case-sensitive id match returns this component; anything else returns
            // null.
            return this.objectID == id ? this : null;
        }

        #region Disposable

        public bool IsDisposed
        {
            get { return this.isDisposed; }
        }

        public bool IsDisposable
        {
            get { return this.isDisposable; }
            set { this.isDisposable = value; }
        }

        protected override void Dispose(bool disposing)
        {
            // The flag is set before the base call, so it already reads true while GameComponent
            // finishes its own disposal.
            isDisposed = true;
            base.Dispose(disposing);
        }

        #endregion Disposable

        #endregion Methods
    }
}
