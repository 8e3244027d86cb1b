using Microsoft.Xna.Framework.Graphics;

namespace EvteLor.Rendering.DeviceManager.MadTextureManager
{
    /// <summary>
    /// A texture made of several frames (fur layers, animated textures).
    /// </summary>
    class MadFurTexture : MadTexture
    {
        #region Fields

        public Texture[] Textures;

        #endregion

        #region Constructor

        public MadFurTexture(string Name, Texture[] Textures)
            : base(Name, null, TextureManager.TextureTypes.Fur)
        {
            this.Textures = Textures;
        }

        #endregion

        #region Device

        public override void Dispose()
        {
            for (int i = 0; i < this.Textures.Length; i++)
            {
                this.Textures[i].Dispose();
            }
        }

        #endregion
    }
}
