// Stand-in for GamerPrivilegeException of Microsoft.Xna.Framework.GamerServices (XNA 3.1), which MonoGame
// lacks: thrown when a gamer lacks the Xbox LIVE privilege a call needs (here, always: no LIVE on this machine).
using System;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerPrivilegeException : Exception
    {
        public GamerPrivilegeException()
            : base("The gamer is not signed in to Xbox LIVE.")
        {
        }
    }
}
