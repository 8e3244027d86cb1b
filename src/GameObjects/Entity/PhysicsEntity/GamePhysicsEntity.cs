/*
 * Gives a game object a physics body that supplies its transform, position, velocity, enabled
 * state and bounding box. It also holds an array of named connection spheres that may contain null
 * slots. Assigning the PhysicsBody property points the body back at this entity. After
 * GameObject's part, the stream holds the body, a sphere count, and one flag per slot followed by
 * the sphere when the flag is set; Write emits the same order.
 */
using System;
using Base3DWrappers;
using MadPhysicsDefinitions.Primitives;
using MadPhysicsDefinitions.Bodies;

using GameObjects.Connections;
using System.Collections.Generic;


namespace GameObjects.Entity.PhysicsEntity
{
    public abstract class GamePhysicsEntity : GameObject
    {
        /// <summary>
        /// May hold null entries, which every loop here skips. The copy constructor shares this
        /// array with the copy.
        /// </summary>
        protected ConnectionSphere[] ConnectionSpheres = new ConnectionSphere[0];


        private PhysicsBody physicsBody;
        /// <summary>
        /// The setter writes the body's ParentObject, so assigning null fails. Assigning a body
        /// already used by another entity re-points it to this one.
        /// </summary>
        public PhysicsBody PhysicsBody
        {
            get { return physicsBody; }
            set 
            { 
                physicsBody = value; 
                physicsBody.ParentObject = this;
            }
        }

        public override void AxisAlignedBoundingBox(Vector3Class Min, Vector3Class Max)
        {
            Max.SetValue(physicsBody.AxisAlignedBoundingBoxMax);
            Min.SetValue(physicsBody.AxisAlignedBoundingBoxMin);
        }

        public override ConnectionSphere GetConnection(string ConnectionName)
        {
            foreach (ConnectionSphere sphere in ConnectionSpheres)
            {
                if (sphere != null)
                {
                    if (sphere.Name == ConnectionName)
                        return sphere;
                }
            }
            return null;
        }


        /// <summary>
        /// Returns the name of the sphere with the smallest CursorIntersectionTest result, using
        /// strict less-than against float.MaxValue. With results 5 and 2, the second sphere's name
        /// comes back. With an empty array, or when every result is float.MaxValue, the result is
        /// null.
        /// </summary>
        public string ConnectionSphereCheck(Vector2Class Position)
        {
            if (ConnectionSpheres != null)
            {
                int bestIndex = -1;
                float closest = float.MaxValue;
                for (int i = 0; i < ConnectionSpheres.Length; i++)
                {
                    if (ConnectionSpheres[i] != null)
                    {
                        float Dist = ConnectionSpheres[i].CursorIntersectionTest(Position, GameInstance.RenderController.Camera);
                        if (Dist < closest)
                        {
                            closest = Dist;
                            bestIndex = i;
                        }
                    }
                }
                if (bestIndex >= 0)
                    return ConnectionSpheres[bestIndex].Name;
            }

            return null;
        }


        /// <summary>
        /// The result is the array slot, counting null slots, or -1 when no sphere has that name.
        /// </summary>
        public int ConnectionSphereIndex(string Name)
        {
            for (int i = 0; i < ConnectionSpheres.Length;i++)
            {
                if (ConnectionSpheres[i] != null)
                {
                    if (ConnectionSpheres[i].Name == Name)
                        return i;
                }
            }
            return -1;
        }

        public override string[] GetConnectionNames()
        {
            List<string> Names = new List<string>();
            for (int i = 0; i < ConnectionSpheres.Length; i++)
            {
                if (ConnectionSpheres[i] != null)
                {
                    Names.Add(ConnectionSpheres[i].Name);
                }

            }
            return Names.ToArray();

        }

        public override void Animate(float SecondsElapsed)
        {
            base.Animate(SecondsElapsed);


       
        }

        public override void DrawExtras(bool DrawPhysics, bool DrawBones, bool DrawWireFrame)
        {
            if (DrawPhysics && Enabled)
            {
                tempC.SetAs_Red();
                physicsBody.DrawPhysics(GameInstance.RenderController, tempC, DrawWireFrame);
            }
        }

        /// <summary>
        /// Starts with an empty body built from the vector (0.1, 0.1, 0.1), held in tempV, so the
        /// entity has a transform before any other body is set.
        /// </summary>
        public GamePhysicsEntity(GameInstance GameInstance)
            : base(GameInstance)
        {

            tempV.SetValue(.1f, .1f, .1f);
            PhysicsBody = GameInstance.PhysicsWorld.PhysicsBodyStorage.LoadEmptyPhysicsBody(new Empty_CreationInfo(tempV));
        }

        /// <summary>
        /// base.Dispose runs first, so a second call throws before the body and spheres are
        /// disposed again.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            PhysicsBody.Dispose();
            foreach (ConnectionSphere conn in ConnectionSpheres)
            {
                if (conn != null)
                    conn.Dispose(GameInstance.RenderController);
            }
        }

        /// <summary>
        /// Transform, position, velocity and Enabled all go through the physics body, so the
        /// GameObject movement helpers move the body directly.
        /// </summary>
        public override MatrixClass NonScaledTransform
        {
            get { return PhysicsBody.NonScaledTransform; }
         }
        public override void SetNonScaledTransform(MatrixClass Value)
        {
            PhysicsBody.NonScaledTransform = Value;
        }


        public override void GetPosition(Vector3Class Result)
        {
            Result.SetValue(PhysicsBody.Position);
        }

        /// <summary>
        /// SelectedSphere is compared with a counter that advances only on non-null spheres. It is
        /// therefore a position among the present spheres, not an array index.
        /// </summary>
        public void DrawConnectionSpheres(int SelectedSphere)
        {
            int i = 0;
            tempM.SetAs_Identity();
            tempC.SetAs_Red();
            foreach (ConnectionSphere cs in ConnectionSpheres)
            {
                if (cs != null)
                {
                    if (i == SelectedSphere)
                    {
                        cs.DebugDraw(tempM, tempC, true, false, GameInstance.RenderController);
                    }
                    else
                    {
                        cs.DebugDraw(tempM, tempC, false, false, GameInstance.RenderController);
                    }
                    i++;
                }
            }
        }

        public override bool Enabled
        {
            get
            {
                return PhysicsBody.Enabled;
            }
            set
            {
                physicsBody.Enabled = value;
            }
        }
        /// <summary>
        /// The old body's PhysicsType is kept across the swap.
        /// </summary>
        public void ReplacePhysicsBody(PhysicsBodyCreationInfo CI)
        {
            int physType = physicsBody.PhysicsType;
            PhysicsBody.Dispose();
            PhysicsBody = GameInstance.PhysicsWorld.PhysicsBodyStorage.LoadPhysicsBody(CI);
            physicsBody.PhysicsType = physType;
        }
	    #region Shadow Culling

        /// <summary>
        /// Returns false once disposed, hidden through Visible, or disabled. The camera test below
        /// runs only when all three checks pass.
        /// </summary>
        protected bool IsVisibleByCamera_Base
        {
            get
            {
                if (Disposed)
                    return false;

                if (!Visible )
                    return false;

                if (!Enabled)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Tests the body's bounding box against the camera. While any clip plane is set the getter
        /// throws instead of answering, so it may only be used with ClipPlanes empty.
        /// </summary>
        public override bool IsVisibleByCamera
        {
            get
            {
                if (!IsVisibleByCamera_Base)
                    return false;

                if (GameInstance.RenderController.Camera.IsVisibleByCamera(PhysicsBody.AxisAlignedBoundingBoxMin, PhysicsBody.AxisAlignedBoundingBoxMax))
                {
                    if (GameInstance.RenderController.ClipPlanes.Count > 0)
                    {
                        throw new Exception("not thread safe");
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return false;
                }
            }
        }


        public float RenderMinDistanceToCameraSquared
        {
            get
            {
                return Math.Abs(GameInstance.RenderController.Camera.Position.X - PhysicsBody.Position.X);
            }
        }

        #endregion


        #region Functions


        public override void GetVelocity(Vector3Class Result)
        {
            Result.SetValue(physicsBody.Velocity);
        }

        #endregion






        /// <summary>
        /// Shares the base entity's body and sphere array rather than making new ones. The
        /// PhysicsBody setter re-points the shared body's ParentObject to this new entity.
        /// </summary>
        public GamePhysicsEntity(GamePhysicsEntity BaseEntity) :base(BaseEntity)
	    {
	        PhysicsBody = BaseEntity.PhysicsBody;
            ConnectionSpheres = BaseEntity.ConnectionSpheres;
        }


        /// <summary>
        /// After the body is read, its collision mode and physics type are set to fixed values,
        /// whatever the stream held.
        /// </summary>
        public GamePhysicsEntity(GameInstance LanlarixWorldInstance, System.IO.BinaryReader breader, EntityNameStruct ItemName)
            : base(LanlarixWorldInstance, breader, ItemName)
        {
            PhysicsBody = LanlarixWorldInstance.PhysicsWorld.PhysicsBodyStorage.Read(breader, LanlarixWorldInstance.RenderController);
            PhysicsBody.CollisionMode = CollisionModes.CollidableWithGameObjects | CollisionModes.Spawned | CollisionModes.SpeedLimiting;
            PhysicsBody.PhysicsType = (int)PhysicsTypes.Default;

            ConnectionSpheres = new ConnectionSphere[breader.ReadInt32()];
            for (int i = 0; i < ConnectionSpheres.Length; i++)
            {
                if (breader.ReadBoolean())
                {
                    ConnectionSpheres[i] = new ConnectionSphere(breader, this);
                }
            }
        }

        /// <summary>
        /// Must match the reading constructor: base data, body type byte and creation info, then
        /// the sphere count and a presence flag before each sphere.
        /// </summary>
        public override void Write(System.IO.BinaryWriter bwriter)
        {
            base.Write(bwriter);
            bwriter.Write((byte)PhysicsBody.PhysicsBodyType);
            PhysicsBody.PhysicsBodyCreationInfo.Write(bwriter);

            bwriter.Write(ConnectionSpheres.Length);
            for (int i = 0; i < ConnectionSpheres.Length; i++ )
            {
                if (ConnectionSpheres[i] == null)
                {
                    bwriter.Write(false);
                }
                else
                {
                    bwriter.Write(true);
                    ConnectionSpheres[i].Write(bwriter);
                }
            }
        }


        

    }


}
