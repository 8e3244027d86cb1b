/*
 * Describes a textured splat with a position and radius whose opacity can fade in over time. Both
 * constructors load its texture through the render controller, and Dispose frees it once. The
 * binary form stores texture name, radius, position, repetition and fade duration, but not Alpha
 * or the texture id.
 */
using System;
using Base3DWrappers;
using System.IO;
using Utilities;

namespace EvteLor.Definitions.MadSplatter
{
    public class Splatter
    {
        public string TextureName = null;
        public int TextureID = -1;
        public float Radius = 1f;
        public Vector3Class Position = Vector3Class.Create();
        public float TextureRepetition = 1f;
        public float Alpha = 1f;

        public float InitialDuration;

        public Splatter(string TextureName, RenderControllerInterface RenderController)
        {
            this.TextureName = TextureName;

            Init(RenderController);

        }

        public Splatter(BinaryReader breader,RenderControllerInterface RenderController)
        {
            TextureName = breader.ReadString();
            Radius = breader.ReadSingle();
            SerialUtilities.ReadVector3(breader,Position);
            TextureRepetition = breader.ReadSingle();
            InitialDuration = breader.ReadSingle();
            Init(RenderController);
        }

        public void Write(BinaryWriter bwriter)
        {
            bwriter.Write(TextureName);
            bwriter.Write(Radius);
            SerialUtilities.Write(bwriter, Position);
            bwriter.Write(TextureRepetition);
            bwriter.Write(InitialDuration);
        }

        private void Init(RenderControllerInterface RenderController)
        {
            // The name is passed by ref, so the controller can rewrite it, and Write later saves
            // the rewritten name.
            TextureID = RenderController.LoadStandardTexture(ref TextureName);
        }

        public void Dispose(RenderControllerInterface RenderController)
        {
            // -1 marks that no texture is held, so repeated calls free it only once.
            if (TextureID < 0) { return; }
            RenderController.FreeTexture(TextureID);
            TextureID = -1;
        }

        public void GetTransform(MatrixClass Result, MatrixClass Temp)
        {
            // Result becomes the uniform scale by Radius combined with the translation to
            // Position. Result is both an operand and the output of the final multiply, and Temp
            // is overwritten.
            Temp.SetAs_Scaling(Radius, Radius, Radius);
            Result.SetAs_Translation(Position);
            Result.SetAs_Multiply(Temp, Result);
        }

        public void Reset()
        {
            // A non-positive duration means no fade, so Alpha starts fully opaque and Animate
            // leaves it alone.
            if (InitialDuration <= 0f)
            {
                Alpha = 1.0f;
            }
            else
            {
                Alpha = 0.0f;
            }
        }

        public void Animate(float SecondsElapsed)
        {
            if (Alpha < 1f)
            {
                // Alpha rises by elapsed time over the duration and is clamped at 1; for example,
                // a duration of 2 with 0.5 s per call adds 0.25 each call and reaches 1 after four
                // calls.
                Alpha = Math.Min(Alpha + (SecondsElapsed / InitialDuration), 1.0f);
            }
        }
    }

}
