/*
 * Models a breakable scene object as a collection of child game objects. Node 0 is the intact
 * rigid body and node 1 the broken one; optional particle machines, a splatter, a power-up and an
 * attack sphere are located by stored node indices, where a negative index means absent.
 * Player-weapon hits lower the energy, and at zero or below Destroy starts the effects and uses
 * the game's event timer to call OnSwitch after ItemSwitchTime. OnSwitch swaps in the broken body,
 * drops the power-up and starts the respawn countdown, which Animate runs down to Repair. The
 * binary constructor and Write must keep the same field order.
 */
using System.Collections.Generic;
using System.IO;
using GameObjects;
using Base3DWrappers;
using Microsoft.Xna.Framework;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine;
using GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.SplatterEntity;
using GameObjectCollections.Attacks;
using MadPhysicsDefinitions;
using MadPhysicsDefinitions.Bodies;
using Utilities;

using GameObjectCollections.CharacterController;
using GameObjectCollections.PowerUp;



namespace GameObjectCollections.InteractiveObjects
{
    /// <summary>
    /// Acts as an attacker through AttackInterface, so its own attack sphere can deal damage in its
    /// name.
    /// </summary>
    public class DestructableObject : BaseCollection , AttackInterface
    {
        /// <summary>
        /// Builds both rigid-body nodes from the same name, first the intact and then the broken
        /// one; InitialRigidObj and FinalRigidObj rely on this order as indices 0 and 1. The sounds
        /// get empty names, and one zero-second Animate runs before Init.
        /// </summary>
        public DestructableObject(GameInstance GameInstance, EntityNameStruct RigidBody)
            : base(GameInstance)
        {
            this.AddObject(GameObject.Create(GameInstance, GameItemTypes.RigidBody, RigidBody));
            this.AddObject(GameObject.Create(GameInstance, GameItemTypes.RigidBody, RigidBody));
            this.DamageSound = new SoundWrapper(GameInstance, new EntityNameStruct());
            this.DestroySound = new SoundWrapper(GameInstance, new EntityNameStruct());
            this.PostDestroySound = new SoundWrapper(GameInstance, new EntityNameStruct());
            this.Animate(0);
            this.Init();
        }
        /// <summary>
        /// Called last by every constructor, because it needs the node indices already set. It
        /// leaves only the intact body live and stores the callbacks once, so the event timer
        /// always gets the same delegate instances.
        /// </summary>
        private void Init()
        {
            this.FinalRigidObj.Enabled = false;
            if (this.DamageParticles != null)
            {
                this.DamageParticles.Enabled = false;
            }
            if (this.DestroyParticles != null)
            {
                this.DestroyParticles.Enabled = false;
            }
            if (this.PostDestroyParticles != null)
            {
                this.PostDestroyParticles.Enabled = false;
            }
            if (this.AttackSphere != null)
            {
                this.AttackSphere.Enabled = false;
            }
            if (this.GameSplatter != null)
            {
                this.GameSplatter.Enabled = false;
            }
            if (this.PowerUpDrop != null)
            {
                // Detaches the power-up from this collection's parent chain before hiding it until
                // OnSwitch drops it.
                this.PowerUpDrop.ParentObject = null;
                this.PowerUpDrop.Enabled = false;
            }
            this.OnSwitchDel = OnSwitch;
            this.OnAttackBeginDel = OnAttackBegin;
            this.OnAttackFinishedDel = OnAttackFinished;
            // Types the intact body as Background and lets it collide only with PlayerWeapon and
            // DynamicObject, which matches the weapon typing the attack sphere gets in
            // OnAttackBegin.
            this.InitialRigidObj.PhysicsBody.PhysicsType = (int)PhysicsTypes.Background;
            this.InitialRigidObj.PhysicsBody.ClearAllowedCollision();
            this.InitialRigidObj.PhysicsBody.AddAllowedCollision((int)PhysicsTypes.PlayerWeapon);
            this.InitialRigidObj.PhysicsBody.AddAllowedCollision((int)PhysicsTypes.DynamicObject);
            this.PostDestroySound.DebugLoopTest();
        }

        /// <summary>
        /// The setter raises InitialEnergy whenever a larger value is set, so Repair restores the
        /// highest energy ever assigned. Example: loading sets 5, so both become 5; two hits of
        /// power 2 leave current at 1 and InitialEnergy stays 5.
        /// </summary>
        protected int Energy
        {
            get { return this.currentEnergy; }
            set 
            { 
                this.currentEnergy = value;
                if (this.currentEnergy > this.InitialEnergy)
                {
                    this.InitialEnergy = this.currentEnergy;
                }
            }
        }

        public GameRigidBody InitialRigidObj
        {
            // The cast assumes node 0 is a GameRigidBody, as both construction paths arrange.
            get { return (GameRigidBody)this.CollectionNodes[0]; }
        }
        protected GameRigidBody FinalRigidObj
        {
            get { return (GameRigidBody)this.CollectionNodes[1]; }
        }


        /// <summary>
        /// Each optional-node getter returns null for a negative index, and otherwise casts the
        /// node at that index to the expected type.
        /// </summary>
        protected GameParticleMachine DestroyParticles
        {
            get
            {
                if (this.DestroyPMIndex < 0)
                {
                    return null;
                }
                return (GameParticleMachine)this.CollectionNodes[this.DestroyPMIndex];
            }
        }
        protected GameParticleMachine DamageParticles
        {
            get
            {
                if (this.DamagePMIndex < 0)
                {
                    return null;
                }
                return (GameParticleMachine)this.CollectionNodes[this.DamagePMIndex];
            }
        }

        protected GameParticleMachine PostDestroyParticles
        {
            get
            {
                if (this.PostDestroyPMIndex < 0)
                {
                    return null;
                }
                return (GameParticleMachine)this.CollectionNodes[this.PostDestroyPMIndex];
            }
        }

        protected GameSplatterEntity GameSplatter
        {
            get
            {
                if (this.SplatterIndex < 0)
                {
                    return null;
                }
                return (GameSplatterEntity)this.CollectionNodes[this.SplatterIndex];
            }
        }

        protected GamePowerUp PowerUpDrop
        {
            get
            {
                if (this.PowerUpIndex < 0)
                {
                    return null;
                }
                return (GamePowerUp)this.CollectionNodes[this.PowerUpIndex];
            }
        }
        protected GameEmptyPhysicsVolume AttackSphere
        {
            get
            {
                if (this.AttackSphereIndex < 0)
                {
                    return null;
                }
                return (GameEmptyPhysicsVolume)this.CollectionNodes[this.AttackSphereIndex];
            }
        }
        public override CollectionTypes CollectionType
        {
            get
            {
                return CollectionTypes.DestroyableObject;
            }
        }
        /// <summary>
        /// Offsets applied when particles attach to the connection sphere of the intact or broken
        /// body.
        /// </summary>
        protected MatrixClass DestroyParticleOffset=MatrixClass.CreateFromIdentity();
        protected MatrixClass PostDestroyParticleOffset = MatrixClass.CreateFromIdentity();
        /// <summary>
        /// Indices into CollectionNodes; -1 means the part is absent.
        /// </summary>
        protected int DestroyPMIndex = -1;
        protected int PostDestroyPMIndex = -1;
        protected int DamagePMIndex = -1;
        protected int SplatterIndex = -1;
        protected int PowerUpIndex = -1;
        /// <summary>
        /// Respawning happens only when this is positive (see Animate), so the default -1 keeps a
        /// destroyed object broken.
        /// </summary>
        protected float RespawnTime = -1;
        /// <summary>
        /// With both at 1, any hit of power 1 or more destroys the object at once.
        /// </summary>
        private int InitialEnergy = 1;
        private int currentEnergy = 1;
        protected int attackPower = 1;
        protected MatrixClass AttackSphereOffset = MatrixClass.CreateFromIdentity();
        protected int AttackSphereIndex = -1;
        protected float AttackDuration = 1;
        public int AttackPower
        {
            get
            {
                return this.attackPower;
            }
        }
        public AttackTeams AttackTeam
        {
            // None is not BadGuys, so this object's own attack sphere passes the team test in
            // OnCollisionBegin.
            get { return AttackTeams.None; }
        }

        /// <summary>
        /// Bound in Init to OnSwitch, OnAttackBegin and OnAttackFinished, and handed to the game's
        /// EventTimer.
        /// </summary>
        EventTimer.EventTimerElapsedDelegateF OnSwitchDel;
        EventTimer.EventTimerElapsedDelegateF OnAttackBeginDel;
        EventTimer.EventTimerElapsedDelegateF OnAttackFinishedDel;
        
        protected SoundWrapper DamageSound;
        protected SoundWrapper DestroySound;
        protected SoundWrapper PostDestroySound;
        /// <summary>
        /// Offset and launch velocity are only read or written when PowerUpIndex is zero or more;
        /// otherwise they stay null after binary loading.
        /// </summary>
        protected MatrixClass PowerUpOffset;
        protected Vector3Class PowerUpVelocity;
        protected float AttackBeginTime;
        protected float ItemSwitchTime;
        protected VibroClass Vibrate;
        protected CameraShakeClass CameraShake;
        /// <summary>
        /// Seconds left before Repair while in Destroy_B; OnSwitch loads it from RespawnTime.
        /// </summary>
        protected float RespawnTimer;

        /// <summary>
        /// Copies the configuration but not Mode or RespawnTimer, so the copy starts intact. Energy
        /// goes through the property, so the copy's InitialEnergy is the larger of 1 and the
        /// source's current energy. Example: source initial 5 and current 2 gives a copy with both
        /// at 2.
        /// </summary>
        public DestructableObject(DestructableObject BaseAttack):base(BaseAttack)
        {
            this.DestroyParticleOffset = BaseAttack.DestroyParticleOffset;
            this.PostDestroyParticleOffset = BaseAttack.PostDestroyParticleOffset;
            this.DestroyPMIndex = BaseAttack.DestroyPMIndex;
            this.PostDestroyPMIndex = BaseAttack.PostDestroyPMIndex;
            this.DestroySound = BaseAttack.DestroySound;
            this.PostDestroySound = BaseAttack.PostDestroySound;
            this.Energy = BaseAttack.Energy;
            this.AttackSphereIndex = BaseAttack.AttackSphereIndex;
            this.AttackSphereOffset = BaseAttack.AttackSphereOffset;
            this.AttackDuration = BaseAttack.AttackDuration;
            this.attackPower = BaseAttack.attackPower;
            this.AttackBeginTime = BaseAttack.AttackBeginTime;
            this.ItemSwitchTime = BaseAttack.ItemSwitchTime;
            this.DamageSound = BaseAttack.DamageSound;
            this.DamagePMIndex = BaseAttack.DamagePMIndex;
            this.Vibrate = BaseAttack.Vibrate;
            this.CameraShake = BaseAttack.CameraShake;

            this.PowerUpIndex = BaseAttack.PowerUpIndex;
            this.PowerUpOffset = BaseAttack.PowerUpOffset;
            this.PowerUpVelocity = BaseAttack.PowerUpVelocity;
            this.RespawnTime = BaseAttack.RespawnTime;

            this.SplatterIndex = BaseAttack.SplatterIndex;


            this.Init();
        }

        /// <summary>
        /// Reads fields in exactly the order Write emits them. Any change to one must be mirrored
        /// in the other, or every later field is misread.
        /// </summary>
        public DestructableObject(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
            SerialUtilities.ReadMatrix(breader, this.DestroyParticleOffset);
            SerialUtilities.ReadMatrix(breader, this.PostDestroyParticleOffset);
            // Going through the property also raises InitialEnergy to the loaded value.
            this.Energy = breader.ReadInt32();
            this.DamageSound = new SoundWrapper(breader, GameInstance);
            this.DestroySound = new SoundWrapper(breader, GameInstance);
            this.PostDestroySound = new SoundWrapper(breader, GameInstance);
            this.DamagePMIndex = breader.ReadInt32();
            this.DestroyPMIndex = breader.ReadInt32();
            this.PostDestroyPMIndex = breader.ReadInt32();
            SerialUtilities.ReadMatrix(breader, this.AttackSphereOffset);
            this.AttackSphereIndex = breader.ReadInt32();
            this.AttackDuration = breader.ReadSingle();
            this.attackPower = breader.ReadInt32();
            this.AttackBeginTime = breader.ReadSingle();
            this.ItemSwitchTime = breader.ReadSingle();
            // A boolean flag written by Write tells whether a vibration block follows; the camera
            // shake block below uses the same scheme.
            if (breader.ReadBoolean())
            {
                this.Vibrate = new VibroClass(breader);
            }
            if (breader.ReadBoolean())
            {
                this.CameraShake = new CameraShakeClass(breader);
            }
            this.SplatterIndex = breader.ReadInt32();

            this.PowerUpIndex = breader.ReadInt32();
            // The power-up offset and velocity exist in the stream only for a valid power-up
            // index.
            if (this.PowerUpIndex >= 0)
            {
                this.PowerUpOffset = SerialUtilities.ReadMatrix(breader);
                this.PowerUpVelocity = SerialUtilities.ReadVector3(breader);
            }
            this.RespawnTime = breader.ReadSingle();
            // Init comes after every index has been read, so the right optional nodes get
            // disabled.
            this.Init();
        }

        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
            SerialUtilities.Write(bwriter, this.DestroyParticleOffset);
            SerialUtilities.Write(bwriter, this.PostDestroyParticleOffset);
            bwriter.Write(this.Energy);
            this.DamageSound.Write(bwriter);
            this.DestroySound.Write(bwriter);
            this.PostDestroySound.Write(bwriter);
            bwriter.Write(this.DamagePMIndex);
            bwriter.Write(this.DestroyPMIndex);
            bwriter.Write(this.PostDestroyPMIndex);
            SerialUtilities.Write(bwriter, this.AttackSphereOffset);
            bwriter.Write(this.AttackSphereIndex);
            bwriter.Write(this.AttackDuration);
            bwriter.Write(this.attackPower);
            bwriter.Write(this.AttackBeginTime);
            bwriter.Write(this.ItemSwitchTime);
            // Writes a presence flag before each optional block, so the reader knows whether to
            // build the object.
            if (this.Vibrate == null)
            {
                bwriter.Write(false);
            }
            else
            {
                bwriter.Write(true);
                this.Vibrate.Write(bwriter);
            }
            if (this.CameraShake == null)
            {
                bwriter.Write(false);
            }
            else
            {
                bwriter.Write(true);
                this.CameraShake.Write(bwriter);
            }
            bwriter.Write(this.SplatterIndex);
            bwriter.Write(this.PowerUpIndex);
            // Must use the same condition as the reader, or the stream gets out of step.
            if (this.PowerUpIndex >= 0)
            {
                SerialUtilities.Write(bwriter, this.PowerUpOffset);
                SerialUtilities.Write(bwriter, this.PowerUpVelocity);
            }
            bwriter.Write(this.RespawnTime);
        }

        /// <summary>
        /// Initial is intact. Destroy_A covers the span between Destroy and OnSwitch. Destroy_B
        /// shows the broken body and may respawn. Deactivated is set only through Active.
        /// </summary>
        protected enum Modes
        {
            Initial = 0,
            Destroy_A = 1,
            Destroy_B = 2,
            Deactivated = 3,
        }
        /// <summary>
        /// The countdown runs only in Destroy_B with a positive RespawnTime, and only once destroy
        /// particles are absent or dead. Example: with RespawnTime 3, Repair runs on the first
        /// frame the timer drops below 0, which is just over 3 seconds of particle-dead time.
        /// </summary>
        public override void Animate(float SecondsElapsed)
        {
            base.Animate(SecondsElapsed);
            if ((this.Mode == Modes.Destroy_B) && (this.RespawnTime > 0) && ((this.DestroyParticles == null) || this.DestroyParticles.IsDead))
            {
                this.RespawnTimer -= SecondsElapsed;

                if (this.RespawnTimer < 0)
                {
                    this.Repair();
                }
            }
        }
        protected Modes Mode = Modes.Initial;

        public bool IsDestructed
        {
            get
            {
                // Also true for Deactivated and for the Destroy_A span.
                return this.Mode != Modes.Initial;
            }
        }
        public bool Active
        {
            get
            {
                return this.Mode != Modes.Deactivated;
            }
            // Only changes Mode. Setting true does not re-enable the intact body or reset energy
            // the way Repair does.
            set
            {
                if (value)
                {
                    this.Mode = Modes.Initial;
                }
                else
                {
                    this.Mode = Modes.Deactivated;
                }
            }
        }
        
        /// <summary>
        /// Damage is taken only while intact and not disposed.
        /// </summary>
        public override void OnCollisionBegin(PhysicsBody HitBody, GameObject GameObject, List<CollisionInfoClass> Info)
        {
            if ((this.Mode == Modes.Initial) && (!this.Disposed))
            {
                // Ignores hits from nodes of its own collection, such as its own attack sphere.
                if (GameObject.TopLevelParent == this.TopLevelParent)
                {
                    return;
                }
                if ((GameObject.ItemType == GameItemTypes.PhysicsVolume) && 
                    (GameObject.AsPhysicsEntity.PhysicsBody.PhysicsType== (int)PhysicsTypes.PlayerWeapon))
                {
                    // When a power-up is attached, only weapons belonging to a user character
                    // count, so other attackers cannot knock the power-up loose.
                    if (this.PowerUpDrop != null)
                    {
                        if (!(GameObject.TopLevelParent is UserCharacter))
                        {
                            return;
                        }
                    }
                    AttackInterface i= AttackUtilities.FindAttackParent(GameObject);
                    // Hits from the BadGuys team do nothing; any other team subtracts its attack
                    // power.
                    if (i.AttackTeam != AttackTeams.BadGuys)
                    {
                        this.Energy -= i.AttackPower;
                        if (this.Energy <= 0)
                        {
                            this.Destroy();
                        }
                        else
                        {
                            if (this.DamageParticles != null)
                            {
                                this.DamageParticles.Reset();
                                this.DamageParticles.Enabled = true;
                                // Places the damage particles at the first contact point.
                                this.tempM.SetAs_Translation(Info[0].Position);
                                this.DamageParticles.SetNonScaledTransform(this.tempM);
                            }
                            this.DamageSound.Reset();
                            this.DamageSound.Play(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Energy and the power-up are reset even when the object is already intact; the early
        /// return then skips the body and effect switching.
        /// </summary>
        public virtual void Repair()
        {
            this.Energy = this.InitialEnergy;
            this.RespawnTimer = -1;
            if (this.PowerUpDrop != null)
            {
                this.PowerUpDrop.Reset();
                this.PowerUpDrop.Enabled = false;
            }
            if (this.Mode == Modes.Initial)
            {
                return;
            }
            this.Mode = Modes.Initial;
            // Brings back the intact body, hides the broken one and shuts down every destroy-stage
            // effect.
            this.InitialRigidObj.Enabled = true;
            this.FinalRigidObj.Enabled = false;
            if (this.DestroyParticles != null)
            {

                this.DestroyParticles.Enabled = false;
            }
            this.DestroySound.Stop();
            if (this.PostDestroyParticles != null)
            {
                this.PostDestroyParticles.Enabled = false;
            }
            this.PostDestroySound.Stop();
            if (this.GameSplatter != null)
            {
                this.GameSplatter.Enabled = false;
                // The splatter is also reset, so its next Enable starts fresh.
                this.GameSplatter.Reset();
            }
        }
        
        
        /// <summary>
        /// Public and not guarded by Mode, so a direct call re-runs the whole sequence and
        /// schedules another OnSwitch. The intact body stays visible until OnSwitch fires
        /// ItemSwitchTime seconds later.
        /// </summary>
        public void Destroy()
        {
            this.Mode = Modes.Destroy_A;
            this.GameInstance.EventTimer.AddEvent(OnSwitchDel, this.ItemSwitchTime);
            if (this.Vibrate != null)
            {
                this.GameInstance.Scene.Vibrate(this.Vibrate);
            }
            if (this.CameraShake != null)
            {
                this.GameInstance.Scene.CameraShake(this.CameraShake);
            }
            if (this.DestroyParticles != null)
            {
                this.DestroyParticles.Reset();
                this.DestroyParticles.Enabled =true;
                // Destroy particles follow the intact body's connection sphere, shifted by
                // DestroyParticleOffset.
                this.DestroyParticles.Connect(this.InitialRigidObj.GlobalConnectionSphere, this.DestroyParticleOffset);
            }
            this.DestroySound.Reset();
            this.DestroySound.Play(false, true);
            if (this.AttackSphere != null)
            {
                // The attack is scheduled only when an attack sphere exists, and OnAttackBegin
                // relies on that.
                this.GameInstance.EventTimer.AddEvent(this.OnAttackBeginDel, this.AttackBeginTime);
            }
            if (this.GameSplatter != null)
            {
                // The splatter is placed at the collection's position before it is enabled.
                this.GameSplatter.SetPosition(this.Position);
                this.GameSplatter.Enabled = true;
            }
        }
        /// <summary>
        /// Timer callback that completes destruction, swapping bodies and attaching the
        /// post-destroy particles to the broken body.
        /// </summary>
        private void OnSwitch()
        {
            this.Mode = Modes.Destroy_B;
            this.InitialRigidObj.Enabled = false;
            this.FinalRigidObj.Enabled = true;
            if (this.PostDestroyParticles != null)
            {
                this.PostDestroyParticles.Reset();
                this.PostDestroyParticles.Enabled = true;
                this.PostDestroyParticles.Connect(this.FinalRigidObj.GlobalConnectionSphere, this.PostDestroyParticleOffset);
            }
            this.PostDestroySound.Reset();
            this.PostDestroySound.Play(true);
            // Starts the respawn countdown that Animate runs, only when RespawnTime is positive.
            this.RespawnTimer = this.RespawnTime;
            if (this.PowerUpDrop != null)
            {
                // The drop point is the translation of PowerUpOffset combined with the object's
                // non-scaled transform; the power-up is then unfrozen and launched with
                // PowerUpVelocity.
                this.tempM.SetAs_Multiply(this.PowerUpOffset, this.NonScaledTransform);
                this.tempM.GetTranslation(this.tempV);
                this.PowerUpDrop.Item.SetPosition(this.tempV);
                this.PowerUpDrop.Enabled = true;
                this.PowerUpDrop.Item.PhysicsBody.Velocity = this.PowerUpVelocity;
                this.PowerUpDrop.Item.PhysicsBody.Frozen = false;
            }
        }

        /// <summary>
        /// Runs AttackBeginTime seconds after Destroy. The sphere is typed as a player weapon and
        /// reports only Background contacts, so it damages the intact bodies of nearby destructable
        /// objects until OnAttackFinished runs AttackDuration seconds later.
        /// </summary>
        private void OnAttackBegin()
        {
            this.AttackSphere.Enabled = true;
            this.AttackSphere.PhysicsBody.CollisionMode = CollisionModes.NotifyAlways | CollisionModes.OnlyNotifyWhenInAllowedCollisionTable;
            this.AttackSphere.PhysicsBody.ClearAllowedCollision();
            this.AttackSphere.PhysicsBody.AddAllowedCollision((int)PhysicsTypes.Background);
            this.AttackSphere.PhysicsBody.PhysicsType = (int)PhysicsTypes.PlayerWeapon;
            this.GameInstance.EventTimer.AddEvent(this.OnAttackFinishedDel, this.AttackDuration);
            // Follows the broken body's connection sphere at AttackSphereOffset.
            this.AttackSphere.Connect(this.FinalRigidObj.GlobalConnectionSphere, this.AttackSphereOffset);
        }
        private void OnAttackFinished()
        {
            this.AttackSphere.Enabled = false;
        }

        /// <summary>
        /// The three sound wrappers are disposed here, after the base collection's own cleanup.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            this.PostDestroySound.Dispose();
            this.DestroySound.Dispose();
            this.DamageSound.Dispose();
        }
    }
}
