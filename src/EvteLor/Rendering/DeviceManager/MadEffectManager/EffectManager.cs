using System.IO;
using Utilities;

using Effect = Microsoft.Xna.Framework.Graphics.Effect;
using GraphicsDevice = Microsoft.Xna.Framework.Graphics.GraphicsDevice;
using DeviceLostException = Microsoft.Xna.Framework.Graphics.DeviceLostException;

namespace EvteLor.Rendering.DeviceManager.MadEffectManager
{
    class EffectManager : Mad3DCollection
    {
        public EffectManager(string dir)
            : base(dir)
        {
            FileExtension = "bin";
            // Effects are kept even with no references; only Dispose releases them.
            DisposeRefZero = false;
        }
        /// <summary>
        /// Returns Effect of a specified index.
        /// </summary>
        /// <param name="index">Effect index.</param>
        /// <returns>Effect.</returns>
        public MadEffect this[int index] { get { return (MadEffect)GetObject(index); } }

        /// <summary>
        /// Creates Effect with Standard_Shaders.
        /// </summary>
        /// <param name="Shader">Effect Type.</param>
        /// <returns>Index of Effect.</returns>
        public int CreateEffect(Definitions.MadShaders.StandardShaders Shader)
        {
            // Standard shaders load from MadContent\XBoxEffects\<shader name>.bin under the loader
            // root, and the enum name becomes the effect name.
            string file = Path.Combine(BinaryContentLoader.RootDirectory, "MadContent\\XBoxEffects");

            string shaderFileName = Path.Combine(file, Shader.ToString());

            return CreateEffect(Shader.ToString(), shaderFileName + ".bin");
        }

        /// <summary>
        /// Clones the Effect of a specified index.
        /// </summary>
        /// <param name="Clone">Index of Effect to clone.</param>
        /// <param name="Name">Name of new Effect.</param>
        /// <returns>Index of Effect.</returns>
        public int CloneEffect(Definitions.MadShaders.StandardShaders Shader, int Clone, string Name)
        {

            // The copy gets its own index and starts with no references; the source's count is
            // unchanged.
            return InsertObject(new MadEffect(Name, this[Clone].Effect.Clone()));
        }

        /// <summary>
        /// Creates Effect with specified file.
        /// </summary>
        /// <param name="effect_file">Compiled effect file.</param>
        /// <returns>Index of Effect.</returns>
        public int CreateEffect(string name, string effect_file)
        {
            // Checked before the file is opened, so nothing is read while the device is lost.
            if (_device == null)
                throw new DeviceLostException();

            string technique = null;

            // File layout: a boolean, then a technique name only when it is true, then an Int32
            // length, then that many bytes of compiled effect.
            BinaryReader Reader = BinaryContentLoader.LoadContent(effect_file);

            bool hasTechnique = Reader.ReadBoolean();
            if (hasTechnique)
            {
                technique = Reader.ReadString();
            }

            //read buffer size
            int buffer_size = Reader.ReadInt32();
            //read compiled code
            byte[] buffer = Reader.ReadBytes(buffer_size);

            Reader.Close();

            Effect effect = new Effect(_device, buffer);

            if (technique != null)
            {
                // Without a stored technique, the effect keeps the technique XNA selects by
                // default.
                effect.CurrentTechnique = effect.Techniques[technique];
            }

            return InsertObject(new MadEffect(name, effect));
        }
    }
}
