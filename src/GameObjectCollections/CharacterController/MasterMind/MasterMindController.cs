/*
 * Drives a boss character whose attacks come from five mounted guns, a ground smash and bomb
 * throws, and whose defeat runs through section damage, two brain cases and a final stage. Animate
 * steps an MMState machine: Idle picks the next usable attack with GunCheck, DoFireGun sets a
 * destination beside InitialPosition, and AnimateLineUp walks there and starts a foreground
 * animation whose timed callbacks fire the attack and return to Idle. IveBeenHit lowers
 * per-section energy; a destruction plays a hit animation whose end runs BrainCaseCheck to advance
 * the stages. Initialize must supply an opponent before Animate does anything, and children are
 * found by fixed CollectionNodes indices with the bomb pool kept last.
 */
using System;
using System.Collections.Generic;

using Base3DWrappers;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine;
using GameObjects.Connections;
using MadPhysicsDefinitions;
using MadPhysicsDefinitions.Bodies;
using MadPhysicsDefinitions.Primitives;

using GameObjectCollections.Attacks;
using GameObjectCollections.Attacks.Bomb;
using GameObjectCollections.Gun;

namespace GameObjectCollections.CharacterController.MasterMind
{
    /// <summary>
    /// Acts as an attacker (AttackPower) and as a sniper lock target (GetLockPosition, IsLockable)
    /// on top of the base character. Most tunables are named views into the base's keyed
    /// dictionaries, so a key that is absent makes the property read fail with the dictionary's
    /// missing-key exception; SetDefaultValues assigns every key these properties read.
    /// </summary>
    public class MasterMindController : GameCharacter, AttackInterface, SniperLockable
    {
        #region Animation

        /// <summary>
        /// Each animation property reads and writes the CharacterAnimations entry with the same
        /// name as the property; SetDefaultValues stores AnimationInfo.Empty under each of them.
        /// </summary>
        public AnimationInfo Idle { get { return this.CharacterAnimations["Idle"]; } set { this.CharacterAnimations["Idle"] = value; } }
        public AnimationInfo Rush { get { return this.CharacterAnimations["Rush"]; } set { this.CharacterAnimations["Rush"] = value; } }
        public AnimationInfo Smash { get { return this.CharacterAnimations["Smash"]; } set { this.CharacterAnimations["Smash"] = value; } }
        public AnimationInfo Walk { get { return this.CharacterAnimations["Walk"]; } set { this.CharacterAnimations["Walk"] = value; } }
        public AnimationInfo CarGunFire { get { return this.CharacterAnimations["CarGunFire"]; } set { this.CharacterAnimations["CarGunFire"] = value; } }
        public AnimationInfo TankGunRightFire { get { return this.CharacterAnimations["TankGunRightFire"]; } set { this.CharacterAnimations["TankGunRightFire"] = value; } }
        public AnimationInfo TankGunLeftFire { get { return this.CharacterAnimations["TankGunLeftFire"]; } set { this.CharacterAnimations["TankGunLeftFire"] = value; } }
        public AnimationInfo BusGunFire { get { return this.CharacterAnimations["BusGunFire"]; } set { this.CharacterAnimations["BusGunFire"] = value; } }
        public AnimationInfo PeopleGunFire { get { return this.CharacterAnimations["PeopleGunFire"]; } set { this.CharacterAnimations["PeopleGunFire"] = value; } }
        public AnimationInfo Retreat { get { return this.CharacterAnimations["Retreat"]; } set { this.CharacterAnimations["Retreat"] = value; } }
        public AnimationInfo PooFire { get { return this.CharacterAnimations["PooFire"]; } set { this.CharacterAnimations["PooFire"] = value; } }
        public AnimationInfo PooSpinFire { get { return this.CharacterAnimations["PooSpinFire"]; } set { this.CharacterAnimations["PooSpinFire"] = value; } }
        public AnimationInfo SideWalkLeft { get { return this.CharacterAnimations["SideWalkLeft"]; } set { this.CharacterAnimations["SideWalkLeft"] = value; } }
        public AnimationInfo SideWalkRight { get { return this.CharacterAnimations["SideWalkRight"]; } set { this.CharacterAnimations["SideWalkRight"] = value; } }
        public AnimationInfo DestroyCarLauncher { get { return this.CharacterAnimations["DestroyCarLauncher"]; } set { this.CharacterAnimations["DestroyCarLauncher"] = value; } }
        public AnimationInfo DestroyBusLauncher { get { return this.CharacterAnimations["DestroyBusLauncher"]; } set { this.CharacterAnimations["DestroyBusLauncher"] = value; } }
        public AnimationInfo DestroyPeopleLauncher { get { return this.CharacterAnimations["DestroyPeopleLauncher"]; } set { this.CharacterAnimations["DestroyPeopleLauncher"] = value; } }
        public AnimationInfo DestroyTankLeft { get { return this.CharacterAnimations["DestroyTankLeft"]; } set { this.CharacterAnimations["DestroyTankLeft"] = value; } }
        public AnimationInfo DestroyTankRight { get { return this.CharacterAnimations["DestroyTankRight"]; } set { this.CharacterAnimations["DestroyTankRight"] = value; } }
        public AnimationInfo DestroyBrainCase { get { return this.CharacterAnimations["DestroyBrainCase"]; } set { this.CharacterAnimations["DestroyBrainCase"] = value; } }
        public AnimationInfo DestroyBrain { get { return this.CharacterAnimations["DestroyBrain"]; } set { this.CharacterAnimations["DestroyBrain"] = value; } }
        public AnimationInfo Die { get { return this.CharacterAnimations["Die"]; } set { this.CharacterAnimations["Die"] = value; } }
        public AnimationInfo DeathLoop { get { return this.CharacterAnimations["DeathLoop"]; } set { this.CharacterAnimations["DeathLoop"] = value; } }

        #endregion
        #region Floats
        
        /// <summary>
        /// Delay handed to the event timer between the death animation starting in BrainCaseCheck
        /// and OnDead setting IsFinal.
        /// </summary>
        public float DeathTime { get { return this.CharacterFloats["DeathTime"]; } set { this.CharacterFloats["DeathTime"] = value; } }

        /// <summary>
        /// FinalSmashInterval separates successive ground waves in SubFinalSmash;
        /// FinalSmashFinalInterval is the rest after the fifth wave before AnimateFinalSmash
        /// returns to Idle.
        /// </summary>
        public float FinalSmashInterval { get { return this.CharacterFloats["FinalSmashInterval"]; } set { this.CharacterFloats["FinalSmashInterval"] = value; } }
        public float FinalSmashFinalInterval { get { return this.CharacterFloats["FinalSmashFinalInterval"]; } set { this.CharacterFloats["FinalSmashFinalInterval"] = value; } }
        public float FinalSmashSpacing { get { return this.CharacterFloats["FinalSmashSpacing"]; } set { this.CharacterFloats["FinalSmashSpacing"] = value; } }
        /// <summary>
        /// Z of the first and the last ground wave; SubFinalSmash spaces the five waves evenly
        /// between them in quarter steps.
        /// </summary>
        public float FinalSmashZStart { get { return this.CharacterFloats["FinalSmashZStart"]; } set { this.CharacterFloats["FinalSmashZStart"] = value; } }
        public float FinalSmashZEnd { get { return this.CharacterFloats["FinalSmashZEnd"]; } set { this.CharacterFloats["FinalSmashZEnd"] = value; } }
        /// <summary>
        /// Wave heights: waves 0 to 2 use Y1, wave 3 uses Y2, wave 4 uses Y3.
        /// </summary>
        public float FinalSmashY1 { get { return this.CharacterFloats["FinalSmashY1"]; } set { this.CharacterFloats["FinalSmashY1"] = value; } }
        public float FinalSmashY2 { get { return this.CharacterFloats["FinalSmashY2"]; } set { this.CharacterFloats["FinalSmashY2"] = value; } }
        public float FinalSmashY3 { get { return this.CharacterFloats["FinalSmashY3"]; } set { this.CharacterFloats["FinalSmashY3"] = value; } }
       
        /// <summary>
        /// RushDistance bounds the rush (compared as a squared XZ distance from InitialPosition)
        /// and also moves the Poo line-up point forward in +Z.
        /// </summary>
        public float RushSpeed { get { return this.CharacterFloats["RushSpeed"]; } set { this.CharacterFloats["RushSpeed"] = value; } }
        public float RushDistance { get { return this.CharacterFloats["RushDistance"]; } set { this.CharacterFloats["RushDistance"] = value; } }
        public float RetreatSpeed { get { return this.CharacterFloats["RetreatSpeed"]; } set { this.CharacterFloats["RetreatSpeed"] = value; } }
        public float LineUpSpeed { get { return this.CharacterFloats["LineUpSpeed"]; } set { this.CharacterFloats["LineUpSpeed"] = value; } }
        /// <summary>
        /// DoFireGun copies these fire times into FireTimes[0], the slot paired with OnFire, so
        /// they set when in each fire animation the shot leaves.
        /// </summary>
        public float CarGunFireTime { get { return this.CharacterFloats["CarGunFireTime"]; } set { this.CharacterFloats["CarGunFireTime"] = value; } }
        public float BusGunFireTime { get { return this.CharacterFloats["BusGunFireTime"]; } set { this.CharacterFloats["BusGunFireTime"] = value; } }

        public float PooFireTime { get { return this.CharacterFloats["PooFireTime"]; } set { this.CharacterFloats["PooFireTime"] = value; } }
        public float PooSpinFireTime { get { return this.CharacterFloats["PooSpinFireTime"]; } set { this.CharacterFloats["PooSpinFireTime"] = value; } }
        /// <summary>
        /// OnFire blends the single bomb's speed from BombVelocityMin up to BombVelocity by squared
        /// distance over MaxPooDist squared.
        /// </summary>
        public float BombVelocity { get { return this.CharacterFloats["BombVelocity"]; } set { this.CharacterFloats["BombVelocity"] = value; } }
        public float BombVelocityMin { get { return this.CharacterFloats["BombVelocityMin"]; } set { this.CharacterFloats["BombVelocityMin"] = value; } }
        /// <summary>
        /// Stored under the key "BombY" rather than a key matching the property name, so code or
        /// data editing the dictionary directly must use that key.
        /// </summary>
        public float BombYVelocityOffset { get { return this.CharacterFloats["BombY"]; } set { this.CharacterFloats["BombY"] = value; } }
        /// <summary>
        /// Added to the Y of the bomb spawn point in both Poo and PooSpin launches.
        /// </summary>
        public float PooYOffset { get { return this.CharacterFloats["PooYOffset"]; } set { this.CharacterFloats["PooYOffset"] = value; } }
        
        public float PeopleGunFireTime { get { return this.CharacterFloats["PeopleGunFireTime"]; } set { this.CharacterFloats["PeopleGunFireTime"] = value; } }
        public float PeopleGunFireCount { get { return this.CharacterFloats["PeopleGunFireCount"]; } set { this.CharacterFloats["PeopleGunFireCount"] = value; } }

        /// <summary>
        /// X distances from InitialPosition where DoFireGun places each gun's line-up point; the
        /// defaults are Car -15, TankLeft -10, Bus 0, TankRight 10, People 15.
        /// </summary>
        public float PeopleGunOffset { get { return this.CharacterFloats["PeopleGunOffset"]; } set { this.CharacterFloats["PeopleGunOffset"] = value; } }
        public float TankGunRightFireTime { get { return this.CharacterFloats["TankGunRightFireTime"]; } set { this.CharacterFloats["TankGunRightFireTime"] = value; } }
        public float TankGunRightOffset { get { return this.CharacterFloats["TankGunRightOffset"]; } set { this.CharacterFloats["TankGunRightOffset"] = value; } }
        public float TankGunLeftFireTime { get { return this.CharacterFloats["TankGunLeftFireTime"]; } set { this.CharacterFloats["TankGunLeftFireTime"] = value; } }
        public float TankGunLeftOffset { get { return this.CharacterFloats["TankGunLeftOffset"]; } set { this.CharacterFloats["TankGunLeftOffset"] = value; } }
        public float BusGunOffset { get { return this.CharacterFloats["BusGunOffset"]; } set { this.CharacterFloats["BusGunOffset"] = value; } }
        public float CarGunOffset { get { return this.CharacterFloats["CarGunOffset"]; } set { this.CharacterFloats["CarGunOffset"] = value; } }

        /// <summary>
        /// Z thresholds read by GetCurrentRegion from lowest to highest; they must descend from
        /// Region1 to Region3, or some bands can never be returned.
        /// </summary>
        public float OpponentRegion1 { get { return this.CharacterFloats["OpponentRegion1"]; } set { this.CharacterFloats["OpponentRegion1"] = value; } }
        public float OpponentRegion2 { get { return this.CharacterFloats["OpponentRegion2"]; } set { this.CharacterFloats["OpponentRegion2"] = value; } }
        public float OpponentRegion3 { get { return this.CharacterFloats["OpponentRegion3"]; } set { this.CharacterFloats["OpponentRegion3"] = value; } }
        /// <summary>
        /// SmashFinishedTime goes into SmashTimes[2]; GroundShakeTime goes into SmashTimes[1] for
        /// the normal smash and is also the callback time of the final-stage smash.
        /// </summary>
        public float SmashFinishedTime { get { return this.CharacterFloats["SmashFinishedTime"]; } set { this.CharacterFloats["SmashFinishedTime"] = value; } }
        public float GroundShakeTime { get { return this.CharacterFloats["GroundShakeTime"]; } set { this.CharacterFloats["GroundShakeTime"] = value; } }

        /// <summary>
        /// Time of the first step callback in each side-walk animation, copied into StepTimes[0] by
        /// DoFireGun.
        /// </summary>
        public float SideWalkLeftStepTime { get { return this.CharacterFloats["SideWalkLeftStepTime"]; } set { this.CharacterFloats["SideWalkLeftStepTime"] = value; } }
        public float SideWalkRightStepTime { get { return this.CharacterFloats["SideWalkRightStepTime"]; } set { this.CharacterFloats["SideWalkRightStepTime"] = value; } }

        /// <summary>
        /// Seconds Animate waits after Initialize before the state machine starts.
        /// </summary>
        public float InitialDelay { get { return this.CharacterFloats["InitialDelay"]; } set { this.CharacterFloats["InitialDelay"] = value; } }
        public float MaxPooDist { get { return this.CharacterFloats["MaxPooDist"]; } set { this.CharacterFloats["MaxPooDist"] = value; } }

        /// <summary>
        /// Fixed launch velocities for the three bombs of a PooSpin volley, in volley order; X is
        /// always zero.
        /// </summary>
        public float PooSpin1Y { get { return this.CharacterFloats["PooSpin1Y"]; } set { this.CharacterFloats["PooSpin1Y"] = value; } }
        public float PooSpin1Z { get { return this.CharacterFloats["PooSpin1Z"]; } set { this.CharacterFloats["PooSpin1Z"] = value; } }
        public float PooSpin2Y { get { return this.CharacterFloats["PooSpin2Y"]; } set { this.CharacterFloats["PooSpin2Y"] = value; } }
        public float PooSpin2Z { get { return this.CharacterFloats["PooSpin2Z"]; } set { this.CharacterFloats["PooSpin2Z"] = value; } }
        public float PooSpin3Y { get { return this.CharacterFloats["PooSpin3Y"]; } set { this.CharacterFloats["PooSpin3Y"] = value; } }
        public float PooSpin3Z { get { return this.CharacterFloats["PooSpin3Z"]; } set { this.CharacterFloats["PooSpin3Z"] = value; } }

        /// <summary>
        /// Stored into SmashTimes[0], the slot paired with OnGroundShake.
        /// </summary>
        public float GroundSmashArmRaiseTime { get { return this.CharacterFloats["GroundSmashArmRaiseTime"]; } set { this.CharacterFloats["GroundSmashArmRaiseTime"] = value; } }

        /// <summary>
        /// Starting energy per destructible section; Initialize copies these into the Current
        /// fields, which IveBeenHit lowers.
        /// </summary>
        public float CarGunEnergy { get { return this.CharacterFloats["CarGunEnergy"]; } set { this.CharacterFloats["CarGunEnergy"] = value; } }
        public float BusGunEnergy { get { return this.CharacterFloats["BusGunEnergy"]; } set { this.CharacterFloats["BusGunEnergy"] = value; } }
        public float PeopleGunEnergy { get { return this.CharacterFloats["PeopleGunEnergy"]; } set { this.CharacterFloats["PeopleGunEnergy"] = value; } }
        public float RightTankEnergy { get { return this.CharacterFloats["RightTankEnergy"]; } set { this.CharacterFloats["RightTankEnergy"] = value; } }
        public float LeftTankEnergy { get { return this.CharacterFloats["LeftTankEnergy"]; } set { this.CharacterFloats["LeftTankEnergy"] = value; } }
        public float BrainUpperEnergy { get { return this.CharacterFloats["BrainUpperEnergy"]; } set { this.CharacterFloats["BrainUpperEnergy"] = value; } }
        public float BrainLowerEnergy { get { return this.CharacterFloats["BrainLowerEnergy"]; } set { this.CharacterFloats["BrainLowerEnergy"] = value; } }

        #endregion
        #region Sounds

        /// <summary>
        /// DamageSound and DestroySound are shared by all five weapon sections; the Brain sounds
        /// serve both brain halves.
        /// </summary>
        public SoundWrapper DamageSound { get { return this.CharacterSounds["DamageSound"]; } set { this.CharacterSounds["DamageSound"] = value; } }
        public SoundWrapper DestroySound { get { return this.CharacterSounds["DestroySound"]; } set { this.CharacterSounds["DestroySound"] = value; } }
        public SoundWrapper BrainDamageSound { get { return this.CharacterSounds["BrainDamageSound"]; } set { this.CharacterSounds["BrainDamageSound"] = value; } }
        public SoundWrapper BrainDestroySound { get { return this.CharacterSounds["BrainDestroySound"]; } set { this.CharacterSounds["BrainDestroySound"] = value; } }
        public SoundWrapper BrainCaseDestroySound { get { return this.CharacterSounds["BrainCaseDestroySound"]; } set { this.CharacterSounds["BrainCaseDestroySound"] = value; } }
        /// <summary>
        /// GroundShakeSound plays at each smash impact and during death; GroundWaveSound plays at
        /// each final-stage wave.
        /// </summary>
        public SoundWrapper GroundShakeSound { get { return this.CharacterSounds["GroundShakeSound"]; } set { this.CharacterSounds["GroundShakeSound"] = value; } }
        public SoundWrapper PooBombFireSound { get { return this.CharacterSounds["PooBombFireSound"]; } set { this.CharacterSounds["PooBombFireSound"] = value; } }
        public SoundWrapper FinalFallSound { get { return this.CharacterSounds["FinalFallSound"]; } set { this.CharacterSounds["FinalFallSound"] = value; } }
        public SoundWrapper GroundWaveSound { get { return this.CharacterSounds["GroundWaveSound"]; } set { this.CharacterSounds["GroundWaveSound"] = value; } }
        public SoundWrapper StepFootDownSound { get { return this.CharacterSounds["StepFootDownSound"]; } set { this.CharacterSounds["StepFootDownSound"] = value; } }
        public SoundWrapper GroundSmashArmRaiseSound { get { return this.CharacterSounds["GroundSmashArmRaiseSound"]; } set { this.CharacterSounds["GroundSmashArmRaiseSound"] = value; } }
        /// <summary>
        /// GunPrefireSound, GroundSmashArmRaiseSound and MovingSound are started looping with
        /// Play(true) and must be stopped explicitly, which ResetMinor does among others.
        /// </summary>
        public SoundWrapper GunPrefireSound { get { return this.CharacterSounds["GunPrefireSound"]; } set { this.CharacterSounds["GunPrefireSound"] = value; } }
        public SoundWrapper MovingSound { get { return this.CharacterSounds["MovingSound"]; } set { this.CharacterSounds["MovingSound"] = value; } }
       
        #endregion

        #region Vibration
        
        /// <summary>
        /// Used per wave by SubFinalSmash and per footstep by OnStepFootDown, together with the
        /// matching camera shakes below.
        /// </summary>
        public VibroClass GroundWaveVibration { get { return this.CharacterVibration["GroundWaveVibration"]; } set { this.CharacterVibration["GroundWaveVibration"] = value; } }
       

        public VibroClass StepFootDownVibration { get { return this.CharacterVibration["StepFootDownVibration"]; } set { this.CharacterVibration["StepFootDownVibration"] = value; } }

        #endregion

        #region Camera Shake
        
        public CameraShakeClass GroundWaveCameraShake { get { return this.CharacterCameraShake["GroundWaveCameraShake"]; } set { this.CharacterCameraShake["GroundWaveCameraShake"] = value; } }
        /// <summary>
        /// GroundSmashShake goes through CameraContainer.ShakeTest in OnGroundShake, while the
        /// other two go through Scene.CameraShake.
        /// </summary>
        public CameraShakeClass GroundSmashShake { get { return this.CharacterCameraShake["GroundSmashShake"]; } set { this.CharacterCameraShake["GroundSmashShake"] = value; } }
        public CameraShakeClass StepFootDownCameraShake { get { return this.CharacterCameraShake["StepFootDownCameraShake"]; } set { this.CharacterCameraShake["StepFootDownCameraShake"] = value; } }
        #endregion
        
        #region Nice Accessors
        /// <summary>
        /// Slots 0 to 6 follow the order the first constructor adds children in: main body,
        /// destructed body, then the five guns; these casts hold only while children keep that
        /// order.
        /// </summary>
        private GameAnimatedBody DestructedBody { get { return (GameAnimatedBody)this.CollectionNodes[1]; } }
        private GunAttack BusGun { get { return (GunAttack)this.CollectionNodes[2]; } }
        private GunAttack CarGun { get { return (GunAttack)this.CollectionNodes[3]; } }
        private GunAttack PeopleGun { get { return (GunAttack)this.CollectionNodes[4]; } }
        private GunAttack TankGunLeft { get { return (GunAttack)this.CollectionNodes[5]; } }
        private GunAttack TankGunRight { get { return (GunAttack)this.CollectionNodes[6]; } }

        /// <summary>
        /// Number of DaGuns values AnimateIdle rotates through, Smash (0) to TankRight (7);
        /// LineUpCenter, value 8, is left out and is reached only through a direct DoFireGun call.
        /// </summary>
        const int GunCount = 8;
        /// <summary>
        /// Size of the reusable bomb pool; a PooSpin volley launches fewer than three bombs when
        /// pooled bombs are not LaunchReady.
        /// </summary>
        const int MaxBombos = 4;

        /// <summary>
        /// Each effect accessor returns null while its stored index is -1, the value used for an
        /// unassigned effect; OnLoad and OnDamage check for null before use.
        /// </summary>
        public GameParticleMachine DamagePM { get { if (this.DamagePMIndex < 0) return null; return (GameParticleMachine)this.CollectionNodes[this.DamagePMIndex]; } }
        public GameParticleMachine SectionDestroyPM { get { if (this.SectionDestroyPMIndex < 0) return null; return (GameParticleMachine)this.CollectionNodes[this.SectionDestroyPMIndex]; } }
        public GameParticleMachine BrainCaseDestroyedPM { get { if (this.BrainCaseDestroyedPMIndex < 0) return null; return (GameParticleMachine)this.CollectionNodes[this.BrainCaseDestroyedPMIndex]; } }
        public GameParticleMachine BrainDamagePM { get { if (this.BrainDamagePMIndex < 0) return null; return (GameParticleMachine)this.CollectionNodes[this.BrainDamagePMIndex]; } }
        public GameParticleMachine BrainDestroyPM { get { if (this.BrainDestroyPMIndex < 0) return null; return (GameParticleMachine)this.CollectionNodes[this.BrainDestroyPMIndex]; } }

        /// <summary>
        /// Five slots, one per final-stage wave and indexed by FinalSmashIndex; the first
        /// constructor fills them with -1 and the stream constructor reads them.
        /// </summary>
        public int[] FinalSmashPMIndex = null;
        public GameParticleMachine FinalSmashParticles(int i) 
        {
            if (this.FinalSmashPMIndex[i] < 0) return null; 
            return (GameParticleMachine)this.CollectionNodes[this.FinalSmashPMIndex[i]];
        }

        /// <summary>
        /// The smash volume is attached to the body, while the final volume is moved to each wave;
        /// both stay disabled outside their attacks.
        /// </summary>
        public GameEmptyPhysicsVolume AttackSphere { get { if (this.AttackSphereIndex < 0) return null; return (GameEmptyPhysicsVolume)this.CollectionNodes[this.AttackSphereIndex]; } }
        public GameEmptyPhysicsVolume FinalAttackSphere { get { if (this.FinalAttackSphereIndex < 0) return null; return (GameEmptyPhysicsVolume)this.CollectionNodes[this.FinalAttackSphereIndex]; } }
        #endregion

        #region Fields
        /// <summary>
        /// Null until Initialize and again after ResetComplete; Animate does nothing while it is
        /// null.
        /// </summary>
        UserCharacter Opponent = null;
       
        /// <summary>
        /// Looked up by name on first use in GetLockPosition and cached afterwards.
        /// </summary>
        ConnectionSphere BrainLowerConnection = null;
        ConnectionSphere BrainUpperConnection = null;

        /// <summary>
        /// Shots left in the current firing run; OnFireFinished decrements it.
        /// </summary>
        int FireCount = 0;
        
        /// <summary>
        /// Child indices into CollectionNodes, -1 when absent; Write and the stream constructor
        /// handle them in a fixed order.
        /// </summary>
        public int DamagePMIndex = -1;
        public int SectionDestroyPMIndex = -1;
        public int AttackSphereIndex = -1;

        public int BrainCaseDestroyedPMIndex = -1;
        public int BrainDamagePMIndex = -1;
        public int BrainDestroyPMIndex = -1;
        public int FinalAttackSphereIndex = -1;

        /// <summary>
        /// LineUpDestination is where AnimateLineUp walks to; LineUpDirection is the offset from
        /// the position when the line-up began and picks the side-walk animation; InitialPosition,
        /// captured by Initialize, anchors every destination.
        /// </summary>
        Vector3Class LineUpDestination = Vector3Class.Create();
        Vector3Class LineUpDirection = Vector3Class.Create();
        Vector3Class InitialPosition = Vector3Class.Create();
        /// <summary>
        /// Behaviour state read each frame by Animate and moved on by the line-up, animation
        /// callbacks and hits.
        /// </summary>
        MMStates MMState = MMStates.Idle;
        /// <summary>
        /// Null for Smash, LineUpCenter, Poo and PooSpin; IsLockable uses that to tell whether a
        /// gun target exists.
        /// </summary>
        GunAttack CurrentGun = null;
        AnimationInfo CurrentFireAni = null;
        float InitialDelayTimer = 0;
        Vector3Class tempV2 = Vector3Class.Create();

        /// <summary>
        /// Last attack chosen; AnimateIdle starts its search at the next value, so attacks rotate,
        /// and the Smash start makes the first search begin at Poo.
        /// </summary>
        DaGuns CurrentGunType = DaGuns.Smash;
        /// <summary>
        /// True while a side-walk plays; AnimateLineUp holds the attack until OnStepFinished clears
        /// it.
        /// </summary>
        bool Stepping = false;
        /// <summary>
        /// Callback lists paired index by index with their time lists and passed to
        /// LoadAsForeground; OnLoad builds them and slot times are rewritten before each load.
        /// </summary>
        List<ForegroundAnimationTimeDelegateF> FireDelegates;
        List<float> FireTimes;
        List<ForegroundAnimationTimeDelegateF> SmashDelegates;
        List<float> SmashTimes;
        List<ForegroundAnimationTimeDelegateF> StepDelegates;
        List<float> StepTimes;
        /// <summary>
        /// Scratch vector: movement velocity in AnimateLineUp and muzzle position in OnFire.
        /// </summary>
        Vector3Class MoveVector = Vector3Class.Create();

        #region Damage Parts
        /// <summary>
        /// Mesh indices on the body that OnDamage switches to the destructed body's mesh and
        /// texture at the same index; the brain case arrays also index shaders whose AlphaTest
        /// Initialize and BrainCaseCheck change.
        /// </summary>
        int[] PeopleLauncherIndices = new int[] { 2, 6, 13 };
        int[] BusLauncherIndices = new int[] { 4 };
        int[] CarLauncherIndices = new int[] { 3, 5, 12 };
        int[] LeftTankIndices = new int[] { 7 };
        int[] RightTankIndices = new int[] { 8 };

        int[] BrainLowerCaseIndices = new int[] { 9, 11 };
        int[] BrainUpperCaseIndices = new int[] { 10 };
        int[] BrainLowerIndices = new int[] { 1 };
        int[] BrainUpperIndices = new int[1] { 0 };
        #endregion

        /// <summary>
        /// Delegates created once in OnLoad so the same instances are passed to each animation load
        /// and to the event timer.
        /// </summary>
        ForegroundAnimationTimeDelegateF OnHitDoneDel;
        ForegroundAnimationTimeDelegateF OnFinalGroundShakeDel;
        GameObjects.EventTimer.EventTimerElapsedDelegateF OnDeadDel;

        ForegroundAnimationTimeDelegateF OnFinalSmashDelegate;
        /// <summary>
        /// Counts down between final-stage waves; FinalSmashIndex is -1 before the first wave and
        /// then numbers waves 0 to 4.
        /// </summary>
        float FinalSmashTimer;
        int FinalSmashIndex;


        /// <summary>
        /// Set by MajorHit and cleared by OnHitDone; IveBeenHit ignores every hit in between.
        /// </summary>
        bool TakingHit = false;
        /// <summary>
        /// Reused collision info for brain case breaks, whose position is taken from a body
        /// connection instead of a real contact.
        /// </summary>
        CollisionInfoClass BrainCaseCI = new CollisionInfoClass();

        /// <summary>
        /// The Exposed flags record which brain cases are broken; FinalStage turns on once all five
        /// weapon sections reach zero; IsDead stops the attack loop and IsFinal is set by OnDead
        /// after DeathTime.
        /// </summary>
        bool BrainUpperExposed = false;
        bool BrainLowerExposed = false;
        bool FinalStage = false;
        public bool IsDead = false;
        public bool IsFinal = false;

        
        /// <summary>
        /// Live energies copied from the configured values by Initialize; a section counts as
        /// destroyed at zero or below.
        /// </summary>
        private float CurrentCarGunEnergy = 0;
        private float CurrentPeopleGunEnergy = 0;
        private float CurrentBusGunEnergy = 0;
        private float CurrentLeftTankEnergy = 0;
        private float CurrentRightTankEnergy = 0;
        private float CurrentBrainLowerEnergy = 0;
        private float CurrentBrainUpperEnergy = 0;

        /// <summary>
        /// Bomb pool kept as the last MaxBombos entries of CollectionNodes; it stays null until
        /// InitPooBombs, and whether it is null changes where AddObject_Instant inserts.
        /// </summary>
        BombAttack[] LosPooBombos = null;
        #endregion

        /// <summary>
        /// Children are added in the order the Nice Accessor indices expect; with LosPooBombos
        /// still null, each AddObject_Instant call inserts at the current end.
        /// </summary>
        public MasterMindController(GameInstance GameInstance)
            : base(GameInstance)
        {
            this.AddObject_Instant(GameObject.Create(GameInstance, GameItemTypes.AnimatedBody, new EntityNameStruct("MasterMind", null)));
            this.AddObject_Instant(GameObject.Create(GameInstance, GameItemTypes.AnimatedBody, new EntityNameStruct("MasterMind_Destructed", null)));
            this.AddObject_Instant((GunAttack)BaseCollection.Create(GameInstance, new EntityNameStruct("BusLauncher", "Gun\\MasterMind"), CollectionTypes.Gun));
            this.AddObject_Instant((GunAttack)BaseCollection.Create(GameInstance, new EntityNameStruct("CarGun", "Gun\\MasterMind"), CollectionTypes.Gun));
            this.AddObject_Instant((GunAttack)BaseCollection.Create(GameInstance, new EntityNameStruct("PeopleGun", "Gun\\MasterMind"), CollectionTypes.Gun));
            this.AddObject_Instant((GunAttack)BaseCollection.Create(GameInstance, new EntityNameStruct("TankGunLeft", "Gun\\MasterMind"), CollectionTypes.Gun));
            this.AddObject_Instant((GunAttack)BaseCollection.Create(GameInstance, new EntityNameStruct("TankGunRight", "Gun\\MasterMind"), CollectionTypes.Gun));
            // Five wave slots, all -1 until assigned, so FinalSmashParticles returns null for
            // each.
            this.FinalSmashPMIndex = new int[5];
            for (int i = 0; i < this.FinalSmashPMIndex.Length; i++) this.FinalSmashPMIndex[i] = -1;
            // OnLoad then creates the bomb pool and default attack volumes and wires the
            // callbacks.
            this.OnLoad();
        }
        /// <summary>
        /// Reads the extra indices in exactly the order Write emits them; a change to either side
        /// must be matched on the other.
        /// </summary>
        public MasterMindController(GameInstance GameInstance, System.IO.BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
            this.DamagePMIndex = breader.ReadInt32();
            this.SectionDestroyPMIndex = breader.ReadInt32();
            this.AttackSphereIndex = breader.ReadInt32();
            this.FinalAttackSphereIndex = breader.ReadInt32();
            this.BrainCaseDestroyedPMIndex = breader.ReadInt32();
            this.BrainDamagePMIndex = breader.ReadInt32();
            this.BrainDestroyPMIndex = breader.ReadInt32();
            this.FinalSmashPMIndex = Utilities.SerialUtilities.ReadIntArray(breader);
            this.OnLoad();
        }
        /// <summary>
        /// Appends the index fields after the base data, so the stream constructor can read them
        /// once the base constructor has consumed its part.
        /// </summary>
        public override void Write(System.IO.BinaryWriter bwriter)
        {
            base.Write(bwriter);
            bwriter.Write(this.DamagePMIndex);
            bwriter.Write(this.SectionDestroyPMIndex);
            bwriter.Write(this.AttackSphereIndex);
            bwriter.Write(this.FinalAttackSphereIndex);
            bwriter.Write(this.BrainCaseDestroyedPMIndex);
            bwriter.Write(this.BrainDamagePMIndex);
            bwriter.Write(this.BrainDestroyPMIndex);
            Utilities.SerialUtilities.Write(bwriter, this.FinalSmashPMIndex);
        }

        public override CollectionTypes CollectionType
        {
            get { return CollectionTypes.MasterMind; }
        }

        /// <summary>
        /// Always reports true; the setter throws, so callers cannot change it.
        /// </summary>
        public override bool TopLevel
        {
            get
            {
                return true;
            }
            set
            {
                throw new Exception("Setting Top Level Exception tlx42q");
            }
        }

        public override bool IsVisibleByCamera
        {
            get { return true; }
        }
        
        /// <summary>
        /// Marks the character visible without testing, but still runs each child's own check so
        /// child results are refreshed.
        /// </summary>
        public override void VisibleCheck()
        {
            this.VisibleCheckResult = true;
            for (int i = 0; i < this.CollectionNodes.Length; i++) this.CollectionNodes[i].VisibleCheck();
        }

        /// <summary>
        /// Cancels any attack in progress: Idle state and background animation, both attack volumes
        /// disabled, velocity and force zeroed, looping sounds stopped. Energies and stage flags
        /// are left untouched; Initialize and MajorHit rely on it.
        /// </summary>
        private void ResetMinor()
        {
            this.Stepping = false;
            this.TakingHit = false;
            this.MMState = MMStates.Idle;
            this.Idle.LoadAsBackground(this.CharacterNode, 0, true);
            this.FinalAttackSphere.Enabled = false;
            this.AttackSphere.Enabled = false;
            this.tempV.SetValue(0, 0, 0);
            this.CharacterNode.PhysicsBody.Velocity = tempV;
            this.CharacterNode.PhysicsBody.Force = tempV;
            this.GunPrefireSound.Stop();
            this.GroundSmashArmRaiseSound.Stop();
            this.MovingSound.Stop();
            this.GunPrefireSound.Stop();
        }

        /// <summary>
        /// Starts a fight against Opponent: records the current position as the anchor for every
        /// line-up point, restarts the initial delay, clears the stage flags, restores each
        /// section's energy and resets the brain case shaders; CurrentGunType Smash makes the first
        /// AnimateIdle search begin at Poo.
        /// </summary>
        public void Initialize(UserCharacter Opponent)
        {
            this.Opponent = Opponent;
            this.InitialDelayTimer = this.InitialDelay;
            this.InitialPosition.SetValue(this.Position);
            this.CurrentGunType = DaGuns.Smash;
            
            this.BrainUpperExposed = false;
            this.BrainLowerExposed = false;
            this.FinalStage = false;
            this.IsDead = false;
            this.IsFinal = false;
            this.ResetMinor();
            // Both brain case shader sets go back to AlphaTest -0.1; BrainCaseCheck sets 0 on each
            // set as its stage opens.
            foreach (int i in this.BrainLowerCaseIndices)
                this.CharacterNode.Shaders[i].AlphaTest = -0.1f;
            foreach (int i in this.BrainUpperCaseIndices)
                this.CharacterNode.Shaders[i].AlphaTest = -0.1f;
            this.CharacterNode.PhysicsBody.Frozen = false;
            this.CurrentBusGunEnergy = this.BusGunEnergy;
            this.CurrentCarGunEnergy = this.CarGunEnergy;
            this.CurrentPeopleGunEnergy = this.PeopleGunEnergy;
            this.CurrentLeftTankEnergy = this.LeftTankEnergy;
            this.CurrentRightTankEnergy = this.RightTankEnergy;
            this.CurrentBrainLowerEnergy = this.BrainLowerEnergy;
            this.CurrentBrainUpperEnergy = this.BrainUpperEnergy;
        }
        /// <summary>
        /// Returns to the pre-fight setup: drops the opponent, moves back to InitialPosition, puts
        /// a new body object in slot 0 in place of the one OnDamage switched meshes on, and resets
        /// guns and bombs before OnLoad rewires the children to the new body.
        /// </summary>
        public void ResetComplete()
        {
            this.Opponent = null;
            this.SetPosition(this.InitialPosition);
            // The transform is saved before Dispose and applied to the replacement so it keeps the
            // same place and orientation.
            this.tempM.SetValue(this.CharacterNode.NonScaledTransform);
            this.CharacterNode.Dispose();
            this.CollectionNodes[0] = GameObject.Create(this.GameInstance, GameItemTypes.AnimatedBody, this.CharacterNode.ItemName);
            this.CharacterNode.SetNonScaledTransform(this.tempM);
            this.CharacterNode.ParentObject = this;

            this.BusGun.Reset();
            this.CarGun.Reset();
            this.PeopleGun.Reset();
            this.TankGunLeft.Reset();
            this.TankGunRight.Reset();
            for (int i = 0; i < this.LosPooBombos.Length; i++) this.LosPooBombos[i].Reset();
            // OnLoad runs again so the guns and the smash volume connect to the new body;
            // InitPooBombs returns at once because the pool already exists.
            this.OnLoad();

        }
        /// <summary>
        /// Sets both attack volumes to collide only with characters and leaves them disabled. Only
        /// AttackSphere is attached to the body's PeopleLauncher connection; the final volume stays
        /// free because SubFinalSmash positions it directly. The early return covers the first call
        /// from UpdateAttackSphere in OnLoad, made before the final volume exists.
        /// </summary>
        private void InitAttackSphere()
        {
            this.AttackSphere.PhysicsBody.CollisionMode = CollisionModes.Rigid | CollisionModes.ProvidesCollisionResponse;
            this.AttackSphere.PhysicsBody.ClearAllowedCollision();
            this.AttackSphere.PhysicsBody.AddAllowedCollision((int)PhysicsTypes.Character);
            this.tempM.SetAs_Identity();
            this.AttackSphere.Connect(this.CharacterNode.GetConnection("PeopleLauncher"), this.tempM);
            this.AttackSphere.Enabled = false;

            if (this.FinalAttackSphere == null) return;
            this.FinalAttackSphere.PhysicsBody.CollisionMode = CollisionModes.Rigid | CollisionModes.ProvidesCollisionResponse;
            this.FinalAttackSphere.PhysicsBody.ClearAllowedCollision();
            this.FinalAttackSphere.PhysicsBody.AddAllowedCollision((int)PhysicsTypes.Character);
            this.FinalAttackSphere.Enabled = false;
        }

        /// <summary>
        /// Builds a new smash volume from a unit sphere with the given transform and scaling. An
        /// existing volume is disposed and replaced in its own slot, so AttackSphereIndex keeps its
        /// value once set; otherwise the volume is added ahead of the bomb pool.
        /// </summary>
        public void UpdateAttackSphere(MatrixClass Transform, Vector3Class Scaling)
        { 
            Compound_CreationInfo cinfo = new Compound_CreationInfo(new Sphere(1));
            cinfo.Primitives[0].Transform.SetValue(Transform);
            cinfo.Primitives[0].Scaling.SetValue(Scaling);

            GameEmptyPhysicsVolume obj = new GameEmptyPhysicsVolume(this.GameInstance, PhysicsTypes.Body, this.GameInstance.PhysicsWorld.PhysicsBodyStorage.LoadCompoundPhysicsBody(cinfo));
            obj.ParentObject = this;

            if (AttackSphere == null) this.AttackSphereIndex = this.AddObject_Instant(obj);
            else
            {
                this.CollectionNodes[this.AttackSphereIndex].Dispose();
                this.CollectionNodes[this.AttackSphereIndex] = obj;
            }
            InitAttackSphere();
        }
        /// <summary>
        /// Same replacement scheme with a box sized by Scaling; rebuilding is skipped when the
        /// current volume's first primitive already has equal Scaling and Transform by the ==
        /// operator of those types.
        /// </summary>
        public void UpdateFinalAttackSphere(MatrixClass Transform, Vector3Class Scaling)
        {
            if (this.FinalAttackSphere != null &&
                Scaling == ((Compound_CreationInfo)this.FinalAttackSphere.PhysicsBody.PhysicsBodyCreationInfo).Primitives[0].Scaling &&
                Transform == ((Compound_CreationInfo)this.FinalAttackSphere.PhysicsBody.PhysicsBodyCreationInfo).Primitives[0].Transform) return;
            Compound_CreationInfo cinfo = new Compound_CreationInfo(new Box(Scaling));
            cinfo.Primitives[0].Transform.SetValue(Transform);

            GameEmptyPhysicsVolume obj = new GameEmptyPhysicsVolume(this.GameInstance, PhysicsTypes.Body, this.GameInstance.PhysicsWorld.PhysicsBodyStorage.LoadCompoundPhysicsBody(cinfo));
            obj.ParentObject = this;

            if (FinalAttackSphere == null) this.FinalAttackSphereIndex = this.AddObject_Instant(obj);
            else
            {
                this.CollectionNodes[this.FinalAttackSphereIndex].Dispose();
                this.CollectionNodes[this.FinalAttackSphereIndex] = obj;
            }
            InitAttackSphere();
        }

        /// <summary>
        /// Fixed at 10 for every attack this character makes.
        /// </summary>
        public int AttackPower
        {
            get { return 10; }
        }

        /// <summary>
        /// Writes the lock point into Result: in the final stage the lower brain while it has
        /// energy, then the upper brain; otherwise the projectile position of the gun being lined
        /// up or fired. IsLockable is false exactly when that gun is null outside the final stage.
        /// </summary>
        public void GetLockPosition(Vector3Class Result)
        {
            if (this.FinalStage)
            {
                if (this.CurrentBrainLowerEnergy > 0)
                {
                    if (this.BrainLowerConnection == null) this.BrainLowerConnection = CharacterNode.GetConnection("BrainLower");
                    this.BrainLowerConnection.GetPosition(Result);
                }
                else
                {
                    if (this.BrainUpperConnection == null) this.BrainUpperConnection = CharacterNode.GetConnection("BrainUpper");
                    this.BrainUpperConnection.GetPosition(Result);
                }
            }
            else this.CurrentGun.GetProjectilePosition(Result);
        }
        public bool IsLockable
        {
            get { return this.CurrentGun != null || this.FinalStage; }
        }

        /// <summary>
        /// These return the live base dictionaries, so changes made through them alter the named
        /// properties above directly.
        /// </summary>
        public Dictionary<string, AnimationInfo> DebugCharacterAnimations { get { return this.CharacterAnimations; } }
        public Dictionary<string, float> DebugCharacterFloats { get { return this.CharacterFloats; } }
        public Dictionary<string, bool> DebugCharacterBools { get { return this.CharacterBools; } }
        public Dictionary<string, SoundWrapper> DebugCharacterSounds { get { return this.CharacterSounds; } }
        public Dictionary<string, VibroClass> DebugCharacterVibration { get { return this.CharacterVibration; } }
        public Dictionary<string, CameraShakeClass> DebugCharacterCameraShake { get { return this.CharacterCameraShake; } }

        /// <summary>
        /// The base animation runs every frame, but the state machine starts only after Initialize
        /// and once InitialDelay has run out; with InitialDelay 3 and 0.5 s frames, the seventh
        /// call is the first to run a state. Firing, Smash and Hit have no per-frame work because
        /// animation callbacks move them on.
        /// </summary>
        public override void Animate(float SecondsElapsed)
        {
            base.Animate(SecondsElapsed);
            if (this.Opponent == null) return;
            if (this.InitialDelayTimer > 0)
            {
                this.InitialDelayTimer -= SecondsElapsed;
                return;
            }
            switch (this.MMState)
            {
                case MMStates.Rush:
                    this.AnimateRushAttack();
                    break;
                case MMStates.Retreat:
                    this.AnimateRetreat();
                    break;
                case MMStates.Idle:
                    this.AnimateIdle();
                    break;
                case MMStates.LineUpGun:
                    this.AnimateLineUp();
                    break;
                case MMStates.FinalSmash:
                    this.AnimateFinalSmash(SecondsElapsed);
                    break;
                case MMStates.Firing:
                case MMStates.Smash:
                case MMStates.Hit:
                    break;
            }
        }
        /// <summary>
        /// Prepares an attack: picks the gun, its fire animation and the OnFire time, and a line-up
        /// point at InitialPosition plus the gun's X offset. Poo instead goes RushDistance forward
        /// in Z, while Smash, LineUpCenter and PooSpin go back to InitialPosition. It then starts a
        /// side-walk when the point is more than 0.5 away in X, enters LineUpGun and starts the
        /// looping move sound.
        /// </summary>
        private void DoFireGun(DaGuns Gun)
        {
            switch (Gun)
            {
                case DaGuns.Car:
                    this.CurrentGun = this.CarGun;
                    this.tempV.SetValue(this.CarGunOffset, 0, 0);
                    this.LineUpDestination.SetAs_Add(this.InitialPosition, this.tempV);
                    this.CurrentFireAni = this.CarGunFire;
                    // FireTimes[0] is OnFire's slot, so this sets when in the fire animation the
                    // shot leaves.
                    this.FireTimes[0] = this.CarGunFireTime;
                    break;
                case DaGuns.People:
                    this.CurrentGun = this.PeopleGun;
                    this.tempV.SetValue(this.PeopleGunOffset, 0, 0);
                    this.LineUpDestination.SetAs_Add(this.InitialPosition, this.tempV);
                    this.CurrentFireAni = this.PeopleGunFire;
                    this.FireTimes[0] = this.PeopleGunFireTime;
                    break;
                case DaGuns.TankRight:
                    this.CurrentGun = this.TankGunRight;
                    this.tempV.SetValue(this.TankGunRightOffset, 0, 0);
                    this.LineUpDestination.SetAs_Add(this.InitialPosition, this.tempV);
                    this.CurrentFireAni = this.TankGunRightFire;
                    this.FireTimes[0] = this.TankGunRightFireTime;
                    break;
                case DaGuns.TankLeft:
                    this.CurrentGun = this.TankGunLeft;
                    this.tempV.SetValue(this.TankGunLeftOffset, 0, 0);
                    this.LineUpDestination.SetAs_Add(this.InitialPosition, this.tempV);
                    this.CurrentFireAni = this.TankGunLeftFire;
                    this.FireTimes[0] = this.TankGunLeftFireTime;
                    break;
                case DaGuns.Bus:
                    this.CurrentGun = this.BusGun;
                    this.tempV.SetValue(this.BusGunOffset, 0, 0);
                    this.LineUpDestination.SetAs_Add(this.InitialPosition, this.tempV);
                    this.CurrentFireAni = this.BusGunFire;
                    this.FireTimes[0] = this.BusGunFireTime;
                    break;
                case DaGuns.Smash:
                    this.CurrentGun = null;
                    this.LineUpDestination.SetValue(this.InitialPosition);
                    this.CurrentFireAni = null;
                    this.FireTimes[0] = 0;
                    break;
                case DaGuns.LineUpCenter:
                    this.CurrentGun = null;
                    this.LineUpDestination.SetValue(this.InitialPosition);
                    this.CurrentFireAni = null;
                    this.FireTimes[0] = 0;
                    break;
                case DaGuns.Poo:
                    this.CurrentGun = null;
                    this.LineUpDestination.SetValue(this.InitialPosition);
                    // With the default RushDistance of 20 the Poo point is 20 units along +Z from
                    // the start.
                    this.LineUpDestination.Z += this.RushDistance;
                    this.CurrentFireAni = this.PooFire;
                    this.FireTimes[0] = this.PooFireTime;
                    break;
                case DaGuns.PooSpin:
                    this.CurrentGun = null;
                    this.LineUpDestination.SetValue(this.InitialPosition);
                    this.CurrentFireAni = this.PooSpinFire;
                    this.FireTimes[0] = this.PooSpinFireTime;
                    break;
                default:
                    throw new Exception("Unknown Gun : " + Gun.ToString());
            }

            // Measured from where the character stands now, so it picks the side-walk. Example:
            // InitialPosition X 0, standing at X 0, Car offset -15 gives X -15, below -0.5, so
            // SideWalkRight plays with SideWalkRightStepTime; within plus or minus 0.5 no step
            // animation is started.
            this.LineUpDirection.SetAs_Subtract(this.LineUpDestination, this.Position);
            if (this.LineUpDirection.X > 0.5f)
            {
                this.Stepping = true;
                this.StepTimes[0] = this.SideWalkLeftStepTime;
                this.SideWalkLeft.LoadAsForeground(this.CharacterNode, 0.1f, 0.1f, this.StepDelegates, this.StepTimes);
            }
            else if (this.LineUpDirection.X < -0.5f)
            {
                this.Stepping = true;
                this.StepTimes[0] = this.SideWalkRightStepTime;
                this.SideWalkRight.LoadAsForeground(this.CharacterNode, 0.1f, 0.1f, this.StepDelegates, this.StepTimes);
            }
            this.MMState = MMStates.LineUpGun;
            this.CurrentGunType = Gun;
            this.MovingSound.Play(true);
        }
        /// <summary>
        /// Runs at StepTimes[0] inside a side-walk: footstep sound, camera shake and controller
        /// vibration together.
        /// </summary>
        private void OnStepFootDown()
        {
            this.StepFootDownSound.Play(false);
            this.GameInstance.Scene.CameraShake(this.StepFootDownCameraShake);
            this.GameInstance.Scene.Vibrate(this.StepFootDownVibration);
        }
        /// <summary>
        /// Last step callback; clearing Stepping lets AnimateLineUp start the attack once in
        /// position.
        /// </summary>
        private void OnStepFinished()
        {
            this.Stepping = false;
        }
        /// <summary>
        /// Maps the opponent's Z to a band, testing the lowest threshold first. With the defaults
        /// 2.3, -19 and -29: Z -30 gives 3, Z -25 gives 2, Z 0 gives 1 and Z 5 gives 0.
        /// </summary>
        private int GetCurrentRegion()
        {
            if (this.Opponent.Position.Z < this.OpponentRegion3) return 3;
            if (this.Opponent.Position.Z < this.OpponentRegion2) return 2;
            if (this.Opponent.Position.Z < this.OpponentRegion1) return 1;
            return 0;
        }
        /// <summary>
        /// Picks the next attack after CurrentGunType in DaGuns order, wrapping modulo GunCount,
        /// and starts the first that GunCheck calls Good. Example: after Car (2) the search runs
        /// People, Bus, PooSpin, TankLeft, TankRight, Smash, Poo, Car. If none is Good it stays
        /// Idle and tries again next frame; in the final stage it starts the final smash, and once
        /// dead it does nothing.
        /// </summary>
        private void AnimateIdle()
        {
            if (this.IsDead) return;
            if (this.FinalStage)
            {
                this.DoFinalAttack();
                return;
            }
            int TargetGun = -1;
            int k = (int)this.CurrentGunType + 1;
            for (int i = k; i < GunCount + k; i++)
            {
                int j = i % GunCount;
                if (this.GunCheck((DaGuns)j) == GunState.Good)
                {
                    TargetGun = j;
                    break;
                }
            }
            if (TargetGun < 0) return;
            if (TargetGun == (int)DaGuns.People)
                this.FireCount = 1;
            else this.FireCount = 1;
            this.DoFireGun((DaGuns)TargetGun);
        }
        /// <summary>
        /// Drives toward RushSpeed until the XZ distance from InitialPosition exceeds RushDistance,
        /// compared squared (20 gives 400), then stops and switches to Retreat.
        /// </summary>
        private void AnimateRushAttack()
        {
            Vector3Class.XZDistanceSq(this.InitialPosition, this.Position, out this.temp);
            if (this.temp > this.RushDistance * this.RushDistance)
            {
                this.tempV.SetValue(0, 0, 0);
                this.CharacterNode.PhysicsBody.Velocity = tempV;
                this.Retreat.LoadAsBackground(this.CharacterNode, 0.3f, false);
                this.MMState = MMStates.Retreat;
                return;
            }
            this.SetGoalVelocityXZ(this.RushSpeed);
        }
        /// <summary>
        /// Backs off at RetreatSpeed until the start point lies ahead along the facing direction,
        /// that is until the dot product of (InitialPosition - Position) with the facing turns
        /// positive; then it stops and goes Idle.
        /// </summary>
        private void AnimateRetreat()
        {
            this.tempV.SetAs_Subtract(this.InitialPosition, this.Position);
            Vector3Class.Dot(this.tempV, this.CharacterNode.FacingDirection, out this.temp);
            if (this.temp > 0)
            {
                this.tempV.SetValue(0, 0, 0);
                this.CharacterNode.PhysicsBody.Velocity = tempV;
                this.Idle.LoadAsBackground(this.CharacterNode, 0.3f, false);
                this.MMState = MMStates.Idle;
                return;
            }
            this.SetGoalVelocityXZ(-this.RetreatSpeed);
        }

        /// <summary>
        /// Called from the fire animation at FireTimes[0]. A section destroyed since the line-up
        /// cancels the shot, while a BadRegion result still fires, only without aiming at the
        /// opponent.
        /// </summary>
        private void OnFire()
        {
            this.GunPrefireSound.Stop();
            GunState CheckResult = this.GunCheck(this.CurrentGunType);
            
            if (CheckResult == GunState.GunDisabled) return;
            // The bus gun fires along a fixed direction, (0, 0.15, 1) normalised, about 8.5
            // degrees upward, whatever the region.
            if (this.CurrentGunType == DaGuns.Bus)
            {
                this.tempV.SetValue(0, 0.15f, 1);
                this.tempV.Normalize();
                this.CurrentGun.Fire(this.tempV, CharacterNode.PhysicsBody.XZConstraintTangent, this.Opponent.Position);
            }
            else
            {
                if (this.CurrentGunType == DaGuns.Poo)
                {
                    // Takes a ready bomb from the pool; when none is ready the shot is skipped.
                    BombAttack bomb = this.GetPooBomb();
                    if (bomb != null)
                    {
                        CharacterNode.GetConnection("PooBomb").ConnectionTransform.GetTranslation(this.tempV2);
                        this.tempV2.Y += this.PooYOffset;
                        float DistSq = 0;
                        Vector3Class.XZDistanceSq(this.tempV2, this.Opponent.Position, out DistSq);
                        // The backward facing direction gets BombYVelocityOffset as its Y before
                        // normalising, so Y tilts the unit direction instead of adding to the
                        // final velocity.
                        this.tempV.SetValue(this.CharacterNode.FacingDirection);
                        this.tempV.Negate();
                        this.tempV.Y = this.BombYVelocityOffset;
                        this.tempV.Normalize();
                        // Speed grows with squared distance over MaxPooDist squared, clamped at 1.
                        // With defaults (min 1, max 5, MaxPooDist 10), an opponent 5 away gives
                        // 25/100 = 0.25 and speed 1 + 4 × 0.25 = 2; 10 or more away gives 5.
                        temp = DistSq / (this.MaxPooDist * this.MaxPooDist);
                        temp = this.BombVelocityMin + (this.BombVelocity - this.BombVelocityMin) * Math.Min(1, temp);
                        this.tempV.SetAs_Multiply(this.tempV, ref temp);
                        bomb.ParentObject = this;
                        bomb.Launch(this.tempV2, this.tempV, this.Opponent.CharacterNode.PhysicsBody.XZConstraint);
                        this.PooBombFireSound.Play(false);
                    }
                }
                else if (this.CurrentGunType == DaGuns.PooSpin)
                {
                    // The sound plays once per volley; each of the three shots is skipped when no
                    // pooled bomb is ready, so a volley can launch fewer than three.
                    this.PooBombFireSound.Play(false);
                    for (int i = 0; i < 3; i++)
                    {
                        BombAttack bomb = this.GetPooBomb();
                        if (bomb != null)
                        {
                            CharacterNode.GetConnection("PooBomb").ConnectionTransform.GetTranslation(this.tempV2);
                            this.tempV2.Y += this.PooYOffset;
                            // Each shot uses its own configured velocity, launched as given
                            // without normalising or scaling.
                            switch (i)
                            {
                                case 0:
                                    this.tempV.SetValue(0, this.PooSpin1Y, this.PooSpin1Z);
                                    break;
                                case 1:
                                    this.tempV.SetValue(0, this.PooSpin2Y, this.PooSpin2Z);
                                    break;
                                case 2:
                                    this.tempV.SetValue(0, this.PooSpin3Y, this.PooSpin3Z);
                                    break;
                                default:
                                    throw new Exception("MM poopoo 3qwras");
                            }
                            bomb.ParentObject = this;
                            bomb.Launch(this.tempV2, this.tempV, this.Opponent.CharacterNode.PhysicsBody.XZConstraint);
                        }
                    }
                }
                else
                {
                    // MoveVector is reused here to hold the muzzle position.
                    this.CurrentGun.GetProjectilePosition(this.MoveVector);
                    if (CheckResult == GunState.Good)
                    {
                        this.tempV.SetValue(this.Opponent.CharacterNode.Position);
                        this.tempV.Y = this.Opponent.CharacterNode.PhysicsBody.AxisAlignedBoundingBoxMax.Y;
                        this.tempV.SetAs_Subtract(this.tempV, this.MoveVector);
                    }
                    else this.tempV.SetValue(this.CharacterNode.FacingDirection);
                    Utilities.Rotation.XZAlignVector(this.tempV, this.CharacterNode.PhysicsBody.XZConstraint, this.tempV);
                    this.tempV.Normalize();
                    this.CurrentGun.Fire(this.tempV, this.CharacterNode.PhysicsBody.XZConstraintTangent, this.Opponent.Position);
                }
            }
        }
        /// <summary>
        /// Weapon types fail first with GunDisabled when their energy is zero or less, then every
        /// type shares the region test. Good bands: Smash 2, Poo 3, PooSpin 1 or 2, Car and People
        /// 1, Bus 0, both tanks 0 or 1. Any other value, such as LineUpCenter, throws.
        /// </summary>
        private GunState GunCheck(DaGuns GunType)
        {
            int Region;
            switch (GunType)
            {
                case DaGuns.Car:
                    // goto case jumps into the shared region test once the section is known to
                    // have energy left.
                    if (this.CurrentCarGunEnergy <= 0) return GunState.GunDisabled; goto case DaGuns.Smash;
                case DaGuns.People:
                    if (this.CurrentPeopleGunEnergy <= 0) return GunState.GunDisabled; goto case DaGuns.Smash;
                case DaGuns.Bus:
                    if (this.CurrentBusGunEnergy <= 0) return GunState.GunDisabled; goto case DaGuns.Smash;
                case DaGuns.TankLeft:
                    if (this.CurrentLeftTankEnergy <= 0) return GunState.GunDisabled; goto case DaGuns.Smash;
                case DaGuns.TankRight:
                    if (this.CurrentRightTankEnergy <= 0) return GunState.GunDisabled; goto case DaGuns.Smash;


                case DaGuns.Smash:
                case DaGuns.Poo:
                case DaGuns.PooSpin:
                    Region = this.GetCurrentRegion();
                    // Switching on GunType again lets each weapon reach its own region rule after
                    // the goto.
                    switch (GunType)
                    {
                        case DaGuns.Smash:
                            if (Region != 2) return GunState.BadRegion;
                            break;
                        case DaGuns.Poo:
                            if (Region != 3) return GunState.BadRegion;
                            break;
                        case DaGuns.PooSpin:
                            if (Region == 3 || Region == 0) return GunState.BadRegion;
                            break;
                        case DaGuns.Car:
                            if (Region != 1) return GunState.BadRegion;
                            break;
                        case DaGuns.People:
                            if (Region != 1) return GunState.BadRegion;
                            break;
                        case DaGuns.Bus:
                            if (Region != 0) return GunState.BadRegion;
                            break;
                        case DaGuns.TankLeft:
                        case DaGuns.TankRight:
                            if (Region == 3 || Region == 2) return GunState.BadRegion;
                            break;
                    }
                    return GunState.Good;
                default:
                    throw new Exception("Unknow Gun : " + GunType); 
            }
        }
        /// <summary>
        /// Last fire callback. With FireCount 1, as AnimateIdle sets it, this goes straight back to
        /// Idle; a higher count would line up the same attack again while GunCheck stays Good.
        /// </summary>
        private void OnFireFinished()
        {
            if (--this.FireCount <= 0)
                this.MMState = MMStates.Idle;
            else
            {
                if (this.GunCheck(this.CurrentGunType) != GunState.Good)
                    this.MMState = MMStates.Idle;
                else this.DoFireGun(this.CurrentGunType);
            }
        }
        /// <summary>
        /// Walks toward LineUpDestination at LineUpSpeed until within the square root of 0.1, about
        /// 0.32 units, in XZ. There the body stops and its XZ constraint is set to (0, 0, 1); once
        /// any side-walk has finished it starts the smash, returns to Idle for LineUpCenter, or
        /// starts the fire animation for the rest.
        /// </summary>
        private void AnimateLineUp()
        {
            this.tempV.SetAs_Subtract(this.LineUpDestination, this.Position);
            Vector3Class.Dot(this.tempV, this.LineUpDirection, out temp);
            float DistSq = 0;
            Vector3Class.XZDistanceSq(this.LineUpDestination, this.Position, out DistSq);
            if (DistSq < 0.1f)
            {
                this.tempV.SetValue(0, 0, 0);
                this.CharacterNode.PhysicsBody.Velocity = tempV;
                this.tempV.SetValue(0, 0, 1);
                this.CharacterNode.PhysicsBody.XZConstraint = tempV;

                if (!this.Stepping)
                {
                    switch(this.CurrentGunType)
                    {
                        // The smash volume is enabled before the animation and disabled by
                        // OnSmashAttackFinished. SmashTimes pair with SmashDelegates by index:
                        // OnGroundShake at GroundSmashArmRaiseTime, OnSmashArmRaiseDone at
                        // GroundShakeTime, OnSmashAttackFinished at SmashFinishedTime,
                        // OnSmashFinished at float.MaxValue.
                        case DaGuns.Smash:
                            this.AttackSphere.Enabled = true;
                            this.Idle.LoadAsBackground(this.CharacterNode, 0.3f, false);
                            this.SmashTimes[0] = this.GroundSmashArmRaiseTime;
                            this.SmashTimes[1] = this.GroundShakeTime;
                            this.SmashTimes[2] = this.SmashFinishedTime;
                            this.Smash.LoadAsForeground(this.CharacterNode, 0, 0.3f, this.SmashDelegates, this.SmashTimes);
                            this.GroundSmashArmRaiseSound.Play(true);
                            this.MMState = MMStates.Smash;
                            break;
                        // LineUpCenter only walks back to InitialPosition; BrainCaseCheck uses it
                        // to centre the character for the final stage.
                        case DaGuns.LineUpCenter:
                            this.MMState = MMStates.Idle;
                            break;
                        // Gun and bomb attacks; the prefire loop runs until OnFire stops it.
                        default:
                            this.MMState = MMStates.Firing;
                            this.GunPrefireSound.Play(true);
                            this.Idle.LoadAsBackground(this.CharacterNode, 0, true);
                            this.CurrentFireAni.LoadAsForeground(this.CharacterNode, 0.3f, 0.3f, this.FireDelegates, this.FireTimes);
                            break;
                    }
                    this.MovingSound.Stop();
                }
            }
            else
            {
                // While moving, the XZ constraint is cleared to a zero vector, and only when it is
                // not empty already.
                if (!this.CharacterNode.PhysicsBody.XZConstraint.IsEmpty())
                {
                    this.tempV.SetValue(0, 0, 0);
                    this.CharacterNode.PhysicsBody.XZConstraint = tempV;
                }
                // Example: a destination 4 units away along +X gives (1, 0, 0) × 5 = (5, 0, 0)
                // with the default LineUpSpeed.
                this.MoveVector.SetAs_Subtract(this.LineUpDestination, this.Position);
                this.MoveVector.Normalize();
                temp = this.LineUpSpeed;
                this.MoveVector.SetAs_Multiply(this.MoveVector, ref temp);
                this.SetGoalVelocityXZ(this.MoveVector);
            }
        }

        /// <summary>
        /// Impact effects shared by the normal smash and by the death animation through
        /// OnFinalGroundShakeDel.
        /// </summary>
        private void OnGroundShake()
        {
            this.GameInstance.Scene.CameraContainer.ShakeTest(this.GroundSmashShake);
            this.GroundShakeSound.Play(false);
        }
        /// <summary>
        /// Run by the event timer DeathTime after death starts; sets the public IsFinal flag after
        /// IsDead.
        /// </summary>
        private void OnDead()
        {
            this.IsFinal = true;
        }
        private void OnSmashArmRaiseDone()
        {
            this.GroundSmashArmRaiseSound.Stop();
        }
        /// <summary>
        /// Disables the smash volume at the callback in SmashTimes[2].
        /// </summary>
        private void OnSmashAttackFinished()
        {
            this.AttackSphere.Enabled = false;
            
        }
        /// <summary>
        /// Ends the smash at the animation's last callback, letting AnimateIdle pick the next
        /// attack.
        /// </summary>
        private void OnSmashFinished()
        {
            this.MMState = MMStates.Idle;
        }

        /// <summary>
        /// Inserts a child just before the bomb pool so the pool stays at the end of
        /// CollectionNodes, and returns the new index. With 11 nodes whose last 4 are bombs, the
        /// child lands at 7 and the bombs move to 8 to 11; before the pool exists the child goes at
        /// the end.
        /// </summary>
        public int AddObject_Instant(GameObject GO)
        {
            List<GameObject> Objects = new List<GameObject>(this.CollectionNodes);
            int i = this.CollectionNodes.Length - (this.LosPooBombos == null ? 0 : this.LosPooBombos.Length);
            Objects.Insert(i, GO);
            this.CollectionNodes = Objects.ToArray();
            return i;
        }

        #region FinalSmash

        /// <summary>
        /// Starts the final-stage smash animation with one callback, OnFinalSmash at
        /// GroundShakeTime, and sets FinalSmashIndex to -1 so AnimateFinalSmash waits for that
        /// callback to launch the first wave.
        /// </summary>
        private void DoFinalAttack()
        {
            this.Smash.LoadAsForeground(this.CharacterNode, 0.1f, 0.1f, this.OnFinalSmashDelegate, this.GroundShakeTime, true);
            this.MMState = MMStates.FinalSmash;
            this.FinalSmashIndex = -1;
        }
        private void OnFinalSmash()
        {
            this.SubFinalSmash();
        }
        /// <summary>
        /// After the first wave, counts the timer down and launches the next wave each time it runs
        /// out. When wave 4's FinalSmashFinalInterval has passed, the volume is disabled and the
        /// state returns to Idle, where AnimateIdle starts the cycle again while FinalStage holds
        /// and the character lives. With default intervals the waves come 1 s apart and the cycle
        /// rests 3 s after the fifth.
        /// </summary>
        private void AnimateFinalSmash(float SecondsElapsed)
        {
            if (this.FinalSmashIndex < 0) return;
            this.FinalSmashTimer -= SecondsElapsed;
            if (this.FinalSmashTimer < 0)
            {
                if (FinalSmashIndex > 3)
                {
                    this.MMState = MMStates.Idle;
                    this.FinalAttackSphere.Enabled = false;
                    return;
                }
                this.SubFinalSmash();
            }
        }


        #endregion
        /// <summary>
        /// Launches the next ground wave at the opponent's X, a Y picked by wave number and a Z
        /// stepped evenly from FinalSmashZStart to FinalSmashZEnd. Example: start 0 and end -20
        /// give Z 0, -5, -10, -15, -20 for waves 0 to 4. The wave's particle machine and the final
        /// attack volume move there and are enabled, with sound, camera shake and vibration.
        /// </summary>
        private void SubFinalSmash()
        {
            this.FinalSmashIndex++;
            // Waves 0 to 3 are followed by FinalSmashInterval, the fifth by
            // FinalSmashFinalInterval.
            this.FinalSmashTimer = this.FinalSmashInterval;
            if (this.FinalSmashIndex > 3)
            {
                this.FinalSmashTimer = this.FinalSmashFinalInterval;
            }
            this.tempV.X = this.Opponent.Position.X;
            
            switch (this.FinalSmashIndex)
            {
                case 0:
                case 1:
                case 2:
                    this.tempV.Y = this.FinalSmashY1; 
                    break;
                case 3:
                    this.tempV.Y = this.FinalSmashY2; 
                    break;
                case 4:
                    this.tempV.Y = this.FinalSmashY3; 
                    break;
            }
            this.tempV.Z = this.FinalSmashZStart + this.FinalSmashIndex * (this.FinalSmashZEnd - this.FinalSmashZStart)/(float)4;

            this.FinalSmashParticles(this.FinalSmashIndex).Reset();
            this.FinalSmashParticles(this.FinalSmashIndex).SetPosition(this.tempV);
            this.FinalSmashParticles(this.FinalSmashIndex).Enabled = true;
            this.FinalAttackSphere.SetPosition(this.tempV);
            this.FinalAttackSphere.Enabled = true;
            this.GroundWaveSound.Play(false);
            this.GameInstance.Scene.CameraShake(this.GroundWaveCameraShake);
            this.GameInstance.Scene.Vibrate(this.GroundWaveVibration);
        }

        /// <summary>
        /// Interrupts any attack through ResetMinor and plays HitAni; TakingHit blocks further
        /// damage until OnHitDone, the animation's float.MaxValue callback.
        /// </summary>
        private void MajorHit(AnimationInfo HitAni)
        {
            this.ResetMinor();
            this.TakingHit = true;
            this.MMState = MMStates.Hit;
            HitAni.LoadAsForeground(this.CharacterNode, 0, 0.2f, this.OnHitDoneDel, float.MaxValue, true);
        }
        /// <summary>
        /// Stage changes are checked only here, so they take effect after a destruction animation
        /// ends rather than on the killing blow.
        /// </summary>
        private void OnHitDone()
        {
            this.TakingHit = false;
            this.MMState = MMStates.Idle;
            this.BrainCaseCheck();
        }
        /// <summary>
        /// Advances the defeat stages. Before any case is broken: when all five weapon energies are
        /// at zero or below, enter FinalStage, set the lower case shaders' AlphaTest to 0 and walk
        /// back to centre. With only the lower case broken: once the lower brain reaches zero, set
        /// the upper case shaders to 0. With both broken: once the upper brain reaches zero, play
        /// the death and schedule OnDead.
        /// </summary>
        private void BrainCaseCheck()
        {
            if (this.BrainLowerExposed && this.BrainUpperExposed)
            {
                if (this.CurrentBrainUpperEnergy <= 0)
                {
                    this.FinalFallSound.Play(false);
                    this.Die.LoadAsForeground(this.CharacterNode, 0, 0, this.OnFinalGroundShakeDel, float.MaxValue, true);
                    this.DeathLoop.LoadAsBackground(this.CharacterNode, 0, false);
                    // IsDead stops AnimateIdle from starting further attacks.
                    this.IsDead = true;

                    this.GameInstance.EventTimer.AddEvent(this.OnDeadDel, this.DeathTime);
                    return;
                }
            }
            else if (this.BrainLowerExposed)
            {
                if (this.CurrentBrainLowerEnergy <= 0)
                {
                    foreach (int i in this.BrainUpperCaseIndices)
                        this.CharacterNode.Shaders[i].AlphaTest = 0;
                }
            }
            else
            {
                // Every one of the five weapon energies must be at or below zero; one section left
                // keeps the stage from advancing.
                if (this.CurrentBusGunEnergy <= 0 &&
                    this.CurrentCarGunEnergy <= 0 &&
                    this.CurrentLeftTankEnergy <= 0 &&
                    this.CurrentPeopleGunEnergy <= 0 &&
                    this.CurrentRightTankEnergy <= 0)
                {
                    this.FinalStage = true;
                    foreach (int i in this.BrainLowerCaseIndices)
                        this.CharacterNode.Shaders[i].AlphaTest = 0;
                    // LineUpCenter walks back to InitialPosition and then returns to Idle, where
                    // AnimateIdle sees FinalStage and starts the final smash.
                    this.DoFireGun(DaGuns.LineUpCenter);
                }
                
            }
        }
        /// <summary>
        /// Turns the first brain hits of the final stage into case breaks: any brain hit opens the
        /// lower case first, and once the lower brain reaches zero the next one opens the upper
        /// case. Returns true when the hit was used that way, so IveBeenHit deals no damage with
        /// it.
        /// </summary>
        private bool FinalStageCheck()
        {
            if (!this.FinalStage) return false;
            if (!this.BrainLowerExposed)
            {
                this.DoBrainLowerCaseDestroy();
                return true;
            }
            if (!this.BrainUpperExposed && this.CurrentBrainLowerEnergy <= 0)
            {
                this.DoBrainUpperCaseDestroy();
                return true;   
            }
            return false;
        }
        /// <summary>
        /// Breaks a case by passing energy 0 to OnDamage, which then takes the destroy path: mesh
        /// swaps, case particles at the BrainLower connection's translation, destroy sound and the
        /// DestroyBrainCase hit animation.
        /// </summary>
        private void DoBrainLowerCaseDestroy()
        {
            this.BrainLowerExposed = true;
            this.CharacterNode.GetConnection("BrainLower").ConnectionTransform.GetTranslation(this.BrainCaseCI.Position);
            this.OnDamage(0, this.BrainLowerCaseIndices, this.BrainCaseCI,
                null, this.BrainCaseDestroyedPM, this.DestroyBrainCase, null, this.BrainCaseDestroySound);
        }
        /// <summary>
        /// Same as the lower case, for the upper case meshes and the BrainUpper connection.
        /// </summary>
        private void DoBrainUpperCaseDestroy()
        {
            this.BrainUpperExposed = true;
            this.CharacterNode.GetConnection("BrainUpper").ConnectionTransform.GetTranslation(this.BrainCaseCI.Position);
            this.OnDamage(0, this.BrainUpperCaseIndices, this.BrainCaseCI,
                null, this.BrainCaseDestroyedPM, this.DestroyBrainCase, null, this.BrainCaseDestroySound);
        }

        private void DoFinalDestroy()
        {

        }

        /// <summary>
        /// Sets only the flag: AnimateIdle then runs the final smash and brain hits open cases,
        /// while the case shaders and weapon energies keep their values.
        /// </summary>
        public void DebugSwitchToFinalStage()
        {
            this.FinalStage = true;
        }

        /// <summary>
        /// Routes a hit by damage name to one section. Each section loses Power only while it still
        /// has energy, then OnDamage picks damage or destruction from the new value. Example:
        /// energy 100 and Power 30 give 70, 40, 10, then -20, whose hit destroys the section. Brain
        /// halves take damage only once their case is broken; Empty is ignored, other names throw,
        /// and nothing registers while TakingHit.
        /// </summary>
        protected override void IveBeenHit(string DamageName, int Power, CollisionInfoClass CI,
            GameObject AttackSphere)
        {
            if (this.TakingHit) return;
            if (DamageName == "CarLauncher")
            {
                if (this.CurrentCarGunEnergy > 0)
                {
                    this.CurrentCarGunEnergy -= Power;
                    this.OnDamage(this.CurrentCarGunEnergy, this.CarLauncherIndices, CI,
                        this.DamagePM, this.SectionDestroyPM, DestroyCarLauncher, this.DamageSound, this.DestroySound);
                }
            }
            else if (DamageName == "BusLauncher")
            {
                if (this.CurrentBusGunEnergy > 0)
                {
                    this.CurrentBusGunEnergy -= Power;
                    this.OnDamage(this.CurrentBusGunEnergy, this.BusLauncherIndices, CI,
                        this.DamagePM, this.SectionDestroyPM, this.DestroyBusLauncher, this.DamageSound, this.DestroySound);
                }
            }
            else if (DamageName == "PeopleLauncher")
            {
                if (this.CurrentPeopleGunEnergy > 0)
                {
                    this.CurrentPeopleGunEnergy -= Power;
                    this.OnDamage(this.CurrentPeopleGunEnergy, this.PeopleLauncherIndices, CI,
                        this.DamagePM, this.SectionDestroyPM, this.DestroyPeopleLauncher, this.DamageSound, this.DestroySound);
                }
            }
            else if (DamageName == "RightCannon")
            {
                if (this.CurrentRightTankEnergy > 0)
                {
                    this.CurrentRightTankEnergy -= Power;
                    this.OnDamage(this.CurrentRightTankEnergy, this.RightTankIndices, CI,
                        this.DamagePM, this.SectionDestroyPM, this.DestroyTankRight, this.DamageSound, this.DestroySound);
                }
            }
            else if (DamageName == "LeftCannon")
            {
                if (this.CurrentLeftTankEnergy > 0)
                {
                    this.CurrentLeftTankEnergy -= Power;
                    this.OnDamage(this.CurrentLeftTankEnergy, this.LeftTankIndices, CI, 
                        this.DamagePM, this.SectionDestroyPM, this.DestroyTankLeft, this.DamageSound, this.DestroySound);
                }
            }
            else if (DamageName == "BrainLower")
            {
                // Outside the final stage this returns false and, with both cases intact, brain
                // hits do nothing.
                if (this.FinalStageCheck()) return;
                if (this.BrainLowerExposed && this.CurrentBrainLowerEnergy > 0)
                {
                    this.CurrentBrainLowerEnergy -= Power;
                    this.OnDamage(this.CurrentBrainLowerEnergy, this.BrainLowerIndices, CI, 
                        this.BrainDamagePM, this.BrainDestroyPM, this.DestroyBrain, this.BrainDamageSound, this.BrainDestroySound);
                }
            }
            else if (DamageName == "BrainUpper")
            {
                if (this.FinalStageCheck()) return;
                if (this.BrainUpperExposed && this.CurrentBrainUpperEnergy > 0)
                {
                    this.CurrentBrainUpperEnergy -= Power;
                    this.OnDamage(this.CurrentBrainUpperEnergy, this.BrainUpperIndices, CI, 
                        this.BrainDamagePM, this.BrainDestroyPM, this.DestroyBrain, this.BrainDamageSound, this.BrainDestroySound);
                }
            }
            else
            {
                if (DamageName == "Empty") return;
                throw new Exception("Unknown Damage : " + DamageName);
            }
        }
        /// <summary>
        /// Applies one hit's effects by remaining energy. At zero or below, each listed mesh index
        /// switches to the destructed body's mesh and texture at the same index, the destroy
        /// particles and sound play at the contact, and a non-null destroy animation runs through
        /// MajorHit. Above zero only damage particles and sound play. The sound for the path taken
        /// must be non-null; brain case breaks pass null only for the damage sound, which energy 0
        /// never reaches.
        /// </summary>
        private void OnDamage(float Energy, int[] MeshIndices, CollisionInfoClass CI,
            GameParticleMachine SectionDamagePM, GameParticleMachine SectionDestroyPM, AnimationInfo SectionDestroyAni,
            SoundWrapper SectionDamageSound, SoundWrapper SectionDestroySound)
        {
            if (Energy <= 0)
            {
                for (int i = 0; i < MeshIndices.Length; i++)
                {
                    this.CharacterNode.SwitchMesh(MeshIndices[i], this.DestructedBody.GetMeshName(MeshIndices[i]));
                    this.CharacterNode.SwitchTexture(MeshIndices[i], this.DestructedBody.GetTextureName(MeshIndices[i]));
                }
                if (SectionDestroyPM != null)
                {
                    SectionDestroyPM.Enabled = true;
                    SectionDestroyPM.Reset();
                    SectionDestroyPM.SetPosition(CI.Position);
                }
                SectionDestroySound.Reset();
                SectionDestroySound.Play(false);
                if (SectionDestroyAni != null)
                {
                    this.MajorHit(SectionDestroyAni);
                }
            }
            else
            {
                if (SectionDamagePM != null)
                {
                    SectionDamagePM.Enabled = true;
                    SectionDamagePM.Reset();
                    SectionDamagePM.SetPosition(CI.Position);
                }
                SectionDamageSound.Reset();
                SectionDamageSound.Play(false);
            }
        }

        /// <summary>
        /// Numeric order is the rotation AnimateIdle follows; values 0 to 7 are the GunCount
        /// rotated attacks, and LineUpCenter must stay last to remain outside it.
        /// </summary>
        enum DaGuns
        {
            Smash, Poo, Car, People, Bus, PooSpin, TankLeft, TankRight, LineUpCenter
        }

        /// <summary>
        /// Rush and Retreat have per-frame handlers in Animate; Firing, Smash and Hit advance only
        /// through animation callbacks.
        /// </summary>
        enum MMStates
        {
            Idle, Rush, Retreat, LineUpGun, Firing, Smash, Hit, FinalSmash
        }
        /// <summary>
        /// BadRegion still lets OnFire shoot unaimed, while GunDisabled stops the shot.
        /// </summary>
        enum GunState
        {
            Good, BadRegion, GunDisabled
        }

        /// <summary>
        /// Assigns every dictionary key the properties read, so reads succeed before loaded data
        /// overrides them; each sound, shake and vibration gets its own object so the Play, Stop
        /// and shake calls have a target.
        /// </summary>
        protected override void SetDefaultValues()
        {
            base.SetDefaultValues();
            this.InitialDelay = 3;
            this.Idle = AnimationInfo.Empty;
            this.Rush = AnimationInfo.Empty;
            this.Walk = AnimationInfo.Empty;
            this.Retreat = AnimationInfo.Empty;
            this.PeopleGunFire = AnimationInfo.Empty;
            this.CarGunFire = AnimationInfo.Empty;
            this.BusGunFire = AnimationInfo.Empty;
            this.Smash = AnimationInfo.Empty;
            this.TankGunRightFire = AnimationInfo.Empty;
            this.TankGunLeftFire = AnimationInfo.Empty;
            this.PooFire = AnimationInfo.Empty;
            this.SideWalkRight = AnimationInfo.Empty;
            this.SideWalkLeft = AnimationInfo.Empty;
            this.DestroyBrain = AnimationInfo.Empty;
            this.DestroyBusLauncher = AnimationInfo.Empty;
            this.DestroyCarLauncher = AnimationInfo.Empty;
            this.DestroyPeopleLauncher = AnimationInfo.Empty;
            this.DestroyTankLeft = AnimationInfo.Empty;
            this.DestroyTankRight = AnimationInfo.Empty;
            this.DestroyBrainCase = AnimationInfo.Empty;
            this.Die = AnimationInfo.Empty;
            this.DeathLoop = AnimationInfo.Empty;
            this.PooSpinFire = AnimationInfo.Empty;

            this.RushSpeed = 10;
            this.RetreatSpeed = 5;
            this.RushDistance = 20;
            this.LineUpSpeed = 5;
            this.PeopleGunFireTime = 0;
            this.BusGunFireTime = 0;
            this.CarGunFireTime = 0;
            this.TankGunRightFireTime = 0;
            this.TankGunRightOffset = 10;
            this.TankGunLeftFireTime = 0;
            this.TankGunLeftOffset = -10;
            this.PeopleGunOffset = 15;
            this.BusGunOffset = 0;
            this.CarGunOffset = -15;
            this.CarGunEnergy = 100;
            this.PeopleGunEnergy = 100;
            this.BusGunEnergy = 100;
            this.LeftTankEnergy = 100;
            this.RightTankEnergy = 100;
            this.PeopleGunFireCount = 3;
            this.BrainLowerEnergy = 100;
            this.BrainUpperEnergy = 100;
            // Defaults put band 0 at Z 2.3 and above, band 1 from -19 up to 2.3, band 2 from -29
            // up to -19, and band 3 below -29.
            this.OpponentRegion1 = 2.3f;
            this.OpponentRegion2 = -19;
            this.OpponentRegion3 = -29;
            
            // With these defaults the normal smash callbacks get 1.4, 0 and 10 in SmashTimes 0 to
            // 2.
            this.SmashFinishedTime = 10;
            this.GroundShakeTime = 0;
            this.PooFireTime = 0;
            this.BombVelocity = 5;
            this.BombVelocityMin = 1;
            this.BombYVelocityOffset = -1;
            this.PooYOffset = 3;
            this.MaxPooDist = 10;

            this.PooSpinFireTime = 0;

            this.SideWalkRightStepTime = 0.75f;
            this.SideWalkLeftStepTime = 1.2f;
            this.GroundSmashArmRaiseTime = 1.4f;

            this.GroundSmashArmRaiseSound = new SoundWrapper(this.GameInstance, new EntityNameStruct());
            this.DestroySound = new SoundWrapper(this.GameInstance, new EntityNameStruct());
            this.DamageSound = new SoundWrapper(this.GameInstance, new EntityNameStruct());
            this.BrainCaseDestroySound = new SoundWrapper(this.GameInstance, new EntityNameStruct());
            this.BrainDestroySound = new SoundWrapper(this.GameInstance, new EntityNameStruct());
            this.BrainDamageSound = new SoundWrapper(this.GameInstance, new EntityNameStruct());
            this.FinalFallSound = new SoundWrapper(this.GameInstance, new EntityNameStruct());
            this.GroundShakeSound = new SoundWrapper(this.GameInstance, new EntityNameStruct());
            this.PooBombFireSound = new SoundWrapper(this.GameInstance, new EntityNameStruct());
            this.GroundWaveSound = new SoundWrapper(this.GameInstance, new EntityNameStruct());
            this.StepFootDownSound = new SoundWrapper(this.GameInstance, new EntityNameStruct());
            this.GunPrefireSound = new SoundWrapper(this.GameInstance, new EntityNameStruct());
            this.MovingSound = new SoundWrapper(this.GameInstance, new EntityNameStruct());

            this.PooSpin1Y = 0;
            this.PooSpin1Z = 5;
            this.PooSpin2Y = 0;
            this.PooSpin2Z = 5;
            this.PooSpin3Y = 0;
            this.PooSpin3Z = 5;

            this.FinalSmashInterval = 1.0f;
            this.FinalSmashSpacing = 5;
            this.FinalSmashY1 = 0;
            this.FinalSmashY2 = 0;
            this.FinalSmashY3 = 0;
            // With both Z defaults at 0, every final wave lands at Z 0 until configured.
            this.FinalSmashZEnd = 0;
            this.FinalSmashZStart = 0;
            this.FinalSmashFinalInterval = 3.0f;

            this.DeathTime = 5;

            this.GroundWaveCameraShake = new CameraShakeClass();
            this.GroundSmashShake = new CameraShakeClass();
            this.StepFootDownCameraShake = new CameraShakeClass();

            this.GroundWaveVibration = new VibroClass();
            this.StepFootDownVibration = new VibroClass();
        }

        /// <summary>
        /// Wiring shared by both constructors and ResetComplete: body collision limited to the
        /// Default type, guns connected to the body, destructed body hidden, callback lists
        /// rebuilt, effects disabled, then the bomb pool and any missing attack volumes created.
        /// The pool is made before the attack volumes so those are inserted ahead of it.
        /// </summary>
        private void OnLoad()
        {
            this.GenericSetup();
            this.CharacterNode.PhysicsBody.ClearAllowedCollision();
            this.CharacterNode.PhysicsBody.AddAllowedCollision((int)PhysicsTypes.Default);

            this.BusGun.ConnectGun(this.CharacterNode);
            this.CarGun.ConnectGun(this.CharacterNode);
            this.PeopleGun.ConnectGun(this.CharacterNode);
            this.TankGunRight.ConnectGun(this.CharacterNode);
            this.TankGunLeft.ConnectGun(this.CharacterNode);
            
            // Kept disabled; OnDamage only reads its mesh and texture names.
            this.DestructedBody.Enabled = false;

            // Slot 0 times are rewritten before each animation load; the last entry of each list
            // keeps float.MaxValue.
            this.FireDelegates = new List<ForegroundAnimationTimeDelegateF>();
            this.FireTimes = new List<float>();
            this.FireDelegates.Add(this.OnFire);
            this.FireTimes.Add(0);
            this.FireDelegates.Add(this.OnFireFinished);
            this.FireTimes.Add(float.MaxValue);

            // The final smash passes one delegate and one time to LoadAsForeground instead of
            // lists.
            this.OnFinalSmashDelegate = this.OnFinalSmash;

            this.SmashDelegates = new List<ForegroundAnimationTimeDelegateF>();
            this.SmashTimes = new List<float>();
            this.SmashDelegates.Add(this.OnGroundShake);
            this.SmashTimes.Add(0);
            this.SmashDelegates.Add(this.OnSmashArmRaiseDone);
            this.SmashTimes.Add(0);
            this.SmashDelegates.Add(this.OnSmashAttackFinished);
            this.SmashTimes.Add(0);
            this.SmashDelegates.Add(this.OnSmashFinished);
            this.SmashTimes.Add(float.MaxValue);

            this.StepDelegates = new List<ForegroundAnimationTimeDelegateF>();
            this.StepTimes = new List<float>();
            this.StepDelegates.Add(this.OnStepFootDown);
            this.StepTimes.Add(0);
            this.StepDelegates.Add(this.OnStepFinished);
            this.StepTimes.Add(float.MaxValue);
            
            this.OnHitDoneDel = this.OnHitDone;
            this.OnFinalGroundShakeDel = this.OnGroundShake;
            this.OnDeadDel = this.OnDead;

            if (this.DamagePM != null) this.DamagePM.Enabled = false;
            if (this.SectionDestroyPM != null) this.SectionDestroyPM.Enabled = false;
            if (this.BrainCaseDestroyedPM != null) this.BrainCaseDestroyedPM.Enabled = false;
            if (this.BrainDamagePM != null) this.BrainDamagePM.Enabled = false;
            if (this.BrainDestroyPM != null) this.BrainDestroyPM.Enabled = false;
            // Slots still at -1 return null and are skipped.
            for (int i = 0; i < this.FinalSmashPMIndex.Length; i++)
            {
                if (this.FinalSmashParticles(i) != null)
                    this.FinalSmashParticles(i).Enabled = false;
            }

            this.InitPooBombs();
            
            // Default volumes with scale 3 on each axis are made only when none exists, so sizes
            // set through the Update methods are kept.
            if (this.AttackSphere == null) this.UpdateAttackSphere(MatrixClass.CreateFromIdentity(), Vector3Class.Create(3,3,3));
            if (this.FinalAttackSphere == null) this.UpdateFinalAttackSphere(MatrixClass.CreateFromIdentity(), Vector3Class.Create(3,3,3));
            this.InitAttackSphere();

            this.MovingSound.DebugLoopTest();
            this.GroundSmashArmRaiseSound.DebugLoopTest();
            this.GunPrefireSound.DebugLoopTest();
        }

        /// <summary>
        /// Fills the pool once. It reuses BombAttack children found at the end of CollectionNodes,
        /// the i-th bomb at Length - 1 - i, and creates a PooBomb otherwise. Each pooled bomb is
        /// parented to this character and set not to dispose on blast, so it can be relaunched.
        /// </summary>
        private void InitPooBombs()
        {
            if (this.LosPooBombos != null) return;
            this.LosPooBombos = new BombAttack[MaxBombos];
            for (int i = 0; i < this.LosPooBombos.Length; i++)
            {
                int j = this.CollectionNodes.Length - (i + 1);
                if (this.CollectionNodes[j] is BombAttack)
                    this.LosPooBombos[i] = (BombAttack)this.CollectionNodes[j];
                else
                {
                    this.LosPooBombos[i] = (BombAttack)BaseCollection.Create(
                        this.GameInstance,
                        new EntityNameStruct("PooBomb", CollectionTypes.BombAttack.ToString()),
                        CollectionTypes.BombAttack);
                    // The base add is called rather than the override, whose insert point already
                    // subtracts the pool's full length while the pool is still being filled.
                    base.AddObject_Instant(this.LosPooBombos[i]);
                }
                this.LosPooBombos[i].ParentObject = this;
                this.LosPooBombos[i].DisposeOnBlast = false;
            }
        }
        /// <summary>
        /// Returns the first bomb in pool order whose LaunchReady is true, or null when none is.
        /// </summary>
        private BombAttack GetPooBomb()
        {
            for (int i = 0; i < this.LosPooBombos.Length; i++)
            {
                if (this.LosPooBombos[i].LaunchReady) return this.LosPooBombos[i];
            }
            return null;
        }
    }
}
