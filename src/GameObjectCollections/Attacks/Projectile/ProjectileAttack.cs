/*
 * Runs a launched projectile built from an invisible attack sphere and a visible rigid body, plus
 * optional trail and final-explosion particle machines that the collection finds by index. Launch
 * orients and fires the rigid body and connects the sphere and trail to it. Animate then advances
 * a DisposeLevel state machine and a non-attack collision countdown. OnCollisionBegin decides,
 * from which of the two bodies was hit and by what, whether BeginDispose ends the flight. Init
 * returns every child to an idle state, so a projectile with DisposeOnCollision false can be
 * launched again.
 */
using System;
using System.Collections.Generic;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine;
using GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume;
using Base3DWrappers;
using MadPhysicsDefinitions;
using MadPhysicsDefinitions.Bodies;
using Utilities;
using MadPhysicsDefinitions.Primitives;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;
using System.IO;
using GameObjects;


namespace GameObjectCollections.Attacks.Projectile
{
    public class ProjectileAttack : BaseCollection, AttackInterface
    {

        /// <summary>
        /// Multiplier on the launch Direction that gives the initial velocity in Launch.
        /// </summary>
        public float Speed=1;

        /// <summary>
        /// Transform from the rigid body's connection sphere to the attack sphere, applied when
        /// Launch connects the two.
        /// </summary>
        protected MatrixClass AttackSphereOffset=MatrixClass.CreateFromIdentity();
        /// <summary>
        /// Base damage. AttackPower scales it, while energy exchanges in OnCollisionBegin subtract
        /// this raw value.
        /// </summary>
        protected int attackPower = 1;
        /// <summary>
        /// When true the projectile disposes itself after finishing; when false it only disables
        /// itself, and Dispose returns early unless it has a parent that is already disposed.
        /// </summary>
        public bool DisposeOnCollision=true;

        /// <summary>
        /// Index into CollectionNodes of the trail particle machine, or -1 for none; PMOffset is
        /// only read or written when the index is non-negative.
        /// </summary>
        protected int PMIndex = -1;
        protected MatrixClass PMOffset;
        /// <summary>
        /// Index of the particle machine that BeginDispose restarts at the impact point, or -1 for
        /// none.
        /// </summary>
        protected int FinalExplosionIndex = -1;
        protected MatrixClass FinalExplosionOffset;
        /// <summary>
        /// Seconds the projectile may keep flying after its first non-projectile hit; zero or less
        /// ends the flight on the first such hit.
        /// </summary>
        protected float NonAttackCollisionTime;
        /// <summary>
        /// Countdown started by that first hit; any negative value means it is not running.
        /// </summary>
        private float nonAttackCollisionTimer = -1;
        /// <summary>
        /// Seconds since the last Launch, accumulated in Animate.
        /// </summary>
        public float LaunchTimer = 0;

        protected VibroClass Vibrate;
        protected CameraShakeClass CameraShake;

        public GameObjects.SoundWrapper FlyingSound;
        public GameObjects.SoundWrapper FinalSound;
        /// <summary>
        /// Energy pool used against other projectiles; any negative value means this projectile has
        /// no pool (see OnCollisionBegin).
        /// </summary>
        public int TotalEnergy = -1;
        public float PowerMultiplyer = 1;
        public bool PenetrateZombies;
        /// <summary>
        /// Remaining energy for the current flight, refilled from TotalEnergy by Launch.
        /// </summary>
        int Energy;
        /// <summary>
        /// 0 while flying; 1 and 2 keep the attack sphere alive until the next Animate; 3 waits for
        /// the final explosion before finishing.
        /// </summary>
        int DisposeLevel;
        internal AttackTeams attackTeam;

        /// <summary>
        /// Node 0 is the attack sphere and node 1 the rigid body; the AttackSphere and RigidObj
        /// accessors depend on this order.
        /// </summary>
        public ProjectileAttack(GameInstance GameInstance, EntityNameStruct RigidBody)
            : base(GameInstance)
        {
            AddObject_Instant(AttackUtilities.CreateAttackSphere(GameInstance, Base3DWrappers.Vector3Class.Create(.1f, .1f, .1f), PrimitiveTypes.Sphere));

            AddObject_Instant(GameObjects.Entity.GameObject.Create(GameInstance, GameObjects.GameItemTypes.RigidBody, RigidBody));

            Init();
        }


        /// <summary>
        /// Disables the sphere, the body and both particle machines and stops the flying sound.
        /// Only Launch turns them back on.
        /// </summary>
        void Init()
        {
            AttackSphere.Enabled = false;
            RigidObj.Enabled = false;

            if (FinalExplosion != null)
                FinalExplosion.Enabled = false;

            if (ParticleMachine != null)
                ParticleMachine.Enabled = false;

            if (FlyingSound != null && FlyingSound.IsPlaying)
            {
                FlyingSound.Stop();
                FlyingSound.DebugLoopTest();
            }
        }

  

        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                
                base.Enabled = value;

                // Init runs after every assignment, so even Enabled = true leaves the children off
                // until the next Launch.
                Init();
            }
        }

        public int AttackPower
        {
            get
            {
                // Truncated toward zero: attackPower 3 with PowerMultiplyer 1.5 gives 4.5,
                // returned as 4.
                return (int)(attackPower * this.PowerMultiplyer);
            }
        }

        public bool UsesGravity
        {
            get
            {
                // False when gravity is switched off or when the gravity direction vector is
                // empty.
                return  RigidObj.PhysicsBody.UseGravity && !RigidObj.PhysicsBody.GravityDirection.IsEmpty();
            }
        }


        protected GameEmptyPhysicsVolume AttackSphere
        {
            get
            {
                return (GameEmptyPhysicsVolume)CollectionNodes[0];
            }
        }

        public GameRigidBody RigidObj
        {
            get
            {
                return (GameRigidBody)CollectionNodes[1];
            }
        }

        protected GameParticleMachine ParticleMachine
        {
            get
            {
                if (this.PMIndex >= 0)
                {
                    return (GameParticleMachine)CollectionNodes[this.PMIndex];
                }
                return null;
            }
        }

        public override CollectionTypes CollectionType
        {
            get { return CollectionTypes.ProjectileAttack; }
        }

        protected GameParticleMachine FinalExplosion
        {
            get
            {
                if (this.FinalExplosionIndex >= 0)
                {
                    return (GameParticleMachine)CollectionNodes[this.FinalExplosionIndex];
                }
                return null;
            }
        }

        public override void Dispose()
        {
            // With DisposeOnCollision false the projectile is kept for reuse, so disposal goes
            // ahead only once a parent exists and is already disposed.
            if (DisposeOnCollision==false)
            {
                if (ParentObject==null || !ParentObject.Disposed)
                    return ;
            }
            if (FlyingSound != null)
                FlyingSound.Dispose();
            if(FinalSound!=null)
                FinalSound.Dispose();

            base.Dispose();
        }

        public ProjectileAttack Clone()
        {
            // Builds a new instance from the same item name, then idles it with Init so it is
            // ready for Launch.
            ProjectileAttack pa=(ProjectileAttack)Create(GameInstance,  this.ItemName, CollectionTypes.ProjectileAttack);
            pa.Init();
            return pa;
        }



        public AttackTeams AttackTeam
        {
            get { return attackTeam; }
        }
        
        /// <summary>
        /// Copies configuration only. Sound, vibration and camera-shake objects are shared by
        /// reference with BaseAttack. Per-flight state is left for Launch to set, and
        /// DisposeOnCollision and the attack team keep their defaults.
        /// </summary>
        public ProjectileAttack(ProjectileAttack BaseAttack)
            : base(BaseAttack)
        {
            this.Speed = BaseAttack.Speed;

            this.AttackSphereOffset = BaseAttack.AttackSphereOffset;

            this.PMIndex = BaseAttack.PMIndex;
            this.PMOffset = BaseAttack.PMOffset;

            this.attackPower = BaseAttack.attackPower;
            
            this.FinalExplosionIndex = BaseAttack.FinalExplosionIndex;
            this.FinalExplosionOffset = BaseAttack.FinalExplosionOffset;

             this.NonAttackCollisionTime = BaseAttack.NonAttackCollisionTime;

             this.Vibrate = BaseAttack.Vibrate;
             this.CameraShake = BaseAttack.CameraShake;

             this.FlyingSound = BaseAttack.FlyingSound;
             this.FinalSound = BaseAttack.FinalSound;

             this.TotalEnergy = BaseAttack.TotalEnergy;
             this.PenetrateZombies = BaseAttack.PenetrateZombies;

             // Reads through UsesGravity, so a base whose gravity direction is empty yields a copy
             // with gravity off.
             RigidObj.PhysicsBody.UseGravity = BaseAttack.UsesGravity;
        }

        /// <summary>
        /// Fields are read in exactly the order Write emits them; each optional part is preceded by
        /// an index or a boolean flag.
        /// </summary>
        public ProjectileAttack(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
            this.Speed = breader.ReadSingle();
            RigidObj.PhysicsBody.UseGravity = breader.ReadBoolean();


            SerialUtilities.ReadMatrix(breader, this.AttackSphereOffset);

            this.PMIndex = breader.ReadInt32();
            if (this.PMIndex >= 0)
            {
                PMOffset = SerialUtilities.ReadMatrix(breader);
            }

            this.attackPower = breader.ReadInt32();

          

            this.FinalExplosionIndex = breader.ReadInt32();
            // Gated on FinalExplosion, the same test Write uses, so the optional offset is read
            // only when it was written.
            if (this.FinalExplosion != null)
            {
                this.FinalExplosionOffset = SerialUtilities.ReadMatrix(breader);
            }

            this.NonAttackCollisionTime = breader.ReadSingle();

            if (breader.ReadBoolean())
            {
                Vibrate = new VibroClass(breader);
            }
            if (breader.ReadBoolean())
            {
                CameraShake = new CameraShakeClass(breader);
            }

            this.TotalEnergy = breader.ReadInt32();

            if (breader.ReadBoolean())
            {
                FlyingSound = new SoundWrapper(breader, GameInstance);
                FlyingSound.DebugLoopTest();
            }
            if (breader.ReadBoolean())
            {
                FinalSound = new SoundWrapper(breader, GameInstance);
            }

            this.PenetrateZombies = breader.ReadBoolean();

            // Leaves the loaded projectile idle until Launch.
            Init();
        }





        /// <summary>
        /// After the base data come speed, gravity flag, sphere offset, trail index and optional
        /// offset, attack power, explosion index and optional offset, non-attack time, flagged
        /// vibration and camera shake, total energy, flagged flying and final sounds, and the
        /// zombie flag.
        /// </summary>
        public override void Write(System.IO.BinaryWriter bwriter)
        {
            base.Write(bwriter);
            bwriter.Write(Speed);
            bwriter.Write( RigidObj.PhysicsBody.UseGravity);

            SerialUtilities.Write(bwriter, AttackSphereOffset);

            bwriter.Write(PMIndex);
            if (this.PMIndex >= 0)
            {
                SerialUtilities.Write(bwriter, this.PMOffset);
            }
            
            bwriter.Write(this.attackPower);
            
            bwriter.Write(FinalExplosionIndex);
            if (this.FinalExplosion != null)
            {
                SerialUtilities.Write(bwriter, FinalExplosionOffset);
            }

            bwriter.Write(NonAttackCollisionTime);
            
            if (Vibrate == null)
                bwriter.Write(false);
            else
            {
                bwriter.Write(true);
                Vibrate.Write(bwriter);
            }

            
            if (CameraShake == null)
                bwriter.Write(false);
            else
            {
                bwriter.Write(true);
                CameraShake.Write(bwriter);
            }


            bwriter.Write(this.TotalEnergy);
            if (FlyingSound == null)
                bwriter.Write(false);
            else
            {
                bwriter.Write(true);
                FlyingSound.Write(bwriter);
            }
            if (FinalSound == null)
                bwriter.Write(false);
            else
            {
                bwriter.Write(true);
                FinalSound.Write(bwriter);
            }
            
            bwriter.Write(this.PenetrateZombies);
        }

        public void Launch(Base3DWrappers.Vector3Class Position, Base3DWrappers.Vector3Class Direction, Base3DWrappers.Vector3Class XZPathTangent)
        {
            Launch(Position, Direction, 0, XZPathTangent);
        }
        public void Launch(Base3DWrappers.Vector3Class Position, Base3DWrappers.Vector3Class Direction, float VelocityOffset, Base3DWrappers.Vector3Class XZPathTangent)
        {
            // Resets per-flight state so a reused projectile starts fresh: no disposal in
            // progress, no countdown running, full energy.
            LaunchTimer = 0;

            this.DisposeLevel = 0;

            nonAttackCollisionTimer = -1;

            this.Energy = this.TotalEnergy;

            // Yaw comes from the horizontal path tangent and pitch from the reversed direction.
            float yaw = Utilities.Rotation.Horizantal_Rotation(XZPathTangent);

            tempV.SetValue(Direction);
            tempV.Negate();

            float pitch = Utilities.Rotation.Vertical_Rotation(tempV, Base3DWrappers.GlobalTempValues.AnimateThread.TempVector3_1);


            // Up crossed with the tangent gives a horizontal side vector. A direction leaning
            // toward that side mirrors the pitch to PI minus pitch, so a pitch of 0.3 becomes
            // about 2.84 before normalizing.
            tempV.SetValue(0, 1, 0);

            tempV.SetAs_Cross(tempV, XZPathTangent);

            Base3DWrappers.Vector3Class.Dot(tempV, Direction, out temp);
            if (temp > 0)
            {
                pitch = FloatMath.PI - pitch;
                pitch = Utilities.Rotation.NormalizeAngle(pitch);
            }

            // Rolls the body half a turn when the tangent points toward positive Z.
            if (XZPathTangent.Z > 0)
                tempM.SetAs_RotationZ(FloatMath.PI);
            else
                tempM.SetAs_RotationZ(0);

            Base3DWrappers.GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_RotationX(pitch);
            Base3DWrappers.GlobalTempValues.AnimateThread.TempMatrix_2.SetAs_RotationY(yaw);
            Base3DWrappers.GlobalTempValues.AnimateThread.TempMatrix_3.SetAs_Translation(Position);

            // Combines roll, pitch, yaw and the translation to Position into the body's world
            // transform.
            tempM.SetAs_Multiply(tempM, Base3DWrappers.GlobalTempValues.AnimateThread.TempMatrix_1, Base3DWrappers.GlobalTempValues.AnimateThread.TempMatrix_2, Base3DWrappers.GlobalTempValues.AnimateThread.TempMatrix_3);
           

            RigidObj.SetNonScaledTransform(tempM);

            RigidObj.Enabled = true;
            RigidObj.PhysicsBody.UseLinearDamping = false;
            
            // The rigid body raises collision notifications only when a non-attack grace time is
            // configured.
            if (NonAttackCollisionTime > 0)
            {
                this.RigidObj.PhysicsBody.CollisionMode = CollisionModes.AllowCollidable | CollisionModes.RaiseNotification;
            }
            else
            {
                this.RigidObj.PhysicsBody.CollisionMode = CollisionModes.AllowCollidable ;
            }
            

            // The body collides only with visible bodies of the Default type.
            RigidObj.PhysicsBody.ClearAllowedCollision();
            RigidObj.PhysicsBody.AddAllowedCollision((int)PhysicsTypes.Default);

            RigidObj.PhysicsBody.OnlyCollideWithVisible = true;

            // Keeps the body awake for the whole flight.
            RigidObj.PhysicsBody.Frozen = false;
            RigidObj.PhysicsBody.AutoFreeze = false;

            VelocityOffset = 0;
            // The velocity is Direction scaled by Speed; Direction (0,0,1) with Speed 20 gives
            // (0,0,20).
            temp = VelocityOffset + Speed;

            tempV.SetAs_Multiply(Direction, ref temp);
            RigidObj.PhysicsBody.Velocity = tempV;
           
            
            
            // The sphere is typed Attack, reports hits only from DamageSphere bodies, and is
            // connected to the body so it follows it.
            AttackSphere.Enabled = true;
            AttackSphere.PhysicsBody.CollisionMode = CollisionModes.RaiseNotification | CollisionModes.AllowCollidable;
            AttackSphere.PhysicsBody.ClearAllowedCollision();
            AttackSphere.PhysicsBody.AddAllowedCollision((int)PhysicsTypes.DamageSphere);

            AttackSphere.PhysicsBody.PhysicsType = (int)PhysicsTypes.Attack;

            AttackSphere.Connect(RigidObj.GlobalConnectionSphere, AttackSphereOffset);
            AttackSphere.PhysicsBody.OnlyCollideWithVisible = true;

            // The trail restarts and is attached to the body at PMOffset.
            if (ParticleMachine != null)
            {
                ParticleMachine.Enabled = true;
                ParticleMachine.Reset(true);
                ParticleMachine.Connect(RigidObj.GlobalConnectionSphere, PMOffset);
            }

            if (FlyingSound != null)
                FlyingSound.Play(true, true);

            VisibleCheck();
        }

        public override void Animate(float SecondsElapsed)
        {
            
            // A disabled projectile does nothing; this is also how a finished reusable projectile
            // idles.
            if (!Enabled)
                return;

            base.Animate(SecondsElapsed);

            LaunchTimer += SecondsElapsed;

            // Leaving visibility ends the flight without an explosion, sound or DisposeLevel
            // change: only the body and sphere turn off, and the trail stops emitting.
            if (RigidObj.Enabled && !RigidObj.VisibleCheckResult)
            {
                RigidObj.Enabled = false;
                AttackSphere.Enabled = false;

                if(ParticleMachine!=null)
                    ParticleMachine.StopEmitting();
            }
            
            // Once the body is off, the projectile finishes only when the trail and the final
            // explosion are each absent, disabled or dead.
            if (!RigidObj.Enabled)
            {
                if (ParticleMachine==null || !ParticleMachine.Enabled || ParticleMachine.IsDead)
                {
                    if (FinalExplosion == null || !FinalExplosion.Enabled || FinalExplosion.IsDead)
                    {
                        
                        if (DisposeOnCollision)
                            Dispose();
                        else
                            Enabled = false;
                        return;
                    }
                }
            }

           
            // Level 1 falls through to level 2 in the same call. A non-immediate end therefore
            // keeps the attack sphere enabled until the next Animate call after BeginDispose.
            if (DisposeLevel == 1)
            {
                DisposeLevel++;
            }
            if (DisposeLevel == 2)
            {
                AttackSphere.Enabled = false;
                DisposeLevel++;
                return;
            }
            // Level 3 finishes as soon as there is no final explosion or it is dead, without
            // waiting for the trail.
            if (DisposeLevel == 3)
            {
                if (FinalExplosion == null || FinalExplosion.IsDead)
                {
                    
                    if (DisposeOnCollision)
                        Dispose();
                    else
                        Enabled = false;
                    return;
                }
            }


            // The grace countdown runs only in flight and ends the flight without an immediate
            // sphere shutdown. With NonAttackCollisionTime 0.5 and 0.2-second frames it reaches
            // -0.1 and ends on the third frame after the first hit.
            if (DisposeLevel == 0)
            {
                if (nonAttackCollisionTimer >= 0)
                {
                    nonAttackCollisionTimer -= SecondsElapsed;
                    if (nonAttackCollisionTimer < 0)
                        BeginDispose(false);
                }
            }
        }



        /// <summary>
        /// Ignores hits while disposed, disabled or already ending, and hits from objects under the
        /// same top-level parent. Also ignores physics volumes other than Boundary, and zombies
        /// when PenetrateZombies is set.
        /// </summary>
        public override void OnCollisionBegin(MadPhysicsDefinitions.Bodies.PhysicsBody HitBody, GameObjects.Entity.GameObject GameObject, List<CollisionInfoClass> Info)
        {
            if (Disposed)
                return;
            if (!Enabled)
                return;
            if (DisposeLevel > 0)
                return;
            
            if (GameObject.TopLevelParent == this.TopLevelParent)
                return;

            if (GameObject.ItemType == GameObjects.GameItemTypes.PhysicsVolume)
            {
                if (GameObject.AsPhysicsEntity.PhysicsBody.PhysicsType != (int)PhysicsTypes.Boundary)
                    return;
            }
            if (PenetrateZombies)
            {
                if (GameObject.TopLevelParent is GameObjectCollections.CharacterController.Zombie.ZombieCharacter)
                    return;
            }

            // A hit on the body from another projectile is an energy exchange. A pooled projectile
            // hit by a non-pooled one loses the other's raw attackPower and ends below zero; a
            // non-pooled one hit by a pooled one ends at once; same kinds pass through.
            // TotalEnergy 3 hit twice by power 2 goes to 1, then -1.
            if (HitBody == RigidObj.PhysicsBody)
            {
                if (GameObject.ParentObject is ProjectileAttack)
                {
                    if (((ProjectileAttack)GameObject.ParentObject).TotalEnergy < 0 && TotalEnergy >= 0)
                    {
                        Energy -= ((ProjectileAttack)GameObject.ParentObject).attackPower;
                        if (Energy < 0)
                            BeginDispose(true);
                    }
                    else if (((ProjectileAttack)GameObject.ParentObject).TotalEnergy >= 0 && TotalEnergy < 0)
                    {
                        BeginDispose(true);
                    }
                }
                else
                {
                    // Any other hit on the body starts the grace countdown if one is configured
                    // and not running; otherwise, including a second hit during the countdown, the
                    // flight ends.
                    if (NonAttackCollisionTime > 0 && nonAttackCollisionTimer < 0)
                    {
                        nonAttackCollisionTimer = NonAttackCollisionTime;
                    }
                    else
                        BeginDispose(false);
                }
            }
            else if (HitBody == AttackSphere.PhysicsBody)
            {
                // The attack sphere touched a DamageSphere body, so the flight ends immediately.
                BeginDispose(true);
            }
            else
                throw new Exception("Projectile Logic Error asd8u98");
        }

        /// <summary>
        /// Turns the body off, restarts the final explosion at the body's position, stops trail
        /// emission, swaps the flying sound for the final sound, and triggers vibration and camera
        /// shake when configured. Immediate shuts the sphere now and jumps to level 3; otherwise
        /// level 1 lets Animate shut it on its next call.
        /// </summary>
        protected void BeginDispose( bool Immediate)
        {
            RigidObj.Enabled = false;

            if (FinalExplosion != null)
            {
                FinalExplosion.Enabled = true;
                FinalExplosion.Reset();
                FinalExplosion.SetPosition(this.RigidObj.Position);
            }

            if (ParticleMachine != null)
            {
                ParticleMachine.StopEmitting();
            }

            if (FlyingSound != null && FlyingSound.IsPlaying)
                FlyingSound.Stop();
            if( FinalSound != null)
                FinalSound.Play(false);


            if (Vibrate != null)
                GameInstance.Scene.Vibrate(ControllerIndex, Vibrate);

            if (CameraShake != null)
                GameInstance.Scene.CameraShake(CameraShake);
            
            if (Immediate)
            {
                AttackSphere.Enabled = false;
                DisposeLevel= 3;
            }
            else
            {
                DisposeLevel = 1;
            }
        }

        public override void HitPhysicsBoundary()
        {
            // Disabling runs Init, which idles every child.
            Enabled = false;
        }
    }
}
