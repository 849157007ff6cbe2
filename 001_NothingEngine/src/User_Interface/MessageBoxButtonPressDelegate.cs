/*
 * Declares the callback type for a message box button press, passing the sender and the pressed
 * button as an int.
 */
#region using statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

#endregion

namespace NothingEngine.User_Interface
{
    public delegate void messageboxbuttonpressdelegate(object sender, int button);
}
