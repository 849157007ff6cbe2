/*
 * Keeps music and effects volume levels and writes them as XML into a storage container. Save runs
 * only once the StateMachine has a storage device set. Any failure while writing is shown to the
 * player in a guide message box.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Storage;

namespace Tower_Defense.State_Machine
{
    public class OptionsData
    {
        private const string filename = "Options.xml";
        

        private float musicLevel;
        private float effectsLevel;

        public OptionsData()
        {
            // Both volumes start at 0.5; the properties do not clamp them.
            MusicLevel = 0.5f;
            EffectsLevel = 0.5f;
        }

        public void Save(StorageContainer container, string location)
        {

            if (NothingEngine.Component.GetService<StateMachine>().StorageDeviceSet)
            {
                try
                {
                    // FileMode.Create replaces any file already at location, and the finally block
                    // closes the stream even when serialization throws.
                    Stream stream = container.OpenFile(
                        location, FileMode.Create);
                    try
                    {
                        System.Xml.Serialization.XmlSerializer serializer =
                            new System.Xml.Serialization.XmlSerializer(typeof(OptionsData), new Type[] { typeof(float) });
                        serializer.Serialize(stream, this);
                    }
                    finally
                    {
                        stream.Close();
                    }
                }
                catch (System.Exception)
                {
                    DisplayErrorMessage("Save Error", "There was an error saving your options.  Your options file may be corrupt!");
                }
            }
        }

        private void DisplayErrorMessage(string title, string message)
        {
            //waits till the guide is no longer visible
            while (Microsoft.Xna.Framework.GamerServices.Guide.IsVisible) ;

            if (!Microsoft.Xna.Framework.GamerServices.Guide.IsVisible)
            {
                // Asynchronous box with a single OK button; EndErrorMessage completes the call
                // when the player dismisses it.
                Microsoft.Xna.Framework.GamerServices.Guide.BeginShowMessageBox(title, message, new string[] { "OK" }, 0,
                    Microsoft.Xna.Framework.GamerServices.MessageBoxIcon.Error, EndErrorMessage, null);
            }
        }

        private void EndErrorMessage(System.IAsyncResult result)
        {
            Microsoft.Xna.Framework.GamerServices.Guide.EndShowMessageBox(result);
        }

        #region Properties

        public float MusicLevel
        {
            get { return musicLevel; }
            set { musicLevel = value; }
        }

        public float EffectsLevel
        {
            get { return effectsLevel; }
            set { effectsLevel = value; }
        }

        #endregion
    }
}
