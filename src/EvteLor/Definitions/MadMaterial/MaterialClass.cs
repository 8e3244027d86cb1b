/*
 * Describes a surface as ambient and diffuse colors plus a specular color, which SpecularIndex
 * picks from the static SpecularTable and SpecularSharpness weights. Write stores ambient,
 * diffuse, the index as a 32-bit int and the sharpness as a float, and the BinaryReader
 * constructor reads them back in exactly that order.
 */
using System.IO;

using Base3DWrappers;
using Utilities;

namespace EvteLor.Definitions.MadMaterial
{
    public class MaterialClass
    {
        public MaterialClass()
        {
        }

        /// <summary>
        /// Builds a fresh instance on each get, so a caller can change the result without touching
        /// later defaults: white ambient and diffuse, index 0 (the black entry) and zero sharpness.
        /// </summary>
        public static MaterialClass DefaultMaterial
        {
            get
            {
                MaterialClass dm = new MaterialClass();
                dm.Ambient = new ColorClass(255, 255, 255);
                dm.Diffuse = new ColorClass(255, 255, 255);
                dm.SpecularIndex = 0;
                dm.SpecularSharpness = 0.0f;

                return dm;
            }
        }

        public ColorClass Ambient;
        public ColorClass Diffuse;
 
        /// <summary>
        /// SpecularIndex selects a position in these ten entries, so usable values are 0 through 9.
        /// </summary>
        public static ColorClass[] SpecularTable = // a specular color is an index into this table, scaled by specularSharpness - Keep In Sync With C++ Code !!!!
    {
        new ColorClass (0, 0, 0),
        new ColorClass (255, 255, 255),
        new ColorClass (255 , 0 , 0),
        new ColorClass ( 0 , 255 , 0),
        new ColorClass (0 , 0 , 255),
        new ColorClass (255 , 255, 0),
        new ColorClass (0 , 255 , 255),
        new ColorClass (255 , 0 , 255),
        new ColorClass (128 , 128, 128),
        new ColorClass (200 , 200 , 200)
    };

        public int SpecularIndex;
        public float SpecularSharpness;

        public void Write(BinaryWriter bwriter)
        {
            SerialUtilities.Write(bwriter, Ambient);
            SerialUtilities.Write(bwriter, Diffuse);
            bwriter.Write(SpecularIndex);
            bwriter.Write(SpecularSharpness);
        }

        public MaterialClass(BinaryReader breader)
        {
            Ambient = SerialUtilities.ReadColor(breader);
            Diffuse = SerialUtilities.ReadColor(breader);
            SpecularIndex = breader.ReadInt32();
            SpecularSharpness = breader.ReadSingle();
        }

        /// <summary>
        /// Deep copy: both colors go through ColorClass's copy constructor, so the clone shares no
        /// color object with this material.
        /// </summary>
        public MaterialClass Clone()
        {
            MaterialClass clone = new MaterialClass();
            clone.Ambient = new ColorClass(this.Ambient);
            clone.Diffuse = new ColorClass(this.Diffuse);
            clone.SpecularIndex = this.SpecularIndex;
            clone.SpecularSharpness = this.SpecularSharpness;
            return clone;
        }

    }
}
