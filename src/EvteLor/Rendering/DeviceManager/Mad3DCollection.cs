using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Base3DWrappers;
using Utilities;

namespace EvteLor.Rendering.DeviceManager
{
    /// <summary>
    /// The objects of one kind (effects, meshes, textures...) that the device holds, by index,
    /// with the number of references to each; objects left with none go at the disposal check.
    /// </summary>
    abstract class Mad3DCollection
    {
        #region Fields

        /// <summary>
        /// Extension without the leading dot; GetFileName and GetExistingObjects both add the dot.
        /// </summary>
        protected string FileExtension;
        /// <summary>
        /// When false, DisposalCheck disposes nothing, so objects stay until Dispose.
        /// </summary>
        protected bool DisposeRefZero = true;
        protected BinaryContentLoaderInterface BinaryContentLoader;
        protected string LocalContentDirectory;
        protected GraphicsDevice _device;
        public ExtendableArray<Mad3DObject> Mad3DList = new ExtendableArray<Mad3DObject>();

        #endregion

        #region Constructor

        public Mad3DCollection(string dir)
        {
            this.LocalContentDirectory = dir;
        }

        #endregion

        #region Objects

        /// <summary>
        /// Always appends. Slots emptied by DisposeIndex are not reused, so an index once returned
        /// keeps naming the same slot. Duplicate names are accepted.
        /// </summary>
        public int InsertObject(Mad3DObject Object)
        {
            this.Mad3DList.Add(Object);
            return this.Mad3DList.Count - 1;
        }

        public Mad3DObject GetObject(int index)
        {
            return this.Mad3DList[index];
        }

        /// <summary>
        /// Returns the first live object whose name matches exactly, case included, or -1 if there
        /// is none. Name is only read.
        /// </summary>
        public int GetIndex(ref string Name)
        {
            for (int i = 0; i < this.Mad3DList.Count; i++)
            {
                if (this.Mad3DList[i] != null && this.Mad3DList[i].Name == Name)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Like GetIndex, but passes over objects that still have references.
        /// </summary>
        public int GetNoReferenceIndex(string Name)
        {
            for (int i = 0; i < this.Mad3DList.Count; i++)
            {
                if (this.Mad3DList[i] != null && this.Mad3DList[i].Name == Name && this.Mad3DList[i].RefCount == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Copies every slot up to Count, with disposed ones as null, so positions match the
        /// indices.
        /// </summary>
        public Mad3DObject[] GetLoadedObjects()
        {
            Mad3DObject[] Loaded = new Mad3DObject[this.Mad3DList.Count];
            System.Array.Copy(this.Mad3DList.BaseArray, Loaded, Loaded.Length);
            return Loaded;
        }

        /// <summary>
        /// Counts live objects only. After disposals this is less than Mad3DList.Count, so it is no
        /// bound for indices.
        /// </summary>
        public int Count
        {
            get
            {
                int count = 0;
                for (int i = 0; i < this.Mad3DList.Count; i++)
                {
                    if (this.Mad3DList[i] != null)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        #endregion

        #region References

        /// <summary>
        /// There is no range or null check, so the index must name a live slot.
        /// </summary>
        public void IncrRef(int index)
        {
            this.Mad3DList[index].RefCount++;
        }

        /// <summary>
        /// Nothing stops the count going below zero, and DisposalCheck only takes a count of
        /// exactly zero.
        /// </summary>
        public void DecrRef(int index)
        {
            this.Mad3DList[index].RefCount--;
        }

        /// <summary>
        /// The slot is left null rather than removed, so other indices stay valid. It must still be
        /// live when this is called.
        /// </summary>
        public void DisposeIndex(int index)
        {
            this.Mad3DList[index].Dispose();
            this.Mad3DList[index] = null;
        }

        /// <summary>
        /// Also takes objects that were inserted but never referenced.
        /// </summary>
        public void DisposalCheck()
        {
            for (int i = 0; i < this.Mad3DList.Count; i++)
            {
                if (DisposeRefZero && this.Mad3DList[i] != null && this.Mad3DList[i].RefCount == 0)
                {
                    DisposeIndex(i);
                }
            }
        }

        #endregion

        #region FileNames and Locations

        /// <summary>
        /// Joins with a backslash; e.g. dir "Content", name "box" and extension "mom" give
        /// "Content\box.mom".
        /// </summary>
        public virtual string GetFileName(ref string ObjectName)
        {
            return string.Format(@"{0}\{1}.{2}", LocalContentDirectory, ObjectName, FileExtension);
        }

        public virtual List<string> GetExistingObjects()
        {
            List<string> ObjectList = new List<string>();
            // Names are listed without their extension. Directory.GetFiles throws if the directory
            // does not exist.
            foreach (string ContentRoute in Directory.GetFiles(LocalContentDirectory, "*." + FileExtension))
            {
                ObjectList.Add(Path.GetFileNameWithoutExtension(ContentRoute));
            }
            return ObjectList;
        }

        #endregion

        #region Device

        /// <summary>
        /// While _device is null, the managers' Create methods throw DeviceLostException until
        /// OnDeviceReset.
        /// </summary>
        public void OnDeviceLost()
        {
            for (int i = 0; i < this.Mad3DList.Count; i++)
            {
                if (this.Mad3DList[i] != null)
                {
                    this.Mad3DList[i].OnDeviceLost();
                }
            }
            this._device = null;
        }

        /// <summary>
        /// BinaryContentLoader is only set here, so CreateEffect needs a reset to have happened
        /// first.
        /// </summary>
        public void OnDeviceReset(GraphicsDevice device, BinaryContentLoaderInterface BinaryContentLoader)
        {
            this._device = device;
            this.BinaryContentLoader = BinaryContentLoader;
            for (int i = 0; i < this.Mad3DList.Count; i++)
            {
                if (this.Mad3DList[i] != null)
                {
                    this.Mad3DList[i].OnDeviceReset(device);
                }
            }
        }

        /// <summary>
        /// Ignores reference counts and DisposeRefZero: every live object is disposed.
        /// </summary>
        public void Dispose()
        {
            for (int i = 0; i < this.Mad3DList.Count; i++)
            {
                if (this.Mad3DList[i] != null)
                {
                    DisposeIndex(i);
                }
            }
        }

        #endregion
    }
}
