/*
 * Drives a game camera that rides on a small, collision-free sphere physics body and moves toward
 * requested positions and targets. It either snaps to them or pushes the body with a velocity each
 * frame. Callers write goals into TargetCameraInfo through SetInstantInfo, SetInfo_Continuous,
 * SetInfo_Single and SetPosition, most of which raise the Update flag. Animate then moves the live
 * CameraInfo toward those goals according to the motion type, adds any shake to the look-at
 * target, and calls FinalUpdate. Activate hands CameraInfo to the render controller's camera and
 * must run before Animate does anything. An optional lock ID lets one owner gate the ID-taking
 * setters.
 */
using System;
using Base3DWrappers;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using EvteLor.Definitions.MadCamera;
using EvteLor.Definitions.MadShaders;
using MadPhysicsDefinitions.Bodies;
using MadPhysicsDefinitions.Primitives;
using Utilities;

namespace GameObjects.Camera
{
    public class CameraContainer : Entity.GameObject
    {
        /// <summary>
        /// There are three real modes; each other name is an alias sharing the value of PhysicsMove
        /// or InstantMove, so it selects the same switch cases in SetMotionType and Animate.
        /// </summary>
        public enum CameraInfoMotionTypes
        {
            PhysicsMove,
            InstantMove,
            TimedMove,
            AutomaticMotion = PhysicsMove,
            Scripted = PhysicsMove,
            _Recent = PhysicsMove,
            Static = InstantMove,
            _Instant = InstantMove
        }

        /// <summary>
        /// Axis-aligned viewpoints used by SetPosition(FixedPositions); each keeps the camera's
        /// current distance from the origin and looks at the origin.
        /// </summary>
        public enum FixedPositions
        {
            Front,
            Back,
            Top,
            Side
        }

        private const float MaxDistance = 3f;
        private const float MaxForce = 20f;
        /// <summary>
        /// Sphere body built in the constructor; in PhysicsMove its position drives
        /// CameraInfo.Position, and in the other modes it is disabled and only moved by setting its
        /// transform.
        /// </summary>
        private PhysicsBody physicsBody;
        /// <summary>
        /// Set by Activate and cleared by Deactivate; Animate returns at once while this is false.
        /// </summary>
        private bool Active;
        /// <summary>
        /// Live camera state handed to the global camera on Activate and changed in place by
        /// Animate.
        /// </summary>
        protected CameraInfo CameraInfo = new CameraInfo();
        /// <summary>
        /// When true, Animate_Physics re-aims at FinalTarget from the camera's current position
        /// each frame instead of following bodies.
        /// </summary>
        protected bool use_FinalTarget;
        /// <summary>
        /// Goal state that the setters write into; Animate moves CameraInfo toward it.
        /// </summary>
        protected CameraInfo TargetCameraInfo = new CameraInfo();
        /// <summary>
        /// Raised by setters so that Animate_Instant applies the goal once, then cleared.
        /// </summary>
        protected bool Update = true;
        /// <summary>
        /// Bodies followed in PhysicsMove; with both set the camera follows their midpoint, and a
        /// single usable body is always kept in TargetBody1.
        /// </summary>
        private GameAnimatedBody TargetBody1;
        private GameAnimatedBody TargetBody2;
        /// <summary>
        /// Guid.Empty means unlocked; setter overloads without an ID pass Guid.Empty, so they only
        /// take effect while no lock is held.
        /// </summary>
        protected Guid LockID = Guid.Empty;
        private CameraInfoMotionTypes CameraInfoMotionType = CameraInfoMotionTypes.InstantMove;
        private Vector3Class FinalTarget = Vector3Class.Create(0f, 0f, 0f);
        private Vector3Class PosOffset = Vector3Class.Create();
        private Vector3Class TargetOffset = Vector3Class.Create();
        private CameraShakePriority ShakePriority;
        /// <summary>
        /// Below zero means no shake is running. With the default cycle of 20π the sine repeats
        /// every 0.1 s of timer, and the amplitudes are fractions of the camera-to-target distance.
        /// </summary>
        private float ShakeTimer = -1f;
        private float ShakeCycle_Vertical = 20f*FloatMath.PI;
        private float ShakeAmplitude_Vertical = .01f;
        private float ShakeCycle_Horizantal = 20f*FloatMath.PI;
        private float ShakeAmplitude_Horizantal = .01f;
        /// <summary>
        /// Easing rates for Animate_Physics; each frame's step is rate × SecondsElapsed × remaining
        /// angle.
        /// </summary>
        public float RotationStep_Horizantal = 0.5f;
        public float RotationStep_Vertical = 0.5f;
        private Vector3Class direction = Vector3Class.Create();
        private Vector3Class tempV2 = Vector3Class.Create();
        private Vector3Class Velocity = Vector3Class.Create();

        /// <summary>
        /// Builds a compound body holding one sphere of radius MinDist, clones the render
        /// controller's current camera, and places the body at that camera's position. The goal is
        /// seeded with the same position and target, so nothing moves until a setter runs.
        /// InstantMove is set last, which zeroes the body's mass and disables it.
        /// </summary>
        public CameraContainer( GameInstance GameInstance, float MinDist, int SceneIndex ) : base( GameInstance )
        {
            this.GameInstance = GameInstance;

            physicsBody =
                GameInstance.PhysicsWorld.PhysicsBodyStorage.LoadPhysicsBody(
                    new Compound_CreationInfo( new Primitive[] {new Sphere( MinDist )} ) );
            CameraInfo = GlobalCameraInfo.CloneCameraInfo();

            PhysicsBody.ParentObject = this;
            PhysicsBody.NonScaledTransform.SetAs_Translation( CameraInfo.Position );

            TargetCameraInfo.SetPosition( CameraInfo.Position );
            TargetCameraInfo.SetTarget( CameraInfo.Target );

            SetMotionType( CameraInfoMotionTypes.InstantMove );
        }

        /// <summary>
        /// Camera owned by the render controller; Activate pushes CameraInfo into it.
        /// </summary>
        private CameraInterface GlobalCameraInfo
        {
            get { return GameInstance.RenderController.Camera; }
        }

        public PhysicsBody PhysicsBody
        {
            get { return physicsBody; }
        }

        /// <summary>
        /// The body is enabled only in PhysicsMove; in the other modes SetMotionType keeps it
        /// disabled.
        /// </summary>
        public void Activate()
        {
            GlobalCameraInfo.SetCamera( CameraInfo );
            if ( CameraInfoMotionType == CameraInfoMotionTypes.PhysicsMove )
                PhysicsBody.Enabled = true;
            Active = true;
        }

        /// <summary>
        /// Stops and disables the body and replaces CameraInfo with a new instance, so the next
        /// Activate hands the global camera a fresh object. TargetCameraInfo and the body's
        /// transform are kept.
        /// </summary>
        public void Deactivate()
        {
            Active = false;
            PhysicsBody.Velocity = Vector3Class.Create( 0, 0, 0 );
            PhysicsBody.Enabled = false;
            CameraInfo = new CameraInfo();
        }

        public CameraInfoMotionTypes GetMotionType()
        {
            return CameraInfoMotionType;
        }

        /// <summary>
        /// Reconfigures the body for the mode. PhysicsMove gives it a mass of 0.01 with no gravity,
        /// collisions or auto-freeze, and enables it even while the camera is inactive. InstantMove
        /// and TimedMove zero the mass and disable it. Any other value throws.
        /// </summary>
        public void SetMotionType( CameraInfoMotionTypes CameraInfoMotionType )
        {
            this.CameraInfoMotionType = CameraInfoMotionType;

            switch ( CameraInfoMotionType )
            {
                case CameraInfoMotionTypes.PhysicsMove:
                    PhysicsBody.CollisionMode = CollisionModes.NoCollisions;
                    PhysicsBody.Mass = 0.01f;
                    PhysicsBody.UseGravity = false;
                    PhysicsBody.AutoFreeze = false;
                    PhysicsBody.Frozen = false;
                    PhysicsBody.Enabled = true;

                    break;
                case CameraInfoMotionTypes.InstantMove:
                    PhysicsBody.CollisionMode = CollisionModes.NoCollisions;
                    PhysicsBody.Mass = 0;
                    PhysicsBody.Enabled = false;
                    break;
                case CameraInfoMotionTypes.TimedMove:
                    PhysicsBody.CollisionMode = CollisionModes.NoCollisions;
                    PhysicsBody.Mass = 0;
                    PhysicsBody.Enabled = false;
                    break;
                default:
                    throw new Exception( "Bad CameraInfo Motion : " + CameraInfoMotionType );
            }
        }

        /// <summary>
        /// Moves the goal onto one axis at the camera's current distance from the origin, looking
        /// at the origin. Example: a position of (3, 4, 0) has length 5, so Front gives (5, 0, 0),
        /// Back (−5, 0, 0), Side (0, 0, 5) and Top (0.01, 5, 0).
        /// </summary>
        public void SetPosition( FixedPositions FixedPosition )
        {
            tempV.SetValue( 0, 0, 0 );
            float temp;
            Vector3Class.Length( CameraInfo.Position, out temp );
            switch ( FixedPosition )
            {
                case FixedPositions.Front:
                    tempV.SetValue( temp, 0, 0 );
                    break;
                case FixedPositions.Back:
                    tempV.SetValue( -temp, 0, 0 );
                    break;
                case FixedPositions.Top:
                    tempV.SetValue( 0.01f, temp, 0 );
                    break;
                case FixedPositions.Side:
                    tempV.SetValue( 0, 0, temp );
                    break;
            }

            TargetCameraInfo.SetPosition( tempV );
            tempV.SetValue( 0, 0, 0 );
            TargetCameraInfo.SetTarget( tempV );
            // Animate_Instant applies the new goal through Update; in PhysicsMove the body steers
            // toward it.
            Update = true;
        }

        public void SetInstantInfo( Vector3Class Destination, Vector3Class Target )
        {
            SetInstantInfo( Destination, Target, Guid.Empty );
        }

        /// <summary>
        /// Ignored unless ID matches the current lock, including Guid.Empty while unlocked. Sets
        /// the goal position and look-at point and raises Update.
        /// </summary>
        public void SetInstantInfo( Vector3Class Destination, Vector3Class Target, Guid ID )
        {
            if ( ID != LockID )
                return;
            TargetCameraInfo.SetPosition( Destination );
            TargetCameraInfo.SetTarget( Target );
            Update = true;
        }

        public void GetDirection( Vector3Class Result )
        {
            // Copies the live view direction into the caller's vector.
            Result.SetValue( CameraInfo.DirectionVector );
        }

        public void SetInfo_Continuous( Vector3Class Destination, Vector3Class Target )
        {
            SetInfo_Continuous( Destination, Target, Guid.Empty );
        }

        /// <summary>
        /// Sets only the goal position. The look is stored as a direction from the camera's current
        /// position toward Target, not as a point. Body following and FinalTarget are switched off.
        /// </summary>
        public void SetInfo_Continuous( Vector3Class Destination, Vector3Class Target, Guid ID )
        {
            if ( ID != LockID )
                return;
            TargetCameraInfo.Position.SetValue( Destination );
            use_FinalTarget = false;
            this.TargetBody1 = null;
            this.TargetBody2 = null;


            tempV.SetAs_Subtract( Target, CameraInfo.Position );
            TargetCameraInfo.SetDirectionVector( tempV );
            Update = true;
        }

        /// <summary>
        /// Starts following one or two animated bodies with the given offsets. Disabled bodies are
        /// dropped, and a lone second body is moved into the first slot, so Animate_Physics only
        /// needs to test TargetBody1. Update is not raised, so this only affects PhysicsMove.
        /// </summary>
        public void SetInfo_Continuous( GameAnimatedBody TargetBody1, GameAnimatedBody TargetBody2,
                                        Vector3Class PosOffset, Vector3Class TargetOffset, Guid ID )
        {
            if ( ID != LockID )
                return;

            if ( TargetBody1 != null && !TargetBody1.Enabled )
                TargetBody1 = null;
            if ( TargetBody2 != null && !TargetBody2.Enabled )
                TargetBody2 = null;
            this.TargetBody1 = TargetBody1;
            this.TargetBody2 = TargetBody2;
            if ( TargetBody1 == null && TargetBody2 != null )
            {
                this.TargetBody1 = TargetBody2;
                this.TargetBody2 = null;
            }
            this.PosOffset.SetValue( PosOffset );
            this.TargetOffset.SetValue( TargetOffset );
            use_FinalTarget = false;
        }

        public void SetInfo_Single( Vector3Class Destination, Vector3Class Target )
        {
            SetInfo_Single( Destination, Target, Guid.Empty );
        }

        /// <summary>
        /// Moves the goal position and keeps Target as a fixed look-at point; each frame
        /// Animate_Physics recomputes the direction to it from wherever the camera is.
        /// </summary>
        public void SetInfo_Single( Vector3Class Destination, Vector3Class Target, Guid ID )
        {
            if ( ID != LockID )
                return;
            TargetCameraInfo.SetPosition( Destination );
            FinalTarget = Target;
            use_FinalTarget = true;
            Update = true;
        }

        /// <summary>
        /// Does nothing until Activate. After the mode-specific step, shake is applied to the
        /// target, and FinalUpdate runs last so it sees both.
        /// </summary>
        public override void Animate( float SecondsElapsed )
        {
            if ( !Active )
                return;
            switch ( CameraInfoMotionType )
            {
                case CameraInfoMotionTypes.PhysicsMove:
                    Animate_Physics( SecondsElapsed );
                    break;
                case CameraInfoMotionTypes.InstantMove:
                    Animate_Instant( SecondsElapsed );
                    break;
                case CameraInfoMotionTypes.TimedMove:
                    Animate_Timed( SecondsElapsed );
                    break;
                default:
                    throw new Exception( "Bad CameraInfo Motion : " + CameraInfoMotionType );
            }
            AnimateShake( SecondsElapsed );
            CameraInfo.FinalUpdate();
        }

        /// <summary>
        /// Offsets CameraInfo.Target, not the position. The horizontal part runs along the goal's
        /// tangent vector and the vertical part along world Y. Their sum is scaled by the
        /// camera-to-target distance, so the shake's angular size does not depend on distance.
        /// Example: an amplitude of 0.01 at distance 10 moves the target by up to 0.1 units.
        /// </summary>
        private void AnimateShake( float SecondsElapsed )
        {
            if ( ShakeTimer < 0 )
                return;
            // The timer counts down, and the shake stops on the first frame after it drops below
            // zero.
            ShakeTimer -= SecondsElapsed;
            float temp, temp2 = 0;
            if ( ShakeAmplitude_Vertical > 0 )
            {
                temp2 = ShakeAmplitude_Vertical*FloatMath.Sin( ShakeCycle_Vertical*ShakeTimer );
            }
            tempV.SetValue( 0, 0, 0 );
            if ( ShakeAmplitude_Horizantal > 0 )
            {
                temp = ShakeAmplitude_Horizantal*FloatMath.Sin( ShakeCycle_Horizantal*ShakeTimer );
                tempV.SetAs_Multiply( TargetCameraInfo.TangentVector, ref temp );
            }
            tempV.Y += temp2;

            float temp3;
            Vector3Class.Distance( CameraInfo.Position, CameraInfo.Target, out temp3 );
            tempV.SetAs_Multiply( tempV, ref temp3 );
            tempV.SetAs_Add( tempV, CameraInfo.Target );
            CameraInfo.SetTarget( tempV );
        }

        /// <summary>
        /// A new shake is refused only while one is still running with a higher priority. A shake
        /// of equal or higher priority, or any shake once the timer has run out, replaces every
        /// shake setting.
        /// </summary>
        public void ShakeTest( CameraShakeClass CameraShakeClass )
        {
            if ( ShakeTimer > 0 && ShakePriority > CameraShakeClass.Priority )
                return;
            else
            {
                ShakePriority = CameraShakeClass.Priority;
                ShakeTimer = CameraShakeClass.Duration;
                ShakeCycle_Vertical = CameraShakeClass.Cycle_Vertical;
                ShakeAmplitude_Vertical = CameraShakeClass.Amplitude_Vertical;
                ShakeCycle_Horizantal = CameraShakeClass.Cycle_Horizantal;
                ShakeAmplitude_Horizantal = CameraShakeClass.Amplitude_Horizantal;
            }
        }

        /// <summary>
        /// Applies the goal once per raised Update: it copies position and target into CameraInfo
        /// and moves the disabled body's transform to match.
        /// </summary>
        private void Animate_Instant( float SecondsElapsed )
        {
            if ( !Update )
                return;
            Update = false;
            CameraInfo.SetPosition( TargetCameraInfo.Position );
            CameraInfo.SetTarget( TargetCameraInfo.Target );
            tempM.SetAs_Translation( TargetCameraInfo.Position );
            PhysicsBody.NonScaledTransform = tempM;
        }

        private void Animate_Timed( float SecondsElapsed )
        {
            if ( !Update )
                return;
            Update = false;
            throw new Exception( "The method or operation is not implemented." );
        }

        /// <summary>
        /// Per-frame steering for PhysicsMove. It first refreshes the goal from FinalTarget or the
        /// followed bodies, then reads the camera position back from the body, sets the body's
        /// velocity toward the goal, and eases both rotation angles.
        /// </summary>
        private void Animate_Physics( float SecondsElapsed )
        {
            float temp;
            if ( use_FinalTarget )
            {
                tempV.SetAs_Subtract( FinalTarget, CameraInfo.Position );
                TargetCameraInfo.SetDirectionVector( tempV );
            }
            else if ( TargetBody1 != null )
            {
                // With two bodies the anchor is their midpoint, (p1 + p2) × 0.5; the goal position
                // and target are that anchor plus PosOffset and TargetOffset.
                TargetBody1.GetPosition( tempV );
                if ( TargetBody2 != null )
                {
                    TargetBody2.GetPosition( tempV2 );
                    tempV.SetAs_Add( tempV, tempV2 );
                    temp = 0.5f;
                    tempV.SetAs_Multiply( tempV, ref temp );
                }
                tempV2.SetAs_Add( tempV, PosOffset );
                TargetCameraInfo.SetPosition( tempV2 );
                tempV2.SetAs_Add( tempV, TargetOffset );
                TargetCameraInfo.SetTarget( tempV2 );
            }

            bool UseVelocity = true;
            if ( UseVelocity )
                CameraInfo.SetPosition( PhysicsBody.Position );
            else
            {
                tempV.SetAs_Multiply( Velocity, ref SecondsElapsed );
                tempV.SetAs_Add( CameraInfo.Position, tempV );
                CameraInfo.SetPosition( tempV );
            }

            // The offset to the goal is clamped to length 8, then multiplied by 2.3 to form the
            // velocity, so speed grows with distance up to 18.4 units per second. Example: a goal
            // 4 units away gives 9.2, and one 20 units away gives 18.4.
            float MaxD = 8f;
            direction.SetAs_Subtract( TargetCameraInfo.Position, CameraInfo.Position );
            float tempLength;
            Vector3Class.LengthSq( direction, out tempLength );
            if ( tempLength > MaxD*MaxD )
            {
                direction.Normalize();
                direction.SetAs_Multiply( direction, ref MaxD );
            }

            Vector3Class.LengthSq( direction, out tempLength );
            // Below a squared length of 0.001 (about 0.03 units), velocity and force are zeroed so
            // the body comes to rest.
            if ( tempLength < 0.001f )
            {
                if ( UseVelocity )
                {
                    tempV.SetValue( 0, 0, 0 );
                    PhysicsBody.Velocity = tempV;
                    PhysicsBody.Force = tempV;
                }
                else
                {
                    Velocity.SetValue( 0, 0, 0 );
                }
            }
            else
            {
                tempLength = 2.3f;
                if ( UseVelocity )
                {
                    // The body is unfrozen before its velocity is set.
                    PhysicsBody.Frozen = false;
                    tempV.SetAs_Multiply( direction, ref tempLength );
                    PhysicsBody.Velocity = tempV;
                }
                else
                {
                    Velocity.SetAs_Multiply( direction, ref tempLength );
                }
            }

            // Each angle moves by rate × SecondsElapsed × remaining angle, so the turn slows as it
            // nears the goal. When the normalized difference exceeds π, the step is negated and
            // the angle becomes 2π minus it, so the turn goes the short way. If the step would
            // pass the remaining angle, the angle snaps to the goal. Example: rate 0.5, 0.02 s and
            // a 1 rad difference give a 0.01 rad step; a 5 rad difference gives −0.01 × 1.283 ≈
            // −0.0128.
            float rotationStep = RotationStep_Horizantal*SecondsElapsed;
            // Differences of 0.01 rad or less are left alone.
            if ( Rotation.FindMinimumDifference( TargetCameraInfo.RotationHorizantal, CameraInfo.RotationHorizantal ) > 0.01f )
            {
                float delta = Rotation.NormalizeAngle( TargetCameraInfo.RotationHorizantal - CameraInfo.RotationHorizantal );
                if ( delta > FloatMath.PI )
                {
                    rotationStep = -rotationStep;
                    delta = FloatMath.PI*2 - delta;
                }
                rotationStep = rotationStep*delta;
                if ( Math.Abs( rotationStep ) > delta )
                    CameraInfo.RotationHorizantal = TargetCameraInfo.RotationHorizantal;
                else
                    CameraInfo.RotationHorizantal += rotationStep;
            }
            // Same easing for the vertical angle, using its own rate.
            rotationStep = RotationStep_Vertical*SecondsElapsed;
            if ( Rotation.FindMinimumDifference( TargetCameraInfo.RotationVertical, CameraInfo.RotationVertical ) > 0.01f )
            {
                float delta = Rotation.NormalizeAngle( TargetCameraInfo.RotationVertical - CameraInfo.RotationVertical );
                if ( delta > FloatMath.PI )
                {
                    rotationStep = -rotationStep;
                    delta = FloatMath.PI*2 - delta;
                }
                rotationStep = rotationStep*delta;
                if ( Math.Abs( rotationStep ) > delta )
                    CameraInfo.RotationVertical = TargetCameraInfo.RotationVertical;
                else
                    CameraInfo.RotationVertical += rotationStep;
            }
        }

        /// <summary>
        /// Keeps the live and goal states on the same aspect ratio.
        /// </summary>
        public void UpdateAspectRatio( float Ratio )
        {
            CameraInfo.AspectRatio = Ratio;
            TargetCameraInfo.AspectRatio = Ratio;
        }

        /// <summary>
        /// Hands out a new ID that every ID-taking setter must then present. Calling this while
        /// already locked throws, and the overloads without an ID stop working until UnLock.
        /// </summary>
        public Guid Lock()
        {
            if ( LockID != Guid.Empty )
                throw new Exception( "Double Lock On Camera" );
            LockID = Guid.NewGuid();
            return LockID;
        }

        /// <summary>
        /// Only the holder's ID releases the lock; any other ID is ignored without error.
        /// </summary>
        public void UnLock( Guid ID )
        {
            if ( ID != LockID )
                return;
            LockID = Guid.Empty;
        }

        public override MatrixClass NonScaledTransform
        {
            // The entity's transform is the body's transform.
            get { return PhysicsBody.NonScaledTransform; }
        }

        public override void SetNonScaledTransform( MatrixClass Value )
        {
            throw new Exception( "The method or operation is not implemented." );
        }

        public override bool IsVisibleByCamera
        {
            get { return false; }
        }

        public override GameItemTypes ItemType
        {
            get { return GameItemTypes.Camera; }
        }

        public override void GetDrawableObjects( ExtendableArray<AlphaMeshClass>[] MeshLevels )
        {
        }

        public override void Draw( DrawOrder Level )
        {
            throw new Exception( "The method or operation is not implemented." );
        }

        public override void DrawAll( bool DrawWireFrame )
        {
        }


        public override void DrawExtras( bool DrawPhysics, bool DrawBones, bool DrawWireFrame )
        {
        }

        public override void HitPhysicsBoundary()
        {
        }

        public void RenderThreadAnimate( float SecondsElapsed )
        {
        }

        /// <summary>
        /// Only the live CameraInfo is changed; TargetCameraInfo keeps its planes.
        /// </summary>
        public void UpdateZPlanes( float ZNearPlane, float ZFarPlane )
        {
            CameraInfo.ZNearPlane = ZNearPlane;
            CameraInfo.ZFarPlane = ZFarPlane;            
        }
    }
}
