using Microsoft.Xna.Framework.Graphics;

namespace EvteLor.Rendering.DeviceManager.MadRTSManager
{
    /// <summary>
    /// A render-to-surface: the size that a render target texture is drawn into.
    /// XNA 3.1 gave it a DepthStencilBuffer of that size; on XNA 4.0 each render target
    /// carries its own depth buffer (MadRenderTarget), so the surface keeps only its size.
    /// </summary>
    class MadRTS : Mad3DObject
    {
        #region Fields

        public int Width;
        public int Height;

        #endregion

        #region Constructor

        public MadRTS(string Name, int Width, int Height)
            : base(Name)
        {
            this.Width = Width;
            this.Height = Height;
        }

        #endregion

        #region Device

        public override void Dispose() { }
        public override void OnDeviceLost() { }
        public override void OnDeviceReset(GraphicsDevice device) { }

        #endregion
    }
}
