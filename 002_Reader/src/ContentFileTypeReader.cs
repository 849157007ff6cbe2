/*
 * Fills a ContentFile's Location from a single string in the stream. The instance passed in is
 * reused, and a new ContentFile is created only when that instance is null.
 */
using Microsoft.Xna.Framework.Content;

using NothingEngine.User_Interface.DataTypes;


namespace Tower_Defense_Content_Readers
{
    public class ContentFileTypeReader : ContentTypeReader<ContentFile>
    {
        

        protected override ContentFile Read(ContentReader input, ContentFile existingInstance)
        {
            if (existingInstance == null)
                existingInstance = new ContentFile();

            existingInstance.Location = input.ReadString();
            

            return existingInstance;
        }
    }
}
