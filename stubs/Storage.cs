// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Storage, which MonoGame 3.8 does not have. Only the members the game
// calls. The storage device is a folder on this machine: the XNA_STORAGE_ROOT environment variable names it, else it is
// "SavedGames" under the user's local application data; each container is a sub-folder named after it, and its files are
// real files there.
using System;
using System.IO;
using System.Reflection;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        readonly string root;

        StorageDevice(string root)
        {
            this.root = root;
        }

        /// <summary>
        /// The folder that stands for the device.
        /// </summary>
        public static string RootFolder
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("XNA_STORAGE_ROOT");
                if (string.IsNullOrEmpty(root))
                {
                    Assembly entry = Assembly.GetEntryAssembly();
                    root = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                        Environment.SpecialFolderOption.Create), "SavedGames", entry == null ? "Game" : entry.GetName().Name);
                }
                return root;
            }
        }

        public bool IsConnected
        {
            get { return Directory.Exists(Directory.CreateDirectory(root).FullName); }
        }

        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            return CompletedAsyncResult.Complete(callback, state, new StorageDevice(RootFolder));
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((CompletedAsyncResult)result).Value;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            string folder = System.IO.Path.Combine(root, displayName);
            Directory.CreateDirectory(folder);
            return CompletedAsyncResult.Complete(callback, state, new StorageContainer(folder));
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((CompletedAsyncResult)result).Value;
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        readonly string folder;

        internal StorageContainer(string folder)
        {
            this.folder = folder;
        }

        public bool IsDisposed { get; private set; }

        public Stream OpenFile(string file, FileMode mode)
        {
            return File.Open(System.IO.Path.Combine(folder, file), mode);
        }

        public bool FileExists(string file)
        {
            return File.Exists(System.IO.Path.Combine(folder, file));
        }

        public void DeleteFile(string file)
        {
            File.Delete(System.IO.Path.Combine(folder, file));
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
