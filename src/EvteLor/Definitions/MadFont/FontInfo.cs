using System.IO;
using Utilities;

namespace EvteLor.Definitions.MadFont
{
    /// <summary>
    /// Info that is the same for all fonts
    /// </summary>
    public class FontInfo
    {
        public string FontTexture;//the font texture file name, sa "Fonts/Futura1.png"
        public float[] FontSpacing;// the font spacing
        public int AsciiAlphabetBegin;//so if the first letter is A then this is 65
        public int AsciiAlphabetEnd;//so if the last letter is Z then this is 91


        public FontInfo()
        {

        }

        public static FontInfo Empty
        {
            get
            {
                FontInfo FI = new FontInfo();
                FI.FontTexture = null;//essentially a check in the renderer, if this is null, send it into non tex mode

                return FI;
            }
        }

        /// <summary>
        /// Fields are read in the order Write emits them. Changing either method alone breaks every
        /// stored font.
        /// </summary>
        public FontInfo(BinaryReader breader)
        {
            FontTexture = breader.ReadString();
            FontSpacing = SerialUtilities.ReadFloatArray(breader);
            AsciiAlphabetBegin = breader.ReadInt32();
            AsciiAlphabetEnd = breader.ReadInt32();
        }
        public void Write(BinaryWriter bwriter)
        {
            // BinaryWriter.Write(string) throws on null, so a null texture is stored as an empty
            // string and reads back as a non-null string, not as Empty's null.
            bwriter.Write(FontTexture ?? string.Empty);
            SerialUtilities.Write(bwriter, FontSpacing);
            bwriter.Write(AsciiAlphabetBegin);
            bwriter.Write(AsciiAlphabetEnd);
        }

    }
}
