/*
 * Fills an ImageViewerData from compiled content. The stream holds an Int32 count followed by that
 * many ContentFile objects, and each one is read through its own type reader.
 */
using System;
using Microsoft.Xna.Framework.Content;
using NothingEngine.User_Interface.DataTypes;

namespace Tower_Defense_Content_Readers
{
    /// <summary>
    /// Reads in the list of content files shown by an image viewer.
    /// </summary>
    public class ImageViewerDataTypeReader : ContentTypeReader<ImageViewerData>
    {
        #region Type Reader Code

        protected override ImageViewerData Read(ContentReader input, ImageViewerData existingInstance)
        {
            if (existingInstance == null)
            {
                existingInstance = new ImageViewerData();
            }

            int count = input.ReadInt32();

            for (int i = 0; i < count; i++)
            {
                // Files are added to the list rather than replacing it, so a reused instance keeps
                // any files it already held.
                existingInstance.ContentFiles.Add(input.ReadObject<ContentFile>());
            }

            return existingInstance;
        }

        #endregion
    }
}
