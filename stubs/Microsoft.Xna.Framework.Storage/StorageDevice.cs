// Stand-in for StorageDevice of Microsoft.Xna.Framework.Storage (XNA 3.1), which MonoGame lacks. On an Xbox it
// is the hard disk or a memory unit; here it is a folder of this machine (by default SavedGames under the
// user's local application data), connected while that folder exists.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        internal static readonly string DefaultRootPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SavedGames");

        private readonly string RootPath;

        internal StorageDevice(string RootPath)
        {
            this.RootPath = RootPath;
            Directory.CreateDirectory(RootPath);
        }

        public bool IsConnected
        {
            get
            {
                return Directory.Exists(this.RootPath);
            }
        }

        // As XNA 3.1 on Windows: the title's folder, AllPlayers for a device chosen for no one player.
        public StorageContainer OpenContainer(string TitleName)
        {
            string ContainerPath = System.IO.Path.Combine(this.RootPath, TitleName, "AllPlayers");
            Directory.CreateDirectory(ContainerPath);
            return new StorageContainer(ContainerPath);
        }
    }
}
