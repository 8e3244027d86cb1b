// Stand-in for MessageBoxIcon of Microsoft.Xna.Framework.GamerServices (XNA 3.1), which MonoGame lacks: the
// icon of a Guide message box (here printed before its text on the console).
namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        Error = 1,
    }
}
