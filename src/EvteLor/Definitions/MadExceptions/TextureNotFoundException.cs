/*
 * An exception type that carries a texture name in a public field.
 */
using System;

namespace EvteLor.Definitions.MadExceptions
{
    public class TextureNotFoundException : Exception
    {

        public string TextureName;

        public TextureNotFoundException()
        {
        }
    }
}
