// Stand-in for XNA 4.0's Microsoft.Xna.Framework.GamerServices (sign-in, the Xbox Guide, Marketplace), which MonoGame 3.8
// does not have. Only the members the game calls. One local gamer signs in when Guide.ShowSignIn is called; a Guide
// message box has no window of its own: it writes its title and text to the console and completes with the caller's
// focus button. Trial mode stays in force: Guide.IsTrialMode is true and ShowMarketplace buys nothing.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon { None, Error, Warning, Alert }

    public class GamerPrivileges
    {
        /// <summary>
        /// Whether the gamer may buy content: the local stand-in gamer may open the Marketplace, which sells nothing here.
        /// </summary>
        public bool AllowPurchaseContent { get { return true; } }
    }

    public class SignedInGamer
    {
        static readonly Dictionary<PlayerIndex, SignedInGamer> signedIn = new Dictionary<PlayerIndex, SignedInGamer>();

        public static event EventHandler<SignedInEventArgs> SignedIn;
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        SignedInGamer(PlayerIndex playerIndex)
        {
            PlayerIndex = playerIndex;
            Privileges = new GamerPrivileges();
        }

        public PlayerIndex PlayerIndex { get; private set; }
        public GamerPrivileges Privileges { get; private set; }

        internal static void SignIn(PlayerIndex playerIndex)
        {
            if (signedIn.ContainsKey(playerIndex))
            {
                return;
            }
            SignedInGamer gamer = new SignedInGamer(playerIndex);
            signedIn.Add(playerIndex, gamer);
            if (SignedIn != null)
            {
                SignedIn(null, new SignedInEventArgs(gamer));
            }
        }

        internal static void SignOutAll()
        {
            List<SignedInGamer> gamers = new List<SignedInGamer>(signedIn.Values);
            signedIn.Clear();
            foreach (SignedInGamer gamer in gamers)
            {
                if (SignedOut != null)
                {
                    SignedOut(null, new SignedOutEventArgs(gamer));
                }
            }
        }
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInEventArgs(SignedInGamer gamer) { Gamer = gamer; }
        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer) { Gamer = gamer; }
        public SignedInGamer Gamer { get; private set; }
    }

    /// <summary>
    /// A plain game component: there is no gamer service to pump here.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }

    public static class Guide
    {
        static bool isTrialMode = true;

        /// <summary>
        /// False: no Guide window is ever left open.
        /// </summary>
        public static bool IsVisible { get; private set; }

        /// <summary>
        /// True: nothing is bought here. Only a test's own call of SetTrialModeForTest sets it off.
        /// </summary>
        public static bool IsTrialMode { get { return isTrialMode; } }

        /// <summary>
        /// For tests only: sets trial mode, as a purchase would on the console.
        /// </summary>
        public static void SetTrialModeForTest(bool trialMode)
        {
            isTrialMode = trialMode;
        }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            SignedInGamer.SignIn(PlayerIndex.One);
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Marketplace: no purchase can be made here.");
        }

        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton,
            MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            return BeginShowMessageBox(PlayerIndex.One, title, text, buttons, focusButton, icon, callback, state);
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine(title + ": " + text + " [" + string.Join(" | ", buttons) + "] -> " + focusButton);
            return CompletedAsyncResult.Complete(callback, state, (int?)focusButton);
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return (int?)((CompletedAsyncResult)result).Value;
        }

        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            return ((CompletedAsyncResult)result).Value as string;
        }
    }
}
