/*
 * Holds a rigid body's pose and motion state and keeps the data derived from them in step. Setting
 * Position, Rotation or NonScaledTransform rebuilds the world bounding box from every collision
 * geometry. It also recomputes the bounding radius, lets the world quadrant re-file the body when
 * enabled, and rebuilds the unscaled transform. The motion setters reject invalid vectors, ignore
 * writes while Mass is zero or below, and apply speed clamping, the XZ constraint or KillOmega
 * zeroing. AddImpulse and AddForce go through those setters, so the same limits apply, and several
 * scratch fields are shared and overwritten between calls.
 */
using System;
using Utilities;
using MadPhysicsDefinitions.Bodies;
using MadPhysicsDefinitions.Materials;

namespace LanbeDex {
  public abstract class BaseBody : PhysicsBody {
    /// <summary>
    /// The body is always stored Transformed (Entity -> World).
    /// </summary>
    private Base3DWrappers.Vector3Class position = Base3DWrappers.Vector3Class.Create();
    /// <summary>
    /// Corners of the world-space box enclosing all collision geometries; GenerateAABB rewrites
    /// them whenever the pose changes.
    /// </summary>
    private Base3DWrappers.Vector3Class bounding_box_min = Base3DWrappers.Vector3Class.Create();
    private Base3DWrappers.Vector3Class bounding_box_max = Base3DWrappers.Vector3Class.Create();
    /// <summary>
    /// Kept in step with the quaternion q by the Rotation setter.
    /// </summary>
    private Base3DWrappers.MatrixClass rotation = Base3DWrappers.MatrixClass.CreateFromIdentity();
    private Base3DWrappers.MatrixClass nonScaledTransform = Base3DWrappers.MatrixClass.CreateFromIdentity();

    /// <summary>
    /// This is what the body can collide with.
    /// </summary>
    internal ExtendableArray<int> AllowedCollisions = new ExtendableArray<int>(MAX_PHYSICS_TYPE_COLLISIONS);
    /// <summary>
    /// This is the max number of physics types that do
    /// collide with each other.
    /// </summary>
    const int MAX_PHYSICS_TYPE_COLLISIONS = 3;

    protected Base3DWrappers.QuaternionClass q = new Base3DWrappers.QuaternionClass();

    /// <summary>
    /// A body can have one or more collisions.
    /// </summary>
    protected CollisionGeometry[] Collisions;
    /// <summary>
    /// This is here for speed purposes.
    /// </summary>
    private float bounding_radius;

    /// <summary>
    /// The quadrant this body is currently in.
    /// </summary>
    internal PhysicsQuadrant MyQuadrant;

    /// <summary>
    /// Pointer to the parent world.
    /// </summary>
    protected World PhysicsWorld;

    /// <summary>
    /// Scratch values reused by the methods below, so their contents are only meaningful within a
    /// single call.
    /// </summary>
    private Base3DWrappers.MatrixClass tempNonScaledTransform = Base3DWrappers.MatrixClass.Create();
    private Base3DWrappers.Vector3Class TempV1 = Base3DWrappers.Vector3Class.Create();
    private Base3DWrappers.Vector3Class TempV2 = Base3DWrappers.Vector3Class.Create();
    private Base3DWrappers.MatrixClass TempMatrix_1 = Base3DWrappers.MatrixClass.Create();
    /// <summary>
    /// Builds the combined rotation and translation matrix in a scratch matrix and only then writes
    /// it into nonScaledTransform. Call it after position or rotation has changed.
    /// </summary>
    private void UpdateNonScaledTransform() {
      tempNonScaledTransform.SetAs_Translation(position);
      tempNonScaledTransform.SetAs_Multiply(rotation, tempNonScaledTransform);
      nonScaledTransform.SetValue(tempNonScaledTransform);
    }

    public override Base3DWrappers.Vector3Class Position {
      get { return position; }
      set {
        // Invalid vectors throw before any state changes, so the box and transform never see bad
        // input.
        if ( ! value.IsValid())
          throw new InvalidOperationException();
        position.SetValue(value);
        GenerateAABB();
        UpdateNonScaledTransform();
      }
    }
    internal Base3DWrappers.MatrixClass Rotation {
      get { return rotation; }
      set {
        if ( ! value.IsValid())
          throw new InvalidOperationException();
        rotation.SetValue(value);
        // Keeps q matching the new matrix; it reads the property, which was just written.
        q.SetAs_RotationMatrix(Rotation);
        GenerateAABB();
        UpdateNonScaledTransform();
      }
    }
    public override Base3DWrappers.Vector3Class AxisAlignedBoundingBoxMax {
      get { return bounding_box_max; }
    }
    public override Base3DWrappers.Vector3Class AxisAlignedBoundingBoxMin {
      get { return bounding_box_min; }
    }

    protected void GenerateAABB() {
      // TempV1 collects the largest corner and TempV2 the smallest, so each starts at the opposite
      // extreme and the first geometry replaces it.
      TempV1.SetValue(float.MinValue, float.MinValue, float.MinValue);
      TempV2.SetValue(float.MaxValue, float.MaxValue, float.MaxValue);
      Base3DWrappers.Vector3Class WorldAABB_Max, WorldAABB_Min;

      #region combine all the aabb's
      foreach (CollisionGeometry C in Collisions) {
        // do this to get local aabb's set up in this new model space
        C.GenerateAABB(Position, Rotation);
        // compute aabb
        WorldAABB_Max = C.World_AABB_Max;
        WorldAABB_Min = C.World_AABB_Min;
        TempV1.SetAs_Max(TempV1, WorldAABB_Max);
        TempV2.SetAs_Min(TempV2, WorldAABB_Min);
      }
      bounding_box_max.SetValue(TempV1);
      bounding_box_min.SetValue(TempV2);
      #endregion

      temp = 0;
      // Radius is half the longest box side, not the distance to a corner: for a box from (0,0,0)
      // to (4,2,6) the halves are 2, 1 and 3, giving 3.
      temp = Math.Max(temp, 0.5f * Math.Abs(bounding_box_max.X - bounding_box_min.X));
      temp = Math.Max(temp, 0.5f * Math.Abs(bounding_box_max.Y - bounding_box_min.Y));
      temp = Math.Max(temp, 0.5f * Math.Abs(bounding_box_max.Z - bounding_box_min.Z));
      bounding_radius = temp;
      // if the object is enabled
      if (Enabled)
        if (PhysicsWorld.Quadrant != null) // dont want it to apply the off quadrant collision check
          PhysicsWorld.Quadrant.ReinsertItemCheck((Body)this);
    }
    public override float MaxVelocity {
      get { return maxVelocity; }
      set { maxVelocity = value; }
    }
    float speed;
    float temp;
    public override float Speed {
      get { return speed; }
    }
    /// <summary>
    /// Will kick the system. In a real way.
    /// </summary>
    public void AddImpulse(Base3DWrappers.Vector3Class Impulse, Base3DWrappers.Vector3Class ImpulsePosition) {
      // Velocity gains Impulse divided by Mass. With Mass at zero this gives infinity, but the
      // Velocity setter then returns without writing.
      temp = 1f / Mass;
      tempV.SetAs_Multiply(Impulse, ref temp);
      tempV.SetAs_Add(tempV, Velocity);
      Velocity = tempV;
    }

    private Base3DWrappers.Vector3Class velocity = Base3DWrappers.Vector3Class.Create();
    public override Base3DWrappers.Vector3Class Velocity {
      get { return velocity; }
      set {
        // Writes are silently dropped for bodies whose Mass is zero or negative.
        if (Mass <= 0) return;
        if (!value.IsValid())
          throw new InvalidOperationException();
        velocity.SetValue(value);
        // set the speed in appropriate directions
        if (!XZConstraint.IsEmpty())
          Utilities.Rotation.XZAlignVector(velocity, XZConstraint, velocity);
        // speed is cached here, so Speed only changes when Velocity is set.
        Base3DWrappers.Vector3Class.Length(velocity, out speed);
        // Clamps the magnitude and keeps the direction: a speed of 600 with the default limit of
        // 300 gives a factor of 0.5, halving each component and leaving speed at 300.
        if (speed > MaxVelocity) {
          temp = MaxVelocity / speed;
          velocity.SetAs_Multiply(velocity, ref temp);
          speed = MaxVelocity;
        }
      }
    }
    private Base3DWrappers.Vector3Class angularvelocity = Base3DWrappers.Vector3Class.Create();
    public override Base3DWrappers.Vector3Class AngularVelocity {
      get { return angularvelocity; }
      set {
        if (Mass <= 0) return;
        if (!value.IsValid())
          throw new InvalidOperationException();
        // KillOmega defaults to true, so angular velocity stays zero unless it is turned off.
        if (KillOmega) {
          angularvelocity.SetValue(0, 0, 0);
        } else {
          angularvelocity.SetValue(value);
          Base3DWrappers.Vector3Class.LengthSq(angularvelocity, out temp);
          // A squared length over 10000 means a length over 100, which is scaled down to exactly
          // 100: a length of 200 gives a factor of 0.5.
          if (temp > 10000) {
            Base3DWrappers.Vector3Class.Length(angularvelocity, out temp);
            temp = 100 / temp;
            angularvelocity.SetAs_Multiply(angularvelocity, ref temp);
          }
        }
      }
    }

    private Base3DWrappers.Vector3Class force = Base3DWrappers.Vector3Class.Create();
    public override Base3DWrappers.Vector3Class Force {
      get { return force; }
      set {
        if (Mass <= 0) return;
        if (!value.IsValid())
          throw new InvalidOperationException();
        force.SetValue(value);
        // set the speed in appropriate directions
        if (!XZConstraint.IsEmpty())
          Utilities.Rotation.XZAlignVector(force, XZConstraint, force);
      }
    }
    public override void AddForce(Base3DWrappers.Vector3Class Force) {
      if (Mass <= 0) return;
      // Accumulates through the Force setter, so validation, the Mass check and the XZ constraint
      // apply to the sum.
      tempV.SetAs_Add(this.Force, Force);
      this.Force = tempV;
    }

    private Base3DWrappers.Vector3Class torque = Base3DWrappers.Vector3Class.Create();
    public override Base3DWrappers.Vector3Class Torque {
      get { return torque; }
      set {
        if (Mass <= 0) return;
        if (!value.IsValid())
          throw new InvalidOperationException();
        // Like AngularVelocity, torque is zeroed while KillOmega is set.
        if (KillOmega) {
          torque.SetValue(0, 0, 0);
        } else {
          torque.SetValue(value);
        }
      }
    }
    private float maxVelocity = 300f;
    private Base3DWrappers.Vector3Class tempV = Base3DWrappers.Vector3Class.Create();
    public override bool KillOmega {
      get { return killOmega; }
      set { killOmega = value; }
    }
    bool killOmega = true;
    private Base3DWrappers.MatrixClass tempM = Base3DWrappers.MatrixClass.Create();
    public override float BoundingRadius {
      get { return bounding_radius; }
    }
    public override Base3DWrappers.MatrixClass NonScaledTransform {
      get { return nonScaledTransform; }
      set {
        // Fills position directly, bypassing the Position setter, so the box and transform are
        // rebuilt only once, by the Rotation assignment below, which reads the new position.
        value.GetTranslation(position);
        tempM.SetValue(value);
        // Only the rotation part is passed on as the new Rotation.
        tempM.RemoveTranslation();
        Rotation = tempM;
      }
    }
    public override Base3DWrappers.MatrixClass TransformedBoundingBox {
      // Every read throws; callers should use the axis-aligned box corners or NonScaledTransform
      // instead.
      get { throw new Exception("Physics Logic Error : TransformedBoundingBox not supported"); }
    }
    public override void ClearAllowedCollision() {
      AllowedCollisions.Clear();
    }
    /// <summary>
    /// Adds one physics type to the list of types this body may collide with; ClearAllowedCollision
    /// empties it.
    /// </summary>
    public override void AddAllowedCollision(int PhysicsType) {
      AllowedCollisions.Add(PhysicsType);
    }
    protected void AutoFreezeCheck() {
    }
  }
}
