// Stand-in for Gamer, SignedInGamer and SignedInGamerCollection of Microsoft.Xna.Framework.GamerServices
// (XNA 3.1), which MonoGame lacks: the profiles signed in on this machine are local ones, named after the
// machine's user, and never signed in to Xbox LIVE.
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        public static readonly SignedInGamerCollection SignedInGamers = new SignedInGamerCollection();

        public string Gamertag { get; internal set; }
    }

    public class SignedInGamer : Gamer
    {
        public bool IsSignedInToLive { get; internal set; }
    }

    public class SignedInGamerCollection
    {
        private readonly SignedInGamer[] Gamers = new SignedInGamer[4];

        public SignedInGamer this[PlayerIndex Index]
        {
            get
            {
                return this.Gamers[(int)Index];
            }
        }

        // Signs local profiles in on the first free controllers, one per sign-in pane.
        internal void SignInLocal(int PaneCount)
        {
            for (int i = 0; (i < this.Gamers.Length) && (PaneCount > 0); i++)
            {
                if (this.Gamers[i] == null)
                {
                    SignedInGamer Local = new SignedInGamer();
                    Local.Gamertag = (i == 0) ? Environment.UserName : Environment.UserName + " " + (i + 1);
                    Local.IsSignedInToLive = false;
                    this.Gamers[i] = Local;
                    PaneCount--;
                    Console.WriteLine("Sign In: " + Local.Gamertag + " on " + (PlayerIndex)i + " (local profile, not Xbox LIVE)");
                }
            }
        }
    }
}
