/*
 * Drives a rotating gun that tracks the nearest enabled opponent, fires automatic bursts and can
 * be destroyed by projectiles and later repaired. Its parts sit in CollectionNodes: slot 0 is the
 * turning rigid body, slot 2 the destructible base and slot 3 a damage volume attached to the gun.
 * Activate supplies opponents and snaps the aim. Each Animate then runs OpponentCheck, which turns
 * the gun at RotationSpeed and starts or stops auto fire based on visibility, a pre-fire delay,
 * aim error and the wave's burst count. Projectile hits are passed to the base, and Deactivate and
 * Repair undo activation and damage.
 */
using System.Collections.Generic;
using System.IO;

using GameObjects;

using Base3DWrappers;

using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody;

using GameObjectCollections.InteractiveObjects;
using GameObjectCollections.Gun;
using GameObjectCollections.CharacterController;

using Utilities;

namespace GameObjectCollections.Turret
{
    public class GunTurret : GunAttack,SniperLockable
    {
        public GameRigidBody GunAccessory { get { return (GameRigidBody)CollectionNodes[0]; } }
        public override CollectionTypes CollectionType { get { return CollectionTypes.Turret; } }
       
        
        private bool finalized = false;
        /// <summary>
        /// Does nothing once the base is destroyed. The gun is constrained to the same XZ plane as
        /// the first opponent, so Opponents must have at least one element. The aim is snapped
        /// straight to the ideal angle instead of turning gradually. The pre-fire delay restarts.
        /// </summary>
        public  void Activate(UserCharacter[] Opponents)
        {
            if (GunBase.IsDestroyed)
            { return; }
           
            PreFireVisibleTimer = 0.0f;
            
            this.Opponents = Opponents;
                        
            BaseBody.PhysicsBody.XZConstraint = Opponents[0].CharacterNode.PhysicsBody.XZConstraint;
            
            SetTurretInitialTransform();
            SetRotationAngle(BaseBody.PhysicsBody.XZConstraintTangent, 0.0f);
            current_angle = GetIdealRotation(tangent);
            SetRotationAngle(tangent, current_angle);
        }
        /// <summary>
        /// Picks the enabled opponent closest to the gun by squared distance. If none is enabled,
        /// it still returns index 0. It returns null only after Deactivate has cleared Opponents,
        /// which is what makes Animate skip aiming.
        /// </summary>
        public UserCharacter Opponent
        {
            get
            {
                if (Opponents == null)
                { return null; }
                int index = 0;
                float closestdistance = float.MaxValue;
                for (int i = 0; i < Opponents.Length; i++)
                {
                    if (Opponents[i].Enabled)
                    {
                        Vector3Class.DistanceSq(Opponents[i].CharacterNode.Position, this.GunAccessory.Position, out temp);
                        if (temp < closestdistance)
                        {
                            index = i;
                            closestdistance = temp;
                        }
                    }
                }
                return Opponents[index];
            }
        }
        /// <summary>
        /// Returns the gun to angle 0, zeroes its XZ constraint, stops any fire in progress and
        /// deactivates projectiles already in flight.
        /// </summary>
        public void Deactivate()
        {
            Opponents = null;
            SetRotationAngle(BaseBody.PhysicsBody.XZConstraintTangent, 0.0f);
            tempV.SetValue(0, 0, 0);
            BaseBody.PhysicsBody.XZConstraint = tempV;
            if (firing)
            {
                EndAutoFire(); firing = false;
            }
            DeactivateAnyProjectiles();

        }
        protected Vector3Class CurrentDirection = Vector3Class.Create(0, 0, 0);
        protected MatrixClass TurretInitialTransform = MatrixClass.CreateFromIdentity();
        private Vector3Class axis = Vector3Class.Create(), pos = Vector3Class.Create();
        protected Vector3Class tangent = Vector3Class.Create();
        private Vector3Class t_pos = Vector3Class.Create(), o_pos = Vector3Class.Create();
        private Vector3Class dir = Vector3Class.Create();
        /// <summary>
        /// Stores the gun body's transform multiplied by the inverse of the base transform, which
        /// is the gun's offset relative to the base. SetRotationAngle multiplies this offset back
        /// onto the current base transform, so it must run before the first rotation.
        /// </summary>
        public void SetTurretInitialTransform()
        {
            GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_Inverse(GunBase.NonScaledTransform);
            tempM.SetAs_Multiply(GunAccessory.NonScaledTransform, GlobalTempValues.AnimateThread.TempMatrix_1);
            TurretInitialTransform.SetValue(tempM);
        }
        /// <summary>
        /// Rotates the gun body about TurretAxis's X axis, pivoting at TurretAxis's translation.
        /// The steps are: translate the pivot to the origin, rotate by angle, translate back, then
        /// apply the stored offset and the base transform. The firing direction is computed
        /// separately: the cross product of XZTangent and world up, turned about XZTangent by angle
        /// and negated. It is then passed to UpdateAutoFire together with the gun position.
        /// </summary>
        public void SetRotationAngle(Vector3Class XZTangent, float angle)
        {
            tempV.SetValue(1, 0, 0);
            axis.SetAs_TransformNormal(tempV, TurretAxis);
            TurretAxis.GetTranslation(pos);
            pos.Negate();
            GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_Translation(pos);
            GlobalTempValues.AnimateThread.TempMatrix_2.SetAs_RotationAxis(axis, angle);
            // Negating pos a second time restores the pivot for the inverse translation.
            pos.Negate();
            GlobalTempValues.AnimateThread.TempMatrix_3.SetAs_Translation(pos);

            tempM.SetAs_Multiply(GlobalTempValues.AnimateThread.TempMatrix_1, GlobalTempValues.AnimateThread.TempMatrix_2, GlobalTempValues.AnimateThread.TempMatrix_3);
            tempM.SetAs_Multiply(tempM, TurretInitialTransform, GunBase.NonScaledTransform);
            GunAccessory.SetNonScaledTransform(tempM);
            

            tempV.SetValue(0, 1, 0);
            tempV.SetAs_Cross(XZTangent, tempV);
            tempM.SetAs_RotationAxis(XZTangent, angle);
            CurrentDirection.SetAs_TransformNormal(tempV, tempM);
            CurrentDirection.Negate();
            GunAccessory.GetPosition(pos);
            UpdateAutoFire(CurrentDirection, XZTangent, pos);
        }
        public bool IsDestroyed { get { return GunBase.IsDestroyed; } }
        public GunTurretBase GunBase { get { return (GunTurretBase)CollectionNodes[2]; } }
        protected GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume.GameEmptyPhysicsVolume DamageVolume { get { return (GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume.GameEmptyPhysicsVolume)CollectionNodes[3]; } }

           
        /// <summary>
        /// After destruction the gun body is disabled once, when the base reports its final
        /// destroyed state. The finalized flag stops this from repeating every frame. Aiming runs
        /// only while there is an opponent and the turret is visible, and becoming invisible ends
        /// fire. The laser sight is shown only while the current wave allows bursts.
        /// </summary>
        public override void Animate(float SecondsElapsed)
        {
            base.Animate(SecondsElapsed);
            if (GunBase.IsDestroyed)
            {
                if (GunBase.IsDestroyFinal &&! finalized)
                {
                    finalized = true;
                    GunAccessory.Enabled = false;
                }
                return;
            }
            if (Opponent != null && VisibleCheckResult)
            {
                
                OpponentCheck(SecondsElapsed);
            }
            else
            {
                if (!VisibleCheckResult)
                {
                    if (firing)
                    {
                        firing = false;
                        EndAutoFire();
                    }
                }
            }
            if (LaserSight != null)
            {
                if (SurvivalWaves.CurrentWave.Turret_MaxBurstCount <= 0)
                {
                    this.LaserSight.Visible = false;
                }
                else
                {
                    this.LaserSight.Visible = true;
                }
            }

            
        }
        private float PreFireVisibleTimer = 0.0f;
        /// <summary>
        /// When the gun body goes from hidden to visible, the pre-fire timer restarts. The turret
        /// must then stay in view for PreFireVisibleTime seconds before shooting.
        /// </summary>
        public override void VisibleCheck()
        {
            bool VisibleBefore = BaseBody.VisibleCheckResult;
            base.VisibleCheck();
            if (!VisibleBefore && BaseBody.VisibleCheckResult)
            {
                PreFireVisibleTimer = 0.0f;
            }
        }
        private bool firing = false;
        /// <summary>
        /// A hidden gun body stops fire. While the turret collection is still visible, the gun
        /// keeps turning.
        /// </summary>
        protected void OpponentCheck(float SecondsElapsed)
        {
            if (!BaseBody.VisibleCheckResult)
            {
                if (firing)
                {
                    firing = false;
                    EndAutoFire();
                }
                if (!VisibleCheckResult)
                {
                    return;
                }
            }

            float IdealRotation = GetIdealRotation(tangent);
            float dif = UpdateRotation(IdealRotation, SecondsElapsed);
            
            // The timer grows only while the body is visible and stops once it passes
            // PreFireVisibleTime. Example: a delay of 0.5 with 0.2-second frames gives 0.2, 0.4,
            // then 0.6, so fire starts on the third visible frame. With the default delay of 0,
            // fire starts on the first frame with nonzero elapsed time.
            if (BaseBody.VisibleCheckResult)
            {
                if (PreFireVisibleTimer <= PreFireVisibleTime)
                {
                    PreFireVisibleTimer += SecondsElapsed;
                }
            }
            // Fire starts only if the wave allows bursts, the delay has passed, fire is not
            // already running, the body is visible, and the aim error is under a quarter turn
            // (PI/2).
            if (SurvivalWaves.CurrentWave.Turret_MaxBurstCount > 0 && PreFireVisibleTimer > PreFireVisibleTime &&! firing && BaseBody.VisibleCheckResult && dif < FloatMath.PI / 2.0f)
            {
                firing = true;
                BeginAutoFire(CurrentDirection, tangent, Opponent.Position);
                return;
            }
            // Fire stops when the wave allows no bursts or the aim error grows past PI/2.
            // EndAutoFire is called for a zero burst count even when no fire is running.
            if (SurvivalWaves.CurrentWave.Turret_MaxBurstCount <= 0 || (firing && dif > FloatMath.PI / 2.0f))
            {
                firing = false;
                EndAutoFire();
                
            }
            
        }

        protected float current_angle;
        /// <summary>
        /// Turns current_angle toward IdealRotation by at most SecondsElapsed * RotationSpeed
        /// radians, taking the shorter way round. Example: current 0.1, ideal 6.0 gives a raw
        /// difference of 5.9, which is more than PI, so it becomes 2*PI - 5.9 ≈ 0.38 in the
        /// negative direction. At 0.1 s and speed 0.3 the angle moves by 0.03 to 0.07.
        /// current_angle is not normalized, so it can go below 0. Returns the remaining difference
        /// measured before this step.
        /// </summary>
        protected float UpdateRotation(float IdealRotation, float SecondsElapsed)
        {
            float dir = 1;

            float dif = Rotation.NormalizeAngle(IdealRotation - current_angle);
            if (dif > FloatMath.PI)
            {
                dif = FloatMath.PI * 2.0f - dif;
                dir = -1.0f;
            }

            float movement = SecondsElapsed * RotationSpeed;

            // Snaps to the target when less than one step remains, so the angle settles instead of
            // oscillating around it.
            if (dif < movement)
            {
                current_angle = IdealRotation;
            }
            else
            {
                current_angle += dir * movement;
            }
            SetRotationAngle(tangent, current_angle);
            return dif;
        }
        /// <summary>
        /// Also writes the gun's XZ constraint tangent into the passed vector, which callers use
        /// for rotation. The target is the opponent's X and Z with Y at the vertical centre of its
        /// bounding box. Example: box Y from 0 to 2 aims at Y 1. The horizontal distance and height
        /// difference form a 2D vector whose angle, offset by PI, gives the elevation. That angle
        /// is mirrored when the opponent lies in the lower half of horizontal rotations.
        /// </summary>
        private float GetIdealRotation(Vector3Class tangent)
        {
            tangent.SetValue(GunAccessory.PhysicsBody.XZConstraintTangent);
            
            GunAccessory.GetPosition(t_pos);
            o_pos.SetValue(Opponent.Position);
            o_pos.Y = Opponent.CharacterNode.PhysicsBody.AxisAlignedBoundingBoxMin.Y + 
                (Opponent.CharacterNode.PhysicsBody.AxisAlignedBoundingBoxMax.Y - Opponent.CharacterNode.PhysicsBody.AxisAlignedBoundingBoxMin.Y) / 2.0f;
            dir.SetAs_Subtract(o_pos, t_pos);

            
            
            // Example: dir (3, 4, 4) gives hor = sqrt(9 + 16) = 5, so tdir is (5, 4).
            float hor = FloatMath.Square(dir.X) + FloatMath.Square(dir.Z);
            
            hor = FloatMath.Sqrt(hor);


            Vector2Class tdir = GlobalTempValues.AnimateThread.TempVector2_1;
            tdir.SetValue(hor, dir.Y);
            
           float ideal = FloatMath.PI + Rotation.Angle(tdir);
           
           float Th = Rotation.Horizantal_Rotation(dir);
           if (Th < FloatMath.PI)
           {
               ideal = Rotation.NormalizeAngle(FloatMath.PI - ideal);
            }

           return ideal;
        }
        
        /// <summary>
        /// Only physics volumes whose physics type is Projectile do damage, and nothing happens
        /// while the TurretsInvincible bonus mode is active. If the hit destroys the base, the
        /// damage volume, fire and laser are shut off. Each enabled opponent is then told about the
        /// kill, with the hitting object and the gun's position.
        /// </summary>
        public override void OnCollisionBegin(MadPhysicsDefinitions.Bodies.PhysicsBody HitBody, GameObjects.Entity.GameObject GameObject, List<MadPhysicsDefinitions.CollisionInfoClass> Info)
        {
            base.OnCollisionBegin(HitBody, GameObject, Info);
            if (GunBase.IsDestroyed)
            { return; }
            bool kill = false;
            if (GameObject.ItemType == GameItemTypes.PhysicsVolume)
            {
                PhysicsTypes ptype = (PhysicsTypes)GameObject.AsPhysicsEntity.PhysicsBody.PhysicsType;

                if (ptype == PhysicsTypes.Projectile)
                {
                    kill = true;
                }
            }
            if (!kill)
            {
                return;
            }

            if (BonusMode.Current == BonusModes.TurretsInvincible)
            { return; }
            GunBase.DamageSphereHit(HitBody, GameObject, Info);
            if (GunBase.IsDestroyed)
            {
                DamageVolume.Enabled = false;
                if (firing)
                {
                    EndAutoFire(); firing = false;
                }
                if (LaserSight != null)
                {
                    LaserSight.Enabled = false;
                }
                tempV.SetValue(GunAccessory.Position);
                for (int i = 0; Opponents != null && i < Opponents.Length; i++)
                {
                    if (Opponents[i].Enabled)
                    {
                        Opponents[i].EnemyKilled(GameObject, tempV);
                    }
                }


            }
        }
        /// <summary>
        /// Undoes destruction by re-enabling the gun body, damage volume and laser and repairing
        /// the base. finalized is cleared so a later destruction disables the gun body again.
        /// </summary>
        public void Repair()
        {
            this.Reset();
            GunAccessory.Enabled = true;
            DamageVolume.Enabled = true;
            GunBase.BaseRepair();
            finalized = false;
            if (LaserSight != null)
            {
                LaserSight.Enabled = true;
            }
            
           
        }
        public override void ReddoFreddo(bool RedOn)
        {
            
        }
        protected UserCharacter[] Opponents;

        #region Initializing Turret Data

        protected MatrixClass TurretAxis = MatrixClass.CreateFromIdentity();
        /// <summary>
        /// Turning speed in radians per second, since it is multiplied by elapsed seconds and
        /// compared against angles in radians.
        /// </summary>
        protected float RotationSpeed = 0.3f;
        protected float MaxAngle = FloatMath.PI * 2;
        protected float MinAngle = 0.0f;
        /// <summary>
        /// Seconds the gun body must stay visible before fire can start.
        /// </summary>
        protected float PreFireVisibleTime = 0.0f;
        #endregion
        /// <summary>
        /// TurretAxis is shared by reference with BaseAttack, while the numeric settings are
        /// copied. Init then rebuilds the part wiring for this instance.
        /// </summary>
        public GunTurret(GunTurret BaseAttack)
            : base(BaseAttack)
        {
            this.TurretAxis = BaseAttack.TurretAxis;
            this.RotationSpeed = BaseAttack.RotationSpeed;
            this.MaxAngle = BaseAttack.MaxAngle;
            this.MinAngle = BaseAttack.MinAngle;
            this.PreFireVisibleTime = BaseAttack.PreFireVisibleTime;
            Init();
        }
        /// <summary>
        /// After the base data, reads the axis matrix, then rotation speed, max angle, min angle
        /// and pre-fire time. This is the same order Write uses.
        /// </summary>
        public GunTurret(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
            SerialUtilities.ReadMatrix(breader, TurretAxis);
            RotationSpeed = breader.ReadSingle();
            MaxAngle = breader.ReadSingle();
            MinAngle = breader.ReadSingle();
            PreFireVisibleTime = breader.ReadSingle();
        }
        public override void Write(System.IO.BinaryWriter bwriter)
        {
            // ProjectileConnection is set to an empty string before the base data is written, so
            // that value is what base.Write stores.
            this.ProjectileConnection= "";
            base.Write(bwriter);
            SerialUtilities.Write(bwriter, TurretAxis);
            bwriter.Write(RotationSpeed);
            bwriter.Write(MaxAngle);
            bwriter.Write(MinAngle);
            bwriter.Write(PreFireVisibleTime);
        }
        /// <summary>
        /// Runs only the inherited Init, without the turret-specific setup that the override below
        /// adds.
        /// </summary>
        protected void BaseGunInit()
        {
            base.Init();
        }
        /// <summary>
        /// Makes the gun body the base body and clears the stored initial transform. It gives the
        /// gun an X-axis XZ constraint using a pooled vector, which is returned to the pool at the
        /// end. The damage volume and gun body are limited to projectile collisions, and the damage
        /// volume is attached to the gun's connection sphere so it moves with it. Slot 2 is
        /// rewrapped as a GunTurretBase here, which the cast in GunBase depends on.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            BaseBody = GunAccessory;
            UseBaseBodyGlobalSphere = true;
            TurretInitialTransform.SetAs_Empty();
            Vector3Class constraint = ThreadSafeResourceQueue.Instance.GetVector3();
            constraint.SetValue(1, 0, 0);
            GunAccessory.PhysicsBody.XZConstraint = constraint;

            DamageVolume.PhysicsBody.CollisionMode = MadPhysicsDefinitions.Bodies.CollisionModes.CollideBoth;
            DamageVolume.PhysicsBody.ClearAllowedCollision();
            
            DamageVolume.PhysicsBody.AddAllowedCollision((int)PhysicsTypes.Projectile);
            // IMPORTANT
            DamageVolume.PhysicsBody.PhysicsType = (int)PhysicsTypes.Entity;

            DamageVolume.Connect(this.GunAccessory.GlobalConnectionSphere);
            CollectionNodes[2] = new GunTurretBase((DestructableObject)CollectionNodes[2]);

            GunAccessory.PhysicsBody.ClearAllowedCollision();
            
            GunAccessory.PhysicsBody.AddAllowedCollision((int)PhysicsTypes.Projectile);
            
            ThreadSafeResourceQueue.Instance.Release(constraint);
            ConnectLaser();
        }
        /// <summary>
        /// Adds the gun body, projectile attack, wrapped destructible base and a single-sphere
        /// empty physics volume. This is the order the CollectionNodes slots read by the accessors
        /// follow. Animate runs once with zero elapsed time before Init wires the parts.
        /// </summary>
        public GunTurret(GameInstance GameInstance, EntityNameStruct GunBodyName, EntityNameStruct Projectile, EntityNameStruct BaseName)
            : base(GameInstance)
        {
            
            UseBaseBodyGlobalSphere = true;
            this.AddObject(GameObjects.Entity.GameObject.Create(GameInstance, GameObjects.GameItemTypes.RigidBody, GunBodyName));
            this.AddObject(BaseCollection.Create(GameInstance, Projectile, CollectionTypes.ProjectileAttack));
            this.AddObject(new GunTurretBase(
            (DestructableObject)BaseCollection.Create(GameInstance, BaseName, GameObjectCollections.CollectionTypes.DestroyableObject)));

            MadPhysicsDefinitions.Bodies.Compound_CreationInfo CSphere = new MadPhysicsDefinitions.Bodies.Compound_CreationInfo(new MadPhysicsDefinitions.Primitives.Primitive[] { new MadPhysicsDefinitions.Primitives.Sphere(1) });
            this.AddObject(new GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume.GameEmptyPhysicsVolume(GameInstance, PhysicsTypes.Entity, GameInstance.PhysicsWorld.PhysicsBodyStorage.LoadCompoundPhysicsBody(CSphere)));

            FireSound = new SoundWrapper(GameInstance, new EntityNameStruct(null, null));
            this.Animate(0.0f);
            Init();
        }
        /// <summary>
        /// Returns the base's position raised by half the height of its bounding box. Example: box
        /// Y from 2 to 6 adds 2 to Y.
        /// </summary>
        public void GetLockPosition(Vector3Class Result)
        {
            
            float Height = (this.GunBase.InitialRigidObj.PhysicsBody.AxisAlignedBoundingBoxMax.Y - this.GunBase.InitialRigidObj.PhysicsBody.AxisAlignedBoundingBoxMin.Y)/2.0f;
            GunBase.InitialRigidObj.GetPosition(Result);
            Result.Y+= Height;
        }
        /// <summary>
        /// A turret can be locked onto only while it is visible and its base is not destroyed.
        /// </summary>
        public bool IsLockable
        {
            get
            {

                return VisibleCheckResult && !this.IsDestroyed;
            }
        } 
    }
}
