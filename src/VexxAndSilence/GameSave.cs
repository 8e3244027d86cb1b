/*
 * Keeps the game's save data in one file, savegame.moj, inside an XNA storage container, while
 * Read and the Save(BinaryWriter) overload define the bytes. Init takes the storage device and
 * loads any existing file. A failure while reading only runs ClearInfo, but a failure anywhere
 * else drops the device, so every later Save returns false. Save writes nothing while no connected
 * device is held or TrialVersion is set, and turns any exception into a false result.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework;


namespace VexxAndSilence
{
    public class GameSave : GameMainLoop.GameSaveInterface
    {
        const string ContainerName = "VeksAndSilenceSurvival1SaveData";
        public StorageDevice device;
        bool ready = false;
        public bool TrialVersion = true;

        #region GameSaveInterface Members

        public GameSave()
        {
            ClearInfo();
        }

        private void ClearInfo()
        {
            
        }

        public override bool Ready
        {
            get
            {
                return ready;
            }
        }

        public void Init(StorageDevice device)
        {
            try
            {
                this.device = device;
                if (device.IsConnected == true)
                {
                    StorageContainer container = device.OpenContainer(ContainerName);
                    string filename = GetFilename(container);

                    // With no save file yet, the current state is kept as it is.
                    if (File.Exists(filename) == true)
                    {
                        FileStream fs = File.Open(filename, FileMode.Open);
                        try
                        {
                            this.Read(new BinaryReader(fs));
                        }
                        catch (Exception e)
                        {
                            this.ClearInfo();
                        }
                        fs.Close();
                    }
                    container.Dispose();
                }

            }
            catch (Exception)
            {
                this.device = null;
            }

            // Set even when the device was missing or failed, so Ready means initialisation
            // finished, not that data was loaded.
            ready = true;
        }

        private string GetFilename(StorageContainer container)
        {
            return Path.Combine(container.Path, "savegame.moj");
        }


        public override bool Save()
        {
            if (device == null || device.IsConnected == false || this.TrialVersion ==true)
                return false;

            try
            {
                StorageContainer container = device.OpenContainer(ContainerName);
                string filename = this.GetFilename(container);

                // FileMode.Create truncates an older, longer save, so no stale bytes remain after
                // the new data.
                FileStream fs = File.Open(filename, FileMode.Create, FileAccess.Write);
                try
                {
                    this.Save(new BinaryWriter(fs));
                }
                catch (Exception e)
                {
                    return false;
                }

                fs.Close();
                container.Dispose();
            }
            catch (Exception e)
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}
