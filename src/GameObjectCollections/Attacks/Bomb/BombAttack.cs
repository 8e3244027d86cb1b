/*
 * Runs a timed bomb. Launch throws a rigid body with a lit fuse, and a timer fires the blast after
 * FuseTime. The blast enables a damage-testing sphere and effects for BlastDuration, and
 * OnBlastEnd then shuts them down or disposes the whole collection. Node 0 of the collection is
 * the attack sphere and node 1 is the rigid body, while particle machines, light and splatter sit
 * at serialized node indices where a negative value means absent. The flags GroundCollide,
 * Deactivated, BlastFinished and LaunchReady carry state between timer callbacks, physics
 * callbacks and Animate.
 */
using System.Collections.Generic;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Light;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.SplatterEntity;
using GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody;
using Base3DWrappers;
using Utilities;
using MadPhysicsDefinitions;
using MadPhysicsDefinitions.Primitives;
using MadPhysicsDefinitions.Bodies;
using EvteLor.Definitions.MadMesh;
using GameObjectCollections.Level;

namespace GameObjectCollections.Attacks.Bomb
{
    public class BombAttack : BaseCollection, AttackInterface
    {
        /// <summary>
        /// When true, both the end of a blast and leaving the physics boundary dispose the whole
        /// collection; when false the bomb stays alive for reuse and Animate later restores
        /// LaunchReady.
        /// </summary>
        public bool                 DisposeOnBlast = true;

        /// <summary>
        /// Node index of the splatter entity, or -1 for none; FusePMIndex, BlastPMIndex and
        /// BlastLightIndex follow the same rule through their accessors.
        /// </summary>
        protected int               SplatterIndex = -1;

        protected float             FuseTime = 3.0f;
        private bool                Deactivated = false;
        /// <summary>
        /// Incremented on every Launch; each scheduled blast remembers the value it saw and fires
        /// only if no later launch has happened since.
        /// </summary>
        private int                 LaunchCount = 0;
        private EventTimer.EventTimerElapsedDelegateF   OnLightsOffDel;
        /// <summary>
        /// False from Launch until the blast has ended and its particle machine has finished, as
        /// checked in Animate.
        /// </summary>
        public bool                 LaunchReady = true;
        /// <summary>
        /// Zero vector used as the default XZ constraint and assigned as the body velocity when it
        /// lands on a zero-mass body.
        /// </summary>
        private Vector3Class        EmptyVector = Vector3Class.Create(0, 0, 0);
        private Vector3Class        tempV2 = Vector3Class.Create();
        /// <summary>
        /// Set by the first ground contact of a launch so the ground sound, vibration and shake
        /// play once per throw; Launch clears it.
        /// </summary>
        private bool                GroundCollide = false;

        protected float             BlastDuration = 2.0f;
        /// <summary>
        /// Starts true so a bomb that has never been launched counts as finished.
        /// </summary>
        private bool                BlastFinished = true;
        private EventTimer.EventTimerElapsedDelegateF    OnBlastEndDel;

        public float                PowerMultiplyer = 1.0f;

        protected SoundWrapper FuseSound;
        protected SoundWrapper BlastSound;
        /// <summary>
        /// Transforms applied to the rigid body's position to place the attack sphere, the fuse
        /// particles and the blast particles.
        /// </summary>
        protected MatrixClass AttackSphereOffset = MatrixClass.CreateFromIdentity();
        protected MatrixClass FuseParticleOffset = MatrixClass.CreateFromIdentity();
        protected MatrixClass BlastParticleOffset = MatrixClass.CreateFromIdentity();

        protected int FusePMIndex = -1;
        protected int BlastPMIndex = -1;
        protected int attackPower = 1;

        protected int BlastLightIndex = -1;
        protected MatrixClass BlastLightOffset;
        /// <summary>
        /// Seconds the blast light stays on before OnLightsOff disables it.
        /// </summary>
        protected float BlastLightDuaration = 0.2f;

        protected SoundWrapper     GroundCollideSound;
        protected VibroClass       GroundCollideVibrate;
        protected CameraShakeClass GroundCollideCameraShake;

        protected VibroClass       BlastVibrate;
        protected CameraShakeClass BlastCameraShake;

        /// <summary>
        /// Copies every serialized setting of BaseAttack, leaving runtime flags and counters at
        /// their field defaults.
        /// </summary>
        public BombAttack(BombAttack BaseAttack)
            : base(BaseAttack)
        {
            AttackSphereOffset = BaseAttack.AttackSphereOffset;
            BlastParticleOffset = BaseAttack.BlastParticleOffset;
            FuseParticleOffset = BaseAttack.FuseParticleOffset;
            attackPower = BaseAttack.attackPower;
            FuseTime = BaseAttack.FuseTime;
            BlastDuration = BaseAttack.BlastDuration;
            FuseSound = BaseAttack.FuseSound;
            BlastSound = BaseAttack.BlastSound;
            FusePMIndex = BaseAttack.FusePMIndex;
            BlastPMIndex = BaseAttack.BlastPMIndex;
            BlastVibrate = BaseAttack.BlastVibrate;
            BlastCameraShake = BaseAttack.BlastCameraShake;
            BlastLightDuaration = BaseAttack.BlastLightDuaration;
            BlastLightIndex = BaseAttack.BlastLightIndex;
            BlastLightOffset = BaseAttack.BlastLightOffset;
            GroundCollideCameraShake = BaseAttack.GroundCollideCameraShake;
            GroundCollideSound = BaseAttack.GroundCollideSound;
            GroundCollideVibrate = BaseAttack.GroundCollideVibrate;
            SplatterIndex = BaseAttack.SplatterIndex;
        }

        /// <summary>
        /// Reads settings in exactly the order Write emits them after the base data; a change to
        /// one side must be mirrored in the other or every later field is read from the wrong
        /// bytes.
        /// </summary>
        public BombAttack(GameInstance GameInstance, System.IO.BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
            FuseTime = breader.ReadSingle();
            BlastDuration = breader.ReadSingle();
            SerialUtilities.ReadMatrix(breader, AttackSphereOffset);
            SerialUtilities.ReadMatrix(breader, FuseParticleOffset);
            SerialUtilities.ReadMatrix(breader, BlastParticleOffset);
            attackPower = breader.ReadInt32();
            FuseSound = new SoundWrapper(breader, GameInstance);
            FuseSound.DebugLoopTest();
            BlastSound = new SoundWrapper(breader, GameInstance);
            FusePMIndex = breader.ReadInt32();
            BlastPMIndex = breader.ReadInt32();
            // Each optional effect is preceded by a boolean presence flag; when it is false
            // nothing more is stored and the field stays null.
            if (breader.ReadBoolean() == true)
            {
                BlastVibrate = new VibroClass(breader);
            }
            if (breader.ReadBoolean() == true)
            {
                BlastCameraShake = new CameraShakeClass(breader);
            }
            BlastLightIndex = breader.ReadInt32();
            // Light offset and duration are stored only when a light node exists, matching the
            // same test in Write.
            if (BlastLightIndex >= 0)
            {
                BlastLightOffset = SerialUtilities.ReadMatrix(breader);
                BlastLightDuaration = breader.ReadSingle();
            }
            GroundCollideSound = new SoundWrapper(breader, GameInstance);
            if (breader.ReadBoolean() == true)
            {
                GroundCollideVibrate = new VibroClass(breader);
            }
            if (breader.ReadBoolean() == true)
            {
                GroundCollideCameraShake = new CameraShakeClass(breader);
            }

            SplatterIndex = breader.ReadInt32();

            // Disables the parts and binds the timer delegates now that the nodes are loaded.
            Init();
        }

        public override void Write(System.IO.BinaryWriter bwriter)
        {
            base.Write(bwriter);
            bwriter.Write(FuseTime);
            bwriter.Write(BlastDuration);
            SerialUtilities.Write(bwriter, AttackSphereOffset);
            SerialUtilities.Write(bwriter, FuseParticleOffset);
            SerialUtilities.Write(bwriter, BlastParticleOffset);
            bwriter.Write(attackPower);
            FuseSound.Write(bwriter);
            BlastSound.Write(bwriter);
            bwriter.Write(FusePMIndex);
            bwriter.Write(BlastPMIndex);

            if (BlastVibrate == null)
            {
                bwriter.Write(false);
            }
            else
            {
                bwriter.Write(true);
                BlastVibrate.Write(bwriter);
            }

            if (BlastCameraShake == null)
            {
                bwriter.Write(false);
            }
            else
            {
                bwriter.Write(true);
                BlastCameraShake.Write(bwriter);
            }

            bwriter.Write(BlastLightIndex);
            if (BlastLightIndex >= 0)
            {
                SerialUtilities.Write(bwriter, BlastLightOffset);
                bwriter.Write(BlastLightDuaration);
            }

            // An empty-named sound is created when none exists so the record always has a sound
            // block where the reader expects one.
            if (GroundCollideSound == null)
                GroundCollideSound = new SoundWrapper(GameInstance, new EntityNameStruct());
            GroundCollideSound.Write(bwriter);

            if (GroundCollideVibrate == null)
            {
                bwriter.Write(false);
            }
            else
            {
                bwriter.Write(true);
                GroundCollideVibrate.Write(bwriter);
            }

            if (GroundCollideCameraShake == null)
            {
                bwriter.Write(false);
            }
            else
            {
                bwriter.Write(true);
                GroundCollideCameraShake.Write(bwriter);
            }

            bwriter.Write(SplatterIndex);
        }

        public void Launch( Vector3Class Position, Vector3Class Velocity )
        {
            Launch(Position, Velocity, EmptyVector);
        }

        /// <summary>
        /// Resets the per-launch flags and schedules the blast. It then enables the rigid body as a
        /// bouncing physics object at Position moving with Velocity, and starts the fuse particles
        /// and the looping fuse sound.
        /// </summary>
        public void Launch( Vector3Class Position, Vector3Class Velocity, Vector3Class XZConstraint )
        {
            GroundCollide = false;
            Deactivated = false;
            LaunchReady = false;
            BlastFinished = false;

            // For example, launching at 0s and again at 1s with a 3s fuse makes LaunchCount 2; the
            // first timer fires at 3s with launchId 1 and does nothing, and the second blasts at
            // 4s.
            int launchId = ++LaunchCount;
            GameInstance.EventTimer.AddEvent(new EventTimer.EventTimerElapsedDelegateF(delegate() { if (launchId == LaunchCount) OnBlastBegin(); }), FuseTime);

            RigidObj.SetPosition(Position);
            RigidObj.Enabled = true;
            RigidObj.PhysicsBody.PhysicsType = (int)PhysicsTypes.BOUNCE;
            // Adds the kill-Z contact test to whatever collision mode the body already has.
            RigidObj.PhysicsBody.CollisionMode |= MadPhysicsDefinitions.Bodies.CollisionModes.KILLZ_CONTACT_TEST;
            RigidObj.PhysicsBody.Frozen = false;
            RigidObj.PhysicsBody.XZConstraint = XZConstraint;
            // Keeps the body from freezing itself while the fuse is burning.
            RigidObj.PhysicsBody.AutoFreeze = false;
            RigidObj.PhysicsBody.Velocity = Velocity;

            if (FuseParticleMachine != null)
            {
                FuseParticleMachine.Enabled = true;
                FuseParticleMachine.Reset();
                // Attaches the fuse particles to the body so they follow it at FuseParticleOffset.
                FuseParticleMachine.Connect(RigidObj.GlobalConnectionSphere, FuseParticleOffset);
            }

            FuseSound.Reset();
            FuseSound.Play(true);
        }

        /// <summary>
        /// Stops the fuse and any blast at once. The flag makes a still-pending blast timer return
        /// without effect, and the OnBlastEnd call here disposes the collection when DisposeOnBlast
        /// is set.
        /// </summary>
        public void Deactivate()
        {
            Deactivated = true;
            OnFuseEnd();
            OnBlastEnd();
        }

        /// <summary>
        /// Hides and stops the bomb body, fuse sound and fuse particles; used both by the blast and
        /// by Deactivate.
        /// </summary>
        private void OnFuseEnd()
        {
            RigidObj.Enabled = false;
            FuseSound.Stop();
            
            if (FuseParticleMachine != null)
            FuseParticleMachine.Enabled = false;
        }

        /// <summary>
        /// Runs when the fuse timer elapses for the current launch. It plays feedback, places and
        /// enables the damage sphere, starts the blast particles and sound, and schedules
        /// OnBlastEnd after BlastDuration.
        /// </summary>
        private void OnBlastBegin()
        {
            //bad timing
            if (Deactivated)
                return;

            OnFuseEnd();

            if (BlastVibrate != null)
            {
                GameInstance.Scene.Vibrate(this.ControllerIndex, BlastVibrate);
            }

            if (BlastCameraShake != null)
            {
                GameInstance.Scene.CameraShake(BlastCameraShake);
            }

            if (BlastLight != null)
            {
                BlastLight.Connect(RigidObj.GlobalConnectionSphere, BlastLightOffset);
                BlastLight.Enabled = true;
                // Schedules OnLightsOff so the flash lasts BlastLightDuaration seconds.
                GameInstance.EventTimer.AddEvent(OnLightsOffDel, BlastLightDuaration);
            }

            ParentObject = null;

            // The sphere goes where the body is now, shifted by AttackSphereOffset, and its
            // contacts are limited to DamageSphere bodies.
            tempV.SetAs_TransformCoordinate(RigidObj.Position, AttackSphereOffset);
            AttackSphere.SetPosition(tempV);
            AttackSphere.Enabled = true;
            AttackSphere.PhysicsBody.CollisionMode = MadPhysicsDefinitions.Bodies.CollisionModes.OTHER_CONTACT_TEST;
            AttackSphere.PhysicsBody.ClearAllowedCollision();
            AttackSphere.PhysicsBody.AddAllowedCollision((int)PhysicsTypes.DamageSphere);
            AttackSphere.PhysicsBody.PhysicsType = (int)PhysicsTypes.NONE;

            if (BlastParticleMachine != null)
            {
                // A second scratch vector keeps the particle position separate from the sphere
                // position computed above.
                tempV2.SetAs_TransformCoordinate(RigidObj.Position, BlastParticleOffset);
                BlastParticleMachine.SetPosition(tempV2);
                BlastParticleMachine.Enabled = true;
                BlastParticleMachine.Reset();
            }
            GameInstance.EventTimer.AddEvent(OnBlastEndDel, BlastDuration);

            BlastSound.Reset();
            BlastSound.Play(false);

            if (Splatter != null)
            {
                // A splatter that is already enabled and visible is left alone; otherwise it is
                // moved to the body and restarted.
                if (!Splatter.Enabled || !Splatter.VisibleCheckResult)
                {
                    Splatter.SetPosition(RigidObj.Position);
                    Splatter.Reset();
                    Splatter.Enabled = true;
                }
            }
        }

        private void OnLightsOff()
        {
            BlastLight.Enabled = false;
        }

        /// <summary>
        /// Plays ground-hit feedback at most once per launch; every later contact returns
        /// immediately.
        /// </summary>
        private void OnCollideWithGround()
        {
            if (GroundCollide)
                return;
            GroundCollide = true;

            if (GroundCollideVibrate != null)
            {
                GameInstance.Scene.Vibrate(ControllerIndex, GroundCollideVibrate);
            }

            if (GroundCollideCameraShake != null)
            {
                GameInstance.Scene.CameraShake(GroundCollideCameraShake);
            }

            GroundCollideSound.Reset();
            GroundCollideSound.Play(false);
        }

        /// <summary>
        /// Ends the damage window and marks the blast finished, which lets Animate restore
        /// LaunchReady once the particles are done.
        /// </summary>
        private void OnBlastEnd()
        {
            AttackSphere.Enabled = false;
            BlastFinished = true;

            if (DisposeOnBlast)
            {
                Dispose();
            }
        }

        public override void Animate(float SecondsElapsed)
        {
            base.Animate(SecondsElapsed);

            // When the bomb is not ready but its blast has ended, readiness returns as soon as
            // there is no blast particle machine, it is disabled, or it reports IsDead.
            if (!LaunchReady && BlastFinished)
            {
                if (BlastParticleMachine == null || !BlastParticleMachine.Enabled || BlastParticleMachine.IsDead)
                {
                    LaunchReady = true;
                }
            }
        }

        /// <summary>
        /// Leaving the physics bounds removes the bomb for good when DisposeOnBlast is set;
        /// otherwise it only disables the collection.
        /// </summary>
        public override void HitPhysicsBoundary()
        {
            if (DisposeOnBlast)
            {
                Dispose();
            }
            else
            {
                Enabled = false;
            }
        }

        /// <summary>
        /// Responds only to world-collidable rigid bodies outside this bomb's own top-level
        /// hierarchy. Hitting a zero-mass body stops the bomb dead, and every such hit goes to
        /// OnCollideWithGround, which acts only on the first.
        /// </summary>
        public override void OnCollisionBegin(PhysicsBody HitBody, GameObject GameObject, List<CollisionInfoClass> Info)
        {
            if (Disposed)
                return;

            if (GameObject.TopLevelParent == TopLevelParent)
                return;

            if (GameObject.ItemType == GameItemTypes.RigidBody && ((int)GameObject.AsRigidBody.PhysicsBody.CollisionMode & (int)MadPhysicsDefinitions.Bodies.CollisionModes.WORLD_COLLIDABLE) > 0)
            {
                if (GameObject.AsRigidBody.PhysicsBody.Mass == 0) //If i hit the ground, zero velocity.
                {
                    RigidObj.PhysicsBody.Velocity = EmptyVector;
                }

                OnCollideWithGround();
            }
        }

        /// <summary>
        /// Releases the three sound wrappers after the base cleanup.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            FuseSound.Dispose();
            BlastSound.Dispose();
            GroundCollideSound.Dispose();
        }

        #region AttackInterface Members


        public AttackTeams AttackTeam
        {
            get { return AttackTeams.None; }
        }
        #endregion

        /// <summary>
        /// Builds a bomb from a rigid body name. The attack sphere is added first and the body
        /// second, which makes them nodes 0 and 1 for AttackSphere and RigidObj.
        /// </summary>
        public BombAttack(GameInstance GameInstance, EntityNameStruct RigidBody)
            : base(GameInstance)
        {
            AddObject(AttackUtilities.CreateAttackSphere(GameInstance, Vector3Class.Create(0.1f, 0.1f, 0.1f), PrimitiveTypes.Sphere));
            AddObject(GameObject.Create(GameInstance, GameItemTypes.RigidBody, RigidBody));
            // Empty-named sounds give Launch, Write and Dispose an object to call on.
            FuseSound = new SoundWrapper(GameInstance, new EntityNameStruct());
            BlastSound = new SoundWrapper(GameInstance, new EntityNameStruct());
            GroundCollideSound = new SoundWrapper(GameInstance, new EntityNameStruct());

            Animate(0);

            Init();
        }

        /// <summary>
        /// Puts every part in the idle, disabled state and creates the delegates handed to the
        /// event timer; it must run before any blast so OnBlastEndDel and OnLightsOffDel are set.
        /// </summary>
        private void Init()
        {
            AttackSphere.Enabled = false;
            RigidObj.Enabled = false;

            if (FuseParticleMachine != null)
            FuseParticleMachine.Enabled = false;
            if (BlastParticleMachine != null)
            BlastParticleMachine.Enabled = false;
            if (BlastLight != null)
            BlastLight.Enabled = false;
            if (Splatter != null)
            Splatter.Enabled = false;

            this.OnBlastEndDel = new EventTimer.EventTimerElapsedDelegateF(OnBlastEnd);
            this.OnLightsOffDel = new EventTimer.EventTimerElapsedDelegateF(OnLightsOff);
        }


        /// <summary>
        /// Base power scaled by PowerMultiplyer and truncated toward zero; for example, 3 * 1.5 =
        /// 4.5 gives 4.
        /// </summary>
        public int AttackPower
        {
            get{return (int)(attackPower * PowerMultiplyer);}
        }

        protected GameEmptyPhysicsVolume AttackSphere
        {
            get { return (GameEmptyPhysicsVolume)CollectionNodes[0]; }
        }

        protected GameRigidBody RigidObj
        {
            get { return (GameRigidBody)CollectionNodes[1]; }
        }

        /// <summary>
        /// Node accessors cast by stored index; a negative index means the part is absent, and null
        /// is returned.
        /// </summary>
        protected GameParticleMachine FuseParticleMachine
        {
            get { if (FusePMIndex < 0) return null; return (GameParticleMachine)CollectionNodes[FusePMIndex]; }
        }

        protected GameSplatterEntity Splatter
        {
            get { if (SplatterIndex < 0) return null; return (GameSplatterEntity)CollectionNodes[SplatterIndex]; }
        }

        protected GameLight BlastLight
        {
            get { if (BlastLightIndex >= 0) return (GameLight)CollectionNodes[BlastLightIndex]; return null; }
        }

        protected GameParticleMachine BlastParticleMachine
        {
            get { if (BlastPMIndex < 0) return null; return (GameParticleMachine)CollectionNodes[BlastPMIndex]; }
        }

        #region BaseCollection Members


        public override CollectionTypes CollectionType
        {
            get { return CollectionTypes.BombAttack; }
        }


        #endregion

        #region TypeClones Members

        /// <summary>
        /// Creates a fresh bomb of the same item through the collection factory and runs Init so
        /// its parts start disabled.
        /// </summary>
        public BombAttack Clone()
        {
            BombAttack NewAttack = BaseCollection.Create(this.GameInstance, this.ItemName, CollectionTypes.BombAttack) as BombAttack;
            NewAttack.Init();
            return NewAttack;
        }

        #endregion

        #region AttackInterface Members

        /// <summary>
        /// Resetting this attack is the same as deactivating it.
        /// </summary>
        public void Reset()
        {
            Deactivate();
        }

        #endregion
    }
}
