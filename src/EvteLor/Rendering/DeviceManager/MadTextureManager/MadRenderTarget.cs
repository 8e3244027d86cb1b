/*
 * Keeps the size, mip setting and format needed to rebuild its RenderTarget2D, which OnDeviceReset
 * creates (the constructor calls it at once) and OnDeviceLost disposes. The base MadTexture gets a
 * null texture; the Texture override returns the live RenderTarget instead and throws on any
 * non-null assignment.
 */
using Microsoft.Xna.Framework.Graphics;

namespace EvteLor.Rendering.DeviceManager.MadTextureManager
{
    class MadRenderTarget : MadTexture
    {
        public RenderTarget2D RenderTarget;

        private int Width;
        private int Height;
        private int MipLevels;
        private SurfaceFormat Format;

        public MadRenderTarget(GraphicsDevice Device, string Name, int Width, int Height, int MipLevels, SurfaceFormat Format)
            : base(Name, null, TextureManager.TextureTypes.RenderTarget)
        {
            this.Width = Width;
            this.Height = Height;
            this.MipLevels = MipLevels;
            this.Format = Format;
            this.OnDeviceReset(Device);
        }

        public override Texture Texture
        {
            get
            {
                return RenderTarget;
            }
            set
            {
                if (value != null) throw new System.Exception();
            }
        }

        public override void OnDeviceLost()
        {
            RenderTarget.Dispose();
        }

        public override void OnDeviceReset(GraphicsDevice device)
        {
            // MipLevels only chooses between a single level (1) and a mip chain (any other value,
            // 0 or 4 alike). Depth format and multisample count are copied from the back buffer,
            // and contents are discarded whenever the target is rebound.
            RenderTarget = new RenderTarget2D(
                device,
                Width,
                Height,
                MipLevels != 1,
                Format,
                device.PresentationParameters.DepthStencilFormat,
                device.PresentationParameters.MultiSampleCount,
                 RenderTargetUsage.DiscardContents);
        }
    }
}
