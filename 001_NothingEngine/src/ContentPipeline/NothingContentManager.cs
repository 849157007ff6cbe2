/*
 * Extends the XNA content manager so every Load call runs inside a lock on one static object,
 * which serializes asset loading across threads and across all instances of this class.
 */
using Microsoft.Xna.Framework.Content;
using System;
using Microsoft.Xna.Framework.Graphics;

namespace NothingEngine.ContentPipeline
{
    public class NothingContentManager : ContentManager
    {
        /// <summary>
        /// Public and static, so other code can also lock on it to keep out loads while it works.
        /// </summary>
        public static object lockingObject = new object();

        public NothingContentManager(IServiceProvider serviceProvider)
            : base(serviceProvider)
        {

        }
        public NothingContentManager(IServiceProvider serviceProvider, string rootDirectory)
            : base(serviceProvider, rootDirectory)
        {

        }

        public override T Load<T>(string assetName)
        {
            T value;

            lock (lockingObject)
            {
                value = base.Load<T>(assetName);
            }

            return value;
        }
    }
}
