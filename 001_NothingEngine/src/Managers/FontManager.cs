/*
 * Loads SpriteFonts, stores them by name and hands them out. The constructor scans the content
 * root's Fonts folder for compiled .xnb files and loads each one through AddFont. It then adds
 * itself to the game's components and registers itself as a service, so other code can fetch it
 * with GetService. Every AddFont overload gives a font the '*' default character when it has none.
 * A key that is already used makes Dictionary.Add throw, and the indexer throws for an unknown
 * key.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace NothingEngine.Managers
{
    public class FontManager : GameBaseComponent
    {

         /// <summary>
         /// Stores the fonts in the game.
         /// </summary>
        private Dictionary<string, SpriteFont> fonts;
        public FontManager()
            : base("FontManager")
        {
            this.fonts = new Dictionary<string, SpriteFont>();

            //load every font found in the content fonts folder
            System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(System.IO.Path.Combine(AppContext.BaseDirectory, Component.Game.Content.RootDirectory, "Fonts"));
            if (dir.Exists)
            {
                System.IO.FileInfo[] fontFiles = dir.GetFiles("*.xnb");

                //a slightly crufty way to get the relative sprite font root:
                for (int i = 0; i < fontFiles.Length; i++)
                {
                    // The path is cut from its first "Fonts" onward and the extension is dropped,
                    // so ".../Content/Fonts/Arial.xnb" becomes the asset name "Fonts/Arial" (with
                    // the platform's separator).
                    AddFont(fontFiles[i].FullName.Substring(fontFiles[i].FullName.IndexOf("Fonts")).Split('.')[0]);
                }
            }

            Component.Game.Components.Add(this);
            Component.AddService<FontManager>(this);
        }

        public void AddFont(string fontAsset)
        {
            // The key is the part after the last slash or backslash, so "Fonts/Arial" is stored as
            // "Arial". Lookups such as this["Arial"] rely on this.
            string key = fontAsset.Substring(fontAsset.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
            fonts.Add(key, Game.Content.Load<SpriteFont>(fontAsset));
            //Default Character must be set or the font is not truly loaded.
            if (fonts[key].DefaultCharacter == null)
            {
                fonts[key].DefaultCharacter = '*';
            }
        }
        /// <summary>
        /// Loads the asset under a key the caller chooses, not one taken from the path.
        /// </summary>
        public void AddFont(string key, string fontAsset)
        {
            this.fonts.Add(key, Game.Content.Load<SpriteFont>(fontAsset));
            if (this.fonts[key].DefaultCharacter == null)
            {
                this.fonts[key].DefaultCharacter = '*';
            }
        }
        public void AddFont(string key, SpriteFont font)
        {
            this.fonts.Add(key, font);
            if (this.fonts[key].DefaultCharacter == null)
            {
                this.fonts[key].DefaultCharacter = '*';
            }
        }

        public SpriteFont this[string key]
        {
            get { return this.fonts[key]; }
        }
    }
}
