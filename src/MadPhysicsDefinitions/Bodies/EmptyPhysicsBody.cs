/*
 * Gives the game a body that belongs to no physics world: it keeps a non-scaled transform and
 * takes its size from Empty_CreationInfo, and it works out its position, bounding box and radius
 * from these on each read. Its motion properties only store what they are given; nothing here
 * turns velocity, force or torque into movement. It starts with collisions and ray casts off,
 * reports zero mass, ignores allowed-collision lists and throws on any joint request. Getters
 * share scratch and result fields, so a vector or matrix they return is overwritten by later
 * reads.
 */
using System;
using Base3DWrappers;
using EvteLor.Definitions;
using EvteLor.Definitions.MadMesh;
using MadPhysicsDefinitions.Primitives;

namespace MadPhysicsDefinitions.Bodies
{
    /// <summary>
    /// A body that stands in no physics world: a transform and a bounding box (Empty_CreationInfo), moved only
    /// by the game. It never collides.
    /// </summary>
    public class EmptyPhysicsBody : PhysicsBody
    {
        #region Attributes

        /// <summary>
        /// Supplies BoundingDimensions and PositionOffset for bounds and drawing; it is kept by
        /// reference, so a change to it shows up on the next bounds read.
        /// </summary>
        private Empty_CreationInfo CreationInfo;
        /// <summary>
        /// The body's only pose; Position reads and moves its translation, and drawing places the
        /// shape with it.
        /// </summary>
        private MatrixClass nonScaledTransform = MatrixClass.CreateFromIdentity();
        /// <summary>
        /// Refilled from the transform on every Position read, so each read returns this same
        /// shared vector.
        /// </summary>
        private Vector3Class position = Vector3Class.Create();
        private Vector3Class aabbMin = Vector3Class.Create();
        private Vector3Class aabbMax = Vector3Class.Create();
        private Vector3Class velocity = Vector3Class.Create();
        private Vector3Class angularVelocity = Vector3Class.Create();
        private Vector3Class force = Vector3Class.Create();
        private Vector3Class torque = Vector3Class.Create();
        /// <summary>
        /// Defaults to (0, -1, 0), down the y axis.
        /// </summary>
        private Vector3Class gravityDirection = Vector3Class.Create(0, -1, 0);
        private Vector3Class xzConstraint = Vector3Class.Create();
        private Vector3Class xzConstraintTangent = Vector3Class.Create();
        private Vector3Class upVector = Vector3Class.Create();
        private Vector3Class inertia = Vector3Class.Create();
        private Vector3Class centreOfMass = Vector3Class.Create();
        /// <summary>
        /// Scratch values shared by Position, TransformedBoundingBox, GetAABB and XZConstraint; a
        /// value held in one of them is lost when another of these runs.
        /// </summary>
        private Vector3Class tempV = Vector3Class.Create();
        private MatrixClass tempM = MatrixClass.Create();

        /// <summary>
        /// Scales the bounding box (a light's box reaches further than it is drawn).
        /// </summary>
        public float aabbHack = 1f;

        #endregion

        public EmptyPhysicsBody(Empty_CreationInfo CreationInfo)
        {
            this.CreationInfo = CreationInfo;
            // Starts as NoCollisions, which equals Active, and with ray casts off; both are public
            // fields, so a caller can change them afterwards.
            this.CollisionMode = CollisionModes.NoCollisions;
            this.RayCastEnabled = false;
        }

        #region Transform and Bounds

        public override Vector3Class Position
        {
            get { nonScaledTransform.GetTranslation(position); return position; }
            // tempV becomes the new position minus the current translation, e.g. (4,2,0) minus
            // (1,0,0) gives (3,2,0), and that offset is multiplied onto the transform as a
            // translation matrix.
            set
            {
                nonScaledTransform.GetTranslation(tempV);
                tempV.SetAs_Subtract(value, tempV);
                tempM.SetAs_Translation(tempV);
                nonScaledTransform.SetAs_Multiply(nonScaledTransform, tempM);
            }
        }

        public override MatrixClass NonScaledTransform
        {
            get { return nonScaledTransform; }
            // Keeps the same matrix object, which Position and the bounds read, and only sets its
            // value.
            set { nonScaledTransform.SetValue(value); }
        }

        public override MatrixClass TransformedBoundingBox
        {
            get
            {
                // The box matrix is a scaling by BoundingDimensions combined with the body's
                // transform; it lives in tempM, so it stays valid only until tempM is next used.
                tempM.SetAs_Scaling(CreationInfo.BoundingDimensions);
                tempM.SetAs_Multiply(tempM, nonScaledTransform);
                return tempM;
            }
        }

        private void GetAABB()
        {
            // The half-size is half of BoundingDimensions times aabbHack, and the centre is
            // Position plus PositionOffset without rotation, e.g. size (2,4,2), hack 1, position
            // (0,0,0), offset (0,1,0) give min (-1,-1,-1) and max (1,3,1). aabbMax holds the
            // centre first, so min must be taken from it before max is overwritten.
            float Half = 0.5f * aabbHack;
            tempV.SetAs_Multiply(CreationInfo.BoundingDimensions, ref Half);
            aabbMax.SetAs_Add(Position, CreationInfo.PositionOffset);
            aabbMin.SetAs_Subtract(aabbMax, tempV);
            aabbMax.SetAs_Add(aabbMax, tempV);
        }

        public override Vector3Class AxisAlignedBoundingBoxMax
        {
            get { GetAABB(); return aabbMax; }
        }

        public override Vector3Class AxisAlignedBoundingBoxMin
        {
            get { GetAABB(); return aabbMin; }
        }

        public override float BoundingRadius
        {
            get
            {
                // Half the box diagonal times aabbHack, e.g. size (2,2,1) has length 3 and gives a
                // radius of 1.5; PositionOffset is not counted.
                float Radius;
                Vector3Class.Length(CreationInfo.BoundingDimensions, out Radius);
                return 0.5f * Radius * aabbHack;
            }
        }

        public override Vector3Class GetNormal(Vector3Class Location)
        {
            // Points from the body's position toward Location, in a new vector on each call.
            Vector3Class Normal = Vector3Class.Create();
            Normal.SetAs_Subtract(Location, Position);
            Normal.Normalize();
            return Normal;
        }

        #endregion

        #region Motion

        public override Vector3Class Velocity { get { return velocity; } set { velocity.SetValue(value); } }
        public override Vector3Class AngularVelocity { get { return angularVelocity; } set { angularVelocity.SetValue(value); } }
        public override float MaxVelocity { get; set; }
        /// <summary>
        /// The length of the stored velocity, which nothing here changes by itself.
        /// </summary>
        public override float Speed { get { float S; Vector3Class.Length(velocity, out S); return S; } }
        public override Vector3Class Force { get { return force; } set { force.SetValue(value); } }
        public override void AddForce(Vector3Class Force) { force.SetAs_Add(force, Force); }
        public override Vector3Class Torque { get { return torque; } set { torque.SetValue(value); } }
        public override bool KillOmega { get; set; }
        public override bool UseGravity { get; set; }
        public override Vector3Class GravityDirection { get { return gravityDirection; } set { gravityDirection.SetValue(value); } }
        public override bool UseLinearDamping { get; set; }
        public override Vector3Class XZConstraint
        {
            get { return xzConstraint; }
            // Also sets the tangent from the up axis (0,1,0) crossed with the new value; this uses
            // tempV.
            set
            {
                xzConstraint.SetValue(value);
                tempV.SetValue(0, 1, 0);
                xzConstraintTangent.SetAs_Cross(tempV, value);
            }
        }
        public override Vector3Class XZConstraintTangent { get { return xzConstraintTangent; } }
        public override Vector3Class UpVector { get { return upVector; } set { upVector.SetValue(value); } }
        /// <summary>
        /// Has no effect; UpVector changes only through its setter.
        /// </summary>
        public override void AddUpVector(Vector3Class PivotPoint) { }

        #endregion

        #region State

        public override ParentInterface ParentObject { get; set; }
        /// <summary>
        /// The body is enabled from the start.
        /// </summary>
        public override bool Enabled { get; set; } = true;
        public override bool Frozen { get; set; }
        public override bool AutoFreeze { get; set; }
        /// <summary>
        /// Always reports zero mass and drops any value that is set.
        /// </summary>
        public override float Mass { get { return 0; } set { } }
        public override Vector3Class Inertia { get { return inertia; } set { inertia.SetValue(value); } }
        public override Vector3Class CentreOfMass { get { return centreOfMass; } set { centreOfMass.SetValue(value); } }
        public override string PhysicsMaterial { get; set; } = "";
        public override PhysicsBodyCreationInfo PhysicsBodyCreationInfo { get { return CreationInfo; } }
        /// <summary>
        /// Reports Orphan, the same type as Empty_CreationInfo, so Write stores the orphan type
        /// byte for this body.
        /// </summary>
        public override PhysicsBodyTypes PhysicsBodyType { get { return PhysicsBodyTypes.Orphan; } }

        #endregion

        #region Collisions

        public override bool ContinuousCollisionMode { get; set; }
        public override float ContinuousCollisionMode_MinSpeed { get; set; }
        public override bool OnlyCollideWithVisible { get; set; }
        /// <summary>
        /// Allowed-collision lists are ignored; the body keeps no such list.
        /// </summary>
        public override void ClearAllowedCollision() { }
        public override void AddAllowedCollision(int PhysicsType) { }

        #endregion

        #region Joints

        /// <summary>
        /// Every joint request throws NotSupportedException, while ClearJoints has nothing to clear
        /// and simply returns.
        /// </summary>
        public override void AddBallJoint(Vector3Class PivotPoint, PhysicsBody Parent) { throw new NotSupportedException(); }
        public override void AddBallJoint(Vector3Class PivotPoint, PhysicsBody Parent, Vector3Class Pin, float MaxConeAngle, float MaxTwistAngle, float Stiffness) { throw new NotSupportedException(); }
        public override void AddHingeJoint(Vector3Class PivotPoint, Vector3Class PinDirection, PhysicsBody Parent) { throw new NotSupportedException(); }
        public override void AddUniversalJoint(Vector3Class PivotPoint, Vector3Class PinDirection0, Vector3Class PinDirection1, PhysicsBody Parent) { throw new NotSupportedException(); }
        public override void ClearJoints() { }

        #endregion

        #region Drawing

        public override void DrawPhysics(RenderControllerInterface RenderController, ColorClass Color, bool Wireframe)
        {
            // Draws the bounds as a box unless a caller asks for another shape.
            DrawPhysics(RenderController, Color, Wireframe, MadPrimitives.Box);
        }

        /// <summary>
        /// Draws the bounding box with the given mesh (a light draws its own shape).
        /// </summary>
        public void DrawPhysics(RenderControllerInterface RenderController, ColorClass Color, bool Wireframe, MadPrimitives PrimitiveType)
        {
            // A sphere takes its radius from half the X size only; any other PrimitiveType draws a
            // box of the full size.
            Primitive Shape = PrimitiveType == MadPrimitives.Sphere ? (Primitive)new Sphere(0.5f * CreationInfo.BoundingDimensions.X) : new Box(CreationInfo.BoundingDimensions);
            // The offset goes into the shape's own transform, and the body's transform is passed
            // to DebugDraw on top of it.
            Shape.Transform.SetAs_Translation(CreationInfo.PositionOffset);
            Shape.DebugDraw(nonScaledTransform, Color, Wireframe, Color.A < 255, RenderController);
        }

        #endregion
    }
}
