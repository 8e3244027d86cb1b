namespace EvteLor.Rendering.DeviceManager.MadRTSManager
{
    /// <summary>
    /// The render-to-surfaces of the device, one per size, counted by reference.
    /// </summary>
    class RTSManager : Mad3DCollection
    {
        #region Constructor

        public RTSManager()
            : base(null)
        {
        }

        #endregion

        #region Object Locator

        public MadRTS this[int index]
        {
            get
            {
                return (MadRTS)GetObject(index);
            }
        }

        #endregion

        #region Create

        public int CreateRTS(ref string Name, int Width, int Height)
        {
            return InsertObject(new MadRTS(Name, Width, Height));
        }

        #endregion
    }
}
