/*
 * Drives the player's character: the constructor loads the character definition four times to get
 * one state machine per gun, then builds four guns with paired melee attacks, a pool of three
 * bombs, an invincibility sphere pair and rage visuals. Input passes through ButtonDown and
 * ButtonUp, which apply bonus-mode and lock checks before the base class sees it. Deaths, revival,
 * path walking, sniper lock-on, combo feedback and rage timing run from the per-frame Animate call
 * and from event-timer or animation callbacks. The shared Locked flag is set by weapon switches,
 * deaths and path walks and cleared by their completion callbacks, and while it is set ButtonDown
 * ignores input. A static flag coordinates rage between instances, so only the instance that
 * started a rage controls the music, camera shake and red tint.
 */
using System;
using System.Collections.Generic;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody;
using Base3DWrappers;
using System.IO;
using GameObjectCollections.Attacks;
using GameObjectCollections.Gun;
using GameObjectCollections.CharacterController.StateMachine;
using GameObjectCollections.Attacks.Bomb;
using EvteLor.Definitions.MadLights;
using MadPhysicsDefinitions.Primitives;
using GameObjectCollections.Attacks.Melee;
using MadPhysicsDefinitions.Bodies;
using MadPhysicsDefinitions;
using GameObjectCollections.MovingPlatform;
using GameObjectCollections.LevPath;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Light;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine;
using EvteLor.Definitions;
using GameObjectCollections.Level;
using Utilities;

namespace GameObjectCollections.CharacterController.Silence
{
    /// <summary>
    /// AttackPower below is the attack strength this controller reports, and it yields a value only
    /// while the invincibility attack sphere is enabled.
    /// </summary>
    public class SilenceController : UserCharacter, AttackInterface
    {
        /***************Rage Shtuff**************************/
        float RageDuration = 21;
        /// <summary>
        /// Seconds of rage left, copied from RageDuration (21) when rage starts; any negative value
        /// means no rage, so -1 is the idle value used by BeginRage, AnimateRage and
        /// EndRageDuringRage.
        /// </summary>
        float RageTimer = -1;
        /// <summary>
        /// Flashing starts once fewer than this many seconds of rage remain, and only for the
        /// instance that owns the global rage.
        /// </summary>
        float RageFlashBeginTime = 1.5f;
        /// <summary>
        /// Number of full red on/off cycles in the flash window: AnimateRage toggles every .5 * 1.5
        /// / 6 = 0.125 s, which gives 12 toggles, or 6 cycles, over the last 1.5 s.
        /// </summary>
        float RageFlashCount = 6;
        GameParticleMachine RagePM;
        GameLight RageLight;
        /// <summary>
        /// Countdown to the next red toggle; it is set to -1 outside the flash window so that the
        /// first frame inside the window toggles at once.
        /// </summary>
        float RageFlashTimer;
        /// <summary>
        /// Static, so every SilenceController shares it: the first instance to rage sets it and
        /// becomes the owner, and instances that rage while it is true get only the weapon boost
        /// and the visuals.
        /// </summary>
        static bool GlobalRageEnabled = false;
        GameObjects.CameraShakeClass RageCameraShake;
        /// <summary>
        /// True when this instance started the global rage, which makes it responsible for
        /// restoring the music and tint and for clearing the static flag in EndRage.
        /// </summary>
        bool IOwnRage = false;
        /// <summary>
        /// Last red state passed to ReddoFreddo; AnimateRage flips the scene's red tint to the
        /// opposite of this value.
        /// </summary>
        bool ReddoIs = false;

        /// <summary>
        /// Builds the rage visuals once and leaves them disabled until BeginRageDuringRage: a
        /// particle machine and a red box light at half power scaled to 2 x 2 x 3. It also builds a
        /// two-second camera shake that only the owning instance triggers.
        /// </summary>
        void InitRage()
        {
            RagePM = (GameParticleMachine)GameObject.Create(GameInstance, GameItemTypes.ParticleMachine, new EntityNameStruct("rage", null));
            LightClass LC = LightClass.DefaultLight;
            LC.Ambient.SetAs_Red();
            LC.DiffuseSpecular.SetAs_Red();
            LC.PowerMultiplier = .5f;
            RageLight = new GameLight(GameInstance, LC, EvteLor.Definitions.MadMesh.MadPrimitives.Box);
            tempV.SetValue(2, 2, 3);
            RageLight.DebugUpdateScaling(tempV);
            RagePM.Enabled = false;
            RageLight.Enabled = false;
            AddObject_Instant(RageLight);
            AddObject_Instant(RagePM);

            RageCameraShake = new CameraShakeClass();
            RageCameraShake.Duration = 2;
            RageCameraShake.Cycle_Vertical = 60;
            RageCameraShake.Amplitude_Vertical = .01f;
            RageCameraShake.Cycle_Horizantal = 40;
            RageCameraShake.Amplitude_Horizantal = .01f;
        }
        /// <summary>
        /// Starts the per-instance part of rage. It uses up one RageCount, restarts the 21-second
        /// timer, resets and shows the particles and light, and sets the multiplier of every gun,
        /// bomb and melee attack to 2. EndRageDuringRage puts each of these back to 1, so the two
        /// lists must stay in step.
        /// </summary>
        public void BeginRageDuringRage()
        {
            RageCount--;
            RageTimer = RageDuration;
            RagePM.Reset();
            RagePM.Enabled = true;
            RageLight.Enabled = true;

            RageTimer = RageDuration;
            HandGun.PowerMultiplyer = 2;
            ChainGun.PowerMultiplyer = 2;
            SniperRifle.PowerMultiplyer = 2;
            ShotGun.PowerMultiplyer = 2;
            for (int i = 0; i < LosBombos.Length; i++)
            {
                LosBombos[i].PowerMultiplyer = 2;
            }
            HandGunMelee.PowerMultiplyer = 2;
            ChainGunMelee.PowerMultiplyer = 2;
            SniperMelee.PowerMultiplyer = 2;
            ShotGunMelee.PowerMultiplyer = 2;
        }
        /// <summary>
        /// Nothing happens when no rage is stored or when a rage is already running (timer not
        /// negative). Otherwise the weapon boost always applies. The global effects (music swap,
        /// camera shake, red scene tint) apply only if no other instance holds GlobalRageEnabled,
        /// and in that case this instance takes ownership.
        /// </summary>
        public override void BeginRage()
        {
            if (RageCount == 0)
                return;

            if (RageTimer >= 0)
                return;

            BeginRageDuringRage();

            // Cleared before the global check, so an instance that does not own the rage never
            // undoes another instance's music or tint in EndRage.
            IOwnRage = false;
            if (GlobalRageEnabled)
                return;

            IOwnRage = true;
            GCUtilities.StopMusic(GameInstance);
            // The level music is stopped either way, but the rage music plays only when level
            // music is not globally muted.
            if (!LevelMusic.GlobalMusicMute)
            {
                RageMusic.Reset();
                RageMusic.Play(true);
            }

            GameInstance.Scene.CameraShake(RageCameraShake);
            GameInstance.Scene.ReddoFreddo(true);
            GlobalRageEnabled = true;
        }

        /// <summary>
        /// Grants exactly one rage and fires it, so it works even when RageCount is empty;
        /// SetUpdateBonusMode uses it for the chaingun lock mode.
        /// </summary>
        public void BeginRageTest()
        {
            RageCount = 1;
            BeginRage();
        }

        /// <summary>
        /// Per-frame rage update, called from Animate. It counts the timer down and ends the rage
        /// on the frame the timer goes negative. For the owner, during the final RageFlashBeginTime
        /// seconds, it flips the scene's red tint each time RageFlashTimer runs out. It then places
        /// the light and particles 1.5 units above the character.
        /// </summary>
        void AnimateRage(float SecondsElapsed)
        {
            if (RageTimer < 0)
                return;

            RageTimer -= SecondsElapsed;

            if (RageTimer < 0)
            {
                EndRage();
                return;
            }

            if (IOwnRage && RageTimer < RageFlashBeginTime)
            {
                RageFlashTimer -= SecondsElapsed;

                if (RageFlashTimer < 0)
                {
                    // Interval between toggles: .5 * 1.5 / 6 = 0.125 s, which is half of one
                    // on/off cycle.
                    RageFlashTimer = .5f * RageFlashBeginTime / RageFlashCount;
                    if (ReddoIs)
                        GameInstance.Scene.ReddoFreddo(false);
                    else
                        GameInstance.Scene.ReddoFreddo(true);
                }
            }
            else
            {
                RageFlashTimer = -1;
            }

            // The particle machine receives only the translation. The light receives a
            // quarter-turn rotation about X combined with that same translation.
            this.GetPosition(tempV);
            tempV.Y += 1.5f;
            tempM.SetAs_RotationX(FloatMath.PI/2);
            GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_Translation(tempV);
            tempM.SetAs_Multiply(tempM, GlobalTempValues.AnimateThread.TempMatrix_1);
            RageLight.SetNonScaledTransform(tempM);
            RagePM.SetNonScaledTransform(GlobalTempValues.AnimateThread.TempMatrix_1);
        }

        /// <summary>
        /// Only records the red state it is given; AnimateRage reads it to decide which way the
        /// next flash goes.
        /// </summary>
        public override void ReddoFreddo(bool RedOn)
        {
            ReddoIs = RedOn;
        }


         /// <summary>
         /// Reverses BeginRageDuringRage: it hides the rage visuals, marks the timer idle with -1
         /// and sets every attack multiplier back to 1. It leaves RageCount and the global flag
         /// alone.
         /// </summary>
         void EndRageDuringRage()
        {
            RagePM.Enabled = false;
            RageLight.Enabled = false;
            RageTimer = -1;
            HandGun.PowerMultiplyer = 1;
            ChainGun.PowerMultiplyer = 1;
            SniperRifle.PowerMultiplyer = 1;
            ShotGun.PowerMultiplyer = 1;
            for (int i = 0; i < LosBombos.Length; i++)
            {
                LosBombos[i].PowerMultiplyer = 1;
            }
            HandGunMelee.PowerMultiplyer = 1;
            ChainGunMelee.PowerMultiplyer = 1;
            SniperMelee.PowerMultiplyer = 1;
            ShotGunMelee.PowerMultiplyer = 1;
        }

        /// <summary>
        /// Ends rage for this instance. Only if this instance owned the global rage does it resume
        /// level music, stop the rage music, clear the red tint and free the static flag, so that
        /// another instance can own the next rage. Reset and SetUpdateBonusMode call it whether or
        /// not a rage is running; when none is running it only reapplies the idle values.
        /// </summary>
        void EndRage()
        {
            EndRageDuringRage();

            if (!IOwnRage)
                return;

            GCUtilities.ResumeMusic(GameInstance);
            RageMusic.Stop();
            GameInstance.Scene.ReddoFreddo(false);
            GlobalRageEnabled = false;
        }
        void DisposeRage()
        {
        }
        /**********END RAGE*****************/

        internal GunAttack CurrentGun;
        /// <summary>
        /// Melee attack paired with the current gun; BeginMeleeAttack picks it, and EndMeleeAttack
        /// and MeleeAttackFinished read it.
        /// </summary>
        MeleeAttack CurrentMelee;
        /// <summary>
        /// Level path being walked, set when the character first touches a LevelPath collection.
        /// </summary>
        LevelPath CurrentPath;
        /// <summary>
        /// Index of the node where the current segment starts; it is -1 before PathUpdate's first
        /// increment.
        /// </summary>
        int PathNode;
        /// <summary>
        /// True while FollowPath is moving the character; Animate advances the path only on frames
        /// where the character is also on the ground.
        /// </summary>
        bool OnPath = false;
        /// <summary>
        /// PathEnd and PathDirection (unit length) describe the segment being walked; the vectors
        /// below them are temporaries that PathAnimate and PathUpdate reuse.
        /// </summary>
        Vector3Class PathEnd = Vector3Class.Create();
        Vector3Class PathDirection = Vector3Class.Create();
        Vector3Class toCurrent = Vector3Class.Create();
        Vector3Class start = Vector3Class.Create();
        Vector3Class end = Vector3Class.Create();

        /// <summary>
        /// Picks the melee attack that matches the current gun and starts it. When the current gun
        /// matches none of the four, CurrentMelee keeps whatever it held before.
        /// </summary>
        internal void BeginMeleeAttack()
        {
            if (CurrentGun == HandGun)
                CurrentMelee = HandGunMelee;
            if (CurrentGun == ChainGun)
                CurrentMelee = ChainGunMelee;
            if (CurrentGun == ShotGun)
                CurrentMelee = ShotGunMelee;
            if (CurrentGun == SniperRifle)
                CurrentMelee = SniperMelee;

            CurrentMelee.Attack();
        }

        /// <summary>
        /// Cuts a running melee attack short by disabling it; an attack that has already finished
        /// is left alone.
        /// </summary>
        internal void EndMeleeAttack()
        {
            if (MeleeAttackFinished())
                return;

            CurrentMelee.Enabled = false;
        }

        internal bool MeleeAttackFinished()
        {
            return CurrentMelee.Finished;
        }

        /// <summary>
        /// True from DeathTest until the death delay ends, or until Revive, Reset or MiniReset
        /// clears it, while the death animation plays.
        /// </summary>
        public bool IsPreDead = false;

        /// <summary>
        /// Counts overlapping invincibility grants from Revive and EnableShield. Each timer expiry
        /// in OnInvincibilityFinished removes one grant, and the spheres turn off only when the
        /// count reaches zero.
        /// </summary>
        int InvincibilitySphereEnables = 0;
        /// <summary>
        /// The visible invincibility sphere and an attack volume of the same size and offset. Both
        /// follow the character while enabled, and the hit, death and AttackPower checks read their
        /// Enabled state.
        /// </summary>
        GameRigidBody InvincibilitySphere;
        GameEmptyPhysicsVolume InvincibilityAttackSphere;

        /// <summary>
        /// Callbacks for whatever shows encouragement: Encourage receives a combo index from 0 to 8
        /// from DisplayMultiplyer, and SetLockTarget receives the current sniper lock target, or
        /// null when the lock is cleared.
        /// </summary>
        public interface EncourageInterface
        {
            void Encourage(int EIndex);
            void SetLockTarget(SniperLockable LockTarget);
        }
        /// <summary>
        /// May be null; every call site checks it before use.
        /// </summary>
        public EncourageInterface Encourage;

        /// <summary>
        /// Bombs come from a fixed pool of three that are reused rather than disposed on blast;
        /// NextBombos is where GetBombos starts its round-robin search.
        /// </summary>
        const int MaxBombos = 3;
        BombAttack[] LosBombos = new BombAttack[MaxBombos];
        int NextBombos = 0;

        /// <summary>
        /// The four guns share one character, and only CurrentGun is enabled at a time. Each gun
        /// has its own state machine, taken from a separate load of the character definition.
        /// </summary>
        GunAttack HandGun;
        GunAttack ChainGun;
        GunAttack ShotGun;
        GunAttack SniperRifle;
        CharacterStateMachine HandGunStateMachine;
        CharacterStateMachine ChainGunStateMachine;
        CharacterStateMachine ShotGunStateMachine;
        CharacterStateMachine SniperRifleStateMachine;

        MeleeAttack HandGunMelee, ChainGunMelee, ShotGunMelee, SniperMelee;

        /// <summary>
        /// Set by OverrideWeaponChange for the weapon-lock bonus modes; while it is true, the
        /// weapon buttons and the grenade button are ignored.
        /// </summary>
        bool WeaponLock = false;

        /// <summary>
        /// When switching to the handgun or shotgun, the matching entry is cast and stored in
        /// WeaponIndex.
        /// </summary>
        enum WeaponTypes { HandGun, ShotGun, SniperRifle, ChainGun, Bomb }

        /// <summary>
        /// Scratch vectors and speed used by LaunchBomb.
        /// </summary>
        Vector3Class Direction = Vector3Class.Create();
        Vector3Class pos = Vector3Class.Create();
        Vector3Class vel = Vector3Class.Create();
        Vector2Class Speed = new Vector2Class();
        /// <summary>
        /// Name of the character connection whose position is the bomb launch point.
        /// </summary>
        string WeaponConnectionName = "WeaponR";
        /// <summary>
        /// Whether Revive snaps to the nearest spawn point. DeathTest sets it, and a second death
        /// request that arrives while Locked can only turn it on.
        /// </summary>
        bool usespawnpoint = true;
        /// <summary>
        /// Seconds of invincibility after revival (0.5 in the Suicidal bonus mode instead), and
        /// from a shield power-up.
        /// </summary>
        const float InvincibilityTime = 3;
        const float ShieldInvincibilityTime = 15;

        /// <summary>
        /// Moving platform the character stood on when it died; it stays paused during the death
        /// and serves as the revival point.
        /// </summary>
        GameMovingPlatform DeathMovingPlatform;

        /// <summary>
        /// Called when a path segment is reached. It is bound to PathUpdate, so arriving at one
        /// node starts the next segment.
        /// </summary>
        public delegate void PathFinishedCallbackDel();
        PathFinishedCallbackDel PathFinishedCallback;

        /// <summary>
        /// Sound handles created in the constructor and released in Dispose.
        /// </summary>
        SoundWrapper RageMusic;
        SoundWrapper WeaponChangeSound;
        SoundWrapper LaughSound;
        SoundWrapper HeartbeatSound;

        /// <summary>
        /// Death volume from the last InstantDeath; Revive passes its SpawnPoint to the scene's
        /// spawn-point lookup.
        /// </summary>
        GameObjectCollections.DeathVolume.GameDeathVolume DeathVolume;

        /// <summary>
        /// Assembles the character in a fixed order. First it stores the callback delegates once,
        /// so the same instances can be handed to the event timer and the animations. It then loads
        /// the character definition four times to get one state machine per gun. Player 0 gets a
        /// separate animated body instead of the loaded node, while other players use the loaded
        /// handgun node. SetDefaultValues must run before PreLoadAnimations, because
        /// PreLoadAnimations loads every entry of CharacterAnimations.
        /// </summary>
        public SilenceController(int PlayerIndex, GameInstance GameInstance)
            : base(GameInstance)
        {
            PathFinishedCallback = PathUpdate;
            OnDeathFinishedDel = OnDeathFinished;
            OnInvincibilityFinishedDel = OnInvincibilityFinished;
            OnGunSwitchFinishedDel = OnGunSwitchFinished;

            RageMusic = new SoundWrapper(GameInstance, new EntityNameStruct("Main_Theme", null));
            WeaponChangeSound = new SoundWrapper(GameInstance, new EntityNameStruct("WeaponChange", null));
            LaughSound = new SoundWrapper(GameInstance, new EntityNameStruct("Laugh", null));
            HeartbeatSound = new SoundWrapper(GameInstance, new EntityNameStruct("Heartbeat", null));

            GameCharacter GCMe = LoadSilence(GameInstance, "Silence_HandGun");
            EntityNameStruct SilenceName = GCMe.CharacterNode.ItemName;

            if (PlayerIndex == 0)
            {
                // The loaded node is disposed, but its name was already read, so the gun and melee
                // asset paths still use it.
                GCMe.CharacterNode.Dispose();

                AddObject_Instant(GameObject.Create(GameInstance, GameItemTypes.AnimatedBody, new EntityNameStruct("silencepumpkinhead", "Characters")));
            }
            else
            {
                AddObject_Instant(GCMe.CharacterNode);
            }

            HandGunStateMachine = GCMe.StateMachine;
            HandGunStateMachine.Reset(this);

            // These extra loads only supply state machines; their character nodes are disposed
            // straight away.
            GameCharacter MeChainGun = LoadSilence(GameInstance, "Silence_ChainGun");
            MeChainGun.CharacterNode.Dispose();
            ChainGunStateMachine = MeChainGun.StateMachine;
            ChainGunStateMachine.Reset(this);

            GameCharacter MeShotGun = LoadSilence(GameInstance, "Silence_ShotGun");
            MeShotGun.CharacterNode.Dispose();
            ShotGunStateMachine = MeShotGun.StateMachine;
            ShotGunStateMachine.Reset(this);

            GameCharacter MeSRifle = LoadSilence(GameInstance, "Silence_Sniper");
            MeSRifle.CharacterNode.Dispose();
            SniperRifleStateMachine = MeSRifle.StateMachine;
            SniperRifleStateMachine.Reset(this);

            // Each gun is loaded from the Gun folder for this character's name, parented to this
            // controller and left disabled; SetCurrentGun then enables only the handgun.
            HandGun = (GunAttack)BaseCollection.Create(GameInstance, new EntityNameStruct("DaGun", Path.Combine(CollectionTypes.Gun.ToString(), SilenceName.Name)), CollectionTypes.Gun);
            HandGun.ParentObject = this;
            AddObject_Instant(HandGun);
            HandGun.Enabled = false;

            ChainGun = (GunAttack)BaseCollection.Create(GameInstance, new EntityNameStruct("ChainGun", Path.Combine(CollectionTypes.Gun.ToString(), SilenceName.Name)), CollectionTypes.Gun);
            ChainGun.ParentObject = this;
            AddObject_Instant(ChainGun);
            ChainGun.Enabled = false;

            ShotGun = (GunAttack)BaseCollection.Create(GameInstance, new EntityNameStruct("ShotGun", Path.Combine(CollectionTypes.Gun.ToString(), SilenceName.Name)), CollectionTypes.Gun);
            ShotGun.ParentObject = this;
            AddObject_Instant(ShotGun);
            ShotGun.Enabled = false;

            SniperRifle = (GunAttack)BaseCollection.Create(GameInstance, new EntityNameStruct("SniperRifle", Path.Combine(CollectionTypes.Gun.ToString(), SilenceName.Name)), CollectionTypes.Gun);
            SniperRifle.ParentObject = this;
            AddObject_Instant(SniperRifle);
            SniperRifle.Enabled = false;

            // Starts on the handgun with its state machine, which is the same state Reset
            // restores.
            SetCurrentGun(HandGun);
            WeaponIndex = (int)WeaponTypes.HandGun;

            SetCurrentStateMachine(HandGunStateMachine);

            InitializeBombos();

            // Melee attacks are loaded from the same per-character folder as the guns and are
            // bound to the character node.
            HandGunMelee = (MeleeAttack)BaseCollection.Create(GameInstance, new EntityNameStruct("HandGunMelee", Path.Combine(CollectionTypes.MeleeAttack.ToString(), SilenceName.Name)), CollectionTypes.MeleeAttack);
            HandGunMelee.Initialize(CharacterNode);
            AddObject_Instant(HandGunMelee);

            ShotGunMelee = (MeleeAttack)BaseCollection.Create(GameInstance, new EntityNameStruct("ShotGunMelee", Path.Combine(CollectionTypes.MeleeAttack.ToString(), SilenceName.Name)), CollectionTypes.MeleeAttack);
            ShotGunMelee.Initialize(CharacterNode);
            AddObject_Instant(ShotGunMelee);

            ChainGunMelee = (MeleeAttack)BaseCollection.Create(GameInstance, new EntityNameStruct("ChainGunMelee", Path.Combine(CollectionTypes.MeleeAttack.ToString(), SilenceName.Name)), CollectionTypes.MeleeAttack);
            ChainGunMelee.Initialize(CharacterNode);
            AddObject_Instant(ChainGunMelee);

            SniperMelee = (MeleeAttack)BaseCollection.Create(GameInstance, new EntityNameStruct("SniperMelee", Path.Combine(CollectionTypes.MeleeAttack.ToString(), SilenceName.Name)), CollectionTypes.MeleeAttack);
            SniperMelee.Initialize(CharacterNode);
            AddObject_Instant(SniperMelee);

            // The attack sphere takes its shape from the rigid sphere's creation info. Its radius
            // is half the bounding X extent (a width of 2 gives r = 1) and it uses the same
            // position offset, so both volumes line up when connected to the character.
            InvincibilitySphere = (GameRigidBody)GameObject.Create(GameInstance, GameItemTypes.RigidBody, new EntityNameStruct("SilenceInvincibilitySphere", null));
            float r = .5f * ((Empty_CreationInfo)InvincibilitySphere.PhysicsBody.PhysicsBodyCreationInfo).BoundingDimensions.X;
            Compound_CreationInfo SphereCI = new Compound_CreationInfo(new Primitive[] { new Sphere(r) });
            SphereCI.Primitives[0].Transform.SetAs_Translation(((Empty_CreationInfo)this.InvincibilitySphere.PhysicsBody.PhysicsBodyCreationInfo).PositionOffset);
            InvincibilityAttackSphere = new GameEmptyPhysicsVolume(GameInstance, GameObjects.PhysicsTypes.CPU, GameInstance.PhysicsWorld.PhysicsBodyStorage.LoadCompoundPhysicsBody(SphereCI));
            InvincibilityAttackSphere.PhysicsBody.CollisionMode = CollisionModes.NoResolve;
            InvincibilityAttackSphere.PhysicsBody.PhysicsType = (int)GameObjects.PhysicsTypes.CPU;
            InvincibilitySphere.Enabled = false;
            InvincibilityAttackSphere.Enabled = false;
            AddObject_Instant(InvincibilitySphere);
            AddObject_Instant(InvincibilityAttackSphere);
            GenericSetup();
            // Initial facing is +Z, the same direction PathUpdate constrains movement to after the
            // last node.
            tempV.SetValue(0, 0, 1);
            CharacterNode.SetFacingDirection_Loading(tempV);
            CharacterNode.PhysicsBody.ContinuousCollisionMode_MinSpeed = 1;
            this.SetDefaultValues();
            PreLoadAnimations();
            InitializeScoring();

            CharacterNode.EnableAnimationThreadOverride();
            CharacterNode.EnableExtraRenderBoneMatrices();

            // Rage objects are created last and start hidden.
            InitRage();
        }

        /// <summary>
        /// Stores the five general animations in CharacterAnimations through the properties below.
        /// PreLoadAnimations loads whatever that dictionary holds, so these must be set first.
        /// </summary>
        protected override void SetDefaultValues()
        {
            DeathAni = new AnimationInfo(new EntityNameStruct("Walk_Dead", "Silence\\General"), 0f, 0f, 1f);
            DeathLoopAni = new AnimationInfo(new EntityNameStruct("Walk_Dead", "Silence\\General"), 6, 1f, 1f);
            PathWalkAni = new AnimationInfo(new EntityNameStruct("Gun_Run", "Silence\\HandGun"), 0, 0, 1);
            GunSwitchAni = new AnimationInfo(new EntityNameStruct("PullOutWeapon", "Silence\\General"), 0, 0, 1);
            DeathInAirAni = new AnimationInfo(new EntityNameStruct("death_in_air", "Silence\\General"), 0, 0, 1);
        }

        /// <summary>
        /// Disables the previous gun if there is one (OverrideWeaponChange clears it to null
        /// first). It then gives the new gun this controller's enabled state and team and attaches
        /// it to the character node.
        /// </summary>
        void SetCurrentGun(GunAttack Gun)
        {
            if (CurrentGun != null)
                CurrentGun.Enabled = false;

            CurrentGun = Gun;
            CurrentGun.Enabled = this.Enabled;
            CurrentGun.AttackTeam = this.AttackTeam;
            CurrentGun.ConnectGun(CharacterNode);
        }

        /// <summary>
        /// Fills the bomb pool. DisposeOnBlast is false, so each bomb survives its explosion and
        /// can be launched again once LaunchReady.
        /// </summary>
        void InitializeBombos()
        {
            for (int i = 0; i < LosBombos.Length; i++)
            {
                LosBombos[i] = (BombAttack)BaseCollection.Create(GameInstance, new EntityNameStruct("TestBomb", CollectionTypes.BombAttack.ToString()), CollectionTypes.BombAttack);
                LosBombos[i].ParentObject = this;
                LosBombos[i].DisposeOnBlast = false;
                AddObject_Instant(LosBombos[i]);
            }
        }

        /// <summary>
        /// Round-robin search for a launch-ready bomb, starting one past the last pick. With three
        /// bombs and NextBombos = 0 it checks 1, 2, then 0; with NextBombos = 2 it checks 0, 1,
        /// then 2. It returns null when all bombs are busy, leaving NextBombos on the last index
        /// checked.
        /// </summary>
        BombAttack GetBombos()
        {
            NextBombos++;
            int FirstBombos = NextBombos;
            for (int i = 0; i < LosBombos.Length; i++)
            {
                NextBombos = (FirstBombos + i) % LosBombos.Length;
                if (LosBombos[NextBombos].LaunchReady)
                    return LosBombos[NextBombos];
            }
            return null;
        }

        /// <summary>
        /// Always the good-guys team, which SetCurrentGun copies onto each gun it enables.
        /// </summary>
        public override AttackTeams AttackTeam
        {
            get { return AttackTeams.GoodGuys; }
        }

        /// <summary>
        /// Delegates created once in the constructor and reused for every event-timer and animation
        /// callback.
        /// </summary>
        EventTimer.EventTimerElapsedDelegateF OnDeathFinishedDel;
        EventTimer.EventTimerElapsedDelegateF OnInvincibilityFinishedDel;
        GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller.ForegroundAnimationTimeDelegateF OnGunSwitchFinishedDel;

        /// <summary>
        /// Runs when the gun-switch animation completes: it unlocks input and installs the state
        /// machine that belongs to the new current gun. A CurrentGun that matches none of the four,
        /// such as null, throws.
        /// </summary>
        void OnGunSwitchFinished()
        {
            Locked = false;
            if (CurrentGun == HandGun)
            {
                SetCurrentStateMachine(HandGunStateMachine);
                return;
            }
            if (CurrentGun == ChainGun)
            {
                SetCurrentStateMachine(ChainGunStateMachine);
                return;
            }
            if (CurrentGun == ShotGun)
            {
                SetCurrentStateMachine(ShotGunStateMachine);
                return;
            }
            if (CurrentGun == SniperRifle)
            {
                SetCurrentStateMachine(SniperRifleStateMachine);
                return;
            }

            throw new Exception("Silence Gun Logic Error zhjueasi7");
        }

        /// <summary>
        /// Replaces the active state machine and initializes it. The old machine is not exited
        /// here, so callers such as RunSwitcho and Reset exit it first.
        /// </summary>
        void SetCurrentStateMachine(CharacterStateMachine Machine)
        {
            StateMachine = Machine;
            StateMachine.Initialize();
        }

        /// <summary>
        /// Base disposal runs first; then this method disposes the state machines, bombs and sound
        /// wrappers that this class created directly.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            HandGunStateMachine.Dispose();
            ShotGunStateMachine.Dispose();
            SniperRifleStateMachine.Dispose();
            ChainGunStateMachine.Dispose();
            for (int i = 0; i < LosBombos.Length; i++)
            {
                LosBombos[i].Dispose();
            }

            for (int i = 0; i < ScoreSounds.Length; i++)
            {
                ScoreSounds[i].Dispose();
            }
            RageMusic.Dispose();
            WeaponChangeSound.Dispose();
            LaughSound.Dispose();
            HeartbeatSound.Dispose();

            DisposeRage();
        }

        /// <summary>
        /// Throws a bomb from the weapon connection at 10 * Power forward and 10 * Power upward.
        /// For Power 0.5 facing +Z, Speed is (5, 5) and vel is (0, 5, 5). The launch point's X is
        /// replaced by the character's own X, and when the body has an XZ constraint the facing
        /// direction is first aligned to it. No bomb is thrown when none in the pool is ready.
        /// </summary>
        internal void LaunchBomb(float Power)
        {
            Speed.SetValue(10*Power, 10*Power);

            BombAttack GetBomby = GetBombos();

            if (GetBomby == null)
                return;

            CharacterNode.GetConnection(WeaponConnectionName).GetPosition(pos);
            pos.X = CharacterNode.Position.X;

            Direction.SetValue(CharacterNode.FacingDirection);
            if (!CharacterNode.PhysicsBody.XZConstraint.IsEmpty())
                Rotation.XZAlignVector(Direction, CharacterNode.PhysicsBody.XZConstraint, Direction);

            vel.SetValue(Direction.X * Speed.X, Speed.Y, Direction.Z * Speed.X);

            GetBomby.ParentObject = this;
            GetBomby.Launch(pos, vel, CharacterNode.PhysicsBody.XZConstraint);
        }

        /// <summary>
        /// Starts a weapon switch: it exits the state machine, locks input, plays the swap sound
        /// and runs the pull-out animation. When that animation completes it calls
        /// OnGunSwitchFinished, which unlocks input and picks the new state machine. Any sniper
        /// lock is dropped. Callers set the new gun straight after this.
        /// </summary>
        void RunSwitcho()
        {
            StateMachine.Exit();
            Locked = true;

            WeaponChangeSound.Reset();
            WeaponChangeSound.Play(false);

            GunSwitchAni.LoadAsBackground(CharacterNode, 0, true);
            GunSwitchAni.LoadAsForeground(CharacterNode, 0, 0, OnGunSwitchFinishedDel, float.MaxValue);

            ResetLockTarget();
        }

        /// <summary>
        /// Edges of the LockOn button: ButtonDown and ButtonUp set the "To" states, and
        /// FilterUserDirection turns them into Down and Up while the sniper rifle is held.
        /// </summary>
        enum LockOnButtonStates { Up, ToDown, Down, ToUp }
        LockOnButtonStates LockOnButtonState;
        SniperLockable LockTarget;
        /// <summary>
        /// Indices into CollectionNodes of the 11 speech-bubble objects; index 10 is the rage
        /// bubble.
        /// </summary>
        int[] ComboBubbles;
        GameObjects.Connections.ConnectionSphere SpeechBubbleConnection;
        GameObjects.SoundWrapper[] ScoreSounds;

        /// <summary>
        /// Filters input before handing it to the base class, and ignores everything while Locked.
        /// Weapon buttons switch guns here and never reach the base class; they do nothing if the
        /// weapon is locked or already selected. The rage button is swallowed. Attack, grenade and
        /// reverse attack are blocked in the bonus modes listed under each. Other buttons pass
        /// straight through.
        /// </summary>
        public override void ButtonDown(UserInputButtons Button)
        {
            if (Locked)
                return;
            switch (Button)
            {
                case UserInputButtons.Weapon_0:
                    if (WeaponLock)
                        return;
                    if (CurrentGun == HandGun)
                        return;
                    this.RunSwitcho();
                    this.SetCurrentGun(HandGun);
                    WeaponIndex = (int)WeaponTypes.HandGun;
                    return;
                case UserInputButtons.Weapon_1:
                    if (WeaponLock)
                        return;
                    if (CurrentGun == ShotGun)
                        return;
                    this.RunSwitcho();
                    this.SetCurrentGun(ShotGun);
                    WeaponIndex = (int)WeaponTypes.ShotGun;
                    return;
                case UserInputButtons.Weapon_2:
                    if (WeaponLock)
                        return;
                    if (CurrentGun == ChainGun)
                        return;
                    this.RunSwitcho();
                    this.SetCurrentGun(ChainGun);
                    WeaponIndex = 2;
                    return;
                case UserInputButtons.Weapon_3:
                    if (WeaponLock)
                        return;
                    if (CurrentGun == SniperRifle)
                        return;
                    this.RunSwitcho();
                    this.SetCurrentGun(SniperRifle);
                    WeaponIndex = 3;
                    return;
                // Returns without calling the base class, so this button goes no further here.
                case UserInputButtons.Rage:
                    return;
                case UserInputButtons.LockOn:
                    // Recorded as a press edge and then still passed to the base class.
                    this.LockOnButtonState = LockOnButtonStates.ToDown;
                    break;
                case UserInputButtons.ReverseAttack:
                    if (BonusMode.Current == BonusModes.MarioBros)
                        return;
                    if (BonusMode.Current == BonusModes.Passifist)
                        return;
                    if (BonusMode.Current == BonusModes.Suicidal)
                        return;
                    if (BonusMode.Current == BonusModes.TurretFriends)
                        return;
                    break;
                case UserInputButtons.Grenade:
                    if (WeaponLock)
                        return;
                    if (BonusMode.Current == BonusModes.MarioBros)
                        return;
                    if (BonusMode.Current == BonusModes.Passifist)
                        return;
                    if (BonusMode.Current == BonusModes.Suicidal)
                        return;
                    if (BonusMode.Current == BonusModes.ReverseShot)
                        return;
                    if (BonusMode.Current == BonusModes.TurretFriends)
                        return;
                    break;
                case UserInputButtons.Attack:
                    if (BonusMode.Current == BonusModes.MarioBros)
                        return;
                    if (BonusMode.Current == BonusModes.Passifist)
                        return;
                    if (BonusMode.Current == BonusModes.Suicidal)
                        return;
                    if (BonusMode.Current == BonusModes.ReverseShot)
                        return;
                    if (BonusMode.Current == BonusModes.TurretFriends)
                        return;
                    break;
                default:
                    break;
            }
            base.ButtonDown(Button);
        }

        /// <summary>
        /// Not gated by Locked, so a LockOn release is always recorded, even during a weapon switch
        /// or a death.
        /// </summary>
        public override void ButtonUp(UserInputButtons Button)
        {
            switch (Button)
            {
                case UserInputButtons.LockOn:
                    this.LockOnButtonState = LockOnButtonStates.ToUp;
                    break;
                default:
                    break;
            }
            base.ButtonUp(Button);
        }

        /// <summary>
        /// Named animations stored in the shared CharacterAnimations dictionary under fixed keys;
        /// SetDefaultValues fills them.
        /// </summary>
        AnimationInfo DeathAni { get { return this.CharacterAnimations["DeathAni"]; } set { this.CharacterAnimations["DeathAni"] = value; } }
        AnimationInfo DeathLoopAni { get { return this.CharacterAnimations["DeathLoopAni"]; } set { this.CharacterAnimations["DeathLoopAni"] = value; } }
        AnimationInfo PathWalkAni { get { return this.CharacterAnimations["PathWalkAni"]; } set { this.CharacterAnimations["PathWalkAni"] = value; } }
        AnimationInfo GunSwitchAni { get { return this.CharacterAnimations["GunSwitchAni"]; } set { this.CharacterAnimations["GunSwitchAni"] = value; } }
        AnimationInfo DeathInAirAni { get { return this.CharacterAnimations["DeathInAirAni"]; } set { this.CharacterAnimations["DeathInAirAni"] = value; } }

        /// <summary>
        /// Begins a death. If the character is already Locked (by another death, a switch or a path
        /// walk), it only merges the spawn-point request, so usespawnpoint ends up true if either
        /// call asked for it. Otherwise it pauses any moving platform underfoot, locks input,
        /// disables the gun, plays the heartbeat and starts the death animation; the in-air
        /// animation also turns gravity off. OnDeathFinished is scheduled 1.1 s later.
        /// </summary>
        public void DeathTest(bool UseSpawnPoint, bool DeathInAir)
        {
            if (Locked)
            {
                usespawnpoint = usespawnpoint ? usespawnpoint : UseSpawnPoint;
                return;
            }

            if (OnMovingPlatform != null)
            {
                DeathMovingPlatform = OnMovingPlatform;
                DeathMovingPlatform.Pause = true;
            }
            else
                DeathMovingPlatform = null;

            usespawnpoint = UseSpawnPoint;
            Locked = true;
            StateMachine.Exit();
            CurrentGun.Enabled = false;

            HeartbeatSound.Reset();
            HeartbeatSound.Play(false, true);

            GameInstance.EventTimer.AddEvent(OnDeathFinishedDel, 1.1f);

            if (DeathInAir)
            {
                DeathLoopAni.LoadAsBackground(CharacterNode, 0, true);
                DeathInAirAni.LoadAsForeground(CharacterNode, 0, 0);

                CharacterNode.PhysicsBody.UseGravity = false;
            }
            else
            {
                DeathLoopAni.LoadAsBackground(CharacterNode, 0, true);
                DeathAni.LoadAsForeground(CharacterNode, 0, 0);
            }

            // Velocity is zeroed so the body stops where it died.
            tempV.SetValue(0, 0, 0);
            CharacterNode.PhysicsBody.Velocity = tempV;

            IsPreDead = true;
        }

        /// <summary>
        /// After the death delay, revives the character if the base OnDead returns true. Otherwise
        /// it stops the heartbeat and the character stays down.
        /// </summary>
        void OnDeathFinished()
        {
            IsPreDead = false;
            if (OnDead())
                Revive();
            else
                HeartbeatSound.Stop();
        }

        /// <summary>
        /// Brings the character back only when it is Locked and its UserState is Dead, and never
        /// after disposal. The new position is 0.1 above the paused death platform, or 0.1 above
        /// the last grounded spot (replaced by the nearest spawn point when usespawnpoint is set).
        /// X is always kept at the current X. Motion is cleared, gravity is restored, and
        /// invincibility is granted for 3 s, or 0.5 s in the Suicidal bonus mode.
        /// </summary>
        public override void Revive()
        {
            if (Disposed)
                return;
            if (!Locked || UserState != UserStates.Dead)
                return;

            base.Revive();

            Locked = false;
            IsPreDead = false;
            LaughSound.Reset();
            LaughSound.Play(false);
            StateMachine.Initialize();
            CurrentGun.Enabled = true;
            CharacterNode.PhysicsBody.UseGravity = true;
            if (DeathMovingPlatform != null)
            {
                DeathMovingPlatform.Pause = false;
                
                tempV.SetValue(0, .1f, 0);
                tempV.SetAs_Add(tempV, DeathMovingPlatform.Platform.Position);
            }
            else
            {
                tempV.SetValue(0, .1f, 0);
                tempV.SetAs_Add(tempV, LastGroundedPosition);

                // tempV, already holding the lifted grounded spot, is passed to the scene lookup
                // together with the death volume's spawn point, and is then used as the position.
                if (usespawnpoint)
                    GameInstance.Scene.FindClosestSpawnPoint(Position, tempV, DeathVolume.SpawnPoint);
            }
            // Keeps the character on its current X, the same axis LaunchBomb holds fixed and
            // SetLockAnalogue ignores.
            tempV.X = Position.X;

            this.CharacterNode.SetPosition(tempV);
            this.CharacterNode.Animate(0);

            tempV.SetValue(0, 0, 0);
            CharacterNode.PhysicsBody.Velocity = tempV;
            CharacterNode.PhysicsBody.Force = tempV;

            CharacterNode.PhysicsBody.Frozen = false;

            // Counts as one grant; OnInvincibilityFinished later removes it.
            InvincibilitySphereEnables++;
            InvincibilitySphere.Enabled = true;
            InvincibilityAttackSphere.Enabled = true;

            tempM.SetAs_Identity();
            // The identity transform places both spheres exactly on the character's global
            // connection sphere.
            InvincibilitySphere.Connect(CharacterNode.GlobalConnectionSphere, tempM);
            InvincibilityAttackSphere.Connect(CharacterNode.GlobalConnectionSphere, tempM);

            if (BonusMode.Current != BonusModes.Suicidal)
                GameInstance.EventTimer.AddEvent(OnInvincibilityFinishedDel, InvincibilityTime);
            else
                GameInstance.EventTimer.AddEvent(OnInvincibilityFinishedDel, .5f);

            ResetMultiplyers();
        }

        /// <summary>
        /// Removes one invincibility grant, never going below zero. Example: a 15 s shield followed
        /// by a revive 2 s later gives a count of 2. The revive's timer at 5 s leaves 1, so the
        /// spheres stay on, and the shield's timer at 15 s reaches 0 and turns them off.
        /// </summary>
        void OnInvincibilityFinished()
        {
            InvincibilitySphereEnables = Math.Max(InvincibilitySphereEnables - 1, 0);

            if (InvincibilitySphereEnables > 0)
                return;

            InvincibilitySphere.Enabled = false;
            InvincibilityAttackSphere.Enabled = false;
        }

        /// <summary>
        /// Damage dealt by the invincibility attack sphere, which is 1 while the sphere is enabled.
        /// Reading it while the sphere is disabled throws, so callers must ask only while it is
        /// active.
        /// </summary>
        public int AttackPower
        {
            get
            {
                if (this.InvincibilityAttackSphere.Enabled)
                    return 1;

                throw new Exception("Silence Attack Logic Error zsd8ufy9");
            }
        }

        /// <summary>
        /// Recovery after leaving the physics world: puts the character at the spawn point nearest
        /// to a spot 3 units above its last grounded position and stops all motion. Unlike Revive,
        /// it leaves Locked and invincibility alone.
        /// </summary>
        public override void HitPhysicsBoundary()
        {
            tempV.SetValue(0, 3, 0);
            tempV.SetAs_Add(tempV, LastGroundedPosition);
            GameInstance.Scene.FindClosestSpawnPoint(Position, tempV, null);
            this.CharacterNode.SetPosition(tempV);
            this.CharacterNode.Animate(0);

            tempV.SetValue(0, 0, 0);
            CharacterNode.PhysicsBody.Velocity = tempV;
            CharacterNode.PhysicsBody.Force = tempV;

            CharacterNode.PhysicsBody.Frozen = false;
        }

        /// <summary>
        /// Loads onto the character node every valid animation referenced by the four state
        /// machines, then every named animation in CharacterAnimations.
        /// </summary>
        protected override void PreLoadAnimations()
        {
            SubLoadAnimations(HandGunStateMachine);
            SubLoadAnimations(ChainGunStateMachine);
            SubLoadAnimations(ShotGunStateMachine);
            SubLoadAnimations(SniperRifleStateMachine);

            foreach (AnimationInfo Ani in CharacterAnimations.Values)
            {
                CharacterNode.LoadAnimation(Ani.Animation);
            }
        }

        /// <summary>
        /// Walks each state's animations and skips any that IsValid rejects.
        /// </summary>
        void SubLoadAnimations(CharacterStateMachine CSM)
        {
            foreach (CharacterState State in CSM.States)
            {
                foreach (AnimationInfo Ani in State.StateAnimations.Values)
                {
                    if (Ani.IsValid(GameInstance))
                        CharacterNode.LoadAnimation(Ani.Animation);
                }
            }
        }

        /// <summary>
        /// Per-frame update: base behaviour runs first, then path movement, then speech bubbles and
        /// rage timing. Path movement runs only while grounded, so no path velocity is set on
        /// airborne frames.
        /// </summary>
        public override void Animate(float SecondsElapsed)
        {
            base.Animate(SecondsElapsed);

            if (OnPath && isOnGround)
                PathAnimate(SecondsElapsed);

            AnimateSpeechBubble(SecondsElapsed);

            AnimateRage(SecondsElapsed);
        }

        /// <summary>
        /// Starts walking one path segment. It exits the state machine and sets OnPath and Locked.
        /// It snaps X and Z to Start while keeping the current height, turns to face End, and
        /// constrains the body's XZ movement to that direction. PathAnimate then drives the motion.
        /// </summary>
        public void FollowPath(Vector3Class Start, Vector3Class End)
        {
            this.StateMachine.Exit();
            OnPath = true;
            Locked = true;

            tempV.SetValue(Start.X, CharacterNode.Position.Y, Start.Z);
            this.CharacterNode.SetPosition(tempV);
            this.PathEnd.SetValue(End);
            PathDirection.SetAs_Subtract(End, Start);
            PathDirection.Normalize();
            this.CharacterNode.SetFacingDirection_AniThread(PathDirection);
            this.CharacterNode.PhysicsBody.XZConstraint = PathDirection;

            PathWalkAni.LoadAsBackground(CharacterNode, 0, true);
        }

        /// <summary>
        /// Moves along the current segment at the path's PathSpeed while keeping the vertical
        /// velocity. The dot product of (PathEnd - position) with PathDirection turns negative once
        /// the character passes the end. At that point the character is snapped onto PathEnd's X
        /// and Z, stopped and unlocked, and PathFinishedCallback starts the next segment.
        /// </summary>
        void PathAnimate(float SecondsElapsed)
        {
            toCurrent.SetAs_Subtract(PathEnd, CharacterNode.Position);

            Vector3Class.Dot(toCurrent, PathDirection, out temp);
            if (temp < 0)
            {
                tempV.SetValue(PathEnd.X, CharacterNode.Position.Y, PathEnd.Z);
                this.CharacterNode.SetPosition(tempV);
                tempV.SetValue(0, 0, 0);
                this.CharacterNode.PhysicsBody.Velocity = tempV;
                this.StateMachine.Initialize();
                OnPath = false;
                Locked = false;
                PathFinishedCallback();
                return;
            }

            temp = CurrentPath.PathSpeed;
            // Example: direction (0, 0, 1) with PathSpeed 4 gives (0, 0, 4), and Y is then
            // replaced by the current vertical speed.
            tempV.SetAs_Multiply(PathDirection, ref temp);
            tempV.Y = this.CharacterNode.PhysicsBody.Velocity.Y;

            this.CharacterNode.PhysicsBody.Velocity = tempV;
        }

        
        /// <summary>
        /// Unless the death volume is AlwaysKill, global invincibility, Locked, the invincibility
        /// sphere or a running rage timer protects the character. Otherwise the volume is kept for
        /// Revive's spawn-point lookup, and the death uses the spawn point and happens in the air
        /// if the volume says so.
        /// </summary>
        protected override void InstantDeath(CollisionInfoClass CI, GameObjectCollections.DeathVolume.GameDeathVolume DeathVolume)
        {
            if (!DeathVolume.AlwaysKill)
            {
                if (globalInvincibility || Locked || InvincibilitySphere.Enabled || RageTimer > 0)
                    return;
            }

            this.DeathVolume = DeathVolume;
            this.DeathTest(true, DeathVolume.DeathInAir);
        }

        /// <summary>
        /// Normal hits are ignored under global invincibility, while Locked, while the
        /// invincibility sphere is on, or while any instance holds the global rage. Otherwise the
        /// character dies without using a spawn point, so Revive brings it back near the last
        /// grounded spot.
        /// </summary>
        protected override void IveBeenHit(string DamageName, int Power, CollisionInfoClass CI, GameObjects.Entity.GameObject AttackSphere)
        {
            if (globalInvincibility || Locked || InvincibilitySphere.Enabled || GlobalRageEnabled)
                return;
            this.DeathTest(false, false);
        }

        public void EnableShield()
        {
            EnableShield(ShieldInvincibilityTime);
        }

        /// <summary>
        /// Adds one invincibility grant lasting Duration seconds. Overlapping grants are counted,
        /// so an earlier timer cannot switch off a later shield.
        /// </summary>
        public void EnableShield(float Duration)
        {
            InvincibilitySphereEnables++;
            InvincibilitySphere.Enabled = true;
            InvincibilityAttackSphere.Enabled = true;

            tempM.SetAs_Identity();
            InvincibilitySphere.Connect(CharacterNode.GlobalConnectionSphere, tempM);
            InvincibilityAttackSphere.Connect(CharacterNode.GlobalConnectionSphere, tempM);
            GameInstance.EventTimer.AddEvent(OnInvincibilityFinishedDel, Duration);
        }

        /// <summary>
        /// Reacts only when the collision came through the controller's own physics body. After the
        /// base handling, a shield gives 15 s of invincibility, a poison mushroom kills unless a
        /// rage timer is running, and a rage pickup adds one stored rage up to a cap of 4.
        /// </summary>
        protected override void PowerUpCheck(MadPhysicsDefinitions.Bodies.PhysicsBody HitNode, GameObjectCollections.PowerUp.GamePowerUp PowerUp)
        {
            if (HitNode != ControllerPhysics)
                return;
            base.PowerUpCheck(HitNode, PowerUp);

            switch(PowerUp.PowerUpType)
            {
                case GameObjectCollections.PowerUp.GamePowerUp.PowerUpTypes.Shield:
                    this.EnableShield();
                    break;

                case GameObjectCollections.PowerUp.GamePowerUp.PowerUpTypes.PoisonMushroom:
                    if (RageTimer <= 0)
                        DeathTest(false, false);
                    break;
                case GameObjectCollections.PowerUp.GamePowerUp.PowerUpTypes.Rage:
                    RageCount = Math.Min(RageCount + 1, 4);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Touching any part of a LevelPath collection while not already on a path starts that path
        /// from its first node: PathNode is set to -1 so that PathUpdate advances it to 0.
        /// </summary>
        public override void OnCollisionBegin(PhysicsBody HitNode, GameObjects.Entity.GameObject GameObject, List<CollisionInfoClass> Info)
        {
            base.OnCollisionBegin(HitNode, GameObject, Info);
            if (!OnPath && GameObject.TopLevelParent.ItemType == GameItemTypes.Collection && ((BaseCollection)GameObject.TopLevelParent).CollectionType == CollectionTypes.LevelPath)
            {
                CurrentPath = (LevelPath)GameObject.TopLevelParent;
                PathNode = -1;
                PathUpdate();
            }
        }

        /// <summary>
        /// Advances to the next path node and chooses the segment. With three nodes, node 0 walks
        /// to node 1 and node 1 walks to node 2. Node 2, the last, walks its bounding radius along
        /// -Z from its own position. The next call (PathNode 3) leaves the path, constrains
        /// movement to +Z and has the path activate final-node blocking. A one-node path goes
        /// straight to the last-node case.
        /// </summary>
        void PathUpdate()
        {
            tempV.SetValue(0, 0, 0);
            CharacterNode.PhysicsBody.Velocity = tempV;

            PathNode++;
            if (PathNode == CurrentPath.Nodes.Count - 1)
            {
                start.SetValue(CurrentPath.Node(PathNode).Position);
                tempV.SetValue(0, 0, -CurrentPath.Node(PathNode).PhysicsBody.BoundingRadius);
                end.SetAs_Add(start, tempV);
                FollowPath(start, end);
            }
            else if (PathNode > CurrentPath.Nodes.Count - 1)
            {
                tempV.SetValue(0, 0, 1);
                CharacterNode.PhysicsBody.XZConstraint = tempV;
                CurrentPath.ActivateFinalNodeBlocking();
            }
            else
            {
                start.SetValue(CurrentPath.Node(PathNode).Position);
                end.SetValue(CurrentPath.Node(PathNode + 1).Position);
                FollowPath(start, end);
            }
        }

        /// <summary>
        /// Reads the character definition for the given name from its binary file under the
        /// Character/Silence folder, and closes the reader once the GameCharacter is built.
        /// </summary>
        static GameCharacter LoadSilence(GameInstance GameInstance, string name)
        {
            EntityNameStruct SilenceName = new EntityNameStruct(name, Path.Combine(CollectionTypes.Character.ToString(), "Silence"));
            string SilenceBinFile = GameFileUtilities.GetItemFileName(SilenceName, GameItemTypes.Character, GameInstance);
            BinaryReader SilenceReader = GameInstance.BinaryContentLoader.LoadContent(SilenceBinFile);
            GameCharacter GCMe = new GameCharacter(GameInstance, SilenceReader, SilenceName);
            SilenceReader.Close();

            return GCMe;
        }

        /// <summary>
        /// Enabling resets the attached parts to their idle state: all guns are turned off and then
        /// only the current gun is turned on, and both invincibility spheres, all bombs, all speech
        /// bubbles and the rage visuals are turned off. CurrentGun must be set when this runs.
        /// </summary>
        public override bool Enabled
        {
            get { return base.Enabled; }
            set
            {
                base.Enabled = value;

                if (Enabled)
                {
                    ChainGun.Enabled = false;
                    HandGun.Enabled = false;
                    ShotGun.Enabled = false;
                    SniperRifle.Enabled = false;

                    CurrentGun.Enabled = true;

                    InvincibilityAttackSphere.Enabled = false;
                    InvincibilitySphere.Enabled = false;

                    for (int i = 0; i < LosBombos.Length; i++)
                    {
                        LosBombos[i].Enabled = false;
                    }

                    for (int i = 0; i < ComboBubbles.Length; i++)
                    {
                        this.CollectionNodes[ComboBubbles[i]].Enabled = false;
                    }
                    RagePM.Enabled = false;
                    RageLight.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Counts as visible to the camera for as long as it is not disposed, regardless of
        /// Enabled.
        /// </summary>
        public override bool IsVisibleByCamera
        {
            get
            {
                return (!Disposed);
            }
        }

        /// <summary>
        /// The first collection node is shown only while the controller is enabled; every other
        /// node runs its own visibility check.
        /// </summary>
        public override void VisibleCheck()
        {
            VisibleCheckResult = !Disposed;
            CollectionNodes[0].VisibleCheckResult = (!Disposed && Enabled);
            for (int i = 1; i < CollectionNodes.Length; i++)
            {
                CollectionNodes[i].VisibleCheck();
            }
        }

        /// <summary>
        /// Passes the controller index on to all four guns and all four melee attacks.
        /// </summary>
        public void SetControllerIndex(int ControllerIndex)
        {
            this.ControllerIndex = ControllerIndex;

            ChainGun.ControllerIndex = ControllerIndex;
            ChainGunMelee.ControllerIndex = ControllerIndex;
            HandGun.ControllerIndex = ControllerIndex;
            HandGunMelee.ControllerIndex = ControllerIndex;
            ShotGun.ControllerIndex = ControllerIndex;
            ShotGunMelee.ControllerIndex = ControllerIndex;
            SniperRifle.ControllerIndex = ControllerIndex;
            SniperMelee.ControllerIndex = ControllerIndex;
        }

        /// <summary>
        /// When true, InstantDeath (except for AlwaysKill volumes) and IveBeenHit do nothing.
        /// </summary>
        public bool GlobalInvincibility
        {
            get
            {
                return this.globalInvincibility;
            }
            set
            {
                this.globalInvincibility = value;
            }
        }

        bool globalInvincibility = false;

        /// <summary>
        /// Full restart for a new attempt. It clears the locks and invincibility and forces the
        /// handgun with its state machine. It resets every gun, melee attack and bomb, and hides
        /// the current speech bubble. It then clears the path and death flags, returns UserState to
        /// Active, ends any rage and reruns GenericSetup.
        /// </summary>
        public void Reset()
        {
            ResetLockTarget();
            WeaponLock = false;
            this.GlobalInvincibility = false;

            OnInvincibilityFinished();
            InvincibilitySphereEnables = 0;

            StateMachine.Exit();
            CurrentGun.Enabled = false;
            // Set directly rather than through SetCurrentGun; OnGunSwitchFinished then installs
            // the handgun state machine and clears Locked.
            CurrentGun = HandGun;
            WeaponIndex = (int)WeaponTypes.HandGun;
            OnGunSwitchFinished();

            ChainGun.Reset();
            ShotGun.Reset();
            HandGun.Reset();
            SniperRifle.Reset();
            ChainGunMelee.Reset();
            ShotGunMelee.Reset();
            HandGunMelee.Reset();
            SniperMelee.Reset();

            for (int i = 0; i < LosBombos.Length; i++)
            {
                LosBombos[i].Reset();
            }

            if(CurrentSpeechBubble >= 0 && CollectionNodes[ComboBubbles[CurrentSpeechBubble]].Enabled)
                CollectionNodes[ComboBubbles[CurrentSpeechBubble]].Enabled = false;

            OnPath = false;
            IsPreDead = false;
            Locked = false;
            StateMachine.Initialize();
            CurrentGun.Enabled = true;
            CharacterNode.PhysicsBody.UseGravity = true;

            UserState = UserStates.Active;
            ResetMultiplyers();
            EndRage();
            GenericSetup();
        }

        /// <summary>
        /// Also refreshes the render world of the current gun's accessory model.
        /// </summary>
        public override void SetRenderWorld()
        {
            base.SetRenderWorld();
            if (CurrentGun != null)
                CurrentGun.GunAccessory.CollectionNodes_Internal[0].AsRigidBody.SetRenderWorld();
        }

        /// <summary>
        /// Drops the lock target and tells Encourage, when it is set, that nothing is locked.
        /// </summary>
        void ResetLockTarget()
        {
            this.LockOnButtonState = LockOnButtonStates.Up;
            this.LockTarget = null;
            if (Encourage != null)
                Encourage.SetLockTarget(LockTarget);
        }

        /// <summary>
        /// Runs the lock-on state machine only while the sniper rifle is current. A fresh press
        /// picks the best target, holding the button keeps or re-picks it, and releasing it clears
        /// the lock. The result is reported to Encourage each time.
        /// </summary>
        protected override void FilterUserDirection()
        {
            base.FilterUserDirection();

            bool TurnFaceDirection = true;

            if (CurrentGun == SniperRifle)
            {
                switch (LockOnButtonState)
                {
                    case LockOnButtonStates.Up:
                        LockTarget = null;
                        break;
                    case LockOnButtonStates.ToDown:
                        // Passing UserDirection as both the input and the Result lets
                        // FindBestTarget bend the stick direction toward the chosen target.
                        LockTarget = FindBestTarget(UserDirection, UserDirection, null);
                        LockOnButtonState = LockOnButtonStates.Down;
                        TurnFaceDirection = false;
                        break;
                    case LockOnButtonStates.Down:
                        LockTarget = FindBestTarget(UserDirection, UserDirection, LockTarget);
                        TurnFaceDirection = false;
                        break;
                    case LockOnButtonStates.ToUp:
                        LockTarget = null;
                        LockOnButtonState = LockOnButtonStates.Up;
                        break;
                    default:
                        throw new Exception("Silence Lock On Logic Error werw34");
                }
                if (Encourage != null)
                    Encourage.SetLockTarget(LockTarget);
            }
        }

        Vector3Class tempV2 = Vector3Class.Create();
        Vector3Class SniperPosition = Vector3Class.Create();

        /// <summary>
        /// Chooses a sniper target as seen from a point 1 unit above the character. The stick (X,
        /// Y) is read as the direction (0, Y, X), or as the facing direction when the stick is
        /// neutral. The current target is kept while it is lockable and either inside the aiming
        /// cone or the stick is neutral. Otherwise the nearest visible lockable object inside the
        /// cone wins. Result points toward the target, or is copied from the stick when no target
        /// is found.
        /// </summary>
        public SniperLockable FindBestTarget(Vector2Class AnalogueStick, Vector2Class Result, SniperLockable CurrentLockTarget)
        {
            GetPosition(SniperPosition);
            SniperPosition.Y += 1;

            // Cosine of the cone's half-angle; 0.9 is about 26 degrees on either side of the aim
            // direction.
            float LockCos = .9f;

            tempV.SetValue(0, AnalogueStick.Y, AnalogueStick.X);

            if (tempV.IsEmpty())
            {
                CharacterNode.GetFacingDirection(tempV);
            }

            tempV.Normalize();

            if (CurrentLockTarget != null && CurrentLockTarget.IsLockable)
            {
                CurrentLockTarget.GetLockPosition(tempV2);
                tempV2.SetAs_Subtract(tempV2, SniperPosition);
                tempV2.Normalize();
                Vector3Class.Dot(tempV, tempV2, out temp);
                if (temp > LockCos || AnalogueStick.IsEmpty())
                {
                    SetLockAnalogue(AnalogueStick, Result, CurrentLockTarget);
                    return CurrentLockTarget;
                }
            }

            float BestDist = float.MaxValue;
            SniperLockable NewLockTarget = null;
            float Dist = 0;
            for (int i = 0; i < GameInstance.Scene.ActiveItemList.Count; i++)
            {
                GameObjects.Entity.GameObject LockCandidate = GameInstance.Scene.ActiveItemList[i];
                if (LockCandidate.VisibleCheckResult && LockCandidate is SniperLockable && ((SniperLockable)LockCandidate).IsLockable)
                {
                    ((SniperLockable)LockCandidate).GetLockPosition(tempV2);
                    tempV2.SetAs_Subtract(tempV2, SniperPosition);
                    tempV2.Normalize();
                    Vector3Class.Dot(tempV, tempV2, out temp);

                    if (temp < 0)
                        continue;

                    if (temp < LockCos)
                        continue;

                    ((SniperLockable)LockCandidate).GetLockPosition(tempV2);
                    // Squared distance is enough to compare which candidate is nearest.
                    Vector3Class.DistanceSq(SniperPosition, tempV2, out Dist);
                    if (Dist < BestDist)
                    {
                        BestDist = Dist;
                        NewLockTarget = (SniperLockable)LockCandidate;
                    }
                }
            }

            if (NewLockTarget == null)
            {
                Result.SetValue(AnalogueStick);
                return null;
            }

            SetLockAnalogue(AnalogueStick, Result, NewLockTarget);
            return NewLockTarget;
        }

        /// <summary>
        /// Rewrites Result to point at the target in the Z/Y plane while keeping the stick's
        /// strength (1 when the stick is neutral). Example: a target offset of (0, 3, 4) normalises
        /// to (0, 0.6, 0.8); with a stick length of 0.5, Result becomes (0.4, 0.3).
        /// </summary>
        void SetLockAnalogue(Vector2Class AnalogueStick, Vector2Class Result, SniperLockable GO)
        {
            float StickMagnitude = Vector2Class.Length(AnalogueStick);
            if (AnalogueStick.IsEmpty())
                StickMagnitude = 1;

            GO.GetLockPosition(tempV);
            tempV.SetAs_Subtract(tempV, SniperPosition);
            // X is dropped so that only the in-plane direction counts.
            tempV.X = 0;
            tempV.Normalize();
            Result.SetValue(StickMagnitude * tempV.Z, StickMagnitude * tempV.Y);
        }

        /// <summary>
        /// Light reset: it reinitializes the state machine, forgets held buttons and clears the
        /// pre-death flag, leaving weapons and position as they are.
        /// </summary>
        public void MiniReset()
        {
            StateMachine.Initialize();
            DownButtons.Clear();
            IsPreDead = false;
        }

        /// <summary>
        /// Forces a weapon for a lock bonus mode. CurrentGun is cleared and Locked lifted so that
        /// ButtonDown cannot skip the switch. WeaponLock is set only afterwards, so the switch
        /// itself gets past the weapon-lock check.
        /// </summary>
        void OverrideWeaponChange(UserInputButtons WeaponButton)
        {
            CurrentGun.Enabled = false;
            CurrentGun = null;
            Locked = false;
            ButtonDown(WeaponButton);
            WeaponLock = true;
        }

        /// <summary>
        /// Applies a bonus mode, first ending any rage and lifting the weapon lock. The four lock
        /// modes force their gun: the chaingun mode also fires a free rage and the sniper mode
        /// grants a shield, each only while enabled. MarioBros grants a shield while enabled.
        /// </summary>
        public void SetUpdateBonusMode(BonusModes Mode)
        {
            EndRage();
            WeaponLock = false;
            switch (Mode)
            {
                case BonusModes.ChaingunLock:
                    if (Enabled)
                        BeginRageTest();
                    OverrideWeaponChange(UserInputButtons.Weapon_2);
                    break;
                case BonusModes.SniperLock:
                    if (Enabled)
                        EnableShield();
                    OverrideWeaponChange(UserInputButtons.Weapon_3);
                    break;
                case BonusModes.PistolLock:
                    OverrideWeaponChange(UserInputButtons.Weapon_0);
                    break;
                case BonusModes.ShotgunLock:
                    OverrideWeaponChange(UserInputButtons.Weapon_1);
                    break;
                case BonusModes.MarioBros:
                    if (Enabled)
                        EnableShield();
                    break;
            }
        }

        public override bool IsUser
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Creates the 11 speech-bubble bodies, 10 random ones plus a rage bubble at index 10, and
        /// stores each AddObject_Instant result as its index into CollectionNodes. It then creates
        /// seven laugh sounds for combo steps, hides all bubbles and takes the head connection the
        /// bubbles follow.
        /// </summary>
        private void InitializeScoring()
        {
            ComboBubbles = new int[11];

            ComboBubbles[0] = this.AddObject_Instant(GameObjects.Entity.GameObject.Create(GameInstance, GameItemTypes.RigidBody, new EntityNameStruct("random_spch_001", "Combo_graphics")));
            ComboBubbles[1] = this.AddObject_Instant(GameObjects.Entity.GameObject.Create(GameInstance, GameItemTypes.RigidBody, new EntityNameStruct("random_spch_002", "Combo_graphics")));
            ComboBubbles[2] = this.AddObject_Instant(GameObjects.Entity.GameObject.Create(GameInstance, GameItemTypes.RigidBody, new EntityNameStruct("random_spch_003", "Combo_graphics")));
            ComboBubbles[3] = this.AddObject_Instant(GameObjects.Entity.GameObject.Create(GameInstance, GameItemTypes.RigidBody, new EntityNameStruct("random_spch_004", "Combo_graphics")));
            ComboBubbles[4] = this.AddObject_Instant(GameObjects.Entity.GameObject.Create(GameInstance, GameItemTypes.RigidBody, new EntityNameStruct("random_spch_005", "Combo_graphics")));
            ComboBubbles[5] = this.AddObject_Instant(GameObjects.Entity.GameObject.Create(GameInstance, GameItemTypes.RigidBody, new EntityNameStruct("random_spch_006", "Combo_graphics")));
            ComboBubbles[6] = this.AddObject_Instant(GameObjects.Entity.GameObject.Create(GameInstance, GameItemTypes.RigidBody, new EntityNameStruct("random_spch_007", "Combo_graphics")));
            ComboBubbles[7] = this.AddObject_Instant(GameObjects.Entity.GameObject.Create(GameInstance, GameItemTypes.RigidBody, new EntityNameStruct("random_spch_008", "Combo_graphics")));
            ComboBubbles[8] = this.AddObject_Instant(GameObjects.Entity.GameObject.Create(GameInstance, GameItemTypes.RigidBody, new EntityNameStruct("random_spch_009", "Combo_graphics")));
            ComboBubbles[9] = this.AddObject_Instant(GameObjects.Entity.GameObject.Create(GameInstance, GameItemTypes.RigidBody, new EntityNameStruct("random_spch_010", "Combo_graphics")));
            ComboBubbles[10] = this.AddObject_Instant(GameObjects.Entity.GameObject.Create(GameInstance, GameItemTypes.RigidBody, new EntityNameStruct("random_spch_rage", "Combo_graphics")));

            ScoreSounds = new GameObjects.SoundWrapper[7];
            ScoreSounds[0] = new GameObjects.SoundWrapper(GameInstance, new EntityNameStruct("Silence_Laugh_1", null));
            ScoreSounds[1] = new GameObjects.SoundWrapper(GameInstance, new EntityNameStruct("Silence_Laugh_2", null));
            ScoreSounds[2] = new GameObjects.SoundWrapper(GameInstance, new EntityNameStruct("Silence_Laugh_3", null));
            ScoreSounds[3] = new GameObjects.SoundWrapper(GameInstance, new EntityNameStruct("Silence_Laugh_4", null));
            ScoreSounds[4] = new GameObjects.SoundWrapper(GameInstance, new EntityNameStruct("Silence_Laugh_5", null));
            ScoreSounds[5] = new GameObjects.SoundWrapper(GameInstance, new EntityNameStruct("Silence_Laugh_6", null));
            ScoreSounds[6] = new GameObjects.SoundWrapper(GameInstance, new EntityNameStruct("Silence_Laugh_7", null));

            for (int i = 0; i < ComboBubbles.Length; i++)
            {
                CollectionNodes[ComboBubbles[i]].Enabled = false;
            }

            SpeechBubbleConnection = CharacterNode.GetConnection("Head");
        }

        /// <summary>
        /// Score for a kill made by the given weapon object. Objects two levels below a gun and the
        /// melee attacks themselves score by weapon: handgun 100, chaingun 50, shotgun 25, sniper
        /// 500. Pooled bombs score 250. Turret kills score 500 only in TurretFriends. Destructible
        /// objects score 500 in Jaws and 100 otherwise. Anything else, including a weapon with no
        /// parent, scores 0.
        /// </summary>
        private int GetScore(GameObjects.Entity.GameObject Weapon)
        {
            if (Weapon.ParentObject == null)
                return 0;
            if (Weapon.ParentObject.ParentObject == HandGun || Weapon.ParentObject == HandGunMelee)
            {
                return 100;
            }
            if (Weapon.ParentObject.ParentObject == ChainGun || Weapon.ParentObject == ChainGunMelee)
            {
                return 50;
            }
            if (Weapon.ParentObject.ParentObject == ShotGun || Weapon.ParentObject == ShotGunMelee)
            {
                return 25;
            }
            if (Weapon.ParentObject.ParentObject == SniperRifle || Weapon.ParentObject == SniperMelee)
            {
                return 500;
            }
            if (Weapon.ParentObject is BombAttack)
            {
                for (int i = 0; i < LosBombos.Length; i++)
                {
                    if (LosBombos[i] == Weapon.ParentObject)
                        return 250;
                }
            }
            if (Weapon.TopLevelParent is GameObjectCollections.Turret.GunTurret && BonusMode.Current == BonusModes.TurretFriends)
                return 500;

            if (Weapon.TopLevelParent is GameObjectCollections.InteractiveObjects.DestructableObject)
            {
                if (BonusMode.Current == BonusModes.Jaws)
                    return 500;
                return 100;
            }
            return 0;
        }

        /// <summary>
        /// Bubble display time, pulse size and pulse rate; AnimateSpeechBubble sets the static
        /// values on every frame.
        /// </summary>
        protected float ComboBubbleTimer;
        protected static float ComboBubbleDisplayTime;
        protected static float ComboBubbleMaxScaling;
        protected static float ComboBubbleCycle;

        /// <summary>
        /// Weapon == this means the character killed the enemy itself. Only MarioBros scores such a
        /// kill, giving 500 points and an upward goal velocity of 70. Other kills score through
        /// GetScore, and a null weapon scores nothing.
        /// </summary>
        public override void EnemyKilled(GameObjects.Entity.GameObject Weapon, Vector3Class EnemyScorePosition)
        {
            if (Weapon == this)
            {
                if (BonusMode.Current == BonusModes.MarioBros)
                {
                    AddScore(500, EnemyScorePosition);
                    SetGoalVelocityY(70);
                }
                return;
            }
            if (Weapon != null)
            {
                int Score = GetScore(Weapon);
                AddScore(Score, EnemyScorePosition);
            }
        }

        private void ResetMultiplyers()
        {
        }

        /// <summary>
        /// Drives both the 20% chance and the choice of random bubble in DisplayMultiplyer.
        /// </summary>
        protected System.Random Random = new System.Random();
        /// <summary>
        /// Index into ComboBubbles of the bubble shown last; -1 before any bubble has been shown.
        /// </summary>
        int CurrentSpeechBubble = -1;

        /// <summary>
        /// Feedback for a combo step. A negative index does nothing, and 0 only rolls for a random
        /// bubble. For an index n &gt; 0, laugh sound min(n - 1, 6) plays, and Encourage receives n
        /// - 1 while that is below 9. Example: n = 3 plays sound 2 and sends 2. n = 9 sends 8 and
        /// forces the rage bubble, skipping the random roll. n = 12 plays sound 6 and sends
        /// nothing.
        /// </summary>
        private void DisplayMultiplyer(int index)
        {
            if (index < 0)
                return;
            if (index > 0)
            {
                int i = index - 1;

                SoundWrapper Sound = ScoreSounds[Math.Min(this.ScoreSounds.Length - 1, i)];
                Sound.Reset();
                Sound.Play(false);

                if (i < 9 && Encourage != null)
                    Encourage.Encourage(i);

                if (i == 8)
                {
                    DisplaySpeechBubble(10, true);
                    return;
                }
            }
            // Otherwise there is a 1-in-5 chance of showing one of bubbles 0 to 9, unless a bubble
            // is already showing.
            temp = (float)Random.NextDouble();
            if (temp < .2f)
                DisplaySpeechBubble(Random.Next(10), false);
        }

        /// <summary>
        /// Shows the bubble at the given index and restarts its timer. If another bubble is still
        /// visible, a non-urgent request returns false and changes nothing, while an urgent request
        /// hides the visible bubble first.
        /// </summary>
        private bool DisplaySpeechBubble(int index, bool urgent)
        {
            if (CurrentSpeechBubble >= 0 && CollectionNodes[ComboBubbles[CurrentSpeechBubble]].Enabled)
            {
                if (!urgent)
                    return false;
                CollectionNodes[ComboBubbles[CurrentSpeechBubble]].Enabled = false;
            }
            ComboBubbleTimer = ComboBubbleDisplayTime;
            CurrentSpeechBubble = index;
            CollectionNodes[ComboBubbles[CurrentSpeechBubble]].Enabled = true;
            return true;
        }

        /// <summary>
        /// Counts down the visible bubble and hides it after ComboBubbleDisplayTime (3 s); until
        /// then it pulses the bubble's scale and keeps it 0.6 above the head connection.
        /// </summary>
        protected void AnimateSpeechBubble(float ElapsedSeconds)
        {
            ComboBubbleDisplayTime = 3;
            ComboBubbleMaxScaling = .3f;
            ComboBubbleCycle = 5;

            if (CurrentSpeechBubble < 0)
                return;
            if (!CollectionNodes[ComboBubbles[CurrentSpeechBubble]].Enabled)
                return;

            ComboBubbleTimer -= ElapsedSeconds;
            if (ComboBubbleTimer < 0)
            {
                CollectionNodes[ComboBubbles[CurrentSpeechBubble]].Enabled = false;
                return;
            }

            // Scale = 1 + 0.3 * sin(5 * elapsed): it is 1 at 0 s, peaks at 1.3 near 0.314 s and
            // bottoms out at 0.7 near 0.94 s.
            temp = 1 + ComboBubbleMaxScaling * FloatMath.Sin(ComboBubbleCycle * (ComboBubbleDisplayTime - ComboBubbleTimer));
            tempV.SetValue(temp, temp, temp);
            ((GameRigidBody)this.CollectionNodes[ComboBubbles[CurrentSpeechBubble]]).SetExtraScaling(tempV);

            tempM.SetValue(SpeechBubbleConnection.ConnectionTransform);
            tempM.GetTranslation(tempV);
            tempV.Y += .6f;
            this.CollectionNodes[ComboBubbles[CurrentSpeechBubble]].SetPosition(tempV);


        }
    }
}
