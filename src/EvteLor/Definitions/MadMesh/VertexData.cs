/*
 * Holds one mesh vertex and keeps a static pool of spare instances, so vertices can be reused
 * instead of allocated. GetVertexData takes an instance from the pool, and Dispose clears its
 * optional arrays and returns it. Read fills a pooled instance from a stream, pointing its color
 * and bone arrays at per-instance backup arrays. Write and Read share one layout: position, normal
 * and texCoords, then a boolean flag before each of color, bone weights with indices, blend
 * positions and tangent.
 */
using System.IO;
using Utilities;

namespace EvteLor.Definitions.MadMesh
{
    public class VertexData
    {
        public static ExtendableArray<VertexData> RecycledVertexData = new ExtendableArray<VertexData>(0); // we keep a pool so that we can re-use VertexData objects instead of instantiating new ones
        /// <summary>
        /// Runs once: a non-empty base array means the pool was already filled. Otherwise the pool
        /// is sized to 9000 and one new instance is added per slot.
        /// </summary>
        public static void InitializeRecycledVertexData()
        {
            if (RecycledVertexData.BaseArray.Length > 0)
                return;

            RecycledVertexData.SetBaseSize(9000);

            for (int i = 0; i < RecycledVertexData.BaseArray.Length; i++)
            {
                VertexData vertexData = new VertexData(); 
                RecycledVertexData.Add(vertexData);
            }
        }

        /// <summary>
        /// Private, so instances come only from GetVertexData or Read. The backup arrays hold 3
        /// color values and 4 bone slots each.
        /// </summary>
        private VertexData()
        {
            position = Base3DWrappers.Vector3Class.Create();
            normal = Base3DWrappers.Vector3Class.Create();
            texCoords = new Base3DWrappers.Vector2Class();
            bone_indices_bkp = new short[4];
            bone_weights_bkp = new float[4];
            color_bkp = new float[3];
            tangent = new Base3DWrappers.Vector4Class();
        }

        public Base3DWrappers.Vector3Class position;
        public Base3DWrappers.Vector3Class normal;
        public Base3DWrappers.Vector2Class texCoords;
        public float[] color;
        public float[] bone_weights;
        public short[] bone_indices;
        public Base3DWrappers.Vector3Class[] blend_positions;  // used if this is a static mesh that uses morphing
        public Base3DWrappers.Vector4Class tangent; // used only by 360

        public float[] color_bkp; // used for optimization, to avoid memory allocation
        public float[] bone_weights_bkp;
        public short[] bone_indices_bkp;

      
        public void Write(BinaryWriter bwriter)
        {
            Utilities.SerialUtilities.Write(bwriter, position);
            Utilities.SerialUtilities.Write(bwriter, normal);
            Utilities.SerialUtilities.Write(bwriter, texCoords);

            if (color != null)
            {
                bwriter.Write(true);

                // A five-value color, the shape of a raw parsed color line, is cut to values 1 to
                // 3, and the field itself is replaced before writing.
                if (color.Length == 5)
                    color = new float[] { color[1], color[2], color[3] };

                Utilities.SerialUtilities.Write(bwriter, color);
            }
            else
                bwriter.Write(false);

            if (bone_weights != null)
            {
                bwriter.Write(true);
                Utilities.SerialUtilities.Write(bwriter, bone_weights);
                Utilities.SerialUtilities.Write(bwriter, bone_indices);
            }
            else
                bwriter.Write(false);

            if (blend_positions != null)
            {
                bwriter.Write(true);
                Utilities.SerialUtilities.Write(bwriter, blend_positions);
            }
            else
                bwriter.Write(false);

            if (tangent != null)
            {
                bwriter.Write(true);
                Utilities.SerialUtilities.Write(bwriter, tangent);
            }
            else
                bwriter.Write(false);
        }

        public static VertexData Read(BinaryReader breader)
        {
            // Optional fields are reset first. position, normal, texCoords and tangent are read
            // into the existing objects rather than replaced, so tangent keeps its earlier values
            // when its flag is false.
            VertexData vertexData = GetVertexData();  // avoid allocating a new one if we already have pooled objects
            vertexData.color = null;
            vertexData.bone_weights = null;
            vertexData.bone_indices = null;
            vertexData.blend_positions = null;

            Utilities.SerialUtilities.ReadVector3(breader, vertexData.position);
            Utilities.SerialUtilities.ReadVector3(breader, vertexData.normal);
            Utilities.SerialUtilities.ReadVector2(breader, vertexData.texCoords);

            if (breader.ReadBoolean() == true)
            {
                // Each instance fills its own backup arrays, so vertices read here share no color
                // or bone arrays with one another. After Dispose those arrays are refilled when
                // the instance is reused.
                vertexData.color = vertexData.color_bkp;  // avoid allocating a new one
                Utilities.SerialUtilities.ReadFloatArray(breader, vertexData.color);
            }

            if (breader.ReadBoolean() == true)
            {
                vertexData.bone_weights = vertexData.bone_weights_bkp;
                Utilities.SerialUtilities.ReadFloatArray(breader, vertexData.bone_weights); // avoid allocating a new one

                vertexData.bone_indices = vertexData.bone_indices_bkp;
                Utilities.SerialUtilities.ReadShortArray(breader, vertexData.bone_indices); // avoid allocating a new one
            }

            if (breader.ReadBoolean() == true)
            {
                vertexData.blend_positions = Utilities.SerialUtilities.ReadVector3Array(breader);
            }

            if (breader.ReadBoolean() == true)
            {
                Utilities.SerialUtilities.ReadVector4(breader, vertexData.tangent);
            }

            return vertexData;
        }

        /// <summary>
        /// Takes the most recently returned instance under a lock on the pool. On the very first
        /// call the pool gets filled, but this call still receives a newly created object; later,
        /// an empty pool also yields a new one.
        /// </summary>
        public static VertexData GetVertexData()
        {
            VertexData vertexData;

            lock (RecycledVertexData)
            { 
                if (RecycledVertexData.Count == 0)
                {
                    if (RecycledVertexData.BaseArray.Length == 0)
                        InitializeRecycledVertexData();

                    vertexData = new VertexData(); // instantiate a new one when we don't have recyled objects
                }
                else
                    vertexData = RecycledVertexData.RemoveFromTail();

          }

            return vertexData;
        }

        /// <summary>
        /// Puts this instance back in the pool, so the caller must stop using it. Only the optional
        /// arrays are cleared; position, normal, texCoords and tangent keep their values.
        /// </summary>
        public void Dispose()
        {
            color = null;
            bone_weights = null;
            bone_indices = null;
            blend_positions = null;

            lock (RecycledVertexData)
            {
                RecycledVertexData.Add(this);
            }
        }
    }
}
