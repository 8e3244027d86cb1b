// Stand-in for GamerServicesComponent of Microsoft.Xna.Framework.GamerServices (XNA 3.1), which MonoGame
// lacks. On an Xbox it pumps Xbox LIVE's gamer services each frame; this machine has none to pump, so it is a
// plain game component.
namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game Game)
            : base(Game)
        {
        }
    }
}
