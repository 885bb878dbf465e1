// Stand-in for XNA's GamerServices (the console's billing and sign-in services), which MonoGame
// lacks. Nothing can be bought, so the game is never purchased; sign-in is local; message boxes go
// to the console.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        Alert
    }

    public static class Guide
    {
        /// <summary>
        /// Only a test may set this; the game itself can never buy.
        /// </summary>
        internal static bool Purchased;

        public static bool SimulateTrialMode { get; set; }

        /// <summary>
        /// The billing stand-in answers "not purchased", whatever SimulateTrialMode says.
        /// </summary>
        public static bool IsTrialMode
        {
            get { return !Purchased; }
        }

        public static bool IsVisible
        {
            get { return false; }
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            if (Gamer.SignedInGamers.Count == 0)
                Gamer.SignedInGamers.Add(new SignedInGamer());
        }

        /// <summary>
        /// There is no overlay: the box is written to the console and answered at once with the
        /// focus button.
        /// </summary>
        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine(title + ": " + text);
            Task<int?> result = new Task<int?>(s => focusButton, state);
            result.RunSynchronously();
            if (callback != null)
                callback(result);
            return result;
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return ((Task<int?>)result).Result;
        }
    }

    public class Gamer
    {
        public static readonly List<SignedInGamer> SignedInGamers = new List<SignedInGamer>();
    }

    public class SignedInGamer : Gamer
    {
        public PlayerIndex PlayerIndex
        {
            get { return PlayerIndex.One; }
        }
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }
}
