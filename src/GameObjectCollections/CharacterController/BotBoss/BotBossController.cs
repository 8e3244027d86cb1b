/*
 * Runs a two-phase boss enemy that paces along the Z axis toward a single opponent, fires one of
 * four timed attack animations when in range, and reacts to hits on its eyes or head. Per-frame
 * logic in Animate drives Idle, Walk and Turn; attacks and hit reactions are driven by delegates
 * paired with playback times and handed to foreground animations, which hand control back through
 * OnAttackDone or OnHitDone. When the first energy pool drops below zero, the active body is
 * swapped with a second body and energy refills. A second depletion plays the death animation,
 * then waits for the death particles to finish. Tunable values live in the base class's
 * string-keyed float, animation and sound dictionaries.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using GameObjects;
using GameObjects.Entity;
using static GameObjects.EventTimer;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;
using Utilities;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine;
using MadPhysicsDefinitions.Bodies;
using MadPhysicsDefinitions;
using Base3DWrappers;
using GameObjectCollections.Gun;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjectCollections.Attacks;


namespace GameObjectCollections.CharacterController.BotBoss
{
    public class BotBossController : GameObjectCollections.CharacterController.EnemyCharacter, AttackInterface, SniperLockable
    {
        /// <summary>
        /// Attacking, Hit and Dying have no per-frame case in Animate; they are left only by
        /// animation callbacks (OnAttackDone, OnHitDone, OnDead). Dying2 waits in Animate for the
        /// death particles to finish before becoming Dead.
        /// </summary>
        enum ZombieStates
        {
            Idle,
            Walk,
            Turn,
            Attacking,
            Hit,
            Dying,
            Dying2,
            Dead,
        }

        /// <summary>
        /// Working energy, reset to InitialEnergy on load and revive and refilled to FinalEnergy on
        /// entering destructed mode. It only counts down, so once below zero in the second phase it
        /// stays negative and IveBeenHit ignores every later hit.
        /// </summary>
        private int TotalEnergy;

        /// <summary>
        /// Each delegate list is built in step with the float list below it, so the handler at
        /// index i is paired with the time at index i. Changing one list without the other shifts
        /// every pairing.
        /// </summary>
        private List<ForegroundAnimationTimeDelegateF> HitEyeFireDelegates;
        private List<float> HitEyeFireTimes;

        private List<ForegroundAnimationTimeDelegateF> EyeLaserFireDelegates;
        private List<float> EyeLaserFireTimes;

        private List<ForegroundAnimationTimeDelegateF> GunFireADelegates;
        private List<float> GunFireATimes;

        private List<ForegroundAnimationTimeDelegateF> GunFireBDelegates;
        private List<float> GunFireBTimes;

        private List<ForegroundAnimationTimeDelegateF> GunFireCDelegates;
        private List<float> GunFireCTimes;

        private List<ForegroundAnimationTimeDelegateF> HitEyeStompDelegates;
        private List<float> HitEyeStompTimes;

        /// <summary>
        /// Built once in InitializeDelegates and reused for the head and body hit reactions.
        /// </summary>
        private ForegroundAnimationTimeDelegateF OnHitDoneDelegate;

        /// <summary>
        /// Rescheduled through the game's event timer after each drop, so one stomp yields a chain
        /// of RubbleCount drops.
        /// </summary>
        private EventTimerElapsedDelegateF DropRubbleEvent;

        private ForegroundAnimationTimeDelegateF OnDeadDelegate;

        /// <summary>
        /// Set either with code defaults in Create or read from the stream in the loading
        /// constructor; played on each stomp.
        /// </summary>
        public CameraShakeClass StompGroundShake = null;
        public VibroClass StompVibrate = null;
        
        /// <summary>
        /// Indices into CollectionNodes; -1 means the node is absent. DestructedBodyIndex is filled
        /// by OnLoad when still negative.
        /// </summary>
        public int DamagePMIndex = -1;
        public int DeathPMIndex = -1;
        public int DestructedBodyIndex = -1;

        /// <summary>
        /// Rubble, Gun and EyeLaser sit at fixed slots 1, 2 and 3 because Create adds them in that
        /// order right after the body at slot 0. Inserting a node before them would break these
        /// casts.
        /// </summary>
        private GunAttack Rubble
        {
            get
            {
                return ((GunAttack)CollectionNodes[1]);
            }
        }

        private GunAttack Gun
        {
            get 
            { 
                return ((GunAttack)CollectionNodes[2]); 
            }
        }

        private GunAttack EyeLaser
        {
            get 
            { 
                return ((GunAttack)CollectionNodes[3]); 
            }
        }

        /// <summary>
        /// True after SwitchToDestructed has put the second body at slot 0. Reset paths use it to
        /// swap the initial body back first.
        /// </summary>
        private bool DestructedMode = false;

        /// <summary>
        /// Set while an eye-hit reaction plays; IveBeenHit ignores all damage until OnHitDone
        /// clears it, so the boss cannot be hit again mid-reaction.
        /// </summary>
        private bool TakingEyeHit = false;
        

        private Vector3Class InitialPosition = Vector3Class.Create();

        /// <summary>
        /// Always reports top level; the setter discards the value.
        /// </summary>
        public override bool TopLevel
        {
            get { return true; }
            set
            { }
        }

        public override bool IsVisibleByCamera
        {
            get { return true; }
        }

        /// <summary>
        /// Marks this collection visible on every call, so IsLockable depends only on the dead
        /// check once this has run. It still asks every child node to run its own check.
        /// </summary>
        public override void VisibleCheck()
        {
            VisibleCheckResult = true;
            for (int i = 0; i < CollectionNodes.Length; i++)
            {
                CollectionNodes[i].VisibleCheck();
            }
        }

        /// <summary>
        /// Cached on first use by GetLockPosition.
        /// </summary>
        private PhysicsBody LockSphere;
        

        private ZombieStates ZombieState = ZombieStates.Idle;
        

        Random Random = new Random();

        /// <summary>
        /// Shared setup that both construction paths and Creator_ResetComplete run. It appends a
        /// second animated body of the same item only if none is recorded yet, so repeated calls do
        /// not keep adding bodies. It freezes the physics body until DebugInitialize or
        /// SetEnabled(true) unfreezes it, reattaches the three guns to the current body, and keeps
        /// the particle machines and destructed body hidden until they are needed.
        /// </summary>
        private void OnLoad()
        {
            GenericSetup();

            if (DestructedBodyIndex < 0)
            {
                DestructedBodyIndex = AddObject_Instant(GameObject.Create(GameInstance, GameItemTypes.AnimatedBody,CharacterNode.ItemName));
            }

            TotalEnergy = (int)InitialEnergy; 

            CharacterNode.PhysicsBody.Frozen = true;
            
            this.Gun.ConnectGun(CharacterNode);
            Rubble.ConnectGun(CharacterNode);
            EyeLaser.ConnectGun(CharacterNode);

            if (DamagePM != null) { DamagePM.Enabled = false; }
            if (DeathPM != null) { DeathPM.Enabled = false; }

            DestructedBody.Enabled = false;
            InitializeDelegates();

            ActiveSound.DebugLoopTest();
        }
        

        /// <summary>
        /// Builds the timed callback lists for every attack and hit animation. Each list ends with
        /// its completion handler paired with float.MaxValue. The hit-eye lists end in OnHitDone,
        /// which clears TakingEyeHit. The GunFireA/B/C lists end in OnAttackDone, which only
        /// returns to Idle. GunFire A, B and C all fire the main Gun through OnHitEyeFire at their
        /// listed times; with defaults A fires at 1.8, 2.3 and 2.8.
        /// </summary>
        private void InitializeDelegates()
        {
            OnHitDoneDelegate = new ForegroundAnimationTimeDelegateF(OnHitDone);
            OnDeadDelegate = new ForegroundAnimationTimeDelegateF(OnDead);


            // Five main-gun shots while reacting to an eye hit, at 1.2, 1.5, 2, 2.6 and 3 with
            // defaults.
            HitEyeFireDelegates = new List<ForegroundAnimationTimeDelegateF>();
            HitEyeFireTimes = new List<float>();
            HitEyeFireDelegates.Add(new ForegroundAnimationTimeDelegateF(OnHitEyeFire));
            HitEyeFireTimes.Add(HitEyeFireTime_1);

            HitEyeFireDelegates.Add(new ForegroundAnimationTimeDelegateF(OnHitEyeFire));
            HitEyeFireTimes.Add(HitEyeFireTime_2);

            HitEyeFireDelegates.Add(new ForegroundAnimationTimeDelegateF(OnHitEyeFire));
            HitEyeFireTimes.Add(HitEyeFireTime_3);

            HitEyeFireDelegates.Add(new ForegroundAnimationTimeDelegateF(OnHitEyeFire));
            HitEyeFireTimes.Add(HitEyeFireTime_4);

            HitEyeFireDelegates.Add(new ForegroundAnimationTimeDelegateF(OnHitEyeFire));
            HitEyeFireTimes.Add(HitEyeFireTime_5);

            HitEyeFireDelegates.Add(new ForegroundAnimationTimeDelegateF(OnHitDone));
            HitEyeFireTimes.Add(float.MaxValue);


            EyeLaserFireDelegates = new List<ForegroundAnimationTimeDelegateF>();
            EyeLaserFireTimes = new List<float>();
            EyeLaserFireDelegates.Add(new ForegroundAnimationTimeDelegateF(OnEyeLaserFire));
            EyeLaserFireTimes.Add(EyeLaserFireTime);

            EyeLaserFireDelegates.Add(new ForegroundAnimationTimeDelegateF(OnHitDone));
            EyeLaserFireTimes.Add(float.MaxValue);


            GunFireADelegates = new List<ForegroundAnimationTimeDelegateF>();
            GunFireATimes = new List<float>();
            GunFireADelegates.Add(new ForegroundAnimationTimeDelegateF(OnHitEyeFire));
            GunFireATimes.Add(GunFireTime_A1);
            GunFireADelegates.Add(new ForegroundAnimationTimeDelegateF(OnHitEyeFire));
            GunFireATimes.Add(GunFireTime_A2);
            GunFireADelegates.Add(new ForegroundAnimationTimeDelegateF(OnHitEyeFire));
            GunFireATimes.Add(GunFireTime_A3);
            GunFireADelegates.Add(new ForegroundAnimationTimeDelegateF(OnAttackDone));
            GunFireATimes.Add(float.MaxValue);

            GunFireBDelegates = new List<ForegroundAnimationTimeDelegateF>();
            GunFireBTimes = new List<float>();
            GunFireBDelegates.Add(new ForegroundAnimationTimeDelegateF(OnHitEyeFire));
            GunFireBTimes.Add(GunFireTime_B1);
            GunFireBDelegates.Add(new ForegroundAnimationTimeDelegateF(OnHitEyeFire));
            GunFireBTimes.Add(GunFireTime_B2);
            GunFireBDelegates.Add(new ForegroundAnimationTimeDelegateF(OnHitEyeFire));
            GunFireBTimes.Add(GunFireTime_B3);
            GunFireBDelegates.Add(new ForegroundAnimationTimeDelegateF(OnHitEyeFire));
            GunFireBTimes.Add(GunFireTime_B4);
            GunFireBDelegates.Add(new ForegroundAnimationTimeDelegateF(OnAttackDone));
            GunFireBTimes.Add(float.MaxValue);

            GunFireCDelegates = new List<ForegroundAnimationTimeDelegateF>();
            GunFireCTimes = new List<float>();
            GunFireCDelegates.Add(new ForegroundAnimationTimeDelegateF(OnHitEyeFire));
            GunFireCTimes.Add(GunFireTime_C1);
            GunFireCDelegates.Add(new ForegroundAnimationTimeDelegateF(OnHitEyeFire));
            GunFireCTimes.Add(GunFireTime_C2);
            GunFireCDelegates.Add(new ForegroundAnimationTimeDelegateF(OnAttackDone));
            GunFireCTimes.Add(float.MaxValue);

            // The stomp reaction runs OnStomp once at StompTime (4.7 by default), which starts the
            // rubble chain.
            HitEyeStompDelegates = new List<ForegroundAnimationTimeDelegateF>();
            HitEyeStompTimes = new List<float>();
            HitEyeStompDelegates.Add(new ForegroundAnimationTimeDelegateF(OnStomp));
            HitEyeStompTimes.Add(StompTime);
            HitEyeStompDelegates.Add(new ForegroundAnimationTimeDelegateF(OnHitDone));
            HitEyeStompTimes.Add(float.MaxValue);


            DropRubbleEvent = new EventTimerElapsedDelegateF(DropRubble);
        }

        /// <summary>
        /// Reads the three node indices, then the stomp shake and vibration, in exactly the order
        /// Write emits them after the base data. Both methods must change together. The vibration
        /// priority is forced after reading rather than taken from the stream.
        /// </summary>
        public BotBossController(GameObjects.GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader,ItemName)
        {
            DamagePMIndex = breader.ReadInt32();
            DeathPMIndex = breader.ReadInt32();
            DestructedBodyIndex = breader.ReadInt32();
            StompGroundShake = new CameraShakeClass(breader);
            StompVibrate = new VibroClass(breader);
            StompVibrate.Priority = VibroPriority.Critical_1;

            OnLoad();
        }

        /// <summary>
        /// Temporarily moves the body to the origin so the base class serializes a zero position,
        /// then restores the real position saved in tempV2. The extra fields follow the base data
        /// in the order the loading constructor reads them.
        /// </summary>
        public override void Write(BinaryWriter bwriter)
        {
            this.CharacterNode.GetPosition(tempV2);
            tempV.SetValue(0, 0, 0);
            this.CharacterNode.SetPosition(tempV);
            base.Write(bwriter);
            bwriter.Write(DamagePMIndex);
            bwriter.Write(DeathPMIndex);
            bwriter.Write(DestructedBodyIndex);
            StompGroundShake.Write(bwriter);
            StompVibrate.Write(bwriter);
            this.CharacterNode.SetPosition(tempV2);
        }

        /// <summary>
        /// Returns null when no damage particle machine is recorded (index -1). OnHitEyes and
        /// OnLoad check for that.
        /// </summary>
        public GameParticleMachine DamagePM
        {
            get
            {
                if(DamagePMIndex<0)
                {
                    return null;
                }
                return (GameParticleMachine)CollectionNodes[DamagePMIndex];
            }
        }

        public GameParticleMachine DeathPM
        {
            get
            {
                if(DeathPMIndex<0)
                {
                    return null;
                }
                return (GameParticleMachine)CollectionNodes[DeathPMIndex];
            }
        }
        /// <summary>
        /// Not null-guarded. It relies on OnLoad having set DestructedBodyIndex. After a swap this
        /// slot holds whichever body is currently inactive.
        /// </summary>
        public GameAnimatedBody DestructedBody
        {
            get
            {
                return CollectionNodes[DestructedBodyIndex].AsAnimatedBody;
            }
        }
        /// <summary>
        /// Builds a new boss from code defaults instead of a stream.
        /// </summary>
        public BotBossController(GameObjects.GameInstance GameInstance)
            : base(GameInstance)
        {
            Create(new EntityNameStruct("BigBot", "Enemys"));

        }

        public BotBossController(GameObjects.GameInstance GameInstance, EntityNameStruct AniBodyName)
            : base(GameInstance)
        {
           Create(AniBodyName);
        }

        /// <summary>
        /// Slot order matters: body at 0, then Rubble, Gun and EyeLaser at 1, 2 and 3, matching the
        /// typed getters. OnLoad then appends the destructed body at slot 4.
        /// </summary>
        private void Create(EntityNameStruct AniBodyName)
        {


            AddObject_Instant(GameObject.Create(GameInstance, GameItemTypes.AnimatedBody, AniBodyName));

            AddObject_Instant((GunAttack)BaseCollection.Create(GameInstance, new EntityNameStruct("Rubble", "Gun\\BigBot"), CollectionTypes.Gun));
            AddObject_Instant((GunAttack)BaseCollection.Create(GameInstance, new EntityNameStruct("Gun", "Gun\\BigBot"), CollectionTypes.Gun));
            AddObject_Instant((GunAttack)BaseCollection.Create(GameInstance, new EntityNameStruct("EyeLaser", "Gun\\BigBot"), CollectionTypes.Gun));

            // Code defaults for a fresh boss. The loading constructor replaces these with stored
            // values.
            StompGroundShake = new CameraShakeClass();
            StompGroundShake.Amplitude_Vertical = 0.01f;
            StompGroundShake.Cycle_Vertical = 60;
            StompGroundShake.Duration = 1.0f;
            StompVibrate = new VibroClass();
            OnLoad();
        }

        public override CollectionTypes CollectionType
        {
            get { return CollectionTypes.BotBoss; }
        }

        /// <summary>
        /// Drops any current state back to Idle and loops the idle animation with no blend time.
        /// </summary>
        public void ResetMinor()
        {
            ZombieState = ZombieStates.Idle;
            Idle.LoadAsBackground(this.CharacterNode, 0, true);
        }

        /// <summary>
        /// Stores the opponents and records the current position as the spot Creator_ResetComplete
        /// returns to. It also unfreezes the physics body that OnLoad froze.
        /// </summary>
        public void DebugInitialize(UserCharacter[] Opponents)
        {
            
            this.Opponents = Opponents;
            TotalEnergy = (int)InitialEnergy;

            InitialPosition.SetValue(Position);
            ResetMinor();
            this.CharacterNode.PhysicsBody.Frozen = false;
        }

        public void Creator_ResetComplete()
        {
            Creator_ResetComplete(GameObject.Create(GameInstance, GameItemTypes.AnimatedBody, this.CharacterNode.ItemName));
        }

        /// <summary>
        /// If in destructed mode, first swaps the initial body back to slot 0, so the body that
        /// gets replaced is always the first-phase one. The old body's transform is copied before
        /// disposal and applied to the new body. OnLoad then reruns setup; it does not add another
        /// destructed body because the index is already set.
        /// </summary>
        public void Creator_ResetComplete(GameObjects.Entity.GameObject NewBody)
        {
            if (DestructedMode)
            {
                SwitchToInitial();
            }
            this.Opponents = null;
            SetPosition(InitialPosition);
            tempM.SetValue(CharacterNode.NonScaledTransform);
            CharacterNode.Dispose();
            this.CollectionNodes[0] = NewBody;
            CharacterNode.SetNonScaledTransform(tempM);
            CharacterNode.ParentObject = this;
            OnLoad();
        }

        public int AttackPower
        {
            get
            {
                return 10;
            }
        }

        /// <summary>
        /// Dying2 counts as dead even while the death particles are still playing, so lock-on and
        /// energy logic treat the boss as dead from OnDead onward.
        /// </summary>
        public override bool IsDead
        {
            get
            {
                return ZombieState == ZombieStates.Dead || ZombieState == ZombieStates.Dying2;
            }
        }

        /// <summary>
        /// Clears the opponents and leaves the boss disabled through Revive's SetEnabled(false,
        /// ...); it stays inert until SetEnabled(true, ...) is called.
        /// </summary>
        public override void Reset(Vector3Class Position)
        {
            Opponents = null;
            Revive(Position, true);
        }

        /// <summary>
        /// Restores the first-phase body if needed, moves it, returns to Idle and refills energy.
        /// It does not re-enable the boss.
        /// </summary>
        public override void Revive(Vector3Class Position, bool ResetAll)
        {
            if (DestructedMode)
            {
                SwitchToInitial();
            }

            SetEnabled(false, false);
            this.CharacterNode.SetPosition(Position);
            ResetMinor();
            TotalEnergy = (int)InitialEnergy; 
        }

        /// <summary>
        /// Enabling also resets to Idle and unfreezes physics. The looping active sound starts only
        /// when an opponent is set, while disabling always stops it.
        /// </summary>
        public override void SetEnabled(bool Enable, bool PostAdd)
        {
            this.enabled = Enable;
            this.CharacterNode.Enabled = Enable;
            if (Enable)
            {
                ResetMinor();
                this.CharacterNode.PhysicsBody.Frozen = false;

                if (this.Opponent != null)
                {
                    ActiveSound.Reset();
                    ActiveSound.Play(true);
                }
            }
            else
            {
                ActiveSound.Stop();
            }
        }

        public override bool HasPermanentRemains
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// True while the death particle machine exists, is enabled and still alive. Animate keeps
        /// running a dead boss only for that span, because permanent remains are always false.
        /// </summary>
        public override bool HasTemporaryRemains
        {
            get
            {
                return DeathPM != null && !DeathPM.IsDead && DeathPM.Enabled; 
            }
        }

        /// <summary>
        /// Swaps slot 0 (the live body) with the slot at DestructedBodyIndex. The second body takes
        /// over the first body's animation state and transform, and the old body is parked in the
        /// destructed slot with an idle loop. GenericSetup runs again and the guns are reattached,
        /// since both depend on which body is at slot 0.
        /// </summary>
        protected void SwitchToDestructed()
        {
            this.CollectionNodes[0].Enabled = false;
            DestructedBody.ImportAnimationState(this.CharacterNode);
            GameObject temp = this.CharacterNode;
            CollectionNodes[0] = DestructedBody;
            CollectionNodes[DestructedBodyIndex] = temp;
            
            Idle.LoadAsBackground((GameAnimatedBody)temp, 0, true); 
            GenericSetup();
            this.CharacterNode.SetNonScaledTransform(temp.NonScaledTransform);
            this.CharacterNode.Enabled = true;
            CharacterNode.Animate(0);

            if (Gun != null) { this.Gun.ConnectGun(CharacterNode); }
            if (Rubble != null) { Rubble.ConnectGun(CharacterNode); }
            if (EyeLaser != null) { EyeLaser.ConnectGun(CharacterNode); }
            

            DestructedMode = true;
        }

        /// <summary>
        /// The reverse swap. After SwitchToDestructed, DestructedBody names the parked first-phase
        /// body, so the same swap of slot 0 with the destructed slot puts it back at slot 0. The
        /// guns are reattached to it.
        /// </summary>
        protected void SwitchToInitial()
        {
            this.CharacterNode.Enabled = false;
            DestructedBody.ImportAnimationState(this.CharacterNode);
            GameObject temp = this.CharacterNode;
            CollectionNodes[0] = DestructedBody;
            CollectionNodes[DestructedBodyIndex] = temp;

            Idle.LoadAsBackground((GameAnimatedBody)temp, 0, true);
            GenericSetup();
            this.CharacterNode.SetNonScaledTransform(temp.NonScaledTransform);
            this.CharacterNode.Enabled = true;
            CharacterNode.Animate(0);
            if (Gun != null) { this.Gun.ConnectGun(CharacterNode); }
            if (Rubble != null) { Rubble.ConnectGun(CharacterNode); }
            if (EyeLaser != null) { EyeLaser.ConnectGun(CharacterNode); }
            DestructedMode = false;
        }

        /// <summary>
        /// Guards against running the base disposal twice.
        /// </summary>
        public override void Dispose()
        {
            if (Disposed)
            {
                return;
            }
            base.Dispose();
        }

        /// <summary>
        /// Lock-on targets the "Eyes" damage sphere of the current body. It is looked up once and
        /// cached, so after a body swap the cached sphere still belongs to the body that was active
        /// on the first call.
        /// </summary>
        public void GetLockPosition(Vector3Class Result)
        {

            if (this.LockSphere == null)
            {
                this.LockSphere =CharacterNode.GetDamageSphere("Eyes");
            }
            Result.SetValue(this.LockSphere.Position);
        }

        public bool IsLockable
        {
            get
            {
                return this.VisibleCheckResult && !this.IsDead;
            }
        }

        public Dictionary<string, AnimationInfo> DebugCharacterAnimations
        {
            get
            {
                return CharacterAnimations;
            }
        }
        public Dictionary<string, float> DebugCharacterFloats
        {
            get
            {
                return CharacterFloats;
            }
        }

        public Dictionary<string, bool> DebugCharacterBools
        {
            get
            {
                return CharacterBools;
            }
        }

        public Dictionary<string, SoundWrapper> DebugCharacterSounds
        {
            get
            {
                return CharacterSounds;
            }
        }

        /// <summary>
        /// Skips all work when disabled, or when dead with no particles left to show. A null
        /// Opponent still lets the base class animate but stops all AI decisions.
        /// </summary>
        public override void Animate(float SecondsElapsed)
        {
            if (!this.Enabled) { return; }
            if (this.IsDead &&!this.HasTemporaryRemains&&!this.HasPermanentRemains)
            {
                return;
            }
            base.Animate(SecondsElapsed);
            if (Opponent == null)
            {
                return;
            }

            switch (ZombieState)
            {
                case ZombieStates.Idle:
                    AnimateIdle();
                    break;
                case ZombieStates.Walk:
                    AnimateWalk();
                    break;
                case ZombieStates.Turn:
                    AnimateTurn(SecondsElapsed);
                    break;
                case ZombieStates.Dying2:

                    // Dying2 becomes Dead once there is no death particle machine or its particles
                    // have died out; after that, Animate returns early.
                    if (DeathPM == null || DeathPM.IsDead)
                    {
                        ZombieState = ZombieStates.Dead;
                    }
                    break;
            }

        }

        /// <summary>
        /// Movement and facing only consider Z. Turning comes first: the sign of the opponent's Z
        /// offset must match the sign of the facing Z. Then range: for example, opponent at Z 30
        /// and boss at Z 18 gives distance 12, inside the default 10 to 15 band, so it fires.
        /// Distances of exactly 10 or 15 also fire here, because the test excludes only values
        /// outside the band.
        /// </summary>
        private void AnimateIdle()
        {
            int FSign = Math.Sign(this.Opponent.Position.Z - this.CharacterNode.Position.Z);
            if (FSign != Math.Sign(this.CharacterNode.FacingDirection.Z))
            {
                DoTurn();
                return;
            }

            float Distance = Math.Abs(this.Opponent.Position.Z - this.CharacterNode.Position.Z);
            if(Distance<this.MinFireDistance||Distance>this.MaxFireDistance)
            {
                DoWalk();
                return;
            }
            DoGunFire();
        }

        /// <summary>
        /// Stops walking only when strictly inside the band, so a boss walking at exactly distance
        /// 10 keeps walking. When too close it negates the direction and backs away while still
        /// facing the opponent. For example, distance 6 with the opponent ahead gives velocity
        /// -WalkSpeed along Z.
        /// </summary>
        private void AnimateWalk()
        {
            float Distance = Math.Abs(this.Opponent.Position.Z - this.CharacterNode.Position.Z);
            if (Distance > this.MinFireDistance && Distance < this.MaxFireDistance)
            {
                DoIdle();
                return;
            }
            int FSign = Math.Sign(this.Opponent.Position.Z - this.CharacterNode.Position.Z);
            if (FSign != Math.Sign(this.CharacterNode.FacingDirection.Z))
            {
                DoTurn();
                return;
            }
            if (Distance < MinFireDistance)
            {
                FSign = -FSign;
            }
            this.SetGoalVelocityXZ(this.WalkSpeed * FSign);
        }

        /// <summary>
        /// Turns toward a unit vector on ±Z pointing at the opponent, stepping the horizontal angle
        /// by TurnSpeed over the elapsed time. The turn completes only when the updated angle
        /// exactly equals the target. It then moves to Walk, whose animation DoTurn already loaded.
        /// </summary>
        private void AnimateTurn(float SecondsElapsed)
        {

            this.tempV.SetValue(0, 0, Math.Sign(this.Opponent.Position.Z - this.CharacterNode.Position.Z));

            float DestAngle = Utilities.Rotation.Horizantal_Rotation(this.tempV);
            float CurrentAngle = Utilities.Rotation.Horizantal_Rotation(this.CharacterNode.FacingDirection);

            bool Complete = false;

            float Angle = Utilities.Rotation.UpdateRotation(SecondsElapsed, TurnSpeed, CurrentAngle, DestAngle);
            if (Angle == DestAngle) { Complete = true; }
            Utilities.Rotation.GetXZFacingVector(Angle, 1, this.tempV);
            this.CharacterNode.SetFacingDirection_AniThread(this.tempV);

            if (Complete)
            {
                ZombieState = ZombieStates.Walk;
            }
        }

        private void DoWalk()
        {
            ZombieState = ZombieStates.Walk;
            Walk.LoadAsBackground(CharacterNode, 0.2f, true);
        }

        private void DoIdle()
        {
            ZombieState = ZombieStates.Idle;
            Idle.LoadAsBackground(CharacterNode, 0.2f, true);
        }

        /// <summary>
        /// Turning reuses the walk animation; only the state differs.
        /// </summary>
        private void DoTurn()
        {
            ZombieState = ZombieStates.Turn;

            Walk.LoadAsBackground(CharacterNode, 0.2f, true);
        }

        /// <summary>
        /// Appends by rebuilding the array and returns the new element's index. For example, with 4
        /// nodes it returns 4 and the array grows to 5, which is how OnLoad learns
        /// DestructedBodyIndex.
        /// </summary>
        public int AddObject_Instant(GameObject GO)
        {
            List<GameObject> ObjList = new List<GameObject>(CollectionNodes);
            int Retval = CollectionNodes.Length;
            ObjList.Add(GO);
            CollectionNodes = ObjList.ToArray();
            return Retval;
        }
        

        /// <summary>
        /// Chooses one of four attacks with equal chance, since Next(4) returns 0 to 3. Each plays
        /// as a foreground animation whose delegate list fires shots at set times and returns to
        /// Idle at the end. The default branch is only a guard for that range.
        /// </summary>
        private void DoGunFire()
        {
            ZombieState = ZombieStates.Attacking;
            int i = this.Random.Next(4);
            switch (i)
            {
                case 0:
                    GunFireA.LoadAsForeground(CharacterNode, 0.1f, 0.1f, GunFireADelegates, GunFireATimes, true);
                    break;
                case 1:
                    GunFireB.LoadAsForeground(CharacterNode, 0.1f, 0.1f, GunFireBDelegates, GunFireBTimes, true);
                    break;
                case 2:
                    GunFireC.LoadAsForeground(CharacterNode, 0.1f, 0.1f, GunFireCDelegates, GunFireCTimes, true);
                    break;
                case 3:
                    EyeLaserFire.LoadAsForeground(CharacterNode, 0.1f, 0.1f, EyeLaserFireDelegates, EyeLaserFireTimes, true);
                    break;
                default:
                    throw new Exception("Bog Bot Logic Error sduhf98s");
            }
        }

        private void OnAttackDone()
        {
            DoIdle();
        }
        Vector3Class tempV2 = Vector3Class.Create();

        /// <summary>
        /// Cancels any live eye-laser shots, blocks further damage, and picks stomp or return fire
        /// with equal chance. The damage particles restart at the hit point if a machine is
        /// configured.
        /// </summary>
        private void OnHitEyes(Vector3Class Position)
        {
            EyeLaser.DeactivateAnyProjectiles();
            TakingEyeHit = true;
            int i = this.Random.Next(2);
          
            if (i == 0)
            {
                HitEyesStomp.LoadAsForeground(CharacterNode, 0, 0.1f, HitEyeStompDelegates, HitEyeStompTimes, true);
            }
            else
            {
                HitEyesShoot.LoadAsForeground(CharacterNode, 0, 0.1f, HitEyeFireDelegates, HitEyeFireTimes, true);
            }
            
            if (DamagePM != null)
            {
                DamagePM.Enabled = true;
                DamagePM.Reset();
                DamagePM.SetPosition(Position);
            }
        }

        /// <summary>
        /// Completion handler for every hit reaction and for the eye-laser attack. It clears the
        /// eye-hit lock so damage is accepted again.
        /// </summary>
        private void OnHitDone()
        {
            TakingEyeHit = false;
            DoIdle();
        }

        /// <summary>
        /// Fires the main Gun, not the eye laser, constrained to the body's XZ path, using the boss
        /// position as origin.
        /// </summary>
        private void OnHitEyeFire()
        {
            this.Gun.Fire_NoDir(
            this.CharacterNode.PhysicsBody.XZConstraint,
            this.CharacterNode.PhysicsBody.XZConstraintTangent,
            Position
            );
        }

        private void OnEyeLaserFire()
        {
            EyeLaser.Fire_NoDir(
                this.CharacterNode.PhysicsBody.XZConstraint,
                this.CharacterNode.PhysicsBody.XZConstraintTangent,
                Position
                );
        }

        /// <summary>
        /// Playback time at which the death animation calls OnDead; 4.8 by default.
        /// </summary>
        public float DeadTime
        {
            get
            {
                return CharacterFloats["DeadTime"];
            }
            set
            {
                CharacterFloats["DeadTime"] = value;
            }
        }

        /// <summary>
        /// Rubble drop state shared between OnStomp, which sets it up, and each scheduled
        /// DropRubble call.
        /// </summary>
        private int RubbleCounter = 0;

        float CurrentRubbleStartPosition;
        float CurrentRubbleHeight;

        

        /// <summary>
        /// Shakes the camera, vibrates the controller and plays the stomp sound. It then fixes
        /// where the rubble line starts and forces RubbleSpacing to point back toward the boss. For
        /// example, facing +Z at Z 5 with defaults: start at 25, height 15 above the boss, spacing
        /// -3. Note that this overwrites the stored RubbleSpacing value.
        /// </summary>
        private void OnStomp()
        {
            GameInstance.Scene.CameraShake(StompGroundShake);
            GameInstance.Scene.Vibrate(StompVibrate);
            StompSound.Play(false);
            RubbleCounter = 0;

            int Dir = Math.Sign(this.CharacterNode.FacingDirection.Z);

            CurrentRubbleStartPosition = Dir * RubbleStartPosition + CharacterNode.Position.Z;
            CurrentRubbleHeight = RubbleHeight+CharacterNode.Position.Y;
            RubbleSpacing = -Dir * Math.Abs(RubbleSpacing);

            DropRubble();
        }

        /// <summary>
        /// Fires one rubble piece straight down from height, at the start plus counter times
        /// spacing, then schedules the next after RubbleInterval until RubbleCount pieces have
        /// dropped. With the stomp example, eight pieces land at Z 25, 22, 19 and so on down to 4,
        /// 0.4 s apart.
        /// </summary>
        private void DropRubble()
        {
            tempV.X =this.CharacterNode.Position.X;
            tempV.Y = CurrentRubbleHeight;
            tempV.Z = this.RubbleCounter * RubbleSpacing + (CurrentRubbleStartPosition);
            tempV2.SetValue(0, -1, 0);
             Rubble.Fire(   
                tempV,
                tempV2,
                this.CharacterNode.PhysicsBody.XZConstraintTangent,
                this.CharacterNode.Position
                );
             RubbleCounter++;
             if (RubbleCounter < RubbleCount)
             {
                 GameInstance.EventTimer.AddEvent(DropRubbleEvent, RubbleInterval);
             }
        }
        

        /// <summary>
        /// Once energy is negative, every hit is ignored, and so is every hit during an eye-hit
        /// reaction. Eye and head hits drain energy at any time, even mid-attack. For example, with
        /// 200 energy and power 50, the fifth hit reaches -50. In the first phase that swaps
        /// bodies, refills to FinalEnergy and plays a hit reaction. In destructed mode it starts
        /// the death animation instead. Energy of exactly 0 is not yet depleted.
        /// </summary>
        protected override void IveBeenHit(string DamageName, int Power, CollisionInfoClass CI, GameObjects.Entity.GameObject AttackSphere)
        {
            if (this.TotalEnergy < 0)
            {
                return;
            }
            if (this.TakingEyeHit)
            {
                return;
            }
            if (DamageName == "Eyes" || DamageName == "Head")
            {
                
                this.TotalEnergy -= Power;
                
                if (this.TotalEnergy < 0 && DestructedMode)
                {
                    
                    ZombieState = ZombieStates.Dying;
                    this.Death.LoadAsForeground(this.CharacterNode, 0.1f, 0.1f, this.OnDeadDelegate, this.DeadTime, true);
                    return;
                }

                if (this.TotalEnergy < 0)
                {
                    SwitchToDestructed();
                    this.TotalEnergy = (int)this.FinalEnergy;
                }
                ZombieState = ZombieStates.Hit;
                OnHitEyes(CI.Position);
                HitSound.Play(false);

                return;                
            }

            // Other damage names cause only a flinch, and only from Idle or Walk, so body hits
            // cannot interrupt attacks. They never reduce energy.
            if (this.ZombieState != ZombieStates.Idle && this.ZombieState != ZombieStates.Walk)
            {
                return;
            }
            ZombieState = ZombieStates.Hit;
            if (DamageName == "Head")
            {
                HitHead.LoadAsForeground(CharacterNode, 0, 0.1f, OnHitDoneDelegate, float.MaxValue, true);
            }
            else if (DamageName == "Body")
            {
                HitBody.LoadAsForeground(CharacterNode, 0, 0.1f, OnHitDoneDelegate, float.MaxValue, true);
            }
            else
            {
                throw new Exception("Unknown Damage : " + DamageName);
            }
        }

        /// <summary>
        /// Called from the death animation at DeadTime. It hides the body, swaps the active sound
        /// for the death sound, and starts the death particles at the body's position; Animate then
        /// waits on those particles.
        /// </summary>
        private void OnDead()
        {
            ZombieState = ZombieStates.Dying2;
            this.CharacterNode.Enabled = false;
            ActiveSound.Stop();
            DeathSound.Play(false);
            if (DeathPM != null)
            {
                DeathPM.SetPosition(CharacterNode.Position);

                DeathPM.Reset();
                DeathPM.Enabled = true;

            }
        }


        private void OnDamage(float Energy, int[] MeshIndices, CollisionInfoClass CI, GameParticleMachine SectionDamagePM, GameParticleMachine SectionDestroyPM, AnimationInfo SectionDestroyAni, SoundWrapper SectionDamageSound, SoundWrapper SectionDestroySound)
        {
        }

        /// <summary>
        /// Fills every dictionary key that the property wrappers read, so they must run before any
        /// getter is used. A missing key makes the dictionary indexer throw. Animations start empty
        /// until supplied elsewhere.
        /// </summary>
        protected override void SetDefaultValues()
        {
            base.SetDefaultValues();

            Idle = AnimationInfo.Empty;
            Walk = AnimationInfo.Empty;

            HitBody = AnimationInfo.Empty;

            HitEyesShoot = AnimationInfo.Empty;
            HitEyesStomp = AnimationInfo.Empty;
            HitHead = AnimationInfo.Empty;
            
            GunFireA = AnimationInfo.Empty;
            GunFireB = AnimationInfo.Empty;
            GunFireC = AnimationInfo.Empty;

            EyeLaserFire = AnimationInfo.Empty;

            
            Death = AnimationInfo.Empty;

            InitialEnergy = 200;
            FinalEnergy = 200;
            DeadTime = 4.8f;
            WalkSpeed = 3f;
            TurnSpeed = 2f;
            StompDist = 3f;
            StompTime = 4.7f;
            RubbleInterval = 0.4f;
            RubbleCount = 8;
            RubbleHeight = 15f;
            // Only the size of RubbleSpacing matters at run time, since OnStomp resets its sign on
            // each stomp.
            RubbleSpacing = -3f;
            RubbleStartPosition = 20f;
            HitEyeFireTime_1 = 1.2f;
            HitEyeFireTime_2 = 1.5f;
            HitEyeFireTime_3 = 2f;
            HitEyeFireTime_4 = 2.6f;
            HitEyeFireTime_5 = 3;
            
            MinFireDistance = 10;
            MaxFireDistance = 15;
            GunFireTime_A1 = 1.8f;
            GunFireTime_A2=2.3f;
            GunFireTime_A3=2.8f;

            GunFireTime_B1 = 3.0f;
            GunFireTime_B2 = 3.3f;
            GunFireTime_B3 = 3.7f;
            GunFireTime_B4 = 4.1f;

            GunFireTime_C1 = 0.79f;
            GunFireTime_C2= 1.3f;

            EyeLaserFireTime = 3.5f;

            // Default sound names; the looping active sound is the one SetEnabled starts and
            // stops.
            ActiveSound = new SoundWrapper(GameInstance, new EntityNameStruct("BigBot_Active", null));
            HitSound = new SoundWrapper(GameInstance, new EntityNameStruct("BigBot_Hit", null));
            DeathSound = new SoundWrapper(GameInstance, new EntityNameStruct("BigBot_Death", null));
            StompSound = new SoundWrapper(GameInstance, new EntityNameStruct("Explosion Medium", null));
        }

        /// <summary>
        /// Each wrapper reads and writes one named entry in the base class's sound, animation or
        /// float dictionaries, so the Debug dictionaries above expose the same values.
        /// </summary>
        public SoundWrapper ActiveSound
        {
            get
            {
                return CharacterSounds["ActiveSound"];
            }
            set
            {
                CharacterSounds["ActiveSound"] = value;
            }
        }

        public SoundWrapper HitSound
        {
            get
            {
                return CharacterSounds["HitSound"];
            }
            set
            {
                CharacterSounds["HitSound"] = value;
            }

        }

        public SoundWrapper DeathSound
        {
            get
            {
                return CharacterSounds["DeathSound"];
            }
            set
            {
                CharacterSounds["DeathSound"] = value;
            }
         }

        public SoundWrapper StompSound
        {
            get
            {
                return CharacterSounds["StompSound"];
            }
            set
            {
                CharacterSounds["StompSound"] = value;
            }
         }


        public AnimationInfo Idle
        {
            get
            {
                return CharacterAnimations["Idle"];
            }
            set
            {
                CharacterAnimations["Idle"] = value;
            }
        }

        public AnimationInfo Walk
        {
            get
            {
                return CharacterAnimations["Walk"];
            }
            set
            {
                CharacterAnimations["Walk"] = value;
            }
        }

        public AnimationInfo HitEyesShoot
        {
            get
            {
                return CharacterAnimations["HitEyesShoot"];
            }
            set
            {
                CharacterAnimations["HitEyesShoot"] = value;
            }
        }

        public AnimationInfo HitEyesStomp
        {
            get
            {
                return CharacterAnimations["HitEyesStomp"];
            }
            set
            {
                CharacterAnimations["HitEyesStomp"] = value;
            }
        }

        public AnimationInfo HitHead
        {
            get
            {
                return CharacterAnimations["HitHead"];
            }
            set
            {
                CharacterAnimations["HitHead"] = value;
            }
        }

        public AnimationInfo HitBody
        {
            get
            {
                return CharacterAnimations["HitBody"];
            }
            set
            {
                CharacterAnimations["HitBody"] = value;
            }
        }

        public AnimationInfo GunFireA
        {
            get
            {
                return CharacterAnimations["GunFireA"];
            }
            set
            {
                CharacterAnimations["GunFireA"] = value;
            }
        }

        public AnimationInfo GunFireB
        {
            get
            {
                return CharacterAnimations["GunFireB"];
            }
            set
            {
                CharacterAnimations["GunFireB"] = value;
            }
        }

        public AnimationInfo GunFireC
        {
            get
            {
                return CharacterAnimations["GunFireC"];
            }
            set
            {
                CharacterAnimations["GunFireC"] = value;
            }
        }

        public AnimationInfo EyeLaserFire
        {
            get
            {
                return CharacterAnimations["EyeLaserFire"];
            }
            set
            {
                CharacterAnimations["EyeLaserFire"] = value;
            }
        }

        public AnimationInfo Death
        {
            get
            {
                return CharacterAnimations["Death"];
            }
            set
            {
                CharacterAnimations["Death"] = value;
            }
        }

        /// <summary>
        /// Energy for the first phase. It is truncated to int when copied into TotalEnergy.
        /// </summary>
        public float InitialEnergy
        {
            get 
            { 
                return CharacterFloats["InitialEnergy"]; 
            }
            set 
            { 
                CharacterFloats["InitialEnergy"] = value; 
            }
        }

        /// <summary>
        /// Energy for the second phase, loaded when the body switches to destructed mode.
        /// </summary>
        public float FinalEnergy
        {
            get 
            { 
                return CharacterFloats["FinalEnergy"]; 
            }
            set 
            { 
                CharacterFloats["FinalEnergy"] = value; 
            }
        }

        public float WalkSpeed
        {
            get 
            { 
                return CharacterFloats["WalkSpeed"]; 
            }
            set 
            { 
                CharacterFloats["WalkSpeed"] = value; 
            }
        }

        public float TurnSpeed
        {
            get 
            { 
                return CharacterFloats["TurnSpeed"]; 
            }
            set 
            { 
                CharacterFloats["TurnSpeed"] = value; 
            }
        }

        public float HitEyeFireTime_1
        {
            get 
            { 
                return CharacterFloats["HitEyeFireTime_1"]; 
            }
            set 
            { 
                CharacterFloats["HitEyeFireTime_1"] = value; 
            }
        }

        public float HitEyeFireTime_2
        {
            get 
            { 
                return CharacterFloats["HitEyeFireTime_2"]; 
            }
            set 
            { 
                CharacterFloats["HitEyeFireTime_2"] = value; 
            }
        }

        public float HitEyeFireTime_3
        {
            get 
            { 
                return CharacterFloats["HitEyeFireTime_3"]; 
            }
            set 
            { 
                CharacterFloats["HitEyeFireTime_3"] = value; 
            }
        }

        public float HitEyeFireTime_4
        {
            get 
            { 
                return CharacterFloats["HitEyeFireTime_4"]; 
            }
            set 
            { 
                CharacterFloats["HitEyeFireTime_4"] = value; 
            }
        }

        public float HitEyeFireTime_5
        {
            get 
            { 
                return CharacterFloats["HitEyeFireTime_5"]; 
            }
            set 
            { 
                CharacterFloats["HitEyeFireTime_5"] = value; 
            }
        }
        public float StompDist
        {
            get 
            { 
                return CharacterFloats["StompDist"]; 
            }
            set 
            { 
                CharacterFloats["StompDist"] = value; 
            }
        }

        public float StompTime
        {
            get 
            { 
                return CharacterFloats["StompTime"]; 
            }
            set 
            { 
                CharacterFloats["StompTime"] = value; 
            }
        }

        /// <summary>
        /// Stored as a float but compared against the int counter in DropRubble.
        /// </summary>
        public float RubbleCount
        {
            get 
            { 
                return CharacterFloats["RubbleCount"]; 
            }
            set 
            { 
                CharacterFloats["RubbleCount"] = value; 
            }
        }

        public float RubbleInterval
        {
            get 
            { 
                return CharacterFloats["RubbleInterval"]; 
            }
            set 
            { 
                CharacterFloats["RubbleInterval"] = value; 
            }
        }

        public float RubbleSpacing
        {
            get 
            { 
                return CharacterFloats["RubbleSpacing"]; 
            }
            set 
            { 
                CharacterFloats["RubbleSpacing"] = value; 
            }
        }

        public float RubbleHeight
        {
            get 
            { 
                return CharacterFloats["RubbleHeight"]; 
            }
            set 
            { 
                CharacterFloats["RubbleHeight"] = value; 
            }
        }

        public float RubbleStartPosition
        {
            get 
            { 
                return CharacterFloats["RubbleStartPosition"]; 
            }
            set 
            { 
                CharacterFloats["RubbleStartPosition"] = value; 
            }
        }

        public float GunFireTime_A1
        {
            get 
            { 
                return CharacterFloats["GunFireTime_A1"]; 
            }
            set 
            { 
                CharacterFloats["GunFireTime_A1"] = value; 
            }
        }

        public float GunFireTime_A2
        {
            get 
            { 
                return CharacterFloats["GunFireTime_A2"]; 
            }
            set 
            { 
                CharacterFloats["GunFireTime_A2"] = value; 
            }
        }

        public float GunFireTime_A3
        {
            get 
            { 
                return CharacterFloats["GunFireTime_A3"]; 
            }
            set 
            { 
                CharacterFloats["GunFireTime_A3"] = value; 
            }
        }

        public float GunFireTime_B1
        {
            get 
            { 
                return CharacterFloats["GunFireTime_B1"]; 
            }
            set 
            { 
                CharacterFloats["GunFireTime_B1"] = value; 
            }
        }

        public float GunFireTime_B2
        {
            get 
            { 
                return CharacterFloats["GunFireTime_B2"]; 
            }
            set 
            { 
                CharacterFloats["GunFireTime_B2"] = value; 
            }
        }

        public float GunFireTime_B3
        {
            get 
            { 
                return CharacterFloats["GunFireTime_B3"]; 
            }
            set 
            { 
                CharacterFloats["GunFireTime_B3"] = value; 
            }
        }

        public float GunFireTime_B4
        {
            get 
            { 
                return CharacterFloats["GunFireTime_B4"]; 
            }
            set 
            { 
                CharacterFloats["GunFireTime_B4"] = value; 
            }
        }

        public float GunFireTime_C1
        {
            get 
            { 
                return CharacterFloats["GunFireTime_C1"]; 
            }
            set 
            { 
                CharacterFloats["GunFireTime_C1"] = value; 
            }
        }

        public float GunFireTime_C2
        {
            get 
            { 
                return CharacterFloats["GunFireTime_C2"]; 
            }
            set 
            { 
                CharacterFloats["GunFireTime_C2"] = value; 
            }
        }

        /// <summary>
        /// Together with MaxFireDistance, this sets the Z-distance band in which the boss stands
        /// and attacks instead of walking; Min must stay below Max for the band to exist.
        /// </summary>
        public float MinFireDistance
        {
            get 
            { 
                return CharacterFloats["MinFireDistance"]; 
            }
            set 
            { 
                CharacterFloats["MinFireDistance"] = value; 
            }
        }

        public float MaxFireDistance
        {
            get 
            { 
                return CharacterFloats["MaxFireDistance"]; 
            }
            set 
            { 
                CharacterFloats["MaxFireDistance"] = value; 
            }
        }

        public float EyeLaserFireTime
        {
            get 
            { 
                return CharacterFloats["EyeLaserFireTime"]; 
            }
            set 
            { 
                CharacterFloats["EyeLaserFireTime"] = value; 
            }
        }

    }
}
