// Stand-in for StorageContainer of Microsoft.Xna.Framework.Storage (XNA 3.1), which MonoGame lacks: a folder
// of this machine, opened by StorageDevice.OpenContainer, whose files the game reads and writes with System.IO
// through Path.
using System;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageContainer : IDisposable
    {
        private readonly string path;

        internal StorageContainer(string Path)
        {
            this.path = Path;
        }

        public string Path
        {
            get
            {
                return this.path;
            }
        }

        public void Dispose()
        {
            // The files go straight to the folder through System.IO: nothing is left to commit.
        }
    }
}
