/*
 * Defines how the game sees a physics body. It has plain fields for collision behaviour, ray casts
 * and Z limits, a disposal flag, and abstract members for transform, bounds, motion, state,
 * collisions, joints and drawing, which each engine's body overrides. Write saves the body as a
 * type byte followed by its creation info, so a reader can choose the right creation-info type
 * before reading the rest.
 */
using System.IO;
using Base3DWrappers;
using EvteLor.Definitions;

namespace MadPhysicsDefinitions.Bodies
{
    /// <summary>
    /// A body of the physics world as the game sees it. An engine overrides it.
    /// </summary>
    public abstract class PhysicsBody
    {
        #region Attributes

        /// <summary>
        /// Set only by Dispose; nothing in this class clears it again.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// How the body takes part in collisions.
        /// </summary>
        public CollisionModes CollisionMode = CollisionModes.SolidBody;
        /// <summary>
        /// The game's kind of body; bodies that list allowed collisions only collide with these kinds.
        /// </summary>
        public int PhysicsType = 0;
        /// <summary>
        /// Whether world ray casts can hit the body.
        /// </summary>
        public bool RayCastEnabled = true;
        /// <summary>
        /// Bounds of the body's Z position as it moves.
        /// </summary>
        public float MinZ = float.MinValue;
        /// <summary>
        /// Together with MinZ, defaults to the full float range.
        /// </summary>
        public float MaxZ = float.MaxValue;

        public bool Disposed
        {
            get { return disposed; }
        }

        #endregion

        #region Disposal

        /// <summary>
        /// An override that does not call this base method leaves Disposed false.
        /// </summary>
        public virtual void Dispose()
        {
            disposed = true;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Writes the body's type (a byte, as GamePhysicsEntity.Write writes it) and what the body is made of, as PhysicsBodyLoading.Read reads it back.
        /// </summary>
        public void Write(BinaryWriter bwriter)
        {
            // The type is cast to a byte, so its values must fit in one; the creation info's own
            // Write follows it.
            bwriter.Write((byte)PhysicsBodyType);
            PhysicsBodyCreationInfo.Write(bwriter);
        }

        #endregion

        #region Transform and Bounds

        public abstract Vector3Class Position { get; set; }
        public abstract MatrixClass NonScaledTransform { get; set; }
        public abstract MatrixClass TransformedBoundingBox { get; }
        public abstract Vector3Class AxisAlignedBoundingBoxMax { get; }
        public abstract Vector3Class AxisAlignedBoundingBoxMin { get; }
        public abstract float BoundingRadius { get; }
        public abstract Vector3Class GetNormal(Vector3Class Location);

        #endregion

        #region Motion

        public abstract Vector3Class Velocity { get; set; }
        public abstract Vector3Class AngularVelocity { get; set; }
        public abstract float MaxVelocity { get; set; }
        public abstract float Speed { get; }
        public abstract Vector3Class Force { get; set; }
        public abstract void AddForce(Vector3Class Force);
        public abstract Vector3Class Torque { get; set; }
        public abstract bool KillOmega { get; set; }
        public abstract bool UseGravity { get; set; }
        public abstract Vector3Class GravityDirection { get; set; }
        public abstract bool UseLinearDamping { get; set; }
        public abstract Vector3Class XZConstraint { get; set; }
        /// <summary>
        /// Has no setter, so an implementation has to work it out itself, as EmptyPhysicsBody does
        /// in its XZConstraint setter.
        /// </summary>
        public abstract Vector3Class XZConstraintTangent { get; }
        public abstract Vector3Class UpVector { get; set; }
        public abstract void AddUpVector(Vector3Class PivotPoint);

        #endregion

        #region State

        public abstract ParentInterface ParentObject { get; set; }
        public abstract bool Enabled { get; set; }
        public abstract bool Frozen { get; set; }
        public abstract bool AutoFreeze { get; set; }
        /// <summary>
        /// An implementation may ignore sets, as EmptyPhysicsBody does by always reporting zero.
        /// </summary>
        public abstract float Mass { get; set; }
        public abstract Vector3Class Inertia { get; set; }
        public abstract Vector3Class CentreOfMass { get; set; }
        public abstract string PhysicsMaterial { get; set; }
        /// <summary>
        /// Write saves whatever this returns right after the type byte.
        /// </summary>
        public abstract PhysicsBodyCreationInfo PhysicsBodyCreationInfo { get; }
        /// <summary>
        /// The value Write stores as the leading byte.
        /// </summary>
        public abstract PhysicsBodyTypes PhysicsBodyType { get; }

        #endregion

        #region Collisions

        public abstract bool ContinuousCollisionMode { get; set; }
        public abstract float ContinuousCollisionMode_MinSpeed { get; set; }
        public abstract bool OnlyCollideWithVisible { get; set; }
        public abstract void ClearAllowedCollision();
        public abstract void AddAllowedCollision(int PhysicsType);

        #endregion

        #region Joints

        /// <summary>
        /// An implementation may refuse joints by throwing, as EmptyPhysicsBody does for every
        /// overload here.
        /// </summary>
        public abstract void AddBallJoint(Vector3Class PivotPoint, PhysicsBody Parent);
        public abstract void AddBallJoint(Vector3Class PivotPoint, PhysicsBody Parent, Vector3Class Pin, float MaxConeAngle, float MaxTwistAngle, float Stiffness);
        public abstract void AddHingeJoint(Vector3Class PivotPoint, Vector3Class PinDirection, PhysicsBody Parent);
        public abstract void AddUniversalJoint(Vector3Class PivotPoint, Vector3Class PinDirection0, Vector3Class PinDirection1, PhysicsBody Parent);
        public abstract void ClearJoints();

        #endregion

        #region Drawing

        public abstract void DrawPhysics(RenderControllerInterface RenderController, ColorClass Color, bool Wireframe);

        #endregion
    }
}
