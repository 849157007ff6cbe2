/*
 * Points the storage root at a new temporary folder through the XNA_STORAGE_ROOT environment
 * variable and opens a container with Helpers.OpenContainer. It checks that writing, finding and
 * deleting a file act on a real file under that folder.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Storage;
using NothingEngine;
using Xunit;

namespace KnightsOfJadora.Tests.Engine
{
    public class StorageTests
    {
        [Fact]
        public void ContainerFilesAreRealFilesInTheDeviceFolder()
        {
            // A new GUID for each run makes the folder unique, so files left from an earlier run
            // cannot make the checks pass.
            string root = Path.Combine(Path.GetTempPath(), "storage-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XNA_STORAGE_ROOT", root);
            try
            {
                StorageDevice device = StorageDevice.EndShowSelector(StorageDevice.BeginShowSelector(null, null));
                Assert.True(device.IsConnected);

                using (StorageContainer container = Helpers.OpenContainer(device, "Knights Of Jadora"))
                {
                    using (StreamWriter writer = new StreamWriter(container.OpenFile("Options.xml", FileMode.Create)))
                    {
                        writer.Write("<Options />");
                    }
                    Assert.True(container.FileExists("Options.xml"));
                    // The container name becomes a subfolder of the root, and the file is written
                    // there.
                    Assert.Equal("<Options />", File.ReadAllText(Path.Combine(root, "Knights Of Jadora", "Options.xml")));

                    container.DeleteFile("Options.xml");
                    Assert.False(container.FileExists("Options.xml"));
                }
            }
            finally
            {
                // The variable is cleared and the folder deleted even when an assertion fails, so
                // no later code uses this root.
                Environment.SetEnvironmentVariable("XNA_STORAGE_ROOT", null);
                Directory.Delete(root, true);
            }
        }
    }
}
