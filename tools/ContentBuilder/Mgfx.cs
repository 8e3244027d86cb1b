/*
 * Builds a compiled MonoGame effect in memory. Effect first writes every parameter through
 * Parameter into a separate stream and records each name in a list, so a name's position in the
 * list is its parameter index. The body then writes constant buffers and shaders that find those
 * indexes with IndexOf, copies the parameter block in, and adds one technique. A header with the
 * signature, version, profile and a hash of the whole body goes in front. No state is shared
 * between calls, so Effect(false) and Effect(true) can run in any order.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ContentBuilder
{
    /// <summary>
    /// A MonoGame effect (MGFX version 10, OpenGL profile 0: GLSL shaders) that declares every parameter the
    /// renderer (008) sets, with the class and size of the value it sets, and draws plain: the position through
    /// World, the BaseTexture sample faded by Alpha. Passes 0 to 3 are the same.
    /// </summary>
    static class Mgfx
    {
        const int Signature = 0x5846474D; // "MGFX"

        // EffectParameterClass and EffectParameterType values
        const byte Scalar = 0, Vector = 1, Matrix = 2, Object = 3;
        const byte Bool = 1, Single = 3, Texture2D = 7;

        /// <summary>
        /// The order of these arrays fixes each parameter's index. World is 0 and Alpha is 5;
        /// BaseTexture is 54, after 5 matrices, 23 floats, 12 bools, 10 vectors and 4 colors.
        /// </summary>
        static readonly string[] Matrices = { "World", "ViewProj3D", "ViewProj2D", "InvViewProj3D", "LightViewProj3D" };
        static readonly string[] Floats =
        {
            "Alpha", "DepthBlur_End", "DepthBlur_MaxBlur", "DepthBlur_Start", "HalfPixelSizeX", "HalfPixelSizeY", "LightPolarize_Min",
            "Light_Angle", "Light_AreaRadius", "MaxDistance", "MaxSpecularPwr", "MergeValue", "MtrlSpecPwr", "MtrlSpecular",
            "ShadowIntensity", "SplatterAlpha", "SplatterIntensity", "SplatterRadius", "TextureRepetition", "ZFarPlane", "ZNearPlane",
            "Letter", "AlphabetSize",
        };
        static readonly string[] Bools =
        {
            "Boned", "IsBoned", "DepthBlurEnabled", "DepthBlur_Exponential", "Light_IsDirectional", "Light_IsLocal", "SoftShadow",
            "UseDepthTexture", "UseFullLighting", "UseGlobalPosition", "UseLinearTexture", "UseTexture",
        };
        static readonly string[] Vector3s =
        {
            "DepthBlur_FocusPoint", "LightPosition", "Light_AreaCenter", "Light_Direction", "Light_Position", "SplatterPosition",
            "ViewableWorldMax", "ViewableWorldMin", "EyePos", "GlobalPosition",
        };
        static readonly string[] Colors = { "Light_Ambient", "Light_DiffuseSpecular", "MtrlAmbient", "MtrlDiffuse" };
        static readonly string[] Textures =
        {
            "BaseTexture", "MergeTexture", "PositionTexture", "PositionTexture2", "SplatterTexture", "ShadowTexture", "InitialTexture", "NormalTexture",
        };

        /// <summary>
        /// Each output coordinate is the dot product of the position with one of four uniform
        /// vectors, which is the 64-byte buffer that holds World. The last three lines apply
        /// posFixup and map z from 0..w to -w..w for OpenGL clip space.
        /// </summary>
        const string VertexShader =
            "uniform vec4 vs_uniforms_vec4[4];\n" +
            "uniform vec4 posFixup;\n" +
            "attribute vec4 vs_v0;\n" +
            "attribute vec4 vs_v1;\n" +
            "varying vec4 vTexCoord0;\n" +
            "void main()\n" +
            "{\n" +
            "\tgl_Position.x = dot(vs_v0, vs_uniforms_vec4[0]);\n" +
            "\tgl_Position.y = dot(vs_v0, vs_uniforms_vec4[1]);\n" +
            "\tgl_Position.z = dot(vs_v0, vs_uniforms_vec4[2]);\n" +
            "\tgl_Position.w = dot(vs_v0, vs_uniforms_vec4[3]);\n" +
            "\tvTexCoord0 = vs_v1;\n" +
            "\tgl_Position.y = gl_Position.y * posFixup.y;\n" +
            "\tgl_Position.xy += posFixup.zw * gl_Position.ww;\n" +
            "\tgl_Position.z = gl_Position.z * 2.0 - gl_Position.w;\n" +
            "}\n";

        // the instanced variant: World is an array of matrices that the vertices do not go through
        const string InstancedVertexShader =
            "uniform vec4 posFixup;\n" +
            "attribute vec4 vs_v0;\n" +
            "attribute vec4 vs_v1;\n" +
            "varying vec4 vTexCoord0;\n" +
            "void main()\n" +
            "{\n" +
            "\tgl_Position = vs_v0;\n" +
            "\tvTexCoord0 = vs_v1;\n" +
            "\tgl_Position.y = gl_Position.y * posFixup.y;\n" +
            "\tgl_Position.xy += posFixup.zw * gl_Position.ww;\n" +
            "\tgl_Position.z = gl_Position.z * 2.0 - gl_Position.w;\n" +
            "}\n";

        /// <summary>
        /// The one vec4 uniform holds Alpha in its x component, so Alpha scales only the texture's
        /// alpha and never its colour.
        /// </summary>
        const string PixelShader =
            "#ifdef GL_ES\n" +
            "precision mediump float;\n" +
            "#endif\n" +
            "uniform vec4 ps_uniforms_vec4[1];\n" +
            "uniform sampler2D ps_s0;\n" +
            "varying vec4 vTexCoord0;\n" +
            "void main()\n" +
            "{\n" +
            "\tvec4 Color = texture2D(ps_s0, vTexCoord0.xy);\n" +
            "\tgl_FragColor = vec4(Color.rgb, Color.a * ps_uniforms_vec4[0].x);\n" +
            "}\n";

        public static byte[] Effect(bool Instanced)
        {
            List<string> Names = new List<string>();
            MemoryStream ParameterStream = new MemoryStream();
            BinaryWriter P = new BinaryWriter(ParameterStream);
            // The count comes first and must equal the number of Parameter calls below: 62 from
            // the arrays plus the 4 written by hand. Changing one without the other misaligns
            // everything that is read after it.
            P.Write(Matrices.Length + Floats.Length + Bools.Length + Vector3s.Length + Colors.Length + Textures.Length + 4);
            foreach (string Name in Matrices)
            {
                // In the instanced effect World is a 48-element array of matrices. The instanced
                // vertex shader has no buffer for it.
                if (Instanced && Name == "World")
                {
                    Parameter(P, Names, Name, Matrix, Single, 4, 4, 48);
                }
                else
                {
                    Parameter(P, Names, Name, Matrix, Single, 4, 4, 0);
                }
            }
            foreach (string Name in Floats)
            {
                Parameter(P, Names, Name, Scalar, Single, 1, 1, 0);
            }
            foreach (string Name in Bools)
            {
                Parameter(P, Names, Name, Scalar, Bool, 1, 1, 0);
            }
            foreach (string Name in Vector3s)
            {
                Parameter(P, Names, Name, Vector, Single, 1, 3, 0);
            }
            foreach (string Name in Colors)
            {
                Parameter(P, Names, Name, Vector, Single, 1, 4, 0);
            }
            foreach (string Name in Textures)
            {
                Parameter(P, Names, Name, Object, Texture2D, 0, 0, 0);
            }
            // These are arrays: 50 bone matrices, 48 material vectors, and float arrays of 3 and
            // 30 elements.
            Parameter(P, Names, "BoneMatrices", Matrix, Single, 4, 4, 50);
            Parameter(P, Names, "MaterialSet", Vector, Single, 1, 4, 48);
            Parameter(P, Names, "Light_Attenuation", Scalar, Single, 1, 1, 3);
            Parameter(P, Names, "MtrlSpecularTable", Scalar, Single, 1, 1, 30);

            MemoryStream Body = new MemoryStream();
            BinaryWriter W = new BinaryWriter(Body);

            // constant buffers: World for the vertex shader (not in the instanced one), Alpha for the pixel shader
            int PixelBuffer = Instanced ? 0 : 1;
            // The instanced effect has only one buffer, so the pixel buffer's index drops from 1
            // to 0, and PixelBuffer passes that index to the pixel shader.
            W.Write(Instanced ? 1 : 2);
            if (!Instanced)
            {
                // Each buffer is written as its name, its size in bytes, its parameter count, the
                // parameter's index and the parameter's offset. 64 bytes is the four vec4 rows of
                // World; the 16 bytes below are one vec4 for Alpha.
                W.Write("vs_uniforms_vec4"); W.Write((short)64); W.Write(1); W.Write(Names.IndexOf("World")); W.Write((ushort)0);
            }
            W.Write("ps_uniforms_vec4"); W.Write((short)16); W.Write(1); W.Write(Names.IndexOf("Alpha")); W.Write((ushort)0);

            // shaders: 0 pixel, 1 vertex
            W.Write(2);
            // This order must match the pass entries, which pick the vertex shader as 1 and the
            // pixel shader as 0. The vertex shader gets no sampler (-1).
            Shader(W, false, PixelShader, Names.IndexOf("BaseTexture"), PixelBuffer);
            Shader(W, true, Instanced ? InstancedVertexShader : VertexShader, -1, Instanced ? -1 : 0);

            // The parameter block follows the shaders, and the indexes the shaders hold already
            // refer to the finished Names list.
            W.Write(ParameterStream.ToArray());

            // one technique, four passes
            W.Write(1);
            W.Write("Plain");
            W.Write(0);
            W.Write(4);
            // Each pass writes its name, no annotations, vertex shader 1, pixel shader 0 and three
            // false flags.
            for (int i = 0; i < 4; i++)
            {
                W.Write("P" + i);
                W.Write(0);
                W.Write(1);
                W.Write(0);
                W.Write(false); W.Write(false); W.Write(false);
            }
            // The signature is written again at the end of the body, so the hash covers it too.
            W.Write(Signature);

            byte[] BodyBytes = Body.ToArray();
            // The key is computed over the body only. For each byte it XORs the byte in and
            // multiplies by 16777619, and the int product wraps in the default unchecked context.
            int Key = -2128831035;
            foreach (byte b in BodyBytes)
            {
                Key = (Key ^ b) * 16777619;
            }

            MemoryStream Stream = new MemoryStream();
            BinaryWriter H = new BinaryWriter(Stream);
            H.Write(Signature);
            H.Write((byte)10);
            H.Write((byte)0);
            H.Write(Key);
            H.Write(BodyBytes);
            return Stream.ToArray();
        }

        /// <summary>
        /// Adding the name and writing the parameter in one step keeps each list index equal to the
        /// parameter's position in the stream.
        /// </summary>
        static void Parameter(BinaryWriter W, List<string> Names, string Name, byte Class, byte Type, byte Rows, byte Columns, int Elements)
        {
            Names.Add(Name);
            Element(W, Name, Class, Type, Rows, Columns, Elements);
        }

        /// <summary>
        /// An array parameter writes its header and then one nameless element per entry. Each entry
        /// is written as a non-array with its own zero values, and the array itself writes no
        /// values. For example, World in the plain effect writes 16 zero floats and a Vector3
        /// writes 3, while the instanced World writes 48 elements of 16 each.
        /// </summary>
        static void Element(BinaryWriter W, string Name, byte Class, byte Type, byte Rows, byte Columns, int Elements)
        {
            W.Write(Class);
            W.Write(Type);
            W.Write(Name);
            W.Write("");            // semantic
            W.Write(0);             // annotations
            W.Write(Rows);
            W.Write(Columns);
            W.Write(Elements);
            for (int i = 0; i < Elements; i++)
            {
                Element(W, "", Class, Type, Rows, Columns, 0);
            }
            W.Write(0);             // struct members
            // Textures have 0 rows and columns and carry no value block.
            if (Elements == 0 && Type != Texture2D)
            {
                for (int i = 0; i < Rows * Columns; i++)
                {
                    W.Write(0f);
                }
            }
        }

        /// <summary>
        /// The shader code is stored as ASCII bytes with its length in front.
        /// </summary>
        static void Shader(BinaryWriter W, bool IsVertexShader, string Code, int SamplerParameter, int ConstantBuffer)
        {
            byte[] Bytes = Encoding.ASCII.GetBytes(Code);
            W.Write(IsVertexShader);
            W.Write(Bytes.Length);
            W.Write(Bytes);
            // A sampler parameter of -1 writes zero samplers. Otherwise it writes one sampler
            // named ps_s0, matching the pixel shader's uniform, bound to the parameter index,
            // which must fit in a byte.
            if (SamplerParameter >= 0)
            {
                W.Write((byte)1);
                W.Write((byte)0); W.Write((byte)0); W.Write((byte)0); W.Write(false);
                W.Write("ps_s0");
                W.Write((byte)SamplerParameter);
            }
            else
            {
                W.Write((byte)0);
            }
            // A buffer index of -1 writes zero constant buffers, which is the case for the
            // instanced vertex shader.
            if (ConstantBuffer >= 0)
            {
                W.Write((byte)1); W.Write((byte)ConstantBuffer);
            }
            else
            {
                W.Write((byte)0);
            }
            if (IsVertexShader)
            {
                // position 0 and texture coordinate 0
                W.Write((byte)2);
                W.Write("vs_v0"); W.Write((byte)0); W.Write((byte)0); W.Write((short)0);
                W.Write("vs_v1"); W.Write((byte)2); W.Write((byte)0); W.Write((short)0);
            }
            else
            {
                W.Write((byte)0);
            }
        }
    }
}
