/*
 * Runs an enemy character as a set of ZombieStates, advanced each frame by Animate and by
 * callbacks that animations and the event timer fire at set times. CollectionNodes is one indexed
 * array: the first EnergyLevels.Length entries are the alternate bodies for the destruct states,
 * with slot 0 holding the active one. Particles, attack sphere, gun, remains and splatter are
 * found through stored indexes, where -1 means absent. IveBeenHit subtracts energy and either
 * swaps in the next body through SwitchState or enters Die, and Revive swaps the bodies back. The
 * binary constructor reads fields in exactly the order Write emits them and then runs
 * LoadZombieCharacter, while flying variants of chase and retreat also hold a height above the
 * opponent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Base3DWrappers;
using GameObjects;
using GameObjects.Connections;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.SplatterEntity;
using GameObjectCollections.Attacks;
using GameObjectCollections.Gun;
using GameObjectCollections.CharacterController.StateMachine;
using GameObjectCollections.DeathVolume;
using MadPhysicsDefinitions;
using MadPhysicsDefinitions.Bodies;
using Utilities;
namespace GameObjectCollections.CharacterController.Zombie {
	//LOAD HEADERS
	public partial class ZombieCharacter : EnemyCharacter, AttackInterface, SniperLockable {
		/// <summary>
		/// A ranged attacker is defined only by having a gun node; GunIndex -1 turns every gun
		/// branch off.
		/// </summary>
		protected bool IsShooter { get { return GunIndex >= 0; } }
		/// <summary>
		/// One energy value per destruct state, in order. The length also sets how many leading
		/// body nodes NodeCheck keeps and how many states SwitchState can step through; for example
		/// {10, 5} gives two bodies, starting with 10 energy.
		/// </summary>
		protected int[] EnergyLevels;
		/// <summary>
		/// Indexed by DestructState, so it needs at least as many entries as EnergyLevels; an entry
		/// of -1 means that state has no death particles.
		/// </summary>
		protected int[] DeathParticleIndex;
		protected int BloodParticleIndex = -1;
		protected int AttackSphereIndex;
		protected string AttackSphereConnection;
		/// <summary>
		/// Compared against squared distances so no square root is taken; 25 means an aggro radius
		/// of 5 units.
		/// </summary>
		protected float AggroDistSqrd = 25f;
		protected float MoveSpeed = 4.5f;
		protected SoundWrapper DamageSound;
		protected SoundWrapper DeathSound;
		private static System.Random Random = new System.Random();
		/// <summary>
		/// Copied into TurnDelTimes when InitializeDelegates runs, so a later change has no effect
		/// until the delegate lists are rebuilt.
		/// </summary>
		protected float TurnTime = float.MaxValue; //defaults to no turning
		protected bool IsJumper = false;
		/// <summary>
		/// The animation time in the Jump foreground animation at which OnJumpTime applies the
		/// upward velocity.
		/// </summary>
		protected float JumpTime = 0.2f; //time before the full force is applied
		protected float JumpVelocity_Y = 70f;
		protected float JumpVelocity_X = 10f;
		protected bool IsMelee = true;
		/// <summary>
		/// Squared melee reach; 6.25 is a reach of 2.5 units.
		/// </summary>
		protected float MeleeDistanceSqrd = 6.25f;
		protected int GunIndex = -1;
		/// <summary>
		/// With min and max both 4, the firing window (distance squared below max and above min) is
		/// empty, so a gun never fires until these are set apart.
		/// </summary>
		protected float GunFireDistanceMinSqrd = 4f;
		protected float GunFireDistanceMaxSqrd = 4f;
		/// <summary>
		/// Copied into GunFireDelTimes[0] right before each Fire animation, so it controls when
		/// OnGunFire runs inside that animation.
		/// </summary>
		protected float GunFireTime;
		protected int RemainsIndex = -1;
		protected string SpeechBubbleConnection_Name = ""; //empty implies object wont use bubbles
		protected MatrixClass SpeechBubble_Offset = MatrixClass.CreateFromIdentity();
		protected int[] SpeechBubbles = new int[0]; //empty implies use all speech bubbles
		protected float SpeechBubble_Duration = 2f;
		protected int InitialParticleIndex = -1;
		protected MatrixClass InitialParticleOffset;
		protected bool IsFlier;
		protected float FlyHeight;
		/// <summary>
		/// The flier counts as at its cruising height while the height error stays within 0.1 units
		/// either way.
		/// </summary>
		private static float FlyHeightTolerance = 0.1f;
		protected int SplatterIndex = -1;
		/// <summary>
		/// Index into EnergyLevels, DeathParticleIndex and the body slots; 0 is the first state and
		/// EnergyLevels.Length - 1 is the last.
		/// </summary>
		protected ZombieStates ZombieState = ZombieStates.Idle;
		protected int DestructState;
		/// <summary>
		/// Energy left in the current destruct state; IveBeenHit moves to the next state whenever
		/// it reaches zero or below.
		/// </summary>
		protected int Energy;
		protected float LandReadyTime = 0.5f; //how long after jumping till physics activates must be greater than jumptime, and physics already doesnt activate for a bit
		//used to control physics updates when not visible
		private bool LastVisibleCheck = true;
		/// <summary>
		/// Kept from SetEnabled so OnInitialDone, which runs later, knows whether to chase or idle.
		/// </summary>
		private bool ImmediateAggro;
		/// <summary>
		/// A second scratch vector, because OnGunFire needs the aim target while tempV holds the
		/// projectile position.
		/// </summary>
		private Vector3Class tempV2 = Vector3Class.Create();
		/// <summary>
		/// Delegates are created once in InitializeDelegates and reused, so each timer event or
		/// animation gets the same instance instead of a new delegate from a method group
		/// conversion.
		/// </summary>
		private EventTimer.EventTimerElapsedDelegateF OnHitDoneDel;
		private EventTimer.EventTimerElapsedDelegateF OnLandReadyDel;
		private ForegroundAnimationTimeDelegateF OnHitAniDoneDel;
		private ForegroundAnimationTimeDelegateF OnJumpTimeDel;
		private ForegroundAnimationTimeDelegateF OnLandFinishedDel;
		private ForegroundAnimationTimeDelegateF OnInitialDoneDel;
		/// <summary>
		/// Parallel lists: the delegate at position i fires at the time at position i of the same
		/// foreground animation.
		/// </summary>
		private List<ForegroundAnimationTimeDelegateF> AttackDels;
		private List<float> AttackDelTimes;
		private List<ForegroundAnimationTimeDelegateF> GunFireDels;
		private List<float> GunFireDelTimes;
		private List<ForegroundAnimationTimeDelegateF> TurnDels;
		private List<float> TurnDelTimes;
		/// <summary>
		/// Set the first time the character aligns its facing with the constraint axis, so later
		/// chase and retreat frames skip that step.
		/// </summary>
		private bool facing_initialized = false;
		/// <summary>
		/// Cleared on each hit and restored by OnHitDone after hit_time, so further hits within
		/// 0.02 seconds are ignored.
		/// </summary>
		private bool canbehit = true;
		/// <summary>
		/// Keeps the Hit animation from restarting while it is already playing; OnHitAniDone clears
		/// it.
		/// </summary>
		private bool animatingHit = false;
		private GameObject LastAttack;
		/// <summary>
		/// Signed sideways jump speed chosen in JumpCheck: JumpVelocity_X toward the opponent's Z
		/// side, negated when the opponent has the lower Z.
		/// </summary>
		private float jumpDirVal;
		private const float hit_time = 0.02f;
		/// <summary>
		/// Used in AnimateJump, which applies a force of -Mass times this value in Y on every jump
		/// frame.
		/// </summary>
		private const float JumpForceOffset = 10f;  //physicsbody has gravity set to 10.... negates that
		public int AttackPower => 5;
		protected enum ZombieStates { Initial, Idle, Chasing, Retreating, Turn, Attacking, PreJump, Jump, Land, Hit, Die };
		public override CollectionTypes CollectionType => CollectionTypes.Zombie;
		/// <summary>
		/// Both accessors return null for a negative index, so callers check for null instead of
		/// checking the index.
		/// </summary>
		protected GunAttack GunAttack => (GunIndex < 0) ? null : (GunAttack)CollectionNodes[GunIndex];
		protected GameRigidBody Remains => (RemainsIndex < 0) ? null : (GameRigidBody)CollectionNodes[RemainsIndex];
		/// <summary>
		/// Runs at the end of the binary constructor and leaves the character idle with only the
		/// active body enabled; the speech bubble singleton is created on first use and shared by
		/// all instances.
		/// </summary>
		private void LoadZombieCharacter() {
			if (ZombieSpeechBubbles.Instance == null) {
				ZombieSpeechBubbles.Initialize(GameInstance);
			}
			StateMachine = new CharacterStateMachine(GameInstance, this, new List<CharacterState>(), "");
			GenericSetup();
			AttackSphere.PhysicsBody.CollisionMode = MadPhysicsDefinitions.Bodies.CollisionModes.CharacterPassThrough |
													 MadPhysicsDefinitions.Bodies.CollisionModes.CharacterBlock; //BIT 4 NEEDS TO BE SET!!!!!!!!!!!!!
			// The sphere is attached first and then limited to colliding with damage spheres only,
			// marked as a simulated physics type.
			ConnectAttackSphere();
			AttackSphere.PhysicsBody.ClearAllowedCollision();
			AttackSphere.PhysicsBody.AddAllowedCollision((int)PhysicsTypes.DamageSphere);
			AttackSphere.PhysicsBody.PhysicsType = (int)PhysicsTypes.Sim;
			// Loading always starts in the first destruct state with that state's full energy.
			DestructState = 0;
			Energy = EnergyLevels[DestructState];
			// Every node, bodies included, is switched off before CharacterNode is switched back
			// on, so only the active body is visible and the other state bodies stay hidden until
			// SwitchState swaps them in.
			for (int i = 0; i < CollectionNodes.Length; i++) {
				CollectionNodes[i].Enabled = false;
			}
			ZombieState = ZombieStates.Idle;
			CharacterNode.Enabled = true;
			CharacterNode.Animate(0f);
			if (Remains != null) {
				Remains.Enabled = false;
			}
			// The gun is attached to the active body, so SwitchState must attach it again after
			// each swap.
			if (GunAttack != null) {
				GunAttack.ConnectGun(CharacterNode);
			}
			if (SplatterIndex >= 0) {
				GameSplatter.Enabled = false;
			}
		}
		/// <summary>
		/// Removes every node that no stored index refers to. The index only advances when a node
		/// is kept, because RemoveNode shifts the next node into slot i; for example, with a blood
		/// index of 3 and an unused node at 2, node 2 is removed, the blood index becomes 2, and
		/// that slot is then checked and kept.
		/// </summary>
		protected void UnusedNodeCheck() {
			for (int i = 0; i < CollectionNodes.Length;) {
				if (!NodeCheck(i)) {
					RemoveNode(i);
				} else {
					i++;
				}
			}
		}
		/// <summary>
		/// Disposes node i and moves each stored index above i down by one, so the indexes still
		/// point at the same objects. An index of -1 is never above i, so absent nodes stay -1.
		/// </summary>
		protected void RemoveNode(int i) {
			List<GameObject> nodelist = new List<GameObject>(CollectionNodes);
			nodelist[i].Dispose();
			nodelist.RemoveAt(i);
			CollectionNodes = nodelist.ToArray();
			if (BloodParticleIndex > i) {
				BloodParticleIndex--;
			}
			for (int j = 0; j < DeathParticleIndex.Length; j++) {
				if (DeathParticleIndex[j] > i) {
					DeathParticleIndex[j]--;
				}
			}
			if (AttackSphereIndex > i) {
				AttackSphereIndex--;
			}
			if (GunIndex > i) {
				GunIndex--;
			}
			if (RemainsIndex > i) {
				RemainsIndex--;
			}
			if (InitialParticleIndex > i) {
				InitialParticleIndex--;
			}
			if (SplatterIndex > i) {
				SplatterIndex--;
			}
		}
		/// <summary>
		/// A node is in use if it is one of the destruct-state bodies (the first
		/// EnergyLevels.Length slots) or if any stored index names it.
		/// </summary>
		protected bool NodeCheck(int i) {
			if (i < EnergyLevels.Length) {
				return true;
			}
			if (BloodParticleIndex == i) {
				return true;
			}
			for (int j = 0; j < DeathParticleIndex.Length; j++) {
				if (DeathParticleIndex[j] == i) {
					return true;
				}
			}
			if (AttackSphereIndex == i) {
				return true;
			}
			if (GunIndex == i) {
				return true;
			}
			if (RemainsIndex == i) {
				return true;
			}
			if (InitialParticleIndex == i) {
				return true;
			}
			if (SplatterIndex == i) {
				return true;
			}
			return false;
		}
		/// <summary>
		/// SwitchState runs this again after each body swap, so a new flier body also gets the zero
		/// gravity vector.
		/// </summary>
		public override void GenericSetup() {
			base.GenericSetup();
			if (IsFlier) {
				tempV.SetValue(0, 0, 0);  //infinity gravity = no gravity
				CharacterNode.PhysicsBody.GravityDirection = tempV;
			}
		}
		/// <summary>
		/// Fills every named animation, bool and float entry so the property getters below find a
		/// value. The melee window of 0 to float.MaxValue keeps the attack sphere active from the
		/// start of the attack animation until it ends, unless the loaded data sets other times.
		/// </summary>
		protected override void SetDefaultValues() {
			AttackRun = new AnimationInfo(new EntityNameStruct("", null), 0f, 0f, 1f);
			Attack = new AnimationInfo(new EntityNameStruct("", null), 0f, 0f, 1f);
			Idle = new AnimationInfo(new EntityNameStruct("", null), 0f, 0f, 1f);
			QuickPause = new AnimationInfo(new EntityNameStruct("", null), 0f, 0f, 1f);
			Hit = new AnimationInfo(new EntityNameStruct("", null), 0f, 0f, 1f);
			Jump = new AnimationInfo(new EntityNameStruct("", null), 0f, 0f, 1f);
			InAir = new AnimationInfo(new EntityNameStruct("", null), 0f, 0f, 1f);
			Land = new AnimationInfo(new EntityNameStruct("", null), 0f, 0f, 1f);
			Fire = new AnimationInfo(new EntityNameStruct("", null), 0f, 0f, 1f);
			InitialAnimation = new AnimationInfo(new EntityNameStruct("", null), 0f, 0f, 1f);
			HasInitialAnimation = false;
			MeleeBeginTime = 0f;
			MeleeEndTime = float.MaxValue;
			ActiveSound = new SoundWrapper(GameInstance, new EntityNameStruct());
		}
		//Character Dependent Objects
		public SoundWrapper ActiveSound {
			get { return CharacterSounds["ActiveSound"]; }
			set { CharacterSounds["ActiveSound"] = value; }
		}
		protected GameParticleMachine BloodParticles => (BloodParticleIndex < 0) ? null : (GameParticleMachine)CollectionNodes[BloodParticleIndex];
		/// <summary>
		/// Depends on the current DestructState, so IveBeenHit reads it before SwitchState to get
		/// the particles of the state being left.
		/// </summary>
		protected GameParticleMachine DeathParticles => (DeathParticleIndex[DestructState] < 0) ? null : (GameParticleMachine)CollectionNodes[DeathParticleIndex[DestructState]];
		/// <summary>
		/// Has no negative-index check, unlike the other accessors; AttackSphereIndex must name a
		/// valid node.
		/// </summary>
		protected GameEmptyPhysicsVolume AttackSphere => (GameEmptyPhysicsVolume)CollectionNodes[AttackSphereIndex];
		protected GameParticleMachine InitialParticles => (InitialParticleIndex < 0) ? null : (GameParticleMachine)CollectionNodes[InitialParticleIndex];

		/// <summary>
		/// Each animation is stored in CharacterAnimations under the property's own name, and the
		/// getter and setter both use that entry.
		/// </summary>
		protected AnimationInfo AttackRun {
			get { return CharacterAnimations["AttackRun"]; }
			set { CharacterAnimations["AttackRun"] = value; }
		}
		protected AnimationInfo Attack {
			get { return CharacterAnimations["Attack"]; }
			set { CharacterAnimations["Attack"] = value; }
		}
		protected AnimationInfo QuickPause {
			get { return CharacterAnimations["QuickPause"]; }
			set { CharacterAnimations["QuickPause"] = value; }
		}
		protected AnimationInfo Idle {
			get { return CharacterAnimations["Idle"]; }
			set { CharacterAnimations["Idle"] = value; }
		}
		protected AnimationInfo Hit {
			get { return CharacterAnimations["Hit"]; }
			set { CharacterAnimations["Hit"] = value; }
		}
		protected AnimationInfo Jump {
			get { return CharacterAnimations["Jump"]; }
			set { CharacterAnimations["Jump"] = value; }
		}
		protected AnimationInfo InAir {
			get { return CharacterAnimations["InAir"]; }
			set { CharacterAnimations["InAir"] = value; }
		}
		protected AnimationInfo Land {
			get { return CharacterAnimations["Land"]; }
			set { CharacterAnimations["Land"] = value; }
		}
		protected AnimationInfo Fire {
			get { return CharacterAnimations["Fire"]; }
			set { CharacterAnimations["Fire"] = value; }
		}
		protected AnimationInfo InitialAnimation {
			get { return CharacterAnimations["InitialAnimation"]; }
			set { CharacterAnimations["InitialAnimation"] = value; }
		}
		protected bool HasInitialAnimation {
			get { return CharacterBools["HasInitialAnimation"]; }
			set { CharacterBools["HasInitialAnimation"] = value; }
		}
		protected float MeleeBeginTime {
			get { return CharacterFloats["MeleeBeginTime"]; }
			set { CharacterFloats["MeleeBeginTime"] = value; }
		}
		protected float MeleeEndTime {
			get { return CharacterFloats["MeleeEndTime"]; }
			set { CharacterFloats["MeleeEndTime"] = value; }
		}
		public override bool Enabled {
			get {
				return base.Enabled;
			}
			set {
				base.Enabled = value;
			}
		}
		/// <summary>
		/// Disabling still stops the attack sphere, active sound and speech bubble. When enabling,
		/// the start state depends on the flags: the initial animation plays first if there is one,
		/// otherwise ImmediateAggro starts a chase, otherwise the character idles. The visible
		/// enabled flags are set last, after the start state is ready.
		/// </summary>
		public override void SetEnabled(bool Enable, bool ImmediateAggro) {
			this.ImmediateAggro = ImmediateAggro;
			AttackSphere.Enabled = false;
			ActiveSound.Stop();
			SpeechBubbleDone();
			if (Enable) {
				LastVisibleCheck = true;
				animatingHit = false;
				CharacterNode.PhysicsBody.ClearAllowedCollision();
				// Collision setup matches PhysUpdate and OnInitialDone: fliers without an initial
				// animation collide with characters, and during the initial animation the
				// character collides with the default type.
				if (!HasInitialAnimation && IsFlier) {
					CharacterNode.PhysicsBody.AddAllowedCollision((int)PhysicsTypes.Character);
				}
				if (HasInitialAnimation) {
					CharacterNode.PhysicsBody.AddAllowedCollision((int)PhysicsTypes.Default);
					ZombieState = ZombieStates.Initial;
					Idle.LoadAsBackground(CharacterNode, 0f, true);
					// OnInitialDoneDel is registered at float.MaxValue, the same time the delegate
					// lists use for their done callbacks.
					InitialAnimation.LoadAsForeground(CharacterNode, 0, 0.3f, OnInitialDoneDel, float.MaxValue, true);
					CharacterNode.Animate(0);
					if (InitialParticles != null) {
						InitialParticles.Reset(true);
						InitialParticles.Enabled = true;
						InitialParticles.Connect(CharacterNode.GlobalConnectionSphere, InitialParticleOffset);
					}
				} else if (ImmediateAggro) {
					Chase();
				} else {
					ZombieState = ZombieStates.Idle;
					Idle.LoadAsBackground(CharacterNode, 0f, true);
				}
				if (BloodParticleIndex >= 0) {
					CollectionNodes[BloodParticleIndex].Enabled = false;
				}
				// Death particles of every destruct state are hidden, not only those of the
				// current state.
				for (int i = 0; i < DeathParticleIndex.Length; i++) {
					if (DeathParticleIndex[i] >= 0) {
						CollectionNodes[DeathParticleIndex[i]].Enabled = false;
					}
				}
				// The looping active sound is started only once opponents have been assigned.
				if (Opponents != null) {
					ActiveSound.Play(true);
				}
				if (!string.IsNullOrEmpty(SpeechBubbleConnection_Name)) {
					SpeechBubbleConnection = CharacterNode.GetConnection(SpeechBubbleConnection_Name);
				}
			}
			enabled = Enable;
            CharacterNode.Enabled = Enable;
		}
		/// <summary>
		/// Ends the initial animation: collisions go back to the normal rule (characters only for
		/// fliers), initial particles stop and reset, and then the character chases or idles as
		/// SetEnabled recorded.
		/// </summary>
		private void OnInitialDone() {
			CharacterNode.PhysicsBody.ClearAllowedCollision();
			if (IsFlier) {
				CharacterNode.PhysicsBody.AddAllowedCollision((int)PhysicsTypes.Character);
			}
			if (InitialParticles != null) {
				InitialParticles.Enabled = false;
				InitialParticles.Reset();
			}
			if (ImmediateAggro) {
				Chase();
			} else {
				ZombieState = ZombieStates.Idle;
			}
		}
		/// <summary>
		/// True whenever remains or a splatter are configured, whether or not they are enabled yet.
		/// </summary>
		public override bool HasPermanentRemains => Remains != null || GameSplatter != null;
		/// <summary>
		/// True while death or blood particles are still enabled and alive; Animate keeps a dead
		/// character running only while this or HasPermanentRemains holds.
		/// </summary>
		public override bool HasTemporaryRemains => (DeathParticles != null && !DeathParticles.IsDead && DeathParticles.Enabled) ||
													(BloodParticles != null && !BloodParticles.IsDead && BloodParticles.Enabled);
		public override bool IsDead => ZombieState == ZombieStates.Die;
		private void OnHitDone() {
			canbehit = true;
		}
		/// <summary>
		/// Puts the character back into the chase with the run loop as background; it throws if the
		/// callback arrives while the character is disabled.
		/// </summary>
		private void OnHitAniDone() {
			animatingHit = false;
			AttackRun.LoadAsBackground(CharacterNode, 0f, true);
			if (!Enabled){throw new Exception("zombie ioaushy98");}
			ZombieState = ZombieStates.Chasing;
		}
		public override void Dispose() {
			if (Disposed) {
				return;
			}
			SpeechBubbleDone();
			DamageSound.Dispose();
			DeathSound.Dispose();
			base.Dispose();
		}

		/// <summary>
		/// Aims at the middle of the body's height; for example, a bounding box from Y 0 to Y 2
		/// gives an adjustment of 1 above the position returned by GetPosition.
		/// </summary>
		public void GetLockPosition(Vector3Class Result)
		{
			var adjust = (CharacterNode.PhysicsBody.AxisAlignedBoundingBoxMax.Y - CharacterNode.PhysicsBody.AxisAlignedBoundingBoxMin.Y)/2;
            this.CharacterNode.GetPosition(Result);
			Result.Y += adjust;
		}

		/// <summary>
		/// Only visible, living characters can be locked onto.
		/// </summary>
		public bool IsLockable => this.VisibleCheckResult && !IsDead;
	}
	//CHARACTER CONSTRUCTORS + SERIALIZATION
	public partial class ZombieCharacter {
		public ZombieCharacter(GameInstance GameInstance) : base(GameInstance) {
			InitializeDelegates();
			DamageSound = new SoundWrapper(GameInstance, new EntityNameStruct());
			DeathSound = new SoundWrapper(GameInstance, new EntityNameStruct());
		}
		/// <summary>
		/// The arrays EnergyLevels, DeathParticleIndex and SpeechBubbles are assigned by reference,
		/// so the copy shares them with the source. InitializeDelegates runs again so the cached
		/// delegates call this instance and not the source.
		/// </summary>
		public ZombieCharacter(ZombieCharacter BaseZombie) : base(BaseZombie) {
			EnergyLevels = BaseZombie.EnergyLevels;
			BloodParticleIndex = BaseZombie.BloodParticleIndex;
			DeathParticleIndex = BaseZombie.DeathParticleIndex;
			AttackSphereIndex = BaseZombie.AttackSphereIndex;
			AttackSphereConnection = BaseZombie.AttackSphereConnection;
			AggroDistSqrd = BaseZombie.AggroDistSqrd;
			MoveSpeed = BaseZombie.MoveSpeed;
			DamageSound = BaseZombie.DamageSound; //sounds have value types... its safe to share sounds 
			DeathSound = BaseZombie.DeathSound;
			TurnTime = BaseZombie.TurnTime;
			IsJumper = BaseZombie.IsJumper;
			JumpTime = BaseZombie.JumpTime;
			JumpVelocity_Y = BaseZombie.JumpVelocity_Y;
			JumpVelocity_X = BaseZombie.JumpVelocity_X;
			IsMelee = BaseZombie.IsMelee;
			MeleeDistanceSqrd = BaseZombie.MeleeDistanceSqrd;
			GunIndex = BaseZombie.GunIndex;
			GunFireTime = BaseZombie.GunFireTime;
			GunFireDistanceMaxSqrd = BaseZombie.GunFireDistanceMaxSqrd;
			GunFireDistanceMinSqrd = BaseZombie.GunFireDistanceMinSqrd;
			RemainsIndex = BaseZombie.RemainsIndex;
			SpeechBubbleConnection_Name = BaseZombie.SpeechBubbleConnection_Name;
			SpeechBubble_Offset = BaseZombie.SpeechBubble_Offset;
			SpeechBubble_Duration = BaseZombie.SpeechBubble_Duration;
			SpeechBubbles = BaseZombie.SpeechBubbles;
			InitialParticleIndex = BaseZombie.InitialParticleIndex;
			InitialParticleOffset = BaseZombie.InitialParticleOffset;
			IsFlier = BaseZombie.IsFlier;
			FlyHeight = BaseZombie.FlyHeight;
			SplatterIndex = BaseZombie.SplatterIndex;
			InitializeDelegates();
		}
		//Deserializing Constructor
		public static ZombieCharacter Create(GameInstance GameInstance, EntityNameStruct ItemName) {
			string filename = GameFileUtilities.GetItemFileName(ItemName, GameItemTypes.Zombie, GameInstance);
			BinaryReader breader = GameInstance.BinaryContentLoader.LoadContent(filename);
			ZombieCharacter zctemp = new ZombieCharacter(GameInstance, breader, ItemName);
			breader.Close();
			return zctemp;
		}
		/// <summary>
		/// Fields are read in exactly the order Write emits them, so any change here needs the same
		/// change in Write, or every later field is misread.
		/// </summary>
		public ZombieCharacter(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName) :
			base(GameInstance, breader, ItemName) {
			EnergyLevels = SerialUtilities.ReadIntArray(breader);
			BloodParticleIndex = breader.ReadInt32();
			DeathParticleIndex = SerialUtilities.ReadIntArray(breader);
			AttackSphereIndex = breader.ReadInt32();
			// A false flag leaves the connection null, and ConnectAttackSphere then attaches the
			// sphere to the global connection sphere.
			AttackSphereConnection = null;
			if (breader.ReadBoolean()) {
				AttackSphereConnection = breader.ReadString();
			}
			AggroDistSqrd = breader.ReadSingle();
			MoveSpeed = breader.ReadSingle();
			DamageSound = new SoundWrapper(breader, GameInstance);
			DeathSound = new SoundWrapper(breader, GameInstance);
			TurnTime = breader.ReadSingle();
			IsJumper = breader.ReadBoolean();
			JumpTime = breader.ReadSingle();
			JumpVelocity_Y = breader.ReadSingle();
			JumpVelocity_X = breader.ReadSingle();
			IsMelee = breader.ReadBoolean();
			MeleeDistanceSqrd = breader.ReadSingle();
			GunIndex = breader.ReadInt32();
			GunFireTime = breader.ReadSingle();
			GunFireDistanceMaxSqrd = breader.ReadSingle();
			GunFireDistanceMinSqrd = breader.ReadSingle();
			RemainsIndex = breader.ReadInt32();
			SpeechBubbleConnection_Name = breader.ReadString();
			// Reads into the existing SpeechBubble_Offset matrix rather than assigning a new one.
			SerialUtilities.ReadMatrix(breader, SpeechBubble_Offset);
			SpeechBubble_Duration = breader.ReadSingle();
			SpeechBubbles = SerialUtilities.ReadIntArray(breader);
			InitialParticleIndex = breader.ReadInt32();
			// The offset matrix is present in the data only when there are initial particles,
			// which matches the condition in Write.
			if (InitialParticleIndex >= 0) {
				InitialParticleOffset = SerialUtilities.ReadMatrix(breader);
			}
			IsFlier = breader.ReadBoolean();
			FlyHeight = breader.ReadSingle();
			SplatterIndex = breader.ReadInt32();
			// Must come after TurnTime and GunFireTime are read, since InitializeDelegates copies
			// them into the time lists.
			InitializeDelegates();
			LoadZombieCharacter();
		}
		/// <summary>
		/// Mirrors the deserializing constructor field by field, including the bool flag before the
		/// optional attack sphere connection and the offset written only for a non-negative initial
		/// particle index.
		/// </summary>
		public override void Write(BinaryWriter bwriter) {
			base.Write(bwriter);
			SerialUtilities.Write(bwriter, EnergyLevels);
			bwriter.Write(BloodParticleIndex);
			SerialUtilities.Write(bwriter, DeathParticleIndex);
			bwriter.Write(AttackSphereIndex);
			if (AttackSphereConnection == null) {
				bwriter.Write(false);
			} else {
				bwriter.Write(true);
				bwriter.Write(AttackSphereConnection);
			}
			bwriter.Write(AggroDistSqrd);
			bwriter.Write(MoveSpeed);
			DamageSound.Write(bwriter);
			DeathSound.Write(bwriter);
			bwriter.Write(TurnTime);
			bwriter.Write(IsJumper);
			bwriter.Write(JumpTime);
			bwriter.Write(JumpVelocity_Y);
			bwriter.Write(JumpVelocity_X);
			bwriter.Write(IsMelee);
			bwriter.Write(MeleeDistanceSqrd);
			bwriter.Write(GunIndex);
			bwriter.Write(GunFireTime);
			bwriter.Write(GunFireDistanceMaxSqrd);
			bwriter.Write(GunFireDistanceMinSqrd);
			bwriter.Write(RemainsIndex);
			bwriter.Write(SpeechBubbleConnection_Name);
			SerialUtilities.Write(bwriter, SpeechBubble_Offset);
			bwriter.Write(SpeechBubble_Duration);
			SerialUtilities.Write(bwriter, SpeechBubbles);
			bwriter.Write(InitialParticleIndex);
			if (InitialParticleIndex >= 0) {
				SerialUtilities.Write(bwriter, InitialParticleOffset);
			}
			bwriter.Write(IsFlier);
			bwriter.Write(FlyHeight);
			bwriter.Write(SplatterIndex);
		}
	}
	//PERMANENT CHANGES
	public partial class ZombieCharacter {
		/// <summary>
		/// Builds the cached delegates and their time lists. Melee, gun and turn times are copied
		/// now, and only GunFireDelTimes[0] is refreshed later, before each shot.
		/// </summary>
		protected void InitializeDelegates() {
			OnHitDoneDel = OnHitDone;
			OnLandReadyDel = OnLandReady;
			OnHitAniDoneDel = OnHitAniDone;
			OnJumpTimeDel = OnJumpTime;
			OnLandFinishedDel = OnLandTime;
			AttackDels = new List<ForegroundAnimationTimeDelegateF>();
			AttackDels.Add(OnAttackBegin);
			AttackDels.Add(OnAttackEnd);
			AttackDels.Add(OnAttackDone);
			AttackDelTimes = new List<float>();
			// The attack timeline turns the sphere on at MeleeBeginTime, off at MeleeEndTime, and
			// ends the attack at float.MaxValue.
			AttackDelTimes.Add(MeleeBeginTime);
			AttackDelTimes.Add(MeleeEndTime);
			AttackDelTimes.Add(float.MaxValue);
			GunFireDels = new List<ForegroundAnimationTimeDelegateF>();
			GunFireDels.Add(OnGunFire);
			GunFireDels.Add(OnAttackDone);
			GunFireDelTimes = new List<float>();
			GunFireDelTimes.Add(GunFireTime);
			GunFireDelTimes.Add(float.MaxValue);
			TurnDels = new List<ForegroundAnimationTimeDelegateF>();
			// The turn timeline flips the facing at TurnTime and finishes at float.MaxValue.
			TurnDels.Add(OnTurnReady);
			TurnDels.Add(OnTurnFinished);
			TurnDelTimes = new List<float>();
			TurnDelTimes.Add(TurnTime);
			TurnDelTimes.Add(float.MaxValue);
			OnInitialDoneDel = OnInitialDone;
			ActiveSound.DebugLoopTest();
		}
		protected GameSplatterEntity GameSplatter => (SplatterIndex < 0) ? null : (GameSplatterEntity)CollectionNodes[SplatterIndex];
		/// <summary>
		/// Moves to the next body. For three states, going from state 0 to 1 makes body 1 copy body
		/// 0's animation state and swaps slots 0 and 1, so slot 0 holds body 1 and slot 1 holds
		/// body 0. Going to state 2 swaps slots 0 and 2 in the same way. Revive undoes these swaps
		/// in reverse order. On the last state it returns true and changes nothing.
		/// </summary>
		protected bool SwitchState() { //returns true if this was the last state
			if (DestructState == EnergyLevels.Length - 1) {
				return true;
			}
			DestructState++;
			CollectionNodes[0].Enabled = false;
			((GameAnimatedBody)CollectionNodes[DestructState]).ImportAnimationState((GameAnimatedBody)CollectionNodes[0]);
			GameObject o = CollectionNodes[0]; //ref's O
			CollectionNodes[0] = CollectionNodes[DestructState];
			CollectionNodes[DestructState] = o;
			// The swapped-out body is reset to the idle loop while it is hidden.
			Idle.LoadAsBackground((GameAnimatedBody)o, 0f, true);
			GenericSetup();
			// The new body takes the old body's transform, so it appears where the old one stood.
			CharacterNode.SetNonScaledTransform(o.NonScaledTransform);
			// After the swap, CharacterNode refers to the new body, so the sphere, gun and speech
			// bubble connection are looked up again on it.
			ConnectAttackSphere(); //in case the attack is connected to the object directly
			CollectionNodes[0].Enabled = true;
			CollectionNodes[0].Animate(0f);
			if (GunAttack != null) {
				GunAttack.ConnectGun(CharacterNode);
			}
			if (!string.IsNullOrEmpty(SpeechBubbleConnection_Name)) {
				SpeechBubbleConnection = CharacterNode.GetConnection(SpeechBubbleConnection_Name);
			}
			DisplayRandomSpeechBubble();
			return false;
		}
	}
	//ANIMATION CHANGES
	public partial class ZombieCharacter { //ANIMATION METHODS (same for both standard and multistate)
		/// <summary>
		/// Acts only when visibility changes, not on every frame. When the character leaves the
		/// screen, an idle character is frozen and collisions are reduced to the default type; when
		/// it returns, the freeze is lifted. The Initial state is skipped because SetEnabled and
		/// OnInitialDone manage collisions during it.
		/// </summary>
		private void PhysUpdate() { //makes the physics object bounce up and down if its off screen - lets it bear the weight of the zombie spring
			if (CharacterNode.VisibleCheckResult != LastVisibleCheck) {
				LastVisibleCheck = CharacterNode.VisibleCheckResult;
				if (ZombieState != ZombieStates.Initial) { //InitialState
					CharacterNode.PhysicsBody.ClearAllowedCollision();
					if (CharacterNode.VisibleCheckResult) {
						if (!HasInitialAnimation && IsFlier) {
							CharacterNode.PhysicsBody.AddAllowedCollision((int)PhysicsTypes.Character);
						}
						CharacterNode.PhysicsBody.AutoFreeze = false;
						CharacterNode.PhysicsBody.Frozen = false;
					} else {
						if (ZombieState == ZombieStates.Idle) {
							CharacterNode.PhysicsBody.AutoFreeze = true;
							CharacterNode.PhysicsBody.Frozen = true;
						}
						CharacterNode.PhysicsBody.AddAllowedCollision((int)PhysicsTypes.Default);
					}
				}
			}
		}	
		/// <summary>
		/// wasOnGround is captured before base.Animate runs, so AnimateJump sees the ground state
		/// from the start of the frame. A dead character still runs base.Animate while remains
		/// exist, but it skips speech bubbles, physics updates and the state logic.
		/// </summary>
		public override void Animate(float SecondsElapsed) {
			bool wasOnGround = isOnGround;
			if (!Enabled) {
				return;
			}
			if (IsDead && !HasTemporaryRemains && !HasPermanentRemains) {
				return;
			}
			base.Animate(SecondsElapsed);
			if (IsDead) {
				return;
			}
			AnimateSpeechBubble(SecondsElapsed);
			PhysUpdate();
			switch (ZombieState) {
				case ZombieStates.Idle:
					AggroCheck();
					break;
				case ZombieStates.Chasing:
					if (IsFlier) {
						AnimateChasing_Fly();
					} else {
						AnimateChasing();
					}
					break;
				case ZombieStates.Retreating:
					if (IsFlier) {
						AnimateRetreat_Fly();
					} else {
						AnimateRetreat();
					}
					break;
				// A dead character disables itself once its death particles have finished or if
				// the state has none.
				case ZombieStates.Die:
					if (DeathParticles != null && !DeathParticles.IsDead) {
						break;
					}
					Enabled = false;
					break;
				case ZombieStates.PreJump:
				case ZombieStates.Jump:
					AnimateJump(SecondsElapsed, wasOnGround);
					break;
				default:
					break;
			}
		}
		/// <summary>
		/// Projects the current facing onto the constraint axis, so later dot product tests against
		/// the opponent direction compare along that axis.
		/// </summary>
		private void InitializeFacingDirection() {
			facing_initialized = true;
			Rotation.GetVectorPortion(CharacterNode.FacingDirection, CharacterNode.PhysicsBody.XZConstraint, tempV); //initialize as already turned - we are always looking at the opponent
			CharacterNode.SetFacingDirection_AniThread(tempV);
		}
		/// <summary>
		/// Uses full 3D squared distance; for example, an opponent 4 units away gives 16, which is
		/// below the default 25, so the chase starts.
		/// </summary>
		protected void AggroCheck() {
			if (Opponent == null) {
				return;
			}
			float distSqrd = 0f;
			Vector3Class.DistanceSq(Opponent.Position, Position, out distSqrd);
			if (distSqrd < AggroDistSqrd) {
				Chase();
			}
		}
		/// <summary>
		/// Faces along the constraint axis toward the opponent without playing a turn. If the axis
		/// is (0,0,1) and the opponent is on the negative side, the dot product is negative and the
		/// facing becomes (0,0,-1).
		/// </summary>
		private void Chase() {
			if (!facing_initialized) {
				InitializeFacingDirection();
			}
			AttackRun.LoadAsBackground(CharacterNode, 0f, true);
			ZombieState = ZombieStates.Chasing;
			//Do a turn check instead of a quick pause/turn animation 
			tempV.SetAs_Subtract(Opponent.Position, Position);
			Rotation.XZAlignVector(tempV, CharacterNode.PhysicsBody.XZConstraint, tempV); //align it.
			Vector3Class xzconstraint = CharacterNode.PhysicsBody.XZConstraint;
			Vector3Class.Dot(tempV, xzconstraint, out temp);
			tempV.SetValue(xzconstraint);
			if (temp < 0f) {
				tempV.Negate();
			}
			CharacterNode.SetFacingDirection_AniThread(tempV);
		}
		/// <summary>
		/// Moves away from a ranged-only character's opponent. If it faces the opponent, it turns.
		/// Once it is beyond the minimum firing distance, it stops and turns, and OnTurnFinished
		/// then sends it back to chasing. Otherwise it walks forward along the constraint: move
		/// becomes +MoveSpeed when the facing points along +XZConstraint and -MoveSpeed otherwise.
		/// </summary>
		private void AnimateRetreat() {
			float move = -MoveSpeed;
			if (!facing_initialized) {
				InitializeFacingDirection();
			}

			tempV.SetAs_Subtract(Opponent.Position, Position);
			Vector3Class.Dot(CharacterNode.FacingDirection, tempV, out temp);
			if (temp > 0f) {
				ZombieState = ZombieStates.Turn;
				AttackSphere.Enabled = false;
				QuickPause.LoadAsForeground(CharacterNode, 0f, 0f, TurnDels, TurnDelTimes);
				return;
			}
			float distSqrd = 0f;
			Vector3Class.XZDistanceSq(Opponent.Position, Position, out distSqrd);
			Vector3Class.Dot(CharacterNode.PhysicsBody.XZConstraint, CharacterNode.FacingDirection, out temp);
			if (distSqrd > GunFireDistanceMinSqrd) {
				tempV.SetValue(0, 0, 0);//this can result in a small teleport
				CharacterNode.PhysicsBody.Velocity = tempV;
				ZombieState = ZombieStates.Turn;
				AttackSphere.Enabled = false;
				QuickPause.LoadAsForeground(CharacterNode, 0f, 0f, TurnDels, TurnDelTimes);
				return;
			}
			if (temp > 0) {
				move = -move;
			}
			SetGoalVelocityXZ(move);
		}
		/// <summary>
		/// Checks happen in a fixed order: turn if facing away, fire when inside the gun window,
		/// turn toward a retreat if ranged-only and too close, melee when within reach, and
		/// otherwise walk forward with the same sign rule as AnimateRetreat. Distances here are
		/// measured in XZ only.
		/// </summary>
		protected void AnimateChasing() {
			if (!facing_initialized) {
				InitializeFacingDirection();
			}
			float move = -MoveSpeed;
			//check we are facing the player
			tempV.SetAs_Subtract(Opponent.Position, Position);
			Vector3Class.Dot(CharacterNode.FacingDirection, tempV, out temp);
			if (temp < 0f) {
				ZombieState = ZombieStates.Turn;
				AttackSphere.Enabled = false;
				QuickPause.LoadAsForeground(CharacterNode, 0f, 0f, TurnDels, TurnDelTimes);
				return;
			}
			float distSqrd = 0f;
			Vector3Class.XZDistanceSq(Opponent.Position, Position, out distSqrd);
			Vector3Class.Dot(CharacterNode.PhysicsBody.XZConstraint, CharacterNode.FacingDirection, out temp);
			if (IsShooter && distSqrd < GunFireDistanceMaxSqrd && distSqrd > GunFireDistanceMinSqrd) {
				tempV.SetValue(0, 0, 0);  //this can result in a small teleport
				CharacterNode.PhysicsBody.Velocity = tempV;
				ZombieState = ZombieStates.Attacking;
				// Refreshes the shot time in case GunFireTime has changed since the delegate lists
				// were built.
				GunFireDelTimes[0] = GunFireTime;
				Fire.LoadAsForeground(CharacterNode, 0f, 0f, GunFireDels, GunFireDelTimes);
				return;
			}
			// Ranged-only characters turn away when closer than the minimum distance;
			// OnTurnFinished then puts them into Retreating.
			if (IsShooter && !IsMelee && distSqrd < GunFireDistanceMinSqrd) {
				ZombieState = ZombieStates.Turn;
				AttackSphere.Enabled = false;
				QuickPause.LoadAsForeground(CharacterNode, 0f, 0f, TurnDels, TurnDelTimes);
				return;
			}
			if (IsMelee && distSqrd < MeleeDistanceSqrd) {
				ZombieState = ZombieStates.Attacking;
				Attack.LoadAsForeground(CharacterNode, 0f, 0f, AttackDels, AttackDelTimes);
				return;
			}
			if (temp > 0f) {
				move = -move;
			}
			SetGoalVelocityXZ(move);
		}
		/// <summary>
		/// Runs at TurnTime inside the QuickPause animation and reverses the facing.
		/// </summary>
		private void OnTurnReady() { //surrounded with animation to turn back, turn is directly in the middle
			tempV.SetValue(CharacterNode.FacingDirection);
			tempV.Negate();
			CharacterNode.SetFacingDirection_AniThread(tempV);
		}
		/// <summary>
		/// Ends a turn: a ranged-only character still inside the minimum distance keeps retreating,
		/// and any other character chases; it throws if the callback arrives while the character is
		/// disabled.
		/// </summary>
		private void OnTurnFinished() {
			float distSqrd = 0f;
			Vector3Class.XZDistanceSq(Opponent.Position, Position, out distSqrd);
			if (IsShooter && !IsMelee && distSqrd < GunFireDistanceMinSqrd) {
				ZombieState = ZombieStates.Retreating;
				return;
			}
			if (!Enabled){throw new Exception("zombie ioaushy98");}
			ZombieState = ZombieStates.Chasing;
		}
		/// <summary>
		/// Aims at the centre of the opponent's bounding box, min + (max - min) * 0.5; for example,
		/// a box from Y 0 to Y 2 gives an aim height of 1. tempV is passed in as the start point
		/// and receives the direction.
		/// </summary>
		private void OnGunFire() {
			GunAttack.GetProjectilePosition(tempV);
			tempV2.SetAs_Subtract(Opponent.CharacterNode.PhysicsBody.AxisAlignedBoundingBoxMax,
								  Opponent.CharacterNode.PhysicsBody.AxisAlignedBoundingBoxMin);
			temp = 0.5f;
			tempV2.SetAs_Multiply(tempV2, ref temp);
			tempV2.SetAs_Add(tempV2, Opponent.CharacterNode.PhysicsBody.AxisAlignedBoundingBoxMin);
			GunAttack.GetDirection(tempV, tempV2, tempV);
			GunAttack.Fire(tempV, CharacterNode.PhysicsBody.XZConstraintTangent, CharacterNode.Position);
		}
		private void OnAttackBegin() {
			AttackSphereEnable();
		}
		private void OnAttackEnd() {
			AttackSphere.Enabled = false;
		}
		/// <summary>
		/// Shared end callback of the melee and gun timelines: it returns to chasing and makes sure
		/// the sphere is off.
		/// </summary>
		private void OnAttackDone() {
			if (!Enabled){throw new Exception("zombie ioaushy98");}
			ZombieState = ZombieStates.Chasing;
			AttackSphere.Enabled = false;
		}
	}
	//NODE METHODS
	public partial class ZombieCharacter { //REDEFINE ANY NODE METHODS
		/// <summary>
		/// Jump checks run only while chasing and only for contacts on ControllerPhysics. In one
		/// bonus mode a user character kills on contact from above; with a body box from Y 0 to Y 2
		/// the middle is 1, so a user whose box bottom is at 1.2 deals int.MaxValue damage.
		/// </summary>
		public override void OnCollisionBegin(PhysicsBody HitNode, GameObject GameObject, List<CollisionInfoClass> Info) {
			base.OnCollisionBegin(HitNode, GameObject, Info);
			if (ZombieState == ZombieStates.Chasing && HitNode == ControllerPhysics) {
				foreach (CollisionInfoClass CI in Info) {
					JumpCheck(GameObject, CI);
				}
			}

			if (BonusMode.Current == BonusModes.MarioBros && GameObject.TopLevelParent is UserCharacter) {
				float p1Y = CharacterNode.PhysicsBody.AxisAlignedBoundingBoxMin.Y + (CharacterNode.PhysicsBody.AxisAlignedBoundingBoxMax.Y - CharacterNode.PhysicsBody.AxisAlignedBoundingBoxMin.Y)/2;
				float p2Y = ((UserCharacter) GameObject.TopLevelParent).CharacterNode.PhysicsBody.AxisAlignedBoundingBoxMin.Y;
				if (p2Y > p1Y)
					IveBeenHit(null, int.MaxValue, Info[0], GameObject.TopLevelParent);
			}
		}
		/// <summary>
		/// Reuses the normal damage path with the largest possible power, so every remaining
		/// destruct state is passed through in one call.
		/// </summary>
		protected override void InstantDeath(CollisionInfoClass CI, GameDeathVolume DeathVolume) {
			IveBeenHit(null, int.MaxValue, CI, null);
		}
		/// <summary>
		/// In one bonus mode, only attack spheres whose top-level parent is a Zombie item with the
		/// DestroyableObject collection type do damage, and null attackers, including InstantDeath,
		/// are ignored. LastAttack is recorded only for hits that pass this filter.
		/// </summary>
		protected override void IveBeenHit(string DamageName, int Power, CollisionInfoClass CI, GameObject AttackSphere) {//DO NOTHING TO HEAL THE CHARACTER HERE!!!!!
			if (BonusMode.Current == BonusModes.Jaws && (AttackSphere == null || AttackSphere.TopLevelParent.ItemType != GameItemTypes.Zombie || 
				((BaseCollection)AttackSphere.TopLevelParent).CollectionType != CollectionTypes.DestroyableObject)) {
					return;
			} else {
				LastAttack = AttackSphere;
			}
			if (ZombieState == ZombieStates.Die || !canbehit) {
				return;
			}
			this.AttackSphere.Enabled = false; //next statement may call OnDeathDone;
			Energy -= Power;
			if (GunAttack != null) {
				GunAttack.KillBurstFire();
			}
			// Damage can run through several states in one call. With EnergyLevels {10, 5}, 10
			// energy and a power of 12: energy falls to -2, the character switches to state 1, and
			// energy becomes 3. With int.MaxValue the energy stays negative through state 1, so
			// SwitchState returns true and the character dies.
			while (Energy <= 0 && ZombieState != ZombieStates.Die) { //need loop to go through more than one level in one command.
				// Read before SwitchState, because DeathParticles then points at the next state's
				// particles.
				GameParticleMachine particles = DeathParticles;
				if (SwitchState()) {
					Idle.LoadAsBackground(CharacterNode, 0f, true);
					CharacterNode.Enabled = false; //last state
					ZombieState = ZombieStates.Die;
				}
				Energy += EnergyLevels[DestructState]; //Energy will be incorrect if more than one level is skipped - when does this ever happen
				if (particles != null) {
					particles.Reset(true);
					particles.Enabled = true;
					tempM.SetAs_Identity();
					particles.Connect(CharacterNode.GlobalConnectionSphere, tempM);
				}
			}
			// A hit while attacking keeps the attack going, but blood, the damage sound and the
			// hit cooldown still apply.
			if (ZombieState != ZombieStates.Die) {//Hit Animation
				if (BloodParticles != null) {
					BloodParticles.Enabled = true;
					BloodParticles.Reset();
					tempM.SetAs_Translation(CI.Position);
					BloodParticles.SetNonScaledTransform(tempM);
				}
				DamageSound.Reset();
				DamageSound.Play(false);
				if (ZombieState != ZombieStates.Attacking) { //when we hit the zombie while attacking we dont want him to stop
					if (!animatingHit) {
						animatingHit = true;
						Hit.LoadAsForeground(CharacterNode, 0f, 0f, OnHitAniDoneDel, float.MaxValue, true);
					}
					ZombieState = ZombieStates.Hit;
				}
				//Hit Cooldown
				canbehit = false;
				GameInstance.EventTimer.AddEvent(OnHitDoneDel, hit_time);
			} else {//Death Checks
				// The achievement check runs on the death branch only, and the speech bubble and
				// active sound are stopped before the death sound plays.
				DeathAchievementCheck(AttackSphere);
				SpeechBubbleDone();
				ActiveSound.Stop();
				DeathSound.Reset();
				DeathSound.Play(false);
				if (Remains != null) {
					Remains.SetPosition(Position);
					Remains.Enabled = true;
				}
				if (GameSplatter != null) {
					if (!GameSplatter.Enabled || !GameSplatter.VisibleCheckResult) { //prevent splatters from occuring infront of the player
						GameSplatter.SetPosition(CharacterNode.Position);
						GameSplatter.Reset();
						GameSplatter.Enabled = true;
					}
				}


				
				// Opponents are told of the kill at the top of the body's bounding box, above its
				// position.
				tempV.SetValue(CharacterNode.Position);
				tempV.Y = CharacterNode.PhysicsBody.AxisAlignedBoundingBoxMax.Y;
				for (int i = 0; i < Opponents.Length; i++) {
					if (Opponents[i].Enabled) { //may have changed during the events of enemy killed callback
						Opponents[i].EnemyKilled(AttackSphere, tempV);
					}
				}
			}
		}
		//OVERRIDES
		private void JumpCheck(GameObject GameObject, CollisionInfoClass CI) {
			if (!wasOnGround) {
				return;
			}
			if (!IsJumper) {
				return;
			}
			if ((GameObject is GameBody) && GameObject.AsPhysicsEntity.PhysicsBody.Mass <= 0f && ((GameObject.AsPhysicsEntity.PhysicsBody.CollisionMode & MadPhysicsDefinitions.Bodies.CollisionModes.BallBlock) > 0) && CI.Normal.Y < 0.2f) {
				tempV.SetAs_Subtract(Opponent.Position, Position);
				Vector3Class.Dot(tempV, CI.Normal, out temp);
				if (temp < 0f) {
					ZombieState = ZombieStates.PreJump;
					InAir.LoadAsBackground(CharacterNode, 0f, true);
					Jump.LoadAsForeground(CharacterNode, 0f, 0f, OnJumpTimeDel, JumpTime);
					jumpDirVal = JumpVelocity_X;
					if (Opponent.Position.Z < Position.Z) {
						jumpDirVal = -jumpDirVal;
					}
				}
			}
		}
		/// <summary>
		/// Ignored if the state has left PreJump before the animation reaches JumpTime. Otherwise
		/// it arms the attack sphere, sets the upward speed and schedules OnLandReady after
		/// LandReadyTime.
		/// </summary>
		private void OnJumpTime() {
			if (ZombieState != ZombieStates.PreJump) {
				return;
			}
			if (!Enabled){throw new Exception("zombie ioaushy98");}
			AttackSphereEnable();
			SetGoalVelocityY(JumpVelocity_Y);
			GameInstance.EventTimer.AddEvent(OnLandReadyDel, LandReadyTime);
		}
		/// <summary>
		/// Until this runs, the state stays PreJump, so AnimateJump ignores ground contact at
		/// takeoff; only in the Jump state does touching the ground count as landing.
		/// </summary>
		protected void OnLandReady() { //landready > jumptime
			if (ZombieState != ZombieStates.PreJump) {
				return;
			}
			ZombieState = ZombieStates.Jump;
		}
		/// <summary>
		/// On landing it disarms the sphere, zeroes velocity and plays Land, which calls OnLandTime
		/// at its end. On other frames it adds a Y force of -Mass * 10; for example, a mass of 2
		/// gives (0, -20, 0). During PreJump it also drives the sideways jump speed.
		/// </summary>
		private void AnimateJump(float SecondsElapsed, bool onGround) {
			if (ZombieState == ZombieStates.Jump && onGround) {
				AttackSphere.Enabled = false;
				ZombieState = ZombieStates.Land;
				AttackRun.LoadAsBackground(CharacterNode, 0f, true);
				Land.LoadAsForeground(CharacterNode, 0f, 0f, OnLandFinishedDel, float.MaxValue);
				tempV.SetValue(0f, 0f, 0f);
				CharacterNode.PhysicsBody.Velocity = tempV;
				return;
			}
			tempV.SetValue(0f, -CharacterNode.PhysicsBody.Mass * JumpForceOffset, 0f); //gravity off!
			CharacterNode.PhysicsBody.AddForce(tempV);
			if (ZombieState == ZombieStates.PreJump) {
				SetGoalVelocityXZ(jumpDirVal);
			}
		}
		/// <summary>
		/// Returns to chasing only if nothing else changed the state during the landing animation;
		/// it throws if the callback arrives while the character is disabled.
		/// </summary>
		private void OnLandTime() {
			if (ZombieState != ZombieStates.Land) {
				return;
			}
			if (!Enabled){throw new Exception("zombie ioaushy98");}
			ZombieState = ZombieStates.Chasing;
		}
		/// <summary>
		/// A null connection name attaches the sphere to the global connection sphere; otherwise it
		/// attaches to the named connection, both with an identity offset.
		/// </summary>
		protected void ConnectAttackSphere() {
			tempM.SetAs_Identity();
			if (AttackSphereConnection == null) {
				AttackSphere.Connect(CharacterNode.GlobalConnectionSphere, tempM);
				return;
			}
			AttackSphere.Connect(CharacterNode.GetConnection(AttackSphereConnection), tempM);
		}
		/// <summary>
		/// Full respawn: the gun is reset, the character revives, opponents are cleared, and the
		/// body collides with the default type only.
		/// </summary>
		public override void Reset(Vector3Class Position) {
			if (GunAttack != null) {
				GunAttack.Reset();
			}
			Revive(Position, true);
			Opponents = null;
			CharacterNode.PhysicsBody.ClearAllowedCollision();
			CharacterNode.PhysicsBody.AddAllowedCollision((int)PhysicsTypes.Default);
		}
		/// <summary>
		/// Undoes the SwitchState swaps from the highest state down. From state 2, slots 0 and 2
		/// are swapped and then slots 0 and 1, which puts body 0 back in slot 0. The character
		/// finishes disabled and must be enabled again with SetEnabled.
		/// </summary>
		public override void Revive(Vector3Class Position, bool ResetAll) {
			while (DestructState > 0) {//remove highest state
				CollectionNodes[0].Enabled = false;
				GameObject o = CollectionNodes[DestructState]; //ref's object
				CollectionNodes[DestructState] = CollectionNodes[0];
				CollectionNodes[0] = o;
				DestructState--;
			}
			Energy = EnergyLevels[DestructState];
			ZombieState = ZombieStates.Idle;
			Idle.LoadAsBackground(CharacterNode, 0f, true);
			ConnectAttackSphere(); //in case the attack is connected to the object directly						  
			CharacterNode.SetPosition(Position);
			AttackSphere.Enabled = false;
			animatingHit = false;
			if (Remains != null) {
				Remains.Enabled = false;
			}
			if (GameSplatter != null) {
				if (ResetAll) { //respawning
					GameSplatter.Enabled = false;
				}
			}
			SetEnabled(false, false);
		}
	}
	//SPEECH BUBBLE METHODS
	public partial class ZombieCharacter {
		protected void DisplayRandomSpeechBubble() {
			DisplaySpeechBubble(-1, SpeechBubble_Duration);
		}
		/// <summary>
		/// A negative index picks a random bubble from SpeechBubbles, and any other index picks
		/// that bubble directly. The connection is looked up when first needed, a previous bubble
		/// is hidden, and the position is set before enabling so the bubble does not appear at its
		/// old spot. A duration of zero or less never counts down.
		/// </summary>
		public void DisplaySpeechBubble(int nonrandomindex, float duration) {
			if (string.IsNullOrEmpty(SpeechBubbleConnection_Name)) {
				return; //does not use bubble
			}
			if (SpeechBubbleConnection == null) {
				SpeechBubbleConnection = CharacterNode.GetConnection(SpeechBubbleConnection_Name);
			}
			if (CurrentSpeechBubble != null) {
				SpeechBubbleDone();
			}
			if (nonrandomindex < 0) {
				CurrentSpeechBubble = ZombieSpeechBubbles.Instance.GetRandomSpeechBubble(SpeechBubbles);
			} else {
				CurrentSpeechBubble = ZombieSpeechBubbles.Instance.GetSpeechBubble(nonrandomindex);
			}
			if (CurrentSpeechBubble == null) {
				return;
			}
			AnimateSpeechBubble(0f);
			CurrentSpeechBubble.Enabled = true;
			CurrentSpeechBubbleDuration = duration;
		}
		private GameRigidBody CurrentSpeechBubble;
		private ConnectionSphere SpeechBubbleConnection;
		private float CurrentSpeechBubbleDuration;
		private void SpeechBubbleDone() {
			if (CurrentSpeechBubble == null) {
				return;
			}
			CurrentSpeechBubble.Enabled = false;
			CurrentSpeechBubble = null;
		}
		/// <summary>
		/// The remaining time counts down only while it is positive, and the bubble is hidden on
		/// the frame it drops below zero; otherwise it follows the connection transform combined
		/// with SpeechBubble_Offset.
		/// </summary>
		protected void AnimateSpeechBubble(float SecondsElapsed) {
			if (CurrentSpeechBubble == null) {
				return;
			}
			if (CurrentSpeechBubbleDuration > 0f) {
				CurrentSpeechBubbleDuration -= SecondsElapsed;
				if (CurrentSpeechBubbleDuration < 0f) {
					SpeechBubbleDone();
					return;
				}
			}
			tempM.SetAs_Multiply(SpeechBubbleConnection.ConnectionTransform, SpeechBubble_Offset);
			tempM.GetTranslation(tempV);
			CurrentSpeechBubble.SetPosition(tempV);
		}
	}
	//EXTRA METHODS
	public partial class ZombieCharacter {
		/// <summary>
		/// Timer and animation callbacks can arrive after the character is disabled, and this check
		/// keeps them from switching the sphere on.
		/// </summary>
		private void AttackSphereEnable() {
			if (!Enabled) {
				return;
			}
			AttackSphere.Enabled = true;
		}
		/// <summary>
		/// Awards the achievement only when a DestroyableObject collection of Zombie item type
		/// kills the character whose item name matches the one checked.
		/// </summary>
		private void DeathAchievementCheck(GameObject AttackSphere) {
			if (AttackSphere != null && AttackSphere.TopLevelParent.ItemType == GameItemTypes.Zombie &&
				((BaseCollection)AttackSphere.TopLevelParent).CollectionType == CollectionTypes.DestroyableObject &&
				ItemName.Name == "shark") {
				GameInstance.Scene.AchievementReached(Achievements.KillShark);
			}
		}
	}




	public partial class ZombieCharacter {
		/// <summary>
		/// Melee attacks become ready only once the initial animation is over.
		/// </summary>
		public override bool MeleeAttackReady { get { return !(ZombieState == ZombieStates.Initial); } }
	}


	//fly
	public partial class ZombieCharacter {
		/// <summary>
		/// height is the error from the cruising height above the opponent; for example, FlyHeight
		/// 3 with the character 2 above the opponent gives 1, so it climbs at MoveSpeed. It turns
		/// back only when it is beyond the minimum distance and at height, backs away while inside
		/// that distance, and otherwise hovers.
		/// </summary>
		private void AnimateRetreat_Fly() {
			float move = -MoveSpeed;
			if (!facing_initialized) {
				InitializeFacingDirection();
			}

			tempV.SetAs_Subtract(Opponent.Position, Position);
			Vector3Class.Dot(CharacterNode.FacingDirection, tempV, out temp);
			if (temp > 0f) {
				ZombieState = ZombieStates.Turn;
				AttackSphere.Enabled = false;
				QuickPause.LoadAsForeground(CharacterNode, 0f, 0f, TurnDels, TurnDelTimes);
				return;
			}
			float distSqrd = 0f;
			Vector3Class.XZDistanceSq(Opponent.Position, Position, out distSqrd);
			Vector3Class.Dot(CharacterNode.PhysicsBody.XZConstraint, CharacterNode.FacingDirection, out temp);
			float height = FlyHeight - (CharacterNode.Position.Y - Opponent.Position.Y);
			if (distSqrd > GunFireDistanceMinSqrd && Math.Abs(height) < FlyHeightTolerance) {
				tempV.SetValue(0, 0, 0);//this can result in a small teleport
				CharacterNode.PhysicsBody.Velocity = tempV;
				CharacterNode.PhysicsBody.Force = tempV;
				ZombieState = ZombieStates.Turn;
				AttackSphere.Enabled = false;
				QuickPause.LoadAsForeground(CharacterNode, 0f, 0f, TurnDels, TurnDelTimes);
				return;
			}
			if (distSqrd <= GunFireDistanceMinSqrd) {
				if (temp > 0) {
					move = -move;
				}
				SetGoalVelocityXZ(move);
			}else { //face target
				SetGoalVelocityXZ(0);
			}
			if (Math.Abs(height) >= FlyHeightTolerance) {
				SetGoalVelocityY(Math.Abs(move) * Math.Sign(height));
			} else { //flying
				SetGoalVelocityY(0);
			}
		}
		/// <summary>
		/// Uses the same decision order as AnimateChasing, but firing also needs the character to
		/// be at cruising height. It flies forward only at or beyond the maximum gun distance and
		/// hovers nearer in, while correcting height at MoveSpeed until the error is within
		/// tolerance.
		/// </summary>
		protected void AnimateChasing_Fly() {
			if (!facing_initialized) {
				InitializeFacingDirection();
			}
			float move = -MoveSpeed;
			//check we are facing the player
			tempV.SetAs_Subtract(Opponent.Position, Position);
			Vector3Class.Dot(CharacterNode.FacingDirection, tempV, out temp);
			if (temp < 0f) {
				ZombieState = ZombieStates.Turn;
				AttackSphere.Enabled = false;
				QuickPause.LoadAsForeground(CharacterNode, 0f, 0f, TurnDels, TurnDelTimes);
				return;
			}
			float distSqrd = 0f;
			Vector3Class.XZDistanceSq(Opponent.Position, Position, out distSqrd);
			Vector3Class.Dot(CharacterNode.PhysicsBody.XZConstraint, CharacterNode.FacingDirection, out temp);
			float height = FlyHeight - (CharacterNode.Position.Y - Opponent.Position.Y);
			if (IsShooter && distSqrd < GunFireDistanceMaxSqrd && 
				distSqrd > GunFireDistanceMinSqrd && Math.Abs(height) < FlyHeightTolerance) {
				tempV.SetValue(0, 0, 0);  //this can result in a small teleport
				CharacterNode.PhysicsBody.Velocity = tempV;
				ZombieState = ZombieStates.Attacking;
				GunFireDelTimes[0] = GunFireTime;
				Fire.LoadAsForeground(CharacterNode, 0f, 0f, GunFireDels, GunFireDelTimes);
				return;
			}
			if (IsShooter && !IsMelee && distSqrd < GunFireDistanceMinSqrd) {
				ZombieState = ZombieStates.Turn;
				AttackSphere.Enabled = false;
				QuickPause.LoadAsForeground(CharacterNode, 0f, 0f, TurnDels, TurnDelTimes);
				return;
			}
			if (IsMelee && distSqrd < MeleeDistanceSqrd) {
				ZombieState = ZombieStates.Attacking;
				Attack.LoadAsForeground(CharacterNode, 0f, 0f, AttackDels, AttackDelTimes);
				return;
			}
			if (distSqrd >= GunFireDistanceMaxSqrd) {
				if (temp > 0f) {
					move = -move;
				}
				SetGoalVelocityXZ(move);
			}else { //face target
				SetGoalVelocityXZ(0);
			}
			if (Math.Abs(height) >= FlyHeightTolerance) {
				SetGoalVelocityY(Math.Abs(move) * Math.Sign(height));
			} else { //flying
				SetGoalVelocityY(0);
			}
		}
	}
}
