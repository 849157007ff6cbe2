/*
 * Holds a list of content file locations for an image viewer. ContentFiles exposes one collection
 * that is created with the object and has no setter, so callers change its entries in place;
 * ContentFile.ToString returns the location, so converting an entry to a string shows its path.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace NothingEngine.User_Interface.DataTypes
{
    public class ImageViewerData
    {
        #region Variables
        private ContentFileCollection contentFiles = new ContentFileCollection();
        #endregion

        #region Properties
        public ContentFileCollection ContentFiles
        {
            get { return contentFiles; }
        }
        #endregion
    }

    public class ContentFileCollection : List<ContentFile>
    {

    }

    public class ContentFile
    {
        #region Variables
        private string location = "";
        #endregion

        #region Properties
        public string Location
        {
            get { return location; }
            set { location = value; }
        }
        #endregion

        #region Overriden
        public override string ToString()
        {
            return location;
        }
        #endregion
    }
}
