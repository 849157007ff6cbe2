using System;
using System.Collections.Generic;
using NothingEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Linq;
using NothingEngine.Objects;
using NothingEngine.Lightning;

namespace NothingEngine.Scenes
{
    /// <summary>
    /// Holds child objects. AddObject, RemoveObject and Clear only queue changes, which Update
    /// applies before updating the children.
    /// </summary>
    public class Scene : GameBase
    {
        protected List<IGameBase> ChildObjects;
        protected List<IGameBase> ChildrenToAdd;
        protected List<IGameBase> ChildrenToRemove;
        protected Scene parentScene;

        /// <summary>
        /// Constructs a new scene with zero position and velocity, no parent scene and no child objects.
        /// </summary>
        /// <param name="id">String ID that is appropreate for this instance of Scene.</param>
        public Scene(string id)
            : this(id, null, null, null, null)
        {
        }

        /// <summary>
        /// Constructs a new scene with a vector3 object for velocity and position,
        /// an optional parent scene and an optional set of child objects.
        /// </summary>
        /// <param name="id">String ID that is appropreate for this instance of Scene.</param>
        /// <param name="position">A 3 dimentional vector of type single that describes position.  Default value is the Vector3 zero object.</param>
        /// <param name="velocity">A 3 dimentional vector of type single that describes velocity.  Default value is the Vector3 zero object.</param>
        /// <param name="parentScene">The parent scene.  When NULL the scene is its own parent.</param>
        /// <param name="childObjects">Array of IGameBase objects that start in this scene. Default value is NULL.</param>
        public Scene(string id, Vector3? position, Vector3? velocity, Scene parentScene, IGameBase[] childObjects = null)
            : base(id, new Vector3(0, 0, 0), new Vector3(0, 0, 0))
        {
            // Nullable, so omitted values keep the zero vectors passed to base.
            if (velocity.HasValue)
                this.velocity = velocity.Value;
            if (position.HasValue)
                this.position = position.Value;

            ChildObjects = new List<IGameBase>();
            if (childObjects != null)
            {
                foreach (IGameBase Child in childObjects)
                {
                    ChildObjects.Add(Child);
                }
            }
            ChildrenToAdd = new List<IGameBase>();
            ChildrenToRemove = new List<IGameBase>();

            if (parentScene != null)
            {
                this.parentScene = parentScene;
            }
            else
            {
                // With no parent a scene is its own parent, so ParentScene is never null.
                this.parentScene = this;
            }

        }

        public void Clear()
        {
            // Pending additions are queued too. Update adds before it removes, so they end up
            // removed as well.
            ChildrenToRemove.AddRange(ChildObjects);
            ChildrenToRemove.AddRange(ChildrenToAdd);
        }

        /// <summary>
        /// Checks direct children only. FindObject searches nested scenes.
        /// </summary>
        public bool ContainsObject(string id)
        {
            for (int i = 0; i < ChildObjects.Count; i++)
            {
                if (ChildObjects[i].objectID == id)
                {
                    return true;
                }
            }
            return false;
        }

        public bool ContainsObject(string[] ids)
        {
            for (int i = 0; i < ChildObjects.Count; i++)
            {
                for (int j = 0; j < ids.Count(); j++)
                {
                    if (ChildObjects[i].objectID == ids[j])
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the new object to the List.
        /// </summary>
        /// <param name="sceneObject">New object to be stored.</param>
        public void AddObject(IGameBase sceneObject)
        {
            // Only live children are checked, not pending ones. Adding the same object twice
            // before an Update adds it twice.
            if (!ChildObjects.Contains(sceneObject))
            {
                ChildrenToAdd.Add(sceneObject);
            }
        }

        /// <summary>
        /// Removes the first object in the List that has the same id as the given id.
        /// </summary>
        /// <param name="id">Id of the object to be removed from list.</param>
        public void RemoveObject(string id)
        {
            // Stops at the first direct child with the id. Child scenes passed before it are also
            // searched, and each queues its own match, so several objects may be queued.
            foreach (IGameBase gameBase in this.ChildObjects)
            {
                if (gameBase.objectID == id)
                {
                    this.ChildrenToRemove.Add(gameBase);
                    return;
                }
                if (gameBase is Scene)
                {
                    ((Scene)gameBase).RemoveObject(id);
                }
            }
        }

        /// <summary>
        /// Gets the parent scene.
        /// </summary>
        public Scene ParentScene
        {
            get
            {
                return parentScene;
            }
        }

        /// <summary>
        /// Used for initialization logic that doesnt require use of content loader.
        /// </summary>
        public virtual void Initialize()
        {
        }

        /// <summary>
        /// Used for content load logic for things such as logo or splash screens.
        /// </summary>
        public virtual void LoadContent()
        {
        }

        /// <summary>
        /// Used for content unload logic for things such as logo or splash screens.
        /// </summary>
        public virtual void UnloadContent()
        {
        }

        /// <summary>
        /// Depth-first search, this scene first. The first match wins.
        /// </summary>
        public override IGameBase FindObject(string id)
        {
            if (objectID == id)
            {
                return this;
            }
            IGameBase returnObject;
            foreach (IGameBase gb in ChildObjects)
            {
                returnObject = gb.FindObject(id);
                if (returnObject != null)
                {
                   return returnObject;
                }
            }
            return null;
        }

        /// <summary>
        /// Draws all child objects.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            foreach (IGameBase gameBase in ChildObjects)
            {
                gameBase.Draw(gameTime);
            }
        }

        /// <summary>
        /// The update method.  Moves the scene, applies pending additions and removals and updates all child objects.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            position += velocity;

            // Applied last to first, so objects queued in one frame enter ChildObjects in reverse
            // order of their AddObject calls.
            for (int i = (ChildrenToAdd.Count - 1); i >= 0; i--)
            {
                ChildObjects.Add(ChildrenToAdd[i]);
                ChildrenToAdd.RemoveAt(i);
            }

            // List.Remove drops one occurrence per queued entry.
            for (int i = (ChildrenToRemove.Count - 1); i >= 0; i--)
            {
                ChildObjects.Remove(ChildrenToRemove[i]);
                ChildrenToRemove.RemoveAt(i);
            }

            // Update all child objects.
            for (int i = 0; i < ChildObjects.Count; i++)
            {
                ChildObjects[i].Update(gameTime);
            }
        }

        /// <summary>
        /// Always reports true. The setter still passes its value on to base.
        /// </summary>
        public override bool IsDisposable { get => true; set => base.IsDisposable = value; }

        /// <summary>
        /// Our Dispose method.  Disposes all child objects whose IsDisposable flag is set to true
        /// and clears the child list.
        /// </summary>
        public override void Dispose()
        {
            for (int i = (ChildObjects.Count - 1); i >= 0; i--)
            {

                // Each child must be a GameBase or the cast throws. Children that are not
                // disposable are skipped but still dropped by Clear.
                if (((GameBase)ChildObjects[i]).IsDisposable)
                {
                    ((GameBase)ChildObjects[i]).Dispose();
                    ChildObjects[i] = null;
                }
            }

            // Pending additions and removals are left queued.
            ChildObjects.Clear();
            base.Dispose();
        }
    }
}
