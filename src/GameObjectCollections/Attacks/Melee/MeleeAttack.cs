/*
 * Runs one melee swing for an animated body. A small physics volume, held as the first collection
 * node, is attached to a named connection on the body and switched on and off at set times of a
 * foreground attack animation. An optional particle machine and two timed effect events are driven
 * the same way. Attack loads the animation with parallel callback and time lists built in Init,
 * and the callbacks act until OnFinished marks the swing done. Impact effects play once per swing,
 * settings go to and from a binary stream in one fixed order, and Initialize must bind a body
 * before Attack.
 */
namespace GameObjectCollections.Attacks.Melee
{
  using Base3DWrappers;
  using GameObjectCollections;
  using GameObjects;
  using GameObjects.Entity;
  using GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume;
  using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
  using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;
  using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine;
  using MadPhysicsDefinitions.Bodies;
  using MadPhysicsDefinitions.Primitives;
  using System;
  using System.Collections.Generic;
  using System.IO;

  public class MeleeAttack : BaseCollection, AttackInterface
  {
    /// <summary>
    /// Raw power before scaling; AttackPower multiplies it by PowerMultiplyer and truncates toward
    /// zero.
    /// </summary>
    protected int attackPower = 1;
    /// <summary>
    /// Callbacks for the attack animation, paired by index with AttackTimes; Init fills both lists
    /// in the same order so each callback lines up with its time.
    /// </summary>
    private List<ForegroundAnimationTimeDelegateF> AttackDelegates;
    private List<float> AttackTimes;
    protected AnimationInfo AttackAnimation = AnimationInfo.Empty;
    protected string ConnectionName;
    protected MatrixClass ParticleOffset;
    protected float AttackStartTime;
    protected float AttackEndTime = 1000;
    protected float ParticlesStartTime;
    protected float ParticlesEndTime = 1000;
    /// <summary>
    /// A negative index means no particle machine: ParticleMachine returns null and ParticleOffset
    /// is neither read nor written.
    /// </summary>
    protected int ParticleIndex = -1;
    public float Event1Time = 0;
    public SoundWrapper Event1Sound = null;
    public VibroClass Event1Vibrate = null;
    public CameraShakeClass Event1CameraShake = null;
    public float Event2Time = 0;
    public SoundWrapper Event2Sound = null;
    public VibroClass Event2Vibrate = null;
    public CameraShakeClass Event2CameraShake = null;

    public SoundWrapper ImpactSound = null;
    public VibroClass ImpactVibrate = null;
    public CameraShakeClass ImpactCameraShake = null;
    protected GameAnimatedBody Body;

    internal AttackTeams attackTeam;
    public float PowerMultiplyer = 1;

    /// <summary>
    /// Takes every setting from another attack; the sound, vibration and camera shake fields end up
    /// referring to the same objects as the source's.
    /// </summary>
    public MeleeAttack(MeleeAttack BaseAttack)
      : base(BaseAttack)
    {
      this.ConnectionName = BaseAttack.ConnectionName;
      this.attackPower = BaseAttack.attackPower;
      this.AttackStartTime = BaseAttack.AttackStartTime;
      this.AttackEndTime = BaseAttack.AttackEndTime;
      this.ParticlesStartTime = BaseAttack.ParticlesStartTime;
      this.ParticlesEndTime = BaseAttack.ParticlesEndTime;
      this.AttackAnimation = BaseAttack.AttackAnimation;
      this.ParticleIndex = BaseAttack.ParticleIndex;
      this.ParticleOffset = BaseAttack.ParticleOffset;
      this.Event1Time = BaseAttack.Event1Time;
      this.Event1Sound = BaseAttack.Event1Sound;
      this.Event1Vibrate = BaseAttack.Event1Vibrate;
      this.Event1CameraShake = BaseAttack.Event1CameraShake;
      this.Event2Time = BaseAttack.Event2Time;
      this.Event2Sound = BaseAttack.Event2Sound;
      this.Event2Vibrate = BaseAttack.Event2Vibrate;
      this.Event2CameraShake = BaseAttack.Event2CameraShake;
      this.ImpactSound = BaseAttack.ImpactSound;
      this.ImpactVibrate = BaseAttack.ImpactVibrate;
      this.ImpactCameraShake = BaseAttack.ImpactCameraShake;
      // Init must run after the times are copied, because it reads AttackStartTime and the other
      // times into AttackTimes at that moment.
      this.Init();
    }

    /// <summary>
    /// Field order here must match Write exactly. Each optional effect is preceded by a boolean
    /// flag, and within each group the order is vibration, camera shake, then sound.
    /// </summary>
    public MeleeAttack(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName)
      : base(GameInstance, breader, ItemName)
    {
      this.ConnectionName = breader.ReadString();
      this.attackPower = breader.ReadInt32();
      this.AttackStartTime = breader.ReadSingle();
      this.AttackEndTime = breader.ReadSingle();
      this.ParticlesStartTime = breader.ReadSingle();
      this.ParticlesEndTime = breader.ReadSingle();
      this.AttackAnimation = new AnimationInfo(breader);
      this.ParticleIndex = breader.ReadInt32();
      // The offset matrix is in the stream only when a particle node exists, matching the same
      // test in Write.
      if (this.ParticleIndex >= 0)
      {
        this.ParticleOffset = Utilities.SerialUtilities.ReadMatrix(breader);
      }
      this.Event1Time = breader.ReadSingle();
      if (breader.ReadBoolean())
      {
        this.Event1Vibrate = new VibroClass(breader);
      }
      if (breader.ReadBoolean())
      {
        this.Event1CameraShake = new CameraShakeClass(breader);
      }
      if (breader.ReadBoolean())
      {
        this.Event1Sound = new SoundWrapper(breader, GameInstance);
      }
      this.Event2Time = breader.ReadSingle();
      if (breader.ReadBoolean())
      {
        this.Event2Vibrate = new VibroClass(breader);
      }
      if (breader.ReadBoolean())
      {
        this.Event2CameraShake = new CameraShakeClass(breader);
      }
      if (breader.ReadBoolean())
      {
        this.Event2Sound = new SoundWrapper(breader, GameInstance);
      }

      if (breader.ReadBoolean())
      {
        this.ImpactVibrate = new VibroClass(breader);
      }
      if (breader.ReadBoolean())
      {
        this.ImpactCameraShake = new CameraShakeClass(breader);
      }
      if (breader.ReadBoolean())
      {
        this.ImpactSound = new SoundWrapper(breader, GameInstance);
      }
      this.Init();
    }

    /// <summary>
    /// Writes after base.Write so the stream starts with the base collection data, which the
    /// reading constructor consumes through its base call.
    /// </summary>
    public override void Write(BinaryWriter bwriter)
    {
      base.Write(bwriter);
      bwriter.Write(this.ConnectionName);
      bwriter.Write(this.attackPower);
      bwriter.Write(this.AttackStartTime);
      bwriter.Write(this.AttackEndTime);
      bwriter.Write(this.ParticlesStartTime);
      bwriter.Write(this.ParticlesEndTime);
      this.AttackAnimation.Write(bwriter);
      bwriter.Write(this.ParticleIndex);
      if (this.ParticleIndex >= 0)
      {
        Utilities.SerialUtilities.Write(bwriter, this.ParticleOffset);
      }
      bwriter.Write(this.Event1Time);
      // A null effect is written as a lone false; a present one as true followed by its own data,
      // which the reading constructor turns back into null or a new object.
      if (this.Event1Vibrate == null)
      {
        bwriter.Write(false);
      }
      else
      {
        bwriter.Write(true);
        this.Event1Vibrate.Write(bwriter);
      }
      if (this.Event1CameraShake == null)
      {
        bwriter.Write(false);
      }
      else
      {
        bwriter.Write(true);
        this.Event1CameraShake.Write(bwriter);
      }
      if (this.Event1Sound == null)
      {
        bwriter.Write(false);
      }
      else
      {
        bwriter.Write(true);
        this.Event1Sound.Write(bwriter);
      }
      bwriter.Write(this.Event2Time);
      if (this.Event2Vibrate == null)
      {
        bwriter.Write(false);
      }
      else
      {
        bwriter.Write(true);
        this.Event2Vibrate.Write(bwriter);
      }
      if (this.Event2CameraShake == null)
      {
        bwriter.Write(false);
      }
      else
      {
        bwriter.Write(true);
        this.Event2CameraShake.Write(bwriter);
      }
      if (this.Event2Sound == null)
      {
        bwriter.Write(false);
      }
      else
      {
        bwriter.Write(true);
        this.Event2Sound.Write(bwriter);
      }
      if (this.ImpactVibrate == null)
      {
        bwriter.Write(false);
      }
      else
      {
        bwriter.Write(true);
        this.ImpactVibrate.Write(bwriter);
      }
      if (this.ImpactCameraShake == null)
      {
        bwriter.Write(false);
      }
      else
      {
        bwriter.Write(true);
        this.ImpactCameraShake.Write(bwriter);
      }
      if (this.ImpactSound == null)
      {
        bwriter.Write(false);
      }
      else
      {
        bwriter.Write(true);
        this.ImpactSound.Write(bwriter);
      }
    }

    /// <summary>
    /// Builds a fresh attack whose first node is a 0.1 sized sphere volume; adding it here is what
    /// makes it CollectionNodes[0], the node AttackSphere casts to.
    /// </summary>
    public MeleeAttack(GameInstance GameInstance)
      : base(GameInstance)
    {
      this.AddObject_Instant(AttackUtilities.CreateAttackSphere(GameInstance, Vector3Class.Create(.1f, .1f, .1f), PrimitiveTypes.Sphere));
      this.Init();
    }

    /// <summary>
    /// Setting Enabled switches off the sphere and particles and marks the attack finished. The
    /// method then rebuilds the seven callback and time pairs and sets the sphere's collision
    /// filter.
    /// </summary>
    protected void Init()
    {
      this.Enabled = true;

      this.AttackDelegates = new List<ForegroundAnimationTimeDelegateF>();
      this.AttackTimes = new List<float>();
      this.AttackDelegates.Add(new ForegroundAnimationTimeDelegateF(this.OnAttackBegin));
      this.AttackTimes.Add(this.AttackStartTime);
      this.AttackDelegates.Add(new ForegroundAnimationTimeDelegateF(this.OnAttackEnd));
      this.AttackTimes.Add(this.AttackEndTime);
      this.AttackDelegates.Add(new ForegroundAnimationTimeDelegateF(this.OnParticlesBegin));
      this.AttackTimes.Add(this.ParticlesStartTime);
      this.AttackDelegates.Add(new ForegroundAnimationTimeDelegateF(this.OnParticlesEnd));
      this.AttackTimes.Add(this.ParticlesEndTime);
      this.AttackDelegates.Add(new ForegroundAnimationTimeDelegateF(this.OnEvent1));
      this.AttackTimes.Add(this.Event1Time);
      this.AttackDelegates.Add(new ForegroundAnimationTimeDelegateF(this.OnEvent2));
      this.AttackTimes.Add(this.Event2Time);

      // OnFinished is paired with float.MaxValue, so its time is not below any other trigger time;
      // it is the only callback that sets finished and calls the caller's completion delegate.
      this.AttackDelegates.Add(new ForegroundAnimationTimeDelegateF(this.OnFinished));
      this.AttackTimes.Add(float.MaxValue);

      this.InitAttackSphere();
    }

    /// <summary>
    /// Setting true turns the collection on but keeps the sphere and particles off until their
    /// begin callbacks run. Either value sets finished, so Reset, which sets false, also makes
    /// Finished report true.
    /// </summary>
    public override bool Enabled
    {
      get
      {
        return base.Enabled;
      }
      set
      {
        base.Enabled = value;
        if (value)
        {
          this.AttackSphere.Enabled = false;
          if (this.ParticleMachine != null)
          {
            this.ParticleMachine.Enabled = false;
          }
        }
        this.finished = true;
      }
    }

    /// <summary>
    /// Example: attackPower 3 with PowerMultiplyer 1.5 gives 4.5, which the int cast truncates to
    /// 4.
    /// </summary>
    public int AttackPower
    {
      get { return (int)(attackPower * PowerMultiplyer); }
    }

    protected GameEmptyPhysicsVolume AttackSphere
    {
      get
      {
        // Assumes node 0 is a GameEmptyPhysicsVolume; any other first node makes this cast throw
        // InvalidCastException.
        return (GameEmptyPhysicsVolume)this.CollectionNodes[0];
      }
    }

    protected GameParticleMachine ParticleMachine
    {
      get
      {
        if (this.ParticleIndex < 0)
        {
          return null;
        }
        return (GameParticleMachine)this.CollectionNodes[this.ParticleIndex];
      }
    }

    public override CollectionTypes CollectionType
    {
      get { return CollectionTypes.MeleeAttack; }
    }

    /// <summary>
    /// Must be called before Attack, which uses Body for the animation and for the sphere's
    /// connection point; the animation is loaded only when IsValid reports it valid.
    /// </summary>
    public void Initialize(GameAnimatedBody Body)
    {
      this.Body = Body;
      if (this.AttackAnimation.IsValid(GameInstance))
      {
        Body.LoadAnimation(AttackAnimation.Animation);
      }
    }

    public AttackTeams AttackTeam
    {
      get { return attackTeam; }
    }

    /// <summary>
    /// Collision mode combines Translate and RayTest, and the allowed-collision list is cleared and
    /// then given only the DamageSphere physics type.
    /// </summary>
    protected void InitAttackSphere()
    {
      this.AttackSphere.PhysicsBody.CollisionMode = MadPhysicsDefinitions.Bodies.CollisionModes.Translate | MadPhysicsDefinitions.Bodies.CollisionModes.RayTest;
      this.AttackSphere.PhysicsBody.ClearAllowedCollision();
      this.AttackSphere.PhysicsBody.AddAllowedCollision((int)PhysicsTypes.DamageSphere);
    }

    public void Reset()
    {
      this.Enabled = false;
    }

    public override void Dispose()
    {
      base.Dispose();
      if (this.Event1Sound != null)
      {
        this.Event1Sound.Dispose();
      }
      if (this.Event2Sound != null)
      {
        this.Event2Sound.Dispose();
      }

      if (this.ImpactSound != null)
      {
        this.ImpactSound.Dispose();
      }
    }

    public void Attack()
    {
      this.Attack(null);
    }

    public void Attack(ForegroundAnimationTimeDelegateF AttackFinishedDelegate)
    {
      this.Attack(AttackFinishedDelegate, 0, 0, true);
    }

    /// <summary>
    /// Stores the completion delegate for OnFinished, starts the attack animation as foreground
    /// with the callback lists, and attaches the sphere to the named connection with an identity
    /// offset. Clearing finished and impact_active lets Finished report the swing as running and
    /// lets one impact play in it.
    /// </summary>
    public void Attack(ForegroundAnimationTimeDelegateF AttackFinishedDelegate, float mergeIn, float mergeOut, bool killFG)
    {
      this.AttackFinishedDelegate = AttackFinishedDelegate;
      this.AttackAnimation.LoadAsForeground(this.Body, mergeIn, mergeOut, this.AttackDelegates, this.AttackTimes, killFG);
      tempM.SetAs_Identity();
      this.AttackSphere.Connect(this.Body.GetConnection(this.ConnectionName), tempM);
      this.finished = false;
      this.impact_active = false;
    }

    ForegroundAnimationTimeDelegateF AttackFinishedDelegate = null;

    /// <summary>
    /// Plays only the effects that are set; vibration goes to this collection's ControllerIndex and
    /// camera shake goes through the scene.
    /// </summary>
    private void OnEvent1()
    {
      if (Event1Sound != null)
      {
        Event1Sound.Reset();
        Event1Sound.Play(false);
      }
      if (Event1Vibrate != null)
      {
        GameInstance.Scene.Vibrate(this.ControllerIndex, this.Event1Vibrate);
      }

      if (Event1CameraShake != null)
      {
        GameInstance.Scene.CameraShake(this.Event1CameraShake);
      }

    }

    private void OnEvent2()
    {
      if (Event2Sound != null)
      {
        Event2Sound.Reset();
        Event2Sound.Play(false);
      }

      if (Event2Vibrate != null)
      {
        GameInstance.Scene.Vibrate(this.ControllerIndex, this.Event2Vibrate);
      }

      if (Event2CameraShake != null)
      {
        GameInstance.Scene.CameraShake(this.Event2CameraShake);
      }

    }

    /// <summary>
    /// Enables the sphere and reconnects it to the named connection so it follows the body from the
    /// start of the hit window.
    /// </summary>
    private void OnAttackBegin()
    {
      this.AttackSphere.Enabled = true;
      this.AttackSphere.Connect(this.Body.GetConnection(this.ConnectionName), tempM);
    }

    private void OnAttackEnd()
    {
      this.AttackSphere.Enabled = false;
    }

    /// <summary>
    /// Resets before enabling so each swing starts its particles afresh; with no particle node both
    /// particle callbacks do nothing.
    /// </summary>
    private void OnParticlesBegin()
    {
      if (ParticleMachine == null)
      {
        return;
      }
      this.ParticleMachine.Reset();
      this.ParticleMachine.Enabled = true;
    }

    private void OnParticlesEnd()
    {
      if (ParticleMachine == null)
      {
        return;
      }
      this.ParticleMachine.Enabled = false;
    }

    /// <summary>
    /// The completion delegate may be null, as the parameterless Attack passes null.
    /// </summary>
    protected void OnFinished()
    {
      this.finished = true;
      if (AttackFinishedDelegate != null)
      {
        AttackFinishedDelegate();
      }
    }

    /// <summary>
    /// Ignores hits while disposed or outside the begin to end window, hits on the same top-level
    /// object, and animated bodies that are not characters. The first qualifying hit in a swing
    /// plays the impact sound, camera shake and vibration; later hits find impact_active already
    /// set.
    /// </summary>
    public override void OnCollisionBegin(PhysicsBody HitBody, GameObject GameObject, List<MadPhysicsDefinitions.CollisionInfoClass> Info)
    {
      if (this.Disposed || !this.AttackSphere.Enabled)
      {
        return;
      }

      if (GameObject.TopLevelParent == this.TopLevelParent)
      {
        return;//don't melee yourself
      }

      if (GameObject.ItemType == GameItemTypes.AnimatedBody)
      {
        if (GameObject.AsPhysicsEntity.PhysicsBody.PhysicsType != (int)PhysicsTypes.Character)
        {
          return;//not a player in game,its the camera
        }
      }

      if (HitBody == AttackSphere.PhysicsBody)
      {
        if (!impact_active)
        {
          impact_active = true;
          if (this.ImpactSound != null)
          {
            this.ImpactSound.Reset();
            this.ImpactSound.Play(false);
          }

          if (this.ImpactCameraShake != null)
          {
            GameInstance.Scene.CameraShake(this.ImpactCameraShake);
          }

          if (this.ImpactVibrate != null)
          {
            GameInstance.Scene.Vibrate(this.ControllerIndex, this.ImpactVibrate);
          }
        }
      }
      else
      {
        // Any HitBody other than the sphere's own body is treated as an error and throws.
        throw new Exception("Projectile Logic Error asd8u98");
      }

    }

    /// <summary>
    /// True before the first attack, after OnFinished, and after any Enabled assignment; false only
    /// from Attack until one of those.
    /// </summary>
    public bool Finished
    {
      get { return this.finished; }
    }
    private bool impact_active;
    private bool finished = true;
  }
}
