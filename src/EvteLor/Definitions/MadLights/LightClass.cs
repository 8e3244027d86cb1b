/*
 * Describes a light, provides a default light, and reads and writes a light as a binary record.
 * Write and the BinaryReader constructor handle the fields in the same fixed order. The record
 * holds every field except IsDirectional, so a light read back has it false.
 */
using System.IO;
using Base3DWrappers;
using Utilities;

namespace EvteLor.Definitions.MadLights
{
    public class LightClass
    {
        //POINT 
        public Vector3Class Position;
        //SPECULAR
        public ColorClass DiffuseSpecular;
        public ColorClass Ambient;
        public float[] Attenuation;//attenuation based on distance, 3 values

        /// <summary>
        /// The reading constructor overwrites this with the stored value.
        /// </summary>
        public float PowerMultiplier = 1.00F;//Power multiplier for the given lamp

        public Vector3Class AreaCenter; // Center of area effect
        public float AreaRadius; // Size of area

        public bool IsLocal;  // True if local effects

        public bool IsDirectional;//True if directional light 
        public Vector3Class Direction;//direction of light if light is directional
        public float Angle;//Angle - for point lights

        public LightClass()
        {
        }

        /// <summary>
        /// Each get builds a new instance, so changing one default light leaves later ones
        /// untouched. AreaRadius and Angle stay 0, IsDirectional stays false, and PowerMultiplier
        /// keeps its initial 1.
        /// </summary>
        public static LightClass DefaultLight
        { get
            {
                LightClass result = new LightClass();
                result.DiffuseSpecular = ColorClass.CreateAs_White();
                result.Ambient = new ColorClass(); result.Ambient.SetAs_Gray();
                // Constant term 1 with zero distance terms.
                result.Attenuation = new float[] { 1, 0, 0 };
                result.Position = Vector3Class.Create(0, 100, 0);
                result.IsLocal = false;
                result.AreaCenter = Vector3Class.Create(0, 0, 0);
                result.Direction = Vector3Class.Create(0, 0, 0);

                return result;
            }
        }

        /// <summary>
        /// PowerMultiplier is written last; any new field must go at the same position here and in
        /// the reading constructor.
        /// </summary>
        public void Write(BinaryWriter bwriter)
        {
            SerialUtilities.Write(bwriter, Position);
            SerialUtilities.Write(bwriter, DiffuseSpecular);
            SerialUtilities.Write(bwriter, Ambient);
            SerialUtilities.Write(bwriter, Attenuation);
            SerialUtilities.Write(bwriter, AreaCenter);
            bwriter.Write(AreaRadius);
            bwriter.Write(IsLocal);
            SerialUtilities.Write(bwriter, Direction);
            bwriter.Write(Angle);
            bwriter.Write(PowerMultiplier);
        }

        /// <summary>
        /// Must read in exactly Write's order, since the record has no field tags and a mismatch
        /// shifts every later value.
        /// </summary>
        public LightClass(BinaryReader breader)
        {
            Position = SerialUtilities.ReadVector3(breader);
            DiffuseSpecular = SerialUtilities.ReadColor(breader);
            Ambient = SerialUtilities.ReadColor(breader);
            Attenuation = SerialUtilities.ReadFloatArray(breader);
            AreaCenter = SerialUtilities.ReadVector3(breader); 
            AreaRadius = breader.ReadSingle();
            IsLocal = breader.ReadBoolean();
            Direction = SerialUtilities.ReadVector3(breader);
            Angle = breader.ReadSingle();
            PowerMultiplier = breader.ReadSingle();
        }
    }
}
