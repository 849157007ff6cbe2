/*
 * Holds a SaveLoadFilePanel and a DisplayGuideEvent callback in public fields, set together by the
 * constructor and still replaceable afterwards.
 */
using Tower_Defense.User_Interface;

namespace Tower_Defense.Scenes
{
    /// <summary>
    /// Container for passing state to DisplayGuide.
    /// </summary>
    public class DisplayGuideState
    {
        public SaveLoadFilePanel Panel;
        public DisplayGuideEvent CallbackEvent;

        public DisplayGuideState(SaveLoadFilePanel panel, DisplayGuideEvent callbackEvent)
        {
            Panel = panel;
            CallbackEvent = callbackEvent;
        }
    }
}
