/*
 * Marks a named connection point as a sphere attached to a game object, with a transform that can
 * follow that object. ConnectionTransform either returns the sphere's own transform or first
 * overwrites it with the parent's unscaled transform. Both the cursor hit test and GetPosition
 * take their translation from ConnectionTransform. The sphere is written to a binary stream as
 * primitive data followed by its name.
 */
using System.IO;
using EvteLor.Definitions;
using EvteLor.Definitions.MadShaders;
using EvteLor.Definitions.MadCamera;
using EvteLor.Definitions.MadMesh;
using MadPhysicsDefinitions;
using MadPhysicsDefinitions.Primitives;
using Base3DWrappers;


namespace GameObjects.Connections
{
    public class ConnectionSphere : Sphere
    {
        private Entity.GameObject parentNode;
        /// <summary>
        /// When true, every read of ConnectionTransform replaces this sphere's Transform with the
        /// parent's NonScaledTransform, so values set directly on Transform do not survive a read.
        /// </summary>
        private bool UseParentTransform;
        private string name;

        public ConnectionSphere(string Name, float Radius, Entity.GameObject ParentNode)
            : base(Radius)
        {
            this.name = Name;
            this.parentNode = ParentNode;
            this.UseParentTransform = false;
        }

        public ConnectionSphere(string Name, Vector3Class Position, float Radius, Entity.GameObject ParentNode)
            : base(Position, Radius)
        {
            this.name = Name;
            this.parentNode = ParentNode;
            this.UseParentTransform = false;
        }

        public ConnectionSphere(string Name, float Radius, Entity.GameObject ParentNode, bool UseParentTransform)
            : base(Radius)
        {
            this.name = Name;
            this.parentNode = ParentNode;
            this.UseParentTransform = UseParentTransform;
        }

        public ConnectionSphere(BinaryReader breader, Entity.PhysicsEntity.GamePhysicsEntity ParentNode)
            : base(1.0f)
        {
            // The stream holds a sphere primitive followed by the name, the same order Write
            // emits. Only the read sphere's transform is kept, and scaling is set to 0.01 on each
            // axis.
            Sphere s = (Sphere)Primitive.Read(breader);
            this.Scaling.SetValue(0.01f, 0.01f, 0.01f);
            this.Transform.SetValue(s.Transform);
            this.name = breader.ReadString();
            this.parentNode = ParentNode;
            this.UseParentTransform = false;
        }

        public Entity.GameObject ParentNode { get { return this.parentNode; } }
        public MatrixClass ConnectionTransform
        {
            get
            {
                if(UseParentTransform) { this.Transform.SetValue(ParentNode.NonScaledTransform); }
                return this.Transform;
            }
        }
        public string Name { get { return name; } }

        public void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
            bwriter.Write(this.name);
        }

        private Vector3Class tempV = Vector3Class.Create();
        /// <summary>
        /// Passes Scaling.X as the selection radius. tempV is a field reused by every call instead
        /// of a new vector per call.
        /// </summary>
        public float CursorIntersectionTest(Vector2Class Cursor, CameraInterface Camera) 
        {
            ConnectionTransform.GetTranslation(tempV);
            return Utilities3D.CursorSelectionCheck(
                tempV,
                this.Scaling.X,
                Cursor,
                Camera);
        }

        /// <summary>
        /// Useful for finding the Position 
        /// </summary>
        /// <param name="Result"></param>
        public void GetPosition(Vector3Class Result)
        {
            ConnectionTransform.GetTranslation(Result);
        }
    }
}
