/*
 * Internal contract binding a named input event to either a key handler or a Vector3-valued
 * handler.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace NothingEngine.Interfaces
{
    interface IUserInput
    {
        void registerevent(string eventname, keyeventdelegate keyeventhandler);
        void registerevent(string eventname, vectorinputeventdelegate vectoreventhandler);
    }
}
