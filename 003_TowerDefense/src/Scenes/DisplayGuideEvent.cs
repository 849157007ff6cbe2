/*
 * Declares a void callback type that takes a SaveLoadFilePanel argument.
 */
using Tower_Defense.User_Interface;

namespace Tower_Defense.Scenes
{
    public delegate void DisplayGuideEvent(SaveLoadFilePanel panel);
}
