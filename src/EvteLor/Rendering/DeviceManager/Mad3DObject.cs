using Microsoft.Xna.Framework.Graphics;

namespace EvteLor.Rendering.DeviceManager
{
    /// <summary>
    /// An object held by a Mad3DCollection: found by its name, counted by the references to it.
    /// </summary>
    abstract class Mad3DObject
    {
        #region Fields

        public string Name;
        /// <summary>
        /// Starts at zero, so a new object goes at the next disposal check unless IncrRef is called
        /// first.
        /// </summary>
        public int RefCount = 0;

        #endregion

        #region Constructor

        protected Mad3DObject(string Name)
        {
            this.Name = Name;
        }

        #endregion

        #region Device

        public abstract void Dispose();
        public abstract void OnDeviceLost();
        public abstract void OnDeviceReset(GraphicsDevice device);

        #endregion
    }
}
