/*
 * Holds two input maps, one from keyboard keys to strings and one from gamepad buttons to strings,
 * each inside a GameBase built from the given id and two zero vectors, with save and load methods
 * that take a storage device.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;

namespace NothingEngine
{
    class KeyBoardBindings : GameBase
    {
        /// <summary>
        /// A key maps to at most one string: setting through the indexer replaces an earlier
        /// binding, while Add throws if the key is already present.
        /// </summary>
        public Dictionary<Keys, String> Bindings;

        public KeyBoardBindings(string id)
            : base(id, new Vector3(0, 0, 0), new Vector3(0, 0, 0))
        {
            Bindings = new Dictionary<Keys, string>();
        }

        public void save(StorageDevice device)
        {
        }

        public void load(StorageDevice device)
        {
        }
    }

    class GamepadBindings : GameBase
    {
        public Dictionary<Buttons, String> Bindings;

        public GamepadBindings(string id)
            : base(id, new Vector3(0, 0, 0), new Vector3(0, 0, 0))
        {
            Bindings = new Dictionary<Buttons, string>();
        }

        public void save(StorageDevice device)
        {
        }

        public void load(StorageDevice device)
        {
        }
    }
}
