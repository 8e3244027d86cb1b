/*
 * Base of the collision shapes, giving each one a debug drawing and a binary form. Subclasses name
 * their kind, a debug mesh and how to scale it. DebugDraw builds a shader the first time it is
 * called, and Dispose frees it. Write puts down kind, Scaling and Transform in that order, and
 * Read takes them back in the same order.
 */
using System;
using System.IO;
using Base3DWrappers;
using EvteLor.Definitions;
using EvteLor.Definitions.MadMesh;
using EvteLor.Definitions.MadShaders;
using Utilities;

namespace MadPhysicsDefinitions.Primitives
{
    /// <summary>
    /// A collision shape of a compound body: its type, its size (Scaling) and where it sits in the body (Transform).
    /// </summary>
    public abstract class Primitive
    {
        public Vector3Class Scaling = Vector3Class.Create(1, 1, 1);
        public MatrixClass Transform = MatrixClass.CreateFromIdentity();

        /// <summary>
        /// One scratch matrix for every primitive; it holds a value only during a single DebugDraw
        /// call.
        /// </summary>
        private static MatrixClass DrawTransform = MatrixClass.Create();
        private ShaderInfo DebugShader;

        public abstract PrimitiveTypes PrimitiveType { get; }

        /// <summary>
        /// The renderer's mesh that draws this shape, and the scaling that fits that mesh to it.
        /// </summary>
        protected abstract MadPrimitives DebugMesh { get; }
        protected abstract void GetDebugMeshScaling(Vector3Class Result);

        #region Drawing

        public void DebugDraw(MatrixClass World, ColorClass Color, bool Wireframe, bool Alpha, RenderControllerInterface RenderController)
        {
            // The shader is built on the first draw, after DebugMesh can be asked of the subclass,
            // and it is rebuilt after Dispose.
            if (DebugShader == null)
            {
                DebugShader = new ShaderInfo();
                DebugShader.Effect = StandardShaders.deprStandard3DColored;
                DebugShader.MeshPrimitive = DebugMesh;
                DebugShader.LightingOn = false;
                // The material is swapped for its Clone() before Initialize; the colour writes on
                // each draw go to that object.
                DebugShader.MaterialStruct = DebugShader.MaterialStruct.Clone();
                DebugShader.Initialize(RenderController);
            }
            DebugShader.RenderWireFrame = Wireframe;
            // Unless Alpha is set, the colour is drawn with alpha 255.
            DebugShader.MaterialStruct.Ambient = new ColorClass(Alpha ? Color.A : (byte)255, Color);
            DebugShader.MaterialStruct.Diffuse = DebugShader.MaterialStruct.Ambient;

            Vector3Class MeshScaling = Vector3Class.Create();
            GetDebugMeshScaling(MeshScaling);
            DrawTransform.SetAs_Scaling(MeshScaling);
            // The mesh is scaled first, then placed by the shape's Transform in the body, then by
            // the body's World.
            DrawTransform.SetAs_Multiply(DrawTransform, Transform, World);
            RenderController.Render(DebugShader, DrawTransform);
        }

        /// <summary>
        /// Frees the renderer's resources that the debug drawing loaded
        /// </summary>
        public void Dispose(RenderControllerInterface RenderController)
        {
            if (DebugShader != null)
            {
                DebugShader.Dispose(RenderController);
                DebugShader = null;
            }
        }

        #endregion

        #region Serialization

        public virtual void Write(BinaryWriter bwriter)
        {
            // The kind is an int here, while a body's type is written as a byte.
            bwriter.Write((int)PrimitiveType);
            SerialUtilities.Write(bwriter, Scaling);
            SerialUtilities.Write(bwriter, Transform);
        }

        public static Primitive Read(BinaryReader breader)
        {
            PrimitiveTypes Type = (PrimitiveTypes)breader.ReadInt32();
            Vector3Class Scaling = SerialUtilities.ReadVector3(breader);
            Primitive P;
            switch (Type)
            {
                case PrimitiveTypes.Box:
                    P = new Box(Scaling);
                    break;
                case PrimitiveTypes.Sphere:
                    P = new Sphere(Scaling);
                    break;
                case PrimitiveTypes.Capsule:
                    P = new Capsule(Scaling);
                    break;
                default:
                    // Cylinder and Plane have no case here and throw.
                    throw new Exception("unknown primitive type : " + Type);
            }
            // Read into the new shape's Transform, over the identity that its constructor left.
            SerialUtilities.ReadMatrix(breader, P.Transform);
            return P;
        }

        #endregion
    }
}
