/*
 * Runs a boss enemy that walks back and forth between two destructible crypts along the Z axis,
 * eats from whichever is still intact, then turns away and burps a projectile before heading to
 * the other crypt. Each frame, Animate polls the opponent's distance and the current state, and
 * can interrupt the crypt cycle with a rear fart shot or a rotating close attack. Most state
 * changes come from animation callbacks that InitializeDelegates builds, pairing each callback
 * with a clip time. During vomit and burp clips the mouth can be hit by a bomb; after
 * BombKillCount such hits IsDead and later IsFinal are set. Each hit the boss survives makes it
 * faster.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameObjects;
using GameObjects.Entity;
using GameObjectCollections.Gun;
using Utilities;
using Base3DWrappers;
using MadPhysicsDefinitions.Bodies;
using static GameObjects.EventTimer;
using GameObjectCollections.Attacks.Melee;
using GameObjectCollections.InteractiveObjects;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine;
using GameObjectCollections.Attacks.Bomb;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;


namespace GameObjectCollections.CharacterController.BossZombie
{
	/// <summary>
	/// Child objects live in CollectionNodes at fixed indexes set by the constructor's
	/// AddObject_Instant calls: 0 is the animated body, and 1 to 6 are the attacks read by the
	/// accessors near the end of the class.
	/// </summary>
	public class BossZombieController : GameCharacter , Attacks.AttackInterface
	{
        /// <summary>
        /// Must equal the number of MainAttacks members, because DoCloseAttack wraps the attack
        /// index with modulo this value.
        /// </summary>
        const int AttackCount = 4;

        /// <summary>
        /// These debug properties return the same dictionaries that back the named tuning
        /// properties below, so edits through them change the live values.
        /// </summary>
        public Dictionary<string,AnimationInfo> DebugCharacterAnimations
        {
            get { return CharacterAnimations; }
        }
        public Dictionary<string, float> DebugCharacterFloats
        {
            get { return CharacterFloats; }
        }
        public Dictionary<string, bool> DebugCharacterBools
        {
            get { return CharacterBools; }
        }
        public Dictionary<string, SoundWrapper> DebugCharacterSounds
        {
            get { return CharacterSounds; }
        }
        public Dictionary<string, VibroClass> DebugCharacterVibration
        {
            get { return CharacterVibration; }
        }
        public Dictionary<string, CameraShakeClass> DebugCharacterCameraShake
        {
            get { return CharacterCameraShake; }
        }

        /// <summary>
        /// Multiplies walk speed, turn speed and animation speed. It starts at 1, is raised by
        /// SpeedIncrement after each survived bomb hit, and is reset to 1 by ResetComplete.
        /// </summary>
        float SpeedTweak = 1.0f;

        /// <summary>
        /// Animate acts on Idle, Walk, Turn and BurpTurn only. In every other state the boss waits
        /// for an animation callback or a hit handler to move it on.
        /// </summary>
        ZombieStates ZombieState;
        DestructableObject CurrentCrypt;
        MainAttacks CurrentAttack;
        Vector3Class InitialPosition = Vector3Class.Create();
        /// <summary>
        /// Holds the state to return to once an annoyed animation ends. It is only ever Walk or
        /// Idle, because IveBeenHit ignores hits in other states.
        /// </summary>
        ZombieStates PreAnnoyedZombieState;
        UserCharacter Opponent;
        DestructableObject CryptLeft;
        DestructableObject CryptRight;

        /// <summary>
        /// The "Mouth" damage sphere of the current body. OnLoad fetches it again, so it follows
        /// the body that ResetComplete rebuilds.
        /// </summary>
        PhysicsBody MouthDamageSphere;

        Random Random = new Random();
        #region Animate
        /// <summary>
        /// The base class animates first. Until Initialize supplies an opponent, and again after
        /// ResetComplete clears it, the boss takes no AI decisions.
        /// </summary>
        public override void Animate(float SecondsElapsed)
        {
            base.Animate(SecondsElapsed);
            if (Opponent == null) 
                return;
            switch (ZombieState)
            {
                case ZombieStates.Idle:
                    AnimateIdle();
                    break;
                case ZombieStates.Walk:
                    AnimateWalk();
                    break;
                case ZombieStates.Turn:
                case ZombieStates.BurpTurn:
                    AnimateTurn(SecondsElapsed);
                    break;
            }
        }
        /// <summary>
        /// The Z coordinate the boss walks to for the current crypt. It is the crypt's Z minus
        /// CryptPositionOffset for the left crypt and plus it for the other one; with the default
        /// offset of 0 it is the crypt's own Z.
        /// </summary>
        float CurrentCryptPosition
        {
            get
            {
                if (CurrentCrypt == CryptLeft)
                    return CurrentCrypt.Position.Z -CryptPositionOffset;
                else
                    return CurrentCrypt.Position.Z +CryptPositionOffset;
            }
        }
        /// <summary>
        /// Decides the next action once the boss stands still. An opponent in range always wins.
        /// Otherwise, at an intact crypt the boss faces it and eats; at a destroyed crypt it
        /// retargets and heads for the other one.
        /// </summary>
        void AnimateIdle()
        {
            if (OpponentCheck()) 
                return;
            // Arrival tolerance is 1 unit. With the crypt point at Z=20, a boss at Z=19.4 counts
            // as arrived and one at Z=18.9 does not.
            if (Math.Abs(CurrentCryptPosition - CharacterNode.Position.Z) < 1.0f)//I'm at the crypt.
            {
                if (!CurrentCrypt.IsDestructed)
                {
                    // Compares the sign of the direction to the crypt with the sign of the facing
                    // Z. A target at +Z with facing Z of -1 gives 1 vs -1, so the boss turns
                    // first. An exact zero difference also differs from a facing sign of ±1 and
                    // leads to a turn.
                    if (Math.Sign(CurrentCryptPosition - CharacterNode.Position.Z) != Math.Sign(CharacterNode.FacingDirection.Z))
                        DoTurn();
                    else
                        DoEat();
                    return;
                }
                // No return follows, so in the same frame the code below turns or walks toward the
                // newly chosen crypt.
                SwitchCrypts();//This crypt is destructed. Goto the other one.
            }
            if (Math.Sign(CurrentCryptPosition - CharacterNode.Position.Z) != Math.Sign(CharacterNode.FacingDirection.Z))
                DoTurn();
            else
                DoWalk();
        }
        void SwitchCrypts()
        {
            if (CurrentCrypt == CryptLeft)
                CurrentCrypt = CryptRight;
            else
                CurrentCrypt = CryptLeft;
        }
        /// <summary>
        /// Triggers an attack when the opponent is within 10 units in Z, whatever the X distance.
        /// An opponent behind the boss draws the fart, one in front a close attack. Returning true
        /// tells the caller to skip crypt logic for this frame.
        /// </summary>
        bool OpponentCheck()
        {
            if (Math.Abs(Opponent.Position.Z - CharacterNode.Position.Z) < 10.0f)
            {
                if (Math.Sign(Opponent.Position.Z - CharacterNode.Position.Z) != Math.Sign(CharacterNode.FacingDirection.Z))
                    DoFartAttack();
                else
                    DoCloseAttack();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Steers toward the crypt each frame and stops on arrival. Switching to Idle here lets
        /// AnimateIdle decide on the next frame whether to eat, turn or retarget.
        /// </summary>
        void AnimateWalk()
        {            
            if (OpponentCheck())
                return;
            if (Math.Abs(CurrentCryptPosition - CharacterNode.Position.Z) < 1.0f)//I'm at the crypt.
            {
                // Both velocity and force are zeroed so the body stops right away instead of
                // coasting past the 1-unit arrival window.
                tempV.SetValue(0, 0, 0);
                CharacterNode.PhysicsBody.Velocity = tempV;
                CharacterNode.PhysicsBody.Force = tempV;
                Idle.LoadAsBackground(CharacterNode, 0.2f, false);
                ZombieState = ZombieStates.Idle;
                return;
            }
            // Direction is -1, 0 or 1. With SpeedTweak 1.5 and WalkSpeed 5, a crypt at lower Z
            // gives a goal velocity of 1.5*5*-1 = -7.5.
            int Direction = Math.Sign(CurrentCryptPosition - CharacterNode.Position.Z);
            SetGoalVelocityXZ(SpeedTweak*WalkSpeed*Direction);
        }
        /// <summary>
        /// Rotates the facing in the horizontal plane toward +Z or -Z, by an amount set by
        /// SecondsElapsed and SpeedTweak*TurnSpeed. Both Turn and BurpTurn use this, and they
        /// differ in the goal direction and in what happens when the turn is complete.
        /// </summary>
        void AnimateTurn(float SecondsElapsed)
        {
            tempV.SetValue(0, 0, Math.Sign(CurrentCryptPosition - CharacterNode.Position.Z));
            // After eating, the boss is still standing at the crypt it ate from, so negating the
            // goal turns it to face away from that crypt before it burps.
            if(ZombieState == ZombieStates.BurpTurn)
                tempV.Negate();
            float GoalRotation = Rotation.Horizantal_Rotation(tempV);
            float CurrentRotation = Rotation.Horizantal_Rotation(CharacterNode.FacingDirection);
            bool DoneChecker = false;
            float D = Rotation.UpdateRotation(SecondsElapsed, SpeedTweak*TurnSpeed, CurrentRotation, GoalRotation);
            // Completion is an exact equality test, so it depends on UpdateRotation returning
            // GoalRotation itself once the step reaches the goal.
            if (D == GoalRotation)
                DoneChecker = true;
            Rotation.GetXZFacingVector(D, 1.0f, tempV);
            CharacterNode.SetFacingDirection_AniThread(tempV);
            // A plain turn only changes the state to Walk, because DoTurn has already loaded the
            // walk clip. A burp turn goes on to DoBurp.
            if (DoneChecker)
            {
                if (ZombieState == ZombieStates.BurpTurn)
                    DoBurp();
                else
                    ZombieState = ZombieStates.Walk;
            }
        }
        #endregion
        #region DoCommands
        void DoWalk()
        {
            ZombieState = ZombieStates.Walk;
            Walk.LoadAsBackground(CharacterNode, 0.2f, true, WalkDelegates, WalkTimes);
        }
        void DoIdle()
        {
            ZombieState = ZombieStates.Idle;
            Idle.LoadAsBackground(CharacterNode, 0.2f, true);
        }
        /// <summary>
        /// A turn reuses the walk clip and its footstep callbacks. The Turn state makes Animate
        /// rotate the boss instead of moving it.
        /// </summary>
        void DoTurn()
        {
            ZombieState = ZombieStates.Turn;
            Walk.LoadAsBackground(CharacterNode, 0.2f, true, WalkDelegates, WalkTimes);
        }
        /// <summary>
        /// EatTimes keeps the three slots InitializeDelegates created: 0 begins the eat sound, 1
        /// stops it, and 2 stays at float.MaxValue for OnEatFinished. Slots 0 and 1 are overwritten
        /// on each eat, so edits to the four eat times take effect at once. With the defaults, the
        /// left crypt's sound runs from 4.0 to 7.0.
        /// </summary>
        void DoEat()
        {
            if (CurrentCrypt == CryptLeft)
            {
                EatTimes[0] = ZombieEatLeftStart;
                EatTimes[1] = ZombieEatLeftEnd;
            }
            else
            {
                EatTimes[0] = ZombieEatRightStart;
                EatTimes[1] = ZombieEatRightEnd;
            }
            (CurrentCrypt == CryptLeft ? LeftEat : RightEat).LoadAsForeground(CharacterNode, 0.1f, 0.1f, EatDelegates, EatTimes, true);
            ZombieState = ZombieStates.Eat;
        }
        void OnEatSoundBegin()
        {
            ZombieEatSound.Play(true);
        }
        void OnEatSoundEnd()
        {
            ZombieEatSound.Stop();
        }
        void OnWalkSound()
        {
            WalkSound.Reset();
            WalkSound.Play(false);
        }
        /// <summary>
        /// Steps through the attacks in enum order on each call. Vomit is allowed only when both
        /// crypts are destroyed. Example: after Belly (3), (3+1)%4 gives Vomit; if a crypt still
        /// stands, the recursive call moves on to Stomp (1). The recursion always ends, because
        /// only Vomit is ever skipped.
        /// </summary>
        void DoCloseAttack()
        {
            CurrentAttack =(MainAttacks) (((int)CurrentAttack+1)%AttackCount);
            if (CurrentAttack == MainAttacks.Vomit)
            {
                if (!CryptLeft.IsDestructed || !CryptRight.IsDestructed)
                {
                    DoCloseAttack();
                    return;
                }
            }
            // The three melee attacks report back through OnAttackFinishedDelegate. Vomit reports
            // back through the OnAttackFinished entry at the end of its own callback list.
            const float AttackTime = 0.5f;
            const float AttackBlendTime = 0.2f;

            switch (CurrentAttack)
            {
                case MainAttacks.Vomit:
                    Vomit.LoadAsForeground(CharacterNode, AttackBlendTime, AttackTime, VomitDelegates, VomitTimes,true);
                    break;
                case MainAttacks.Stomp:
                    StompMelee.Attack(OnAttackFinishedDelegate, AttackBlendTime, AttackTime, true);
                    break;
                case MainAttacks.Slap:
                    SlapMelee.Attack(OnAttackFinishedDelegate, AttackBlendTime, AttackTime, true);
                    break;
                case MainAttacks.Belly:
                    BellyMelee.Attack(OnAttackFinishedDelegate, AttackBlendTime, AttackTime, true);
                    break;
                default:
                    throw new Exception("Bad Boss Zombie Attack : "+CurrentAttack);
            }
            ZombieState = ZombieStates.Attacking;
        }
        /// <summary>
        /// Uses the fart clip's callback list: OnFart at FartTime (2.7 by default), then
        /// OnAttackFinished to return to Idle.
        /// </summary>
        void DoFartAttack()
        {
            Fart.LoadAsForeground(CharacterNode, 0.1f, 0.1f, FartDelegates, FartTimes, true);
            ZombieState = ZombieStates.Attacking;
        }
        #endregion
        #region AniDelegates
        /// <summary>
        /// Aims from the projectile's spawn point toward the opponent, raised by the opponent's
        /// bounding radius. A negative dot product with the facing means the target is behind the
        /// boss, so the shot is fired straight ahead instead.
        /// </summary>
        void OnVomit()
        {
            VomitGun.GetProjectilePosition(tempV);
            tempV.SetAs_Subtract(Opponent.Position, tempV);
            // tempV and temp are shared scratch values. The aim vector must be built and used
            // before any other step writes to them.
            tempV.Y += Opponent.CharacterNode.PhysicsBody.BoundingRadius;
            tempV.Normalize();
            Vector3Class.Dot(tempV, CharacterNode.FacingDirection, out temp);
            if (temp < 0)//Firin behind myself
                tempV.SetValue(CharacterNode.FacingDirection);
            VomitGun.Fire(tempV, Opponent.CharacterNode.PhysicsBody.XZConstraintTangent, Opponent.CharacterNode.PhysicsBody.Position);
        }

        /// <summary>
        /// Mirrors OnVomit for a rear weapon. An aim with a positive dot product, meaning in front
        /// of the boss, is replaced by the reversed facing, so the fart always goes backward.
        /// </summary>
        void OnFart()
        {
            FartGun.GetProjectilePosition(tempV);
            tempV.SetAs_Subtract(Opponent.Position, tempV);
            tempV.Y += Opponent.CharacterNode.PhysicsBody.BoundingRadius;
            tempV.Normalize();
            Vector3Class.Dot(tempV, CharacterNode.FacingDirection, out temp);
            if (temp > 0)//Firin in front of myself
            {
                tempV.SetValue(CharacterNode.FacingDirection);
                tempV.Negate();
            }
            FartGun.Fire(tempV, Opponent.CharacterNode.PhysicsBody.XZConstraintTangent, Opponent.CharacterNode.PhysicsBody.Position);
        }

        void OnAttackFinished()
        {
            ZombieState = ZombieStates.Idle;
        }
        /// <summary>
        /// Appends by copying the array into a list and back, which costs O(n) per call. The return
        /// value is the old length, which is the new object's index; the first call returns 0, the
        /// body's slot.
        /// </summary>
        public int AddObject_Instant(GameObject GO)
        {            
            List<GameObject> li = new List<GameObject>(CollectionNodes);
            int Ret = CollectionNodes.Length;
            li.Add(GO);
            CollectionNodes = li.ToArray();
            return Ret;
        }
        #endregion
        #region Burp
        /// <summary>
        /// DoTurn sets Turn first and this line then overrides it with BurpTurn, so the order of
        /// these two lines matters. The sound is also stopped here, because the clip can end before
        /// the eat-end callback has stopped it.
        /// </summary>
        void OnEatFinished()
        {
            DoTurn();
            ZombieState = ZombieStates.BurpTurn;
            ZombieEatSound.Stop();
        }
        /// <summary>
        /// Switching crypts here means the boss walks to the other crypt once OnBurpFinished
        /// returns it to Idle.
        /// </summary>
        void DoBurp()
        {
            ZombieState = ZombieStates.Burp;
            Burp.LoadAsForeground(CharacterNode, 0f, 0.1f, BurpDelegates, BurpTimes, true);
            SwitchCrypts();
        }
        /// <summary>
        /// Fires along the facing that the burp turn set up, which points away from the crypt just
        /// eaten.
        /// </summary>
        void OnBurpFire()
        {
            tempV.SetValue(CharacterNode.FacingDirection);
            BurpGun.Fire(tempV, Opponent.CharacterNode.PhysicsBody.XZConstraintTangent, Opponent.CharacterNode.PhysicsBody.Position);
        }
        void OnBurpFinished()
        {
            ZombieState = ZombieStates.Idle;
        }
        #endregion
        #region Getting Hit
        /// <summary>
        /// Hits only matter while walking or idle; any hit during attacks, eating, burping or an
        /// ongoing annoyance is ignored. The hit part's name chooses the reaction clip, and
        /// OnAnnoyedFinished restores the earlier state.
        /// </summary>
        protected override void IveBeenHit(string DamageName, int Power, MadPhysicsDefinitions.CollisionInfoClass CI, GameObject AttackSphere)
        {
            if (ZombieState != ZombieStates.Walk &&
                ZombieState != ZombieStates.Idle)
                return;
            PreAnnoyedZombieState = ZombieState;
            ZombieState = ZombieStates.Annoyed;
            if (DamageName == "Neck")
                AnnoyedAni_Yawn.LoadAsForeground(CharacterNode, 0.1f, 0.1f, OnAnnoyedFinishedDelegate, float.MaxValue);
            else if (DamageName == "Body")
            {
                // Next(2) returns 0 or 1, so a body hit picks scratch or yawn with equal chance.
                switch (Random.Next(2))
                {
                    case 0:
                        AnnoyedAni_Scratch.LoadAsForeground(CharacterNode, 0.1f, 0.1f, OnAnnoyedFinishedDelegate, float.MaxValue);
                        break;
                    case 1:
                        AnnoyedAni_Yawn.LoadAsForeground(CharacterNode, 0.1f, 0.1f, OnAnnoyedFinishedDelegate, float.MaxValue);
                        break;
                }
            }
            else if (DamageName == "Head")
                AnnoyedAni_Swat.LoadAsForeground(CharacterNode, 0.1f, 0.1f, OnAnnoyedFinishedDelegate, float.MaxValue);
            else
                throw new Exception("Unknown Damage : " + DamageName);
        }
        void OnAnnoyedFinished()
        {
            ZombieState = PreAnnoyedZombieState;
        }       
        #endregion
        #region Properties
        /// <summary>
        /// Returns null when DamagePMIndex is negative, which is its default of -1. Otherwise the
        /// node at that index is cast to GameParticleMachine, and the cast throws if the node has
        /// another type.
        /// </summary>
        public GameParticleMachine DamagePM
        {
            get 
            {
                if (DamagePMIndex < 0)
                    return null;
                return (GameParticleMachine)CollectionNodes[DamagePMIndex];
            }
        }
        #endregion
        #region Animations
        /// <summary>
        /// Only set by the binary-reader constructor and saved by Write.
        /// </summary>
        public int DamagePMIndex = -1;
        #endregion
        #region Object Creation & Core Functions
		public BossZombieController(GameInstance GameInstance)
            :base(GameInstance)
		{
			// The order of these calls fixes the indexes that VomitGun, SlapMelee and the other
			// accessors read. Reordering or inserting calls breaks those casts.
			AddObject_Instant(GameObject.Create(GameInstance,GameItemTypes.AnimatedBody, 
                new EntityNameStruct("Boss_FatZombie", "Enemys")));            
            AddObject_Instant(BaseCollection.Create(GameInstance, new EntityNameStruct("Vomit", "Gun\\Boss_FatZombie"), CollectionTypes.Gun));
            AddObject_Instant(BaseCollection.Create(GameInstance, new EntityNameStruct("SlapOfLove", "MeleeAttack\\Boss_FatZombie"), CollectionTypes.MeleeAttack));
            AddObject_Instant(BaseCollection.Create(GameInstance, new EntityNameStruct("Stomp", "MeleeAttack\\Boss_FatZombie"), CollectionTypes.MeleeAttack));
            AddObject_Instant(BaseCollection.Create(GameInstance, new EntityNameStruct("BellyFlop", "MeleeAttack\\Boss_FatZombie"), CollectionTypes.MeleeAttack));
            AddObject_Instant(BaseCollection.Create(GameInstance, new EntityNameStruct("Fart", "Gun\\Boss_FatZombie"), CollectionTypes.Gun));
            AddObject_Instant(BaseCollection.Create(GameInstance, new EntityNameStruct("Burp", "Gun\\Boss_FatZombie"), CollectionTypes.Gun));
            // OnLoad needs every child in place, because it connects the guns and initializes the
            // melee attacks by index.
            OnLoad();
		}
        public override CollectionTypes CollectionType
        {
            get { return CollectionTypes.BossZombie; }
        }
        /// <summary>
        /// Reading always gives true; any attempt to set it throws.
        /// </summary>
        public override bool TopLevel
        {
            get
            {
                return true;
            }
            set
            {
                throw new Exception("Setting Top Level Exception soie8y");
            }
        }
        public override bool IsVisibleByCamera
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Always reports itself visible and still lets each child run its own check.
        /// </summary>
        public override void VisibleCheck()
        {
            VisibleCheckResult = true;
            for (int i = 0; i < CollectionNodes.Length; i++)
                CollectionNodes[i].VisibleCheck();
        }
        /// <summary>
        /// Returns to Idle and closes the mouth to bombs. Both Initialize and BombHit call it.
        /// </summary>
        public void ResetMinor()
        {
            ZombieState = ZombieStates.Idle;
            MouthIsVulnerable = false;
        }
        /// <summary>
        /// Must be called before the boss acts, since Animate does nothing without an opponent. The
        /// scene must contain DestructableObject items named "Crypt_Left" and "Crypt_Right", or the
        /// casts fail. The first target is always the right crypt.
        /// </summary>
        public void Initialize(UserCharacter Opponent)
        {
            this.Opponent = Opponent;
            // The spawn position recorded here is where ResetComplete puts the boss back.
            InitialPosition.SetValue(Position);
            ResetMinor();
            Idle.LoadAsBackground(CharacterNode, 0.0f, true);
            CharacterNode.PhysicsBody.Frozen = false;
            CryptLeft = (DestructableObject)GameInstance.Scene["Crypt_Left"];
            CryptRight = (DestructableObject)GameInstance.Scene["Crypt_Right"];
            CurrentCrypt = CryptRight;
        }
        public bool IsDead = false;
        public bool IsFinal = false;
        /// <summary>
        /// Essentially allows me to reuse this level.
        /// </summary>
        public void ResetComplete()
        {
            // Clearing the opponent stops AI decisions until Initialize runs again.
            Opponent = null;
            IsDead = false;
            IsFinal = false;
            SetPosition(InitialPosition);
            SpeedTweak = 1.0f;
            OnSetSpeedTweak();
            // The body's transform is saved before Dispose so that the fresh body in slot 0 gets
            // the same placement.
            tempM.SetValue(CharacterNode.NonScaledTransform);
            CharacterNode.Dispose();
            CollectionNodes[0] = GameObject.Create(GameInstance, GameItemTypes.AnimatedBody, CharacterNode.ItemName);
            CharacterNode.SetNonScaledTransform(tempM);
            CharacterNode.ParentObject = this;
            VomitGun.Reset();
            SlapMelee.Reset();
            StompMelee.Reset();
            BellyMelee.Reset();
            FartGun.Reset();
            BurpGun.Reset();
            // OnLoad rebuilds the collision setup, mouth sphere, bomb counter and callback lists
            // for the new body.
            OnLoad();
        }
        /// <summary>
        /// A fixed value of 10 for every attack of this boss.
        /// </summary>
        public int AttackPower
        {
            get { return 10; }
        }
        /// <summary>
        /// These values go into the character dictionaries before loading. Named items saved with
        /// the character may then replace them.
        /// </summary>
        protected override void SetDefaultValues()
        {
            base.SetDefaultValues();
            #region Animations
            Idle = AnimationInfo.Empty;
            Walk = AnimationInfo.Empty;
            Vomit = AnimationInfo.Empty;
            Burp = AnimationInfo.Empty;
            LeftEat = AnimationInfo.Empty;
            RightEat = AnimationInfo.Empty;
            StandUp = AnimationInfo.Empty;
            MouthBombHit = AnimationInfo.Empty;
            Fart = AnimationInfo.Empty;
            DeadAni = AnimationInfo.Empty;

            AnnoyedAni_Swat = AnimationInfo.Empty;
            AnnoyedAni_Scratch = AnimationInfo.Empty;
            AnnoyedAni_Yawn = AnimationInfo.Empty;
            #endregion
            WalkSpeed = 5.0f;
            TurnSpeed = 0.5f;
            VomitTime = 0f;
            CryptPositionOffset = 0f;
            SpeedIncrement = 0.5f;

            VomitVulnerableStart = 0.0f;
            // An end time of 1000 is far past the other default times, so by default the mouth
            // stays open until the clip's finishing callback.
            VomitVulnerableEnd = 1000.0f;
            FartTime = 2.7f;
            BurpFireTime = 1.9f;
            BurpVulnerableStart = 0.7f;
            BurpVulnerableEnd = 1000.0f;
            // Stored as a float but truncated in OnLoad; 3.0 allows three mouth hits, and 3.7
            // would also give 3.
            BombKillCount = 3.0f;

            ZombieEatSound = new SoundWrapper(GameInstance, new EntityNameStruct());
            ZombieEatLeftStart = 4.0f;
            ZombieEatLeftEnd = 7.0f;
            ZombieEatRightStart = 3.5f;
            ZombieEatRightEnd = 5.0f;
            WalkSound = new SoundWrapper(GameInstance, new EntityNameStruct());
            WalkFootHitTime1 = 1.4f;
            WalkFootHitTime2 = 2.9f;
            BombRumbleTime = 1.5f;
            BombInitialSound = new SoundWrapper(GameInstance, new EntityNameStruct());
            BombRumbleSound = new SoundWrapper(GameInstance, new EntityNameStruct());
            BombExplodeSound = new SoundWrapper(GameInstance, new EntityNameStruct());
            BombExplodeTime = 3.0f;
            FallImpactSound = new SoundWrapper(GameInstance, new EntityNameStruct());
            FallImpactCameraShake = new CameraShakeClass();
            FallImpactTime = 3.4f;
            FallImpactVibration = new VibroClass();
            FinalTime = 3.0f;
        }

        /// <summary>
        /// Each property reads and writes one dictionary entry under its own name, so the getter
        /// throws until that key has been assigned, as SetDefaultValues does.
        /// </summary>
        public AnimationInfo Idle
        {
            get { return CharacterAnimations["Idle"]; }
            set { CharacterAnimations["Idle"] = value; }
        }
        public AnimationInfo Walk
        {
            get { return CharacterAnimations["Walk"]; }
            set { CharacterAnimations["Walk"] = value; }
        }
        public AnimationInfo LeftEat
        {
            get { return CharacterAnimations["LeftEat"]; }
            set { CharacterAnimations["LeftEat"] = value; }
        }
        public AnimationInfo RightEat
        {
            get { return CharacterAnimations["RightEat"]; }
            set { CharacterAnimations["RightEat"] = value; }
        }
        public AnimationInfo Vomit
        {
            get { return CharacterAnimations["Vomit"]; }
            set { CharacterAnimations["Vomit"] = value; }
        }
        public AnimationInfo Burp
        {
            get { return CharacterAnimations["Burp"]; }
            set { CharacterAnimations["Burp"] = value; }
        }
        public AnimationInfo Fart
        {
            get { return CharacterAnimations["Fart"]; }
            set { CharacterAnimations["Fart"] = value; }
        }
        public AnimationInfo MouthBombHit
        {
            get { return CharacterAnimations["MouthBombHit"]; }
            set { CharacterAnimations["MouthBombHit"] = value; }
        }
        public AnimationInfo StandUp
        {
            get { return CharacterAnimations["StandUp"]; }
            set { CharacterAnimations["StandUp"] = value; }
        }
        public AnimationInfo DeadAni
        {
            get { return CharacterAnimations["DeadAni"]; }
            set { CharacterAnimations["DeadAni"] = value; }
        }

        public AnimationInfo AnnoyedAni_Yawn
        {
            get { return CharacterAnimations["AnnoyedAni_Yawn"]; }
            set { CharacterAnimations["AnnoyedAni_Yawn"] = value; }
        }
        public AnimationInfo AnnoyedAni_Scratch
        {
            get { return CharacterAnimations["AnnoyedAni_Scratch"]; }
            set { CharacterAnimations["AnnoyedAni_Scratch"] = value; }
        }
        public AnimationInfo AnnoyedAni_Swat
        {
            get { return CharacterAnimations["AnnoyedAni_Swat"]; }
            set { CharacterAnimations["AnnoyedAni_Swat"] = value; }
        }

        /// <summary>
        /// Delay in seconds between the last bomb hit's finishing callback and IsFinal being set.
        /// </summary>
        public float FinalTime
        {
            get { return CharacterFloats["FinalTime"]; }
            set { CharacterFloats["FinalTime"] = value; }
        }
        public float WalkSpeed
        {
            get { return CharacterFloats["WalkSpeed"]; }
            set { CharacterFloats["WalkSpeed"] = value; }
        }
        public float TurnSpeed
        {
            get { return CharacterFloats["TurnSpeed"]; }
            set { CharacterFloats["TurnSpeed"] = value; }
        }
        public float VomitTime
        {
            get { return CharacterFloats["VomitTime"]; }
            set { CharacterFloats["VomitTime"] = value; }
        }
        public float FartTime
        {
            get { return CharacterFloats["FartTime"]; }
            set { CharacterFloats["FartTime"] = value; }
        }
        public float CryptPositionOffset
        {
            get { return CharacterFloats["CryptPositionOffset"]; }
            set { CharacterFloats["CryptPositionOffset"] = value; }
        }

        public float VomitVulnerableStart
        {
            get { return CharacterFloats["VomitVulnerableStart"]; }
            set { CharacterFloats["VomitVulnerableStart"] = value; }
        }
        public float VomitVulnerableEnd
        {
            get { return CharacterFloats["VomitVulnerableEnd"]; }
            set { CharacterFloats["VomitVulnerableEnd"] = value; }
        }
        public float BurpVulnerableStart
        {
            get { return CharacterFloats["BurpVulnerableStart"]; }
            set { CharacterFloats["BurpVulnerableStart"] = value; }
        }
        public float BurpVulnerableEnd
        {
            get { return CharacterFloats["BurpVulnerableEnd"]; }
            set { CharacterFloats["BurpVulnerableEnd"] = value; }
        }
        public float BurpFireTime
        {
            get { return CharacterFloats["BurpFireTime"]; }
            set { CharacterFloats["BurpFireTime"] = value; }
        }
        public float SpeedIncrement
        {
            get { return CharacterFloats["SpeedIncrement"]; }
            set { CharacterFloats["SpeedIncrement"] = value; }
        }
        public float BombKillCount
        {
            get { return CharacterFloats["BombKillCount"]; }
            set { CharacterFloats["BombKillCount"] = value; }
        }

        public SoundWrapper ZombieEatSound
        {
            get { return CharacterSounds["ZombieEatSound"]; }
            set { CharacterSounds["ZombieEatSound"] = value; }
        }
        public SoundWrapper BombInitialSound
        {
            get { return CharacterSounds["BombInitialSound"]; }
            set { CharacterSounds["BombInitialSound"] = value; }
        }
        public SoundWrapper BombRumbleSound
        {
            get { return CharacterSounds["BombRumbleSound"]; }
            set { CharacterSounds["BombRumbleSound"] = value; }
        }
        public SoundWrapper BombExplodeSound
        {
            get { return CharacterSounds["BombExplodeSound"]; }
            set { CharacterSounds["BombExplodeSound"] = value; }
        }
        public SoundWrapper FallImpactSound
        {
            get { return CharacterSounds["FallImpactSound"]; }
            set { CharacterSounds["FallImpactSound"] = value; }
        }
        public CameraShakeClass FallImpactCameraShake
        {
            get { return CharacterCameraShake["FallImpactCameraShake"]; }
            set { CharacterCameraShake["FallImpactCameraShake"] = value; }
        }
        public VibroClass FallImpactVibration
        {
            get { return CharacterVibration["FallImpactVibration"]; }
            set { CharacterVibration["FallImpactVibration"] = value; }
        }
        public float FallImpactTime
        {
            get { return CharacterFloats["FallImpactTime"]; }
            set { CharacterFloats["FallImpactTime"] = value; }
        }
        public float BombExplodeTime
        {
            get { return CharacterFloats["BombExplodeTime"]; }
            set { CharacterFloats["BombExplodeTime"] = value; }
        }
        public float BombRumbleTime
        {
            get { return CharacterFloats["BombRumbleTime"]; }
            set { CharacterFloats["BombRumbleTime"] = value; }
        }

        public float WalkFootHitTime1
        {
            get { return CharacterFloats["WalkFootHitTime1"]; }
            set { CharacterFloats["WalkFootHitTime1"] = value; }
        }
        public float WalkFootHitTime2
        {
            get { return CharacterFloats["WalkFootHitTime2"]; }
            set { CharacterFloats["WalkFootHitTime2"] = value; }
        }
        public SoundWrapper WalkSound
        {
            get { return CharacterSounds["WalkSound"]; }
            set { CharacterSounds["WalkSound"] = value; }
        }

        public float ZombieEatLeftStart
        {
            get { return CharacterFloats["ZombieEatLeftStart"]; }
            set { CharacterFloats["ZombieEatLeftStart"] = value; }
        }
        public float ZombieEatLeftEnd
        {
            get { return CharacterFloats["ZombieEatLeftEnd"]; }
            set { CharacterFloats["ZombieEatLeftEnd"] = value; }
        }
        public float ZombieEatRightStart
        {
            get { return CharacterFloats["ZombieEatRightStart"]; }
            set { CharacterFloats["ZombieEatRightStart"] = value; }
        }
        public float ZombieEatRightEnd
        {
            get { return CharacterFloats["ZombieEatRightEnd"]; }
            set { CharacterFloats["ZombieEatRightEnd"] = value; }
        }

        /// <summary>
        /// The casts assume the constructor's child order: Vomit, SlapOfLove, Stomp, BellyFlop,
        /// Fart, Burp at indexes 1 to 6.
        /// </summary>
        GunAttack VomitGun { get { return (GunAttack)CollectionNodes[1]; } }
        MeleeAttack SlapMelee { get { return (MeleeAttack)CollectionNodes[2]; } }
        MeleeAttack StompMelee { get { return (MeleeAttack)CollectionNodes[3]; } }
        MeleeAttack BellyMelee { get { return (MeleeAttack)CollectionNodes[4]; } }
        GunAttack FartGun { get { return (GunAttack)CollectionNodes[5]; } }
        GunAttack BurpGun { get { return (GunAttack)CollectionNodes[6]; } }
        /// <summary>
        /// The order sets the close-attack rotation, and AttackCount must match the number of
        /// members.
        /// </summary>
        enum MainAttacks
        {
            Vomit,
            Stomp,
            Slap,
            Belly
        }
        /// <summary>
        /// Hit is entered by BombHit and left through OnStandUpDone. Attacking ends through
        /// OnAttackFinished.
        /// </summary>
        enum ZombieStates
        {
            Idle,
            Walk,
            Turn,
            Attacking,
            Hit,
            Eat,
            BurpTurn,
            Burp,
            Annoyed
        }
        /// <summary>
        /// Runs after construction, after loading and after ResetComplete. It must follow the
        /// creation of every child, since it reads them by index.
        /// </summary>
        void OnLoad()
        {
            GenericSetup();
            CharacterNode.PhysicsBody.ClearAllowedCollision();
            CharacterNode.PhysicsBody.AddAllowedCollision((int)PhysicsTypes.Default);
            VomitGun.ConnectGun(CharacterNode);
            FartGun.ConnectGun(CharacterNode);
            BurpGun.ConnectGun(CharacterNode);
            if (DamagePM != null)
                DamagePM.Enabled = false;
            // The bomb counter is reloaded from the float tuning value each time, so a reset
            // restores the full count.
            BombHitCount = (int)BombKillCount;
            MouthDamageSphere = CharacterNode.GetDamageSphere("Mouth");
            MouthDamageSphere.ClearAllowedCollision();
            // The mouth sphere's allowed-collision list is cleared and set to type 4, and the
            // sphere itself gets type 4.
            MouthDamageSphere.AddAllowedCollision(4);
            MouthDamageSphere.PhysicsType = 4;
            SlapMelee.Initialize(CharacterNode);
            BellyMelee.Initialize(CharacterNode);
            StompMelee.Initialize(CharacterNode);
            InitializeDelegates();
            ZombieEatSound.DebugLoopTest();
            BombRumbleSound.DebugLoopTest();
        }
        /// <summary>
        /// Each callback list and its time list are parallel: the delegate at index i goes with the
        /// time at index i. The time values are copied into the lists here, so later edits to
        /// VomitTime, BurpFireTime, FartTime, the walk or bomb times take effect only when OnLoad
        /// runs again.
        /// </summary>
        void InitializeDelegates()
        {
            OnFinallyDel = OnFinally;
            #region Vomit Initialization
            // Vomit sequence: fire at VomitTime, open the mouth at VomitVulnerableStart, close it
            // at VomitVulnerableEnd, and finish the attack at float.MaxValue.
            VomitDelegates = new List<ForegroundAnimationTimeDelegateF>();
            VomitTimes = new List<float>();
            VomitDelegates.Add(OnVomit);
            VomitTimes.Add(VomitTime);
            VomitDelegates.Add(OnMouthVulnerableStart);
            VomitTimes.Add(VomitVulnerableStart);
            VomitDelegates.Add(OnMouthVulnerableEnd);
            VomitTimes.Add(VomitVulnerableEnd);
            VomitDelegates.Add(OnAttackFinished);
            VomitTimes.Add(float.MaxValue);
            #endregion
            #region Burp Initialization
            BurpDelegates = new List<ForegroundAnimationTimeDelegateF>();
            BurpTimes = new List<float>();
            BurpDelegates.Add(OnBurpFire);
            BurpTimes.Add(BurpFireTime);
            BurpDelegates.Add(OnMouthVulnerableStart);
            BurpTimes.Add(BurpVulnerableStart);
            BurpDelegates.Add(OnMouthVulnerableEnd);
            BurpTimes.Add(BurpVulnerableEnd);
            BurpDelegates.Add(OnBurpFinished);
            BurpTimes.Add(float.MaxValue);
            #endregion
            #region Fart Initialization
            FartDelegates = new List<ForegroundAnimationTimeDelegateF>();
            FartTimes = new List<float>();
            FartDelegates.Add(OnFart);
            FartTimes.Add(FartTime);
            FartDelegates.Add(OnAttackFinished);
            FartTimes.Add(float.MaxValue);
            #endregion
            #region MouthBombHit Delegates Initialization
            // Bomb-hit sequence: the initial sound gives way to a rumble, then the explosion, then
            // the fall impact with camera shake and vibration, then OnBombHitDone.
            BombHitDelegates = new List<ForegroundAnimationTimeDelegateF>();
            BombHitTimes = new List<float>();
            BombHitDelegates.Add(OnBombRumble);
            BombHitTimes.Add(BombRumbleTime);
            BombHitDelegates.Add(OnBombExplode);
            BombHitTimes.Add(BombExplodeTime);
            BombHitDelegates.Add(OnBombHitImpact);
            BombHitTimes.Add(FallImpactTime);
            BombHitDelegates.Add(OnBombHitDone);
            BombHitTimes.Add(float.MaxValue);
            #endregion

            #region Walk Delegates Initialization
            // Two footstep sounds per walk cycle, at WalkFootHitTime1 and WalkFootHitTime2.
            WalkDelegates = new List<ForegroundAnimationTimeDelegateF>();
            WalkTimes = new List<float>();
            WalkDelegates.Add(OnWalkSound);
            WalkTimes.Add(WalkFootHitTime1);
            WalkDelegates.Add(OnWalkSound);
            WalkTimes.Add(WalkFootHitTime2);
            #endregion

            #region Eat Delegates Initialization
            // DoEat overwrites the first two times on each eat. The third entry must stay at
            // float.MaxValue so that OnEatFinished comes last.
            EatDelegates = new List<ForegroundAnimationTimeDelegateF>();
            EatTimes = new List<float>();
            EatDelegates.Add(OnEatSoundBegin);
            EatTimes.Add(0f);
            EatDelegates.Add(OnEatSoundEnd);
            EatTimes.Add(float.MaxValue);
            EatDelegates.Add(OnEatFinished);
            EatTimes.Add(float.MaxValue);
            #endregion
            OnAttackFinishedDelegate = OnAttackFinished;
            OnStandUpDoneDelegate = OnStandUpDone;
            OnAnnoyedFinishedDelegate = OnAnnoyedFinished;            
        }
        /// <summary>
        /// Single delegates used with the overloads of LoadAsForeground that take one callback.
        /// </summary>
        ForegroundAnimationTimeDelegateF OnStandUpDoneDelegate;
        ForegroundAnimationTimeDelegateF OnAttackFinishedDelegate;
        ForegroundAnimationTimeDelegateF OnAnnoyedFinishedDelegate;

        EventTimerElapsedDelegateF OnFinallyDel;


        List<ForegroundAnimationTimeDelegateF> VomitDelegates;
        List<float> VomitTimes;

        List<ForegroundAnimationTimeDelegateF> BurpDelegates;
        List<float> BurpTimes;

        List<ForegroundAnimationTimeDelegateF> FartDelegates;
        List<float> FartTimes;

        List<ForegroundAnimationTimeDelegateF> BombHitDelegates;
        List<float> BombHitTimes;

        List<ForegroundAnimationTimeDelegateF> WalkDelegates;
        List<float> WalkTimes;

        List<ForegroundAnimationTimeDelegateF> EatDelegates;
        List<float> EatTimes;
		/// <summary>
		/// Only DamagePMIndex is read here, after the base constructor has read its own data, and
		/// OnLoad then wires everything up.
		/// </summary>
		public BossZombieController(GameInstance GameInstance, System.IO.BinaryReader breader, 
            EntityNameStruct ItemName)
			: base(GameInstance, breader, ItemName)
		{
            DamagePMIndex = breader.ReadInt32();
            OnLoad();
        }
		/// <summary>
		/// Writes in the same order the reading constructor uses, base data first and then
		/// DamagePMIndex. The two must stay in step.
		/// </summary>
		public override void Write(System.IO.BinaryWriter bwriter)
		{
			base.Write(bwriter);
            bwriter.Write(DamagePMIndex);

		}
        #endregion
        #region Collision Checks
        /// <summary>
        /// Only contacts on the mouth sphere are checked, and a hit counts only when the other
        /// object's parent is a BombAttack and the mouth is open.
        /// </summary>
        public override void OnCollisionBegin(PhysicsBody HitNode, GameObject GameObject, List<MadPhysicsDefinitions.CollisionInfoClass> Info)
        {
            base.OnCollisionBegin(HitNode, GameObject, Info);
            if (HitNode == MouthDamageSphere)
            {
                if (GameObject.ParentObject is BombAttack &&
                    MouthIsVulnerable)
                    BombHit((BombAttack)GameObject.ParentObject);
            }
        }
        /// <summary>
        /// The bomb is consumed and the mouth is closed first, so another bomb cannot score during
        /// this hit. Animation speed returns to 1 for the hit sequence. The interrupted clip's
        /// pending callbacks are cleared so that callbacks such as OnAttackFinished or
        /// OnBurpFinished cannot pull the boss out of Hit.
        /// </summary>
        void BombHit(BombAttack Bomb)
        {
            Bomb.Deactivate();
            ResetMinor();
            Idle.LoadAsBackground(CharacterNode, 0, false);
            ZombieState = ZombieStates.Hit;
            CharacterNode.SetAnimationSpeedTweak(1.0f);
            BombHitCount--;
            CharacterNode.ClearForegroundAnimationCallbacks();

            MouthBombHit.LoadAsForeground(CharacterNode, 0.3f, 0f, BombHitDelegates, BombHitTimes, false);
            BombInitialSound.Reset();
            BombInitialSound.Play(false, true);
            // The death clip is loaded as the background under the hit clip. OnBombHitDone then
            // decides between the final timer and standing up.
            if (BombHitCount <= 0)
            {
                DeadAni.LoadAsBackground(CharacterNode, 0, false);
                IsDead = true;
            }
        }
        #region Delegates
        void OnBombRumble()
        {
            BombInitialSound.Stop();
            BombRumbleSound.Play(true);
        }
        void OnBombExplode()
        {
            BombRumbleSound.Stop();
            BombExplodeSound.Reset();
            BombExplodeSound.Play(false);
        }
        void OnBombHitImpact()
        {
            FallImpactSound.Reset();
            FallImpactSound.Play(false);
            GameInstance.Scene.CameraShake(FallImpactCameraShake);
            GameInstance.Scene.Vibrate(FallImpactVibration);
        }
        /// <summary>
        /// On the last hit, IsFinal is set FinalTime seconds later by the event timer. Otherwise
        /// the boss stands up and OnStandUpDone returns it to Idle.
        /// </summary>
        void OnBombHitDone()
        {
            if (BombHitCount <= 0)
            {
                GameInstance.EventTimer.AddEvent(OnFinallyDel,FinalTime);
            }
            else
                StandUp.LoadAsForeground(CharacterNode, 0f, 0.3f, OnStandUpDoneDelegate, float.MaxValue, true);
        }
        void OnFinally()
        {
            IsFinal = true;
        }
        void OnStandUpDone()
        {
            // With SpeedIncrement 0.5, SpeedTweak goes from 1.0 to 1.5 after the first survived
            // hit and to 2.0 after the second.
            SpeedTweak += SpeedIncrement;
            OnSetSpeedTweak();
            ZombieState = ZombieStates.Idle;
        }
        #endregion
        #region Speed Tweak
        /// <summary>
        /// Only the animation speed is pushed to the body here. Walking and turning read SpeedTweak
        /// directly each frame.
        /// </summary>
        void OnSetSpeedTweak()
        {
            CharacterNode.SetAnimationSpeedTweak(SpeedTweak);
        }        
        #endregion
        #region Vulnerable In Mouth stuff

        /// <summary>
        /// Opened and closed only by the vomit and burp callback lists. ResetMinor and BombHit also
        /// close it.
        /// </summary>
        void OnMouthVulnerableStart()
        {
            MouthIsVulnerable = true;
        }
        void OnMouthVulnerableEnd()
        {
            MouthIsVulnerable = false;
        }
        #endregion
        bool MouthIsVulnerable = false;
        /// <summary>
        /// Set from BombKillCount in OnLoad and decreased once per mouth bomb hit; at zero or below
        /// the boss dies.
        /// </summary>
        int BombHitCount = 0;
        #endregion
    }
}
