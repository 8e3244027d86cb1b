// Stand-in for the Xbox 360 Guide of Microsoft.Xna.Framework.GamerServices (XNA 3.1), which MonoGame lacks.
// There is no Xbox LIVE on this machine: the game always runs in trial mode (only a test's own call may set
// TrialMode), no purchase succeeds, a message box prints its text on the console, the sign-in pane signs in
// a local profile (never to LIVE), and the storage device selector picks the folder of this machine.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

[assembly: InternalsVisibleTo("VexxAndSilence.Tests")]

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        #region Trial

        // The game has not been bought on this machine; only tests set this.
        internal static bool TrialMode = true;

        public static bool IsTrialMode
        {
            get
            {
                return TrialMode;
            }
        }

        #endregion

        #region Guide UI

        // Nothing of the Guide covers the game here: message boxes go to the console and finish at once.
        public static bool IsVisible
        {
            get
            {
                return false;
            }
        }

        public static IAsyncResult BeginShowMessageBox(string Title, string Text, IEnumerable<string> Buttons, int FocusButton, MessageBoxIcon Icon, AsyncCallback Callback, object State)
        {
            Console.WriteLine("[" + Icon + "] " + Title + ": " + Text + " (" + string.Join(" / ", Buttons) + ")");
            return Guide.Complete(FocusButton, Callback, State);
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex Player, string Title, string Text, IEnumerable<string> Buttons, int FocusButton, MessageBoxIcon Icon, AsyncCallback Callback, object State)
        {
            return Guide.BeginShowMessageBox(Title, Text, Buttons, FocusButton, Icon, Callback, State);
        }

        public static void ShowSignIn(int PaneCount, bool OnlineOnly)
        {
            // Only local profiles exist here; a LIVE-only sign-in finds none.
            if (OnlineOnly)
            {
                Console.WriteLine("Sign In: Xbox LIVE is not available on this machine.");
                return;
            }

            Gamer.SignedInGamers.SignInLocal(PaneCount);
        }

        public static void ShowMarketplace(PlayerIndex Player)
        {
            // Buying needs Xbox LIVE, which this machine lacks: the purchase never goes through.
            throw new GamerPrivilegeException();
        }

        public static void ShowComposeMessage(PlayerIndex Player, string Text, IEnumerable<Gamer> Recipients)
        {
            Console.WriteLine("Message from " + Player + ": " + Text);
        }

        #endregion

        #region Storage

        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback Callback, object State)
        {
            // One device only, as on an Xbox with just its hard disk: chosen without asking.
            return Guide.Complete(new Microsoft.Xna.Framework.Storage.StorageDevice(Microsoft.Xna.Framework.Storage.StorageDevice.DefaultRootPath), Callback, State);
        }

        public static Microsoft.Xna.Framework.Storage.StorageDevice EndShowStorageDeviceSelector(IAsyncResult Result)
        {
            return (Microsoft.Xna.Framework.Storage.StorageDevice)((GuideAsyncResult)Result).Result;
        }

        #endregion

        #region Async results

        private static IAsyncResult Complete(object Result, AsyncCallback Callback, object State)
        {
            GuideAsyncResult AsyncResult = new GuideAsyncResult(Result, State);
            if (Callback != null)
            {
                Callback(AsyncResult);
            }
            return AsyncResult;
        }

        private class GuideAsyncResult : IAsyncResult
        {
            public readonly object Result;
            private readonly object State;
            private readonly ManualResetEvent Done = new ManualResetEvent(true);

            public GuideAsyncResult(object Result, object State)
            {
                this.Result = Result;
                this.State = State;
            }

            public object AsyncState
            {
                get { return this.State; }
            }

            public WaitHandle AsyncWaitHandle
            {
                get { return this.Done; }
            }

            public bool CompletedSynchronously
            {
                get { return true; }
            }

            public bool IsCompleted
            {
                get { return true; }
            }
        }

        #endregion
    }
}
