using Microsoft.Xna.Framework.Graphics;

namespace EvteLor.Rendering.DeviceManager.MadTextureManager
{
    /// <summary>
    /// A texture of the texture manager, with its type (standard, fur, cube, render target).
    /// </summary>
    class MadTexture : Mad3DObject
    {
        #region Fields

        private Texture texture;
        public TextureManager.TextureTypes TextureType;

        #endregion

        #region Constructor

        public MadTexture(string Name, Texture Texture, TextureManager.TextureTypes TextureType)
            : base(Name)
        {
            this.TextureType = TextureType;
            this.Texture = Texture;
        }

        #endregion

        #region Texture

        public virtual Texture Texture
        {
            get
            {
                return this.texture;
            }
            set
            {
                this.texture = value;
            }
        }

        #endregion

        #region Device

        public override void Dispose()
        {
            if (this.Texture != null)
            {
                this.Texture.Dispose();
            }
        }

        public override void OnDeviceLost() { }
        public override void OnDeviceReset(GraphicsDevice device) { }

        #endregion
    }
}
