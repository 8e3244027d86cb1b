/*
 * Contract for loading a named file either as a BinaryReader or as a T.
 */
using System.IO;

namespace Base3DWrappers
{
    public interface BinaryContentLoaderInterface
    {
        BinaryReader LoadContent(string filename);
        string RootDirectory { get;  }

        T Load<T>(string filename);
    }
}
