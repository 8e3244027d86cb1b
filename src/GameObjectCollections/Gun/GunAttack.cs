/*
 * Runs one gun: it owns a gun accessory, a loaded projectile used as a template, a pool of cloned
 * projectiles and optional muzzle effects, and it launches projectiles from a connection on a base
 * body. Single shots go from Fire or Fire_NoDir through both SubFire overloads, which take
 * projectiles from the pool, spread them into a fan, launch them and trigger sound, light, flare,
 * vibration and camera shake. Auto and burst fire keep direction, timing, heat and burst state in
 * fields that BeginAutoFire, BurstCheck and EndAutoFire set and Animate advances each frame. Init
 * must run after the node indices are known, because it builds the pool. The binary reader
 * constructor reads fields in exactly the order Write writes them, and Write leaves out the pooled
 * clones.
 */
using System;
using System.Collections.Generic;
using GameObjects.Entity.PhysicsEntity;
using Base3DWrappers;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Light;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Connections;
using Utilities;
using MadPhysicsDefinitions;
using System.IO;
using MadPhysicsDefinitions.Bodies;
using GameObjectCollections.Accessory;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
namespace GameObjectCollections.Gun
{
    using Projectile = GameObjectCollections.Attacks.Projectile;
    /// <summary>
    /// A collection whose nodes are looked up by the stored index fields; an index of -1 means that
    /// part is absent, and the matching property then returns null.
    /// </summary>
    public class GunAttack : BaseCollection
    {
        /// <summary>
        /// Seconds spent so far in the warm-up ramp of the current auto fire; BeginAutoFire sets it
        /// back to 0.
        /// </summary>
        protected float auto_initial_firetimer;
        protected float _current_Auto_FireRate;
        /// <summary>
        /// Seconds between auto shots, not shots per second, since Animate compares it with an
        /// accumulated time; for a GunTurret the read value is never below the current wave's
        /// Turret_MinFireRate.
        /// </summary>
        protected float current_Auto_FireRate
        {
            get
            {
                if (this is GameObjectCollections.Turret.GunTurret)
                    return Math.Max(_current_Auto_FireRate, SurvivalWaves.CurrentWave.Turret_MinFireRate);
                else
                    return _current_Auto_FireRate;
            }
            set
            {
                _current_Auto_FireRate = value;
            }
        }
        /// <summary>
        /// Heat in the range 0 to 1; at 1 the gun is overheated and Animate stops firing auto
        /// shots.
        /// </summary>
        protected float currentAutoHeat;
        protected bool auto_firing_finished;// stop auto firing has happened
        /// <summary>
        /// Shots fired so far in the current burst, compared against SemiAutoBurstCount.
        /// </summary>
        protected int burstcount;
        /// <summary>
        /// Seconds left before the next burst shot; while it is above 0, Animate neither fires nor
        /// advances the auto timer.
        /// </summary>
        protected float burstdelay;
        float auto_firetimer;
        /// <summary>
        /// auto_firing is set by BeginAutoFire and cleared by EndAutoFire or Reset; burst_firing is
        /// set by BurstCheck and cleared when the burst completes or is cancelled.
        /// </summary>
        bool auto_firing;
        bool burst_firing;
        /// <summary>
        /// Copies of the last aim given to BeginAutoFire, UpdateAutoFire or BurstCheck; Animate
        /// fires every auto and burst shot with these.
        /// </summary>
        Vector3Class auto_Direction = Vector3Class.Create();
        Vector3Class auto_XZPathTangent = Vector3Class.Create();
        Vector3Class auto_PathPoint = Vector3Class.Create();
        public float PowerMultiplyer = 1f;
        protected bool UseBaseBodyGlobalSphere=false;
        /// <summary>
        /// Pool of projectiles; slot 0 is the loaded Projectile node itself and every other slot
        /// holds a clone that Init appends to CollectionNodes.
        /// </summary>
        Projectile.ProjectileAttack[] ProjectileCache;
        /// <summary>
        /// Slot where the next pool search starts, so slots are used in rotation instead of always
        /// from slot 0.
        /// </summary>
        int lastProjectile = 0;
        /// <summary>
        /// Per-shot buffer with SimultaneousProjectileCount slots; SubFire refills it on every
        /// shot, and a slot is null when the pool had nothing free.
        /// </summary>
        Projectile.ProjectileAttack[] SimulAttacks;
        public GameObjectCollections.Attacks.AttackTeams AttackTeam;

        #region Collection Tree
        #region Visual
        protected string ProjectileConnection;
        protected SoundWrapper FireSound;
        protected float Auto_InitialFireDelay = 0f;
        protected MatrixClass Auto_OverHeatPMOffset;
        /// <summary>
        /// Gets the this gun's overheat particle machine.
        /// </summary>
        protected GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine.GameParticleMachine OverHeatPM
        {
            get
            {
                if (Auto_OverHeatPMIndex < 0)
                    return null;
                else
                    return (GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine.GameParticleMachine)CollectionNodes[Auto_OverHeatPMIndex];
            }
        }
        #endregion
        #endregion
        protected SoundWrapper Auto_BGFireSound;
        protected SoundWrapper Auto_EndSound;
        protected float SimultaneousProjectileAngle;
        protected float SemiAutoBurstDelay;
        /// <summary>
        /// Shots per burst; a value of 1 or less means BurstCheck never starts a burst, and for a
        /// GunTurret the value is capped at the current wave's Turret_MaxBurstCount.
        /// </summary>
        public int SemiAutoBurstCount
        {
            get
            {
                if (this is GameObjectCollections.Turret.GunTurret)
                    return Math.Min(_SemiAutoBurstCount, SurvivalWaves.CurrentWave.Turret_MaxBurstCount);
                else
                    return _SemiAutoBurstCount;
            }
        }


        /// <summary>
        /// Scratch vectors reused by the firing methods, so their contents are only meaningful
        /// within a single call.
        /// </summary>
        Vector3Class dir = Vector3Class.Create();
        Vector3Class pos=Vector3Class.Create();
        Vector3Class Direction = Vector3Class.Create();
        Vector3Class OffsetDirection = Vector3Class.Create();
        Vector3Class subdir = Vector3Class.Create();
        Vector3Class subpos = Vector3Class.Create();
        Vector3Class vel = Vector3Class.Create();
        /// <summary>
        /// Yaw, pitch and roll applied to the local +X axis before the connection transform, which
        /// gives the muzzle's forward direction in GetFireDirection.
        /// </summary>
        protected Vector3Class FireDirectionOffset = Vector3Class.Create();

        protected MatrixClass ParticleOffset;
        protected MatrixClass FlareOffset;

        protected GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine.GameParticleMachine ParticleMachine
        {
            get
            {
                if (ParticleMachineIndex >= 0)
                    return (GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine.GameParticleMachine)CollectionNodes[ParticleMachineIndex];
                else
                    return null;
            }
        }
        protected GameRigidBody FlareObj
        {
            get
            {
                if (FlareIndex >= 0)
                    return (GameRigidBody)CollectionNodes[FlareIndex];
                else
                    return null;
            }
        }
        protected VibroClass Vibrate;
        protected CameraShakeClass CameraShake;


        #region LightOffset Stuff
        protected GameLight FireLight
        {
            get
            {
                if (FireLightIndex >= 0)
                    return (GameLight)CollectionNodes[FireLightIndex];
                else
                    return null;
            }
        }
        protected MatrixClass FireLightOffset;
        #endregion
        #region Laser
        protected float LaserSight_MaxLength;
        float LaserSightLength = 1f;
        protected MatrixClass LaserSight_Offset;
        GameObjects.EventTimer.EventTimerElapsedDelegateF OnLightsOffDel;
        float LaserSight_SecondsElapsed;
        #endregion

        /// <summary>
        /// Gets the this gun's gun accessory.
        /// </summary>
        public GameObjectCollections.Accessory.GameAccessory GunAccessory
        {
            get
            {
                if (GunAccessoryIndex < 0)
                    return null;
                else
                    return (GameAccessory)CollectionNodes[GunAccessoryIndex];
            }
        }
        /// <summary>
        /// Gets the this gun's loaded projectile.
        /// </summary>
        protected Projectile.ProjectileAttack Projectile
        {
            get
            {
                if (ProjectileIndex < 0)
                    return null;
                else
                    return (Projectile.ProjectileAttack)CollectionNodes[ProjectileIndex];
            }
        }
        /// <summary>
        /// Gets the this gun's laser sight.
        /// </summary>
        protected GameRigidBody LaserSight
        {
            get
            {
                if (LaserSight_Index < 0)
                    return null;
                else
                    return (GameRigidBody)CollectionNodes[LaserSight_Index];
            }
        }
        /// <summary>
        /// Gets the projectile connection.
        /// </summary>
        protected GameObjects.Connections.ConnectionSphere BaseConnection
        {
            get
            {
                // Chooses the base body's global sphere when UseBaseBodyGlobalSphere is set,
                // otherwise the named ProjectileConnection; the projectile position, fire
                // direction, fire light and particles all take their transform from it.
                if (UseBaseBodyGlobalSphere)
                    return BaseBody.GlobalConnectionSphere;
                else
                    return BaseBody.GetConnection(ProjectileConnection);
            }
        }
        #region Indecies
        /// <summary>
        /// Number of pool slots; with the default of 1 the gun has only the loaded projectile and
        /// cannot fire again while that one is still busy.
        /// </summary>
        protected int ProjectileCacheSize = 1;
        protected int GunAccessoryIndex = -1;
        protected int ProjectileIndex = -1;
        /// <summary>
        /// Steady-state seconds between auto shots; Auto_InitialFireRate is the interval at the
        /// start of the warm-up ramp.
        /// </summary>
        protected float Auto_FireRate = 1f;
        protected float Auto_InitialFireRate = 10f;
        /// <summary>
        /// A value of 0 or less turns off heating and cooling entirely; a positive value is the
        /// seconds of continuous auto fire needed to go from cold to overheated.
        /// </summary>
        protected float Auto_OverheatTime = -1f;
        protected float Auto_CoolDownTime = 1f;
        protected int Auto_OverHeatPMIndex = -1;
        protected int SimultaneousProjectileCount = 1;
        /// <summary>
        /// The -1 default means no bursts; it is read through SemiAutoBurstCount.
        /// </summary>
        protected int _SemiAutoBurstCount = -1;
        protected int ParticleMachineIndex = -1;
        protected int FlareIndex = -1;
        protected int FinalAttackSphereIndex = -1;
        protected int FireLightIndex = -1;
        protected float FireLightDuaration = .2f;
        protected int LaserSight_Index = -1;
        protected float LaserSight_GrowSpeed = .5f;
        protected GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.GameBody BaseBody;
        /// <summary>
        /// Length of CollectionNodes before the pooled clones are appended; Write keeps only the
        /// nodes below this index.
        /// </summary>
        protected int ProjectileCacheOffset = -1;
        #endregion

        public override CollectionTypes CollectionType
        {
            get
            {
                return CollectionTypes.Gun;
            }
        }
        /// <summary>
        /// Runs once per frame: it scales the laser sight, cools the gun while idle, and during
        /// auto or burst fire spends SecondsElapsed on delays, heat and shot timing.
        /// </summary>
        public override void Animate(float SecondsElapsed)
        {
            base.Animate(SecondsElapsed);
            if (LaserSight != null)
            {
                LaserSight_SecondsElapsed = SecondsElapsed;
                // Only Z is scaled, so the laser beam stretches along its length by the factor
                // PreEvents and LaserUpdate maintain.
                tempV.SetValue(1, 1, LaserSightLength);
                LaserSight.SetExtraScaling(tempV);
            }
            if (!auto_firing && !burst_firing)
            {
                // auto_firing_finished is only true when the previous frame was also idle, so
                // cooling starts one frame after firing stops; heat falls by SecondsElapsed /
                // Auto_CoolDownTime, for example from 1 to 0 in 2 seconds with a cool-down time of
                // 2.
                if (auto_firing_finished && Auto_OverheatTime > 0 && currentAutoHeat > 0)
                {
                    currentAutoHeat = Math.Max(0, currentAutoHeat - SecondsElapsed / Auto_CoolDownTime);
                    OnAutoHeatChange();
                }
                auto_firing_finished = true;
            }
            else
            {
                auto_firing_finished = false;
                // A burst pause uses up whole frames; the remaining time is not carried over into
                // the shot timer.
                if (burstdelay > 0)
                    burstdelay -= SecondsElapsed;
                else
                {
                    if (auto_firing)
                    {
                        // Heat rises only while auto firing, for example by 0.25 per second when
                        // Auto_OverheatTime is 4; once it reaches 1 no shots fire, and because
                        // cooling needs both modes to be stopped, EndAutoFire must be called
                        // before the gun can recover.
                        if (Auto_OverheatTime > 0 && currentAutoHeat < 1)
                        {
                            currentAutoHeat = Math.Min(1, currentAutoHeat + SecondsElapsed / Auto_OverheatTime);
                            OnAutoHeatChange();
                        }
                        if (currentAutoHeat < 1)
                        {
                            auto_firetimer += SecondsElapsed;
                            // Warm-up ramp: the interval moves linearly from Auto_InitialFireRate
                            // to Auto_FireRate over Auto_InitialFireDelay; with values 10, 1 and 2
                            // seconds, after 1 second it is 10 - 1/2 * 9 = 5.5, and once the ramp
                            // time has passed it stays at Auto_FireRate.
                            if (auto_initial_firetimer + SecondsElapsed < Auto_InitialFireDelay)
                            {
                                auto_initial_firetimer += SecondsElapsed;
                                current_Auto_FireRate = Auto_InitialFireRate - auto_initial_firetimer / Auto_InitialFireDelay * (Auto_InitialFireRate - Auto_FireRate);
                            }
                            else
                                current_Auto_FireRate = Auto_FireRate;
                            // A long frame can fire several shots; with an interval of 0.1 and
                            // 0.35 seconds accumulated, three shots fire and 0.05 carries over.
                            while (auto_firetimer > current_Auto_FireRate)
                            {
                                auto_firetimer -= current_Auto_FireRate;
                                SubFire(auto_Direction, auto_XZPathTangent, auto_PathPoint);
                                // In auto mode a positive burst count splits the stream into
                                // groups separated by SemiAutoBurstDelay; the new delay is checked
                                // from the next frame onward, and the loop keeps draining the
                                // timer in this frame.
                                if (SemiAutoBurstCount > 0)
                                {
                                    burstcount++;
                                    if (burstcount >= SemiAutoBurstCount)
                                    {
                                        burstcount = 0;
                                        burstdelay = SemiAutoBurstDelay;
                                        burst_firing = false;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Burst mode without auto fire: one shot each time the delay runs out; for
                        // a count of 3, Fire shoots shot 1 and BurstCheck sets the count to 1,
                        // then Animate fires shots 2 and 3 and ends the burst.
                        burstcount++;
                        SubFire(auto_Direction, auto_XZPathTangent, auto_PathPoint);
                        burstdelay = SemiAutoBurstDelay;
                        if (burstcount >= SemiAutoBurstCount)
                            burst_firing = false;
                    }
                }
            }
        }
        /// <summary>
        /// Gets if this gun is firing in auto mode.
        /// </summary>
        public Boolean AutoFiring
        {
            get
            {
                return auto_firing;
            }
        }/// <summary>
        /// Gets if this gun is overheated.
        /// </summary>
        public Boolean IsOverheated
        {
            get
            {
                // Stays true while heat is at 1, which only drops once both auto and burst firing
                // have stopped.
                return currentAutoHeat >= 1;
            }
        }
        /// <summary>
        /// Handles events that occur when the current Heat Value changes.
        /// </summary>
        protected void OnAutoHeatChange()
        {
            if (GunAccessory != null)
            {
                // Tints the accessory's first color channel in proportion to heat, for example 127
                // at a heat of 0.5.
                GunAccessory.MaterialHack((int)(currentAutoHeat * 255f), 0, 0);
            }
            if (OverHeatPM != null)
            {
                if (!OverHeatPM.Enabled)
                    OverHeatPM.Enabled = true;
                // The overheat emitter runs only while heat is at 1; it is reattached to the
                // projectile connection every time emission starts, so it follows the current base
                // body.
                if (currentAutoHeat < 1 && OverHeatPM.IsEmitting)
                    OverHeatPM.StopEmitting();
                else if (currentAutoHeat >= 1 && !OverHeatPM.IsEmitting)
                {
                    OverHeatPM.Connect(BaseBody.GetConnection(ProjectileConnection), Auto_OverHeatPMOffset);
                    OverHeatPM.StartEmitting();
                }
            }
        }
        /// <summary>
        /// Begins auto fire.
        /// </summary>
        public void BeginAutoFire(Vector3Class Direction, Vector3Class XZPathTangent, Vector3Class PathPoint)
        {
            // Each BeginAutoFire must be matched by EndAutoFire before auto fire can start again.
            if (auto_firing)
                throw new Exception("auto gun is already firing");

            auto_initial_firetimer = 0;
            auto_firing = true;
            auto_firetimer = 0;
            // Counts the shot fired just below; if the gun is overheated no shot fires, yet the
            // count still starts at 1.
            burstcount = 1;
            burstdelay = 0;
            auto_Direction.SetValue(Direction);
            auto_XZPathTangent.SetValue(XZPathTangent);
            auto_PathPoint.SetValue(PathPoint);
            Auto_BGFireSound.Play(true, true);
            // The first shot fires at once instead of waiting one interval in Animate.
            if (!IsOverheated)
                SubFire(auto_Direction, auto_XZPathTangent, auto_PathPoint);
        }
        /// <summary>
        /// Updates the direction of auto fire.
        /// </summary>
        /// <param name="Direction">The direction to fire.</param>
        /// <param name="XZPathTangent">The direction on the XZ plane to fire.</param>
        /// <param name="PathPoint">A point on the path of the target.</param>
        public void UpdateAutoFire(Vector3Class Direction, Vector3Class XZPathTangent, Vector3Class PathPoint)
        {
            auto_Direction.SetValue(Direction);
            auto_XZPathTangent.SetValue(XZPathTangent);
            auto_PathPoint.SetValue(PathPoint);
        }
        /// <summary>
        /// Ends auto fire.
        /// </summary>
        public void EndAutoFire()
        {
            auto_firing = false;
            // Auto shots fired faster than FireLightDuaration do not schedule a light-off event,
            // so the light is switched off here.
            if (FireLight != null)
                FireLight.Enabled = false;
            Auto_BGFireSound.Stop();
            Auto_EndSound.Reset();
            Auto_EndSound.Play(false);
        }
        public void KillBurstFire()
        {
            // Stops any remaining burst shots; burstdelay and burstcount are left as they are.
            burst_firing = false;
        }
        /// <summary>
        /// Gets the initial fire direction.
        /// </summary>
        /// <param name="Position">The position to fire from.</param>
        /// <param name="Target">The position of the target.</param>
        /// <param name="Result">The resulting direction.</param>
        internal void GetDirection(Vector3Class Position, Vector3Class Target, Vector3Class Result)
        {
            // Without gravity the result is simply the normalized vector from Position to Target.
            // Target and Position must differ on the XZ plane, because the travel time, which is
            // their XZ distance divided by the projectile speed, is a divisor.
            Vector3Class.Subtract(Target, Position, tempV);
            if (Projectile.UsesGravity)
            {
                Vector3Class.XZDistance(Target, Position, out temp); // how far away
                float TimeTravel = temp / Projectile.Speed; // the time of travel

                float Slop = (Target.Y - Position.Y - (Constants.Gravity * TimeTravel * TimeTravel)) / TimeTravel;//this calculates the yDiff needed to put the bullet at the target at the time of travel.

                // Since temp / Speed equals TimeTravel, this sets Y to Gravity * TimeTravel² minus
                // the height difference; XZ keeps the straight-line components and the vector is
                // normalized below.
                tempV.Y = -temp * Slop / Projectile.Speed;
            }
            Result.SetValue(tempV);
            Result.Normalize();
        }
        protected void GetFireDirection(Vector3Class Result)
        {
            // Local +X is the muzzle axis; it is turned by FireDirectionOffset and then by the
            // connection's world transform.
            Result.SetValue(1, 0, 0);
            Rotation.GetYawPitchRollMatrix(FireDirectionOffset, tempM);
            tempM.SetAs_Multiply(tempM, BaseConnection.ConnectionTransform);
            Result.TransformNormal(tempM);
        }

        /// <summary>
        /// Fires the gun without having to give a direction.
        /// </summary>
        /// <param name="XZPath">The path on the XZ plane to fire.</param>
        /// <param name="XZPathTangent">The direction on the XZ plane to fire.</param>
        /// <param name="PathPoint">A point on the path of the target.</param>
        public void Fire_NoDir(Vector3Class XZPath, Vector3Class XZPathTangent, Vector3Class PathPoint)
        {
            GetFireDirection(dir);
            // An empty XZPath leaves the muzzle direction unchanged; otherwise the direction is
            // aligned to that path before firing.
            if (!XZPath.IsEmpty())
            {
                Rotation.XZAlignVector(dir, XZPath, dir);
                dir.Normalize();
            }
            SubFire(dir, XZPathTangent, PathPoint);
            BurstCheck(dir, XZPathTangent, PathPoint);
        }
        /// <summary>
        /// Fires the gun in some direction.
        /// </summary>
        /// <param name="Direction">The direction to fire.</param>
        /// <param name="XZPathTangent">The direction on the XZ plane to fire.</param>
        /// <param name="PathPoint">A point on the path of the target.</param>
        public void Fire(Vector3Class Direction, Vector3Class XZPathTangent, Vector3Class PathPoint)
        {
            // Every shot fires before BurstCheck, so the first shot of a burst still gets the
            // flare, which SubFire skips while burst_firing is set.
            SubFire(Direction, XZPathTangent, PathPoint);
            BurstCheck(Direction, XZPathTangent, PathPoint);
        }
        /// <summary>
        /// Fires the gun using some position.
        /// </summary>
        /// <param name="Position">The position to fire from.</param>
        /// <param name="Direction">The direction to fire.</param>
        /// <param name="XZPathTangent">The direction on the XZ plane to fire.</param>
        /// <param name="PathPoint">A point on the path of the target.</param>
        public void Fire(Vector3Class Position, Vector3Class Direction, Vector3Class XZPathTangent, Vector3Class PathPoint)
        {
            SubFire(Position, Direction, XZPathTangent, PathPoint);
            BurstCheck(Direction, XZPathTangent, PathPoint);
        }
        /// <summary>
        /// Starts a burst only when none is running; extra Fire calls during a burst each shoot one
        /// extra shot and do not restart or extend the burst.
        /// </summary>
        private void BurstCheck(Vector3Class Direction, Vector3Class XZPathTangent, Vector3Class PathPoint)
        {
            if (burst_firing)
                return;
            if (SemiAutoBurstCount > 1)
            {
                burst_firing = true;
                burstcount = 1;
                burstdelay = SemiAutoBurstDelay;
                auto_Direction.SetValue(Direction);
                auto_XZPathTangent.SetValue(XZPathTangent);
                auto_PathPoint.SetValue(PathPoint);
            }
        }

        /// <summary>
        /// Gets the postion of the projectile that will be fired
        /// </summary>
        /// <param name="Result"></param>
        public void GetProjectilePosition(Vector3Class Result)
        {
            tempM.SetAs_Multiply(ProjectileOffset, BaseConnection.ConnectionTransform);
            tempM.GetTranslation(Result);
        }
        protected MatrixClass ProjectileOffset = MatrixClass.CreateFromIdentity();
        /// <summary>
        /// Fires the gun in some direction from the projectile position.
        /// </summary>
        /// <param name="Direction">The direction to fire.</param>
        /// <param name="XZPathTangent">The direction on the XZ plane to fire.</param>
        /// <param name="PathPoint">A point on the path of the target.</param>
        void SubFire(Vector3Class Direction, Vector3Class XZPathTangent, Vector3Class PathPoint)
        {
            // The spawn point is the translation of ProjectileOffset composed with the connection
            // transform, the same point GetProjectilePosition returns.
            MatrixClass.Multiply(ProjectileOffset, BaseConnection.ConnectionTransform, tempM);
            tempM.GetTranslation(pos);
            SubFire(pos, Direction, XZPathTangent, PathPoint);
        }
        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                // Writes the field directly and then stops the looping fire sound and the overheat
                // emitter.
                enabled = value;
                if (Auto_BGFireSound.IsPlaying)
                    Auto_BGFireSound.Stop();
                if (OverHeatPM != null)
                    OverHeatPM.StopEmitting();
                // When the gun is disabled, every live node except the overheat emitter is
                // disabled; when it is enabled, the muzzle particles, flare, fire light and
                // projectiles stay off, because SubFire turns them on only when a shot is fired.
                foreach (GameObject g in CollectionNodes)
                    if (!g.Disposed && g != OverHeatPM)
                        if (!Enabled || (g != ParticleMachine && g != FlareObj && g != FireLight && !(g is Projectile.ProjectileAttack)))
                            g.Enabled = value;//this fixes a particle machine restart issue and the offensive flare.

            }
        }

        /// <summary>
        /// Searches the pool once in rotation from lastProjectile and returns the first slot that
        /// is disabled. Failing that, among slots that are enabled but whose rigid object is
        /// disabled, it returns the one with the largest LaunchTimer. It returns null when every
        /// slot is fully active. For example, with 3 slots and lastProjectile 2, the order is 2, 0,
        /// 1.
        /// </summary>
        Projectile.ProjectileAttack GetProjectileCacheCheck()
        {
            int ind = -1;
            float MaxTime = -1f;
            for (int i = 0; i < ProjectileCache.Length; i++)
            {
                int I = (i + lastProjectile) % ProjectileCache.Length;
                if (!ProjectileCache[I].Enabled)
                {
                    lastProjectile = (I + 1) % ProjectileCache.Length;
                    return ProjectileCache[I];
                }
                else if (!ProjectileCache[I].RigidObj.Enabled)
                {
                    // Candidates for reuse: the projectile object is still enabled but its rigid
                    // body has been switched off.
                    float LaunchTimer = ProjectileCache[I].LaunchTimer;
                    if (LaunchTimer > MaxTime)
                    {
                        MaxTime = LaunchTimer;
                        ind = I;
                    }
                }
            }
            if (ind >= 0)
            {
                // Advances the rotation past the reused slot so the next search starts after it.
                lastProjectile = (ind + 1) % ProjectileCache.Length;
                return ProjectileCache[ind];
            }
            return null;
        }
        /// <summary>
        /// Triggers the shot's effects, claims one pooled projectile per simultaneous slot,
        /// optionally aligns the direction to the body's XZ constraint, then launches each claimed
        /// projectile in a fan around Direction.
        /// </summary>
        void SubFire(Vector3Class Position, Vector3Class DirectionIn, Vector3Class XZPathTangent, Vector3Class PathPoint)
        {
            if (Vibrate != null)
                GameInstance.Scene.Vibrate(ControllerIndex, Vibrate);
            if (CameraShake != null)
                GameInstance.Scene.CameraShake(CameraShake);
            if (FireLight != null)
            {
                FireLight.Enabled = true;
                FireLight.Connect(BaseConnection, FireLightOffset);
                // The light gets a timed off event except during fast auto fire, where it stays
                // lit until EndAutoFire.
                if (!auto_firing || Auto_FireRate > FireLightDuaration)//set light off event
                    GameInstance.EventTimer.AddEvent(OnLightsOffDel, FireLightDuaration);
            }
            Direction.SetValue(DirectionIn);
            //get more attacks
            for (int i = 0; i < SimulAttacks.Length; i++)
            {
                // Claimed projectiles are enabled and assigned this gun and its team before
                // launch; a null slot just means fewer projectiles leave the muzzle.
                SimulAttacks[i] = GetProjectileCacheCheck();
                if (SimulAttacks[i] != null)
                {
                    SimulAttacks[i].Enabled = true;
                    SimulAttacks[i].ParentObject = this;
                    SimulAttacks[i].attackTeam = AttackTeam;
                }
            }
            // A body confined to a plane fires only within that plane; if alignment cancels the
            // direction out, the shot is not launched.
            if (!BaseBody.PhysicsBody.XZConstraint.IsEmpty())
            {
                Rotation.XZAlignVector(Direction, BaseBody.PhysicsBody.XZConstraint, Direction);
                if (Direction.IsEmpty())
                    return;
            }
            #region simul attacks
            float angh = 0;
            OffsetDirection.SetValue(0, 0, 0);
            // Fan: the step is the total angle divided by one less than the count, and the first
            // direction is rotated back by half the angle about XZPathTangent. For 3 projectiles
            // and 0.6, the offsets are -0.3, 0 and +0.3.
            if (SimulAttacks.Length > 1)
            {
                angh = SimultaneousProjectileAngle / (SimulAttacks.Length - 1);
                tempM.SetAs_RotationAxis(XZPathTangent, -SimultaneousProjectileAngle / 2);
                OffsetDirection.SetAs_TransformNormal(Direction, tempM);
            }
            float raiseCheck = 0;
            for (int i = 0; i < SimulAttacks.Length; i++)
            {
                if (SimulAttacks[i] != null)
                {
                    subdir.SetValue(Direction);
                    // A zero or negative fan angle makes every projectile fly straight along
                    // Direction.
                    if (angh > 0)
                    {
                        tempM.SetAs_RotationAxis(XZPathTangent, angh * i);
                        subdir.SetAs_TransformNormal(OffsetDirection, tempM);
                    }
                    vel.SetValue(BaseBody.PhysicsBody.Velocity);
                    // raiseCheck is the body's speed along the fire direction; the spawn point
                    // moves forward by a tenth of it, is projected onto the plane through
                    // PathPoint with normal XZPathTangent, and is also passed to Launch.
                    Vector3Class.Dot(vel, Direction, out raiseCheck);
                    temp = .1f * raiseCheck;
                    tempV.SetAs_Multiply(Direction, ref temp);
                    subpos.SetAs_Add(Position, tempV);
                    tempP.SetFromPointNormal(PathPoint, XZPathTangent);
                    tempP.ClosestPoint(subpos, subpos);

                    SimulAttacks[i].PowerMultiplyer = PowerMultiplyer;
                    SimulAttacks[i].Launch(subpos, subdir, raiseCheck, XZPathTangent);
                }
            }
            #endregion
            if (ParticleMachine != null)
            {
                ParticleMachine.Reset();
                ParticleMachine.Enabled = true;
                ParticleMachine.Connect(BaseConnection, ParticleOffset);
            }
            // The flare is skipped for follow-up burst shots, because burst_firing is already set
            // when Animate fires them.
            if (!burst_firing && FlareObj != null)
            {
                FlareObj.Enabled = true;
                FlareObj.Connect(BaseBody.GetConnection(ProjectileConnection), FlareOffset);
                FlareObj.AnimatedTexture_Reset();
                FlareObj.AnimatedTexture_DisableOnFinish = true;
            }
            FireSound.Reset();
            FireSound.Play(false);
        }
        public void DeactivateAnyProjectiles()
        {
            // Also cancels the burst, so Animate cannot take a pool slot again right after every
            // projectile is switched off.
            burst_firing = false;
            for (int i = 0; i < ProjectileCache.Length; i++)
            {
                if (ProjectileCache[i].Enabled)
                    ProjectileCache[i].Enabled = false;
            }
        }

        void OnLightsOff()
        {
            if (FireLight != null)
                FireLight.Enabled = false;
        }

        #region IDisposable Members
        void DisposeProjectiles()
        {
            foreach (Projectile.ProjectileAttack p in ProjectileCache)
                p.Dispose();
        }
        public override void Dispose()
        {
            base.Dispose();
            // The pool is disposed separately from base.Dispose; slot 0 is the Projectile node,
            // which is also in CollectionNodes.
            DisposeProjectiles();
            FireSound.Dispose();
            Auto_BGFireSound.Dispose();
            Auto_EndSound.Dispose();
        }

        #endregion

        /// <summary>
        /// Stops auto and burst fire, switches off all projectiles and hides the muzzle effects;
        /// heat and burst counters are left unchanged.
        /// </summary>
        public void Reset()
        {
            foreach (Projectile.ProjectileAttack p in ProjectileCache)
                p.Enabled = false;
            auto_firing = false;
            burst_firing = false;
            auto_firetimer = 0;
            SubInit();
        }
        public override void VisibleCheck()
        {
            // When the gun becomes visible, the laser length restarts at 0 so PreEvents grows it
            // in again.
            bool Bef = VisibleCheckResult;
            base.VisibleCheck();
            if (!Bef && VisibleCheckResult)
                LaserSightLength = 0;
        }
        public override void PreEvents()
        {
            base.PreEvents();
            // The laser grows or shrinks at LaserSight_GrowSpeed per second, using the frame time
            // stored by Animate, and stays in the range 0 to 1; at 0.5 it goes from 0 to full
            // length in 2 seconds. A missing base body counts as visible.
            bool IsVisible = BaseBody == null || BaseBody.VisibleCheckResult;
            if (!IsVisible && LaserSightLength > 0)
                LaserSightLength = Math.Max(LaserSightLength - LaserSight_SecondsElapsed * LaserSight_GrowSpeed, 0);
            else if (IsVisible && LaserSightLength < 1)
                LaserSightLength = Math.Min(LaserSightLength + LaserSight_SecondsElapsed * LaserSight_GrowSpeed, 1);
        }
        public override void OnCollisionBegin(PhysicsBody HitBody, GameObject GameObject, List<CollisionInfoClass> Info)
        {
            base.OnCollisionBegin(HitBody, GameObject, Info);
            // Only contacts of the laser sight's own body shorten the beam.
            if (HitBody.ParentObject == LaserSight)
                LaserUpdate(GameObject, Info);
        }
        public override void OnCollisionActive(PhysicsBody HitBody, GameObject GameObject, List<CollisionInfoClass> Info)
        {
            base.OnCollisionActive(HitBody, GameObject, Info);
            if (HitBody.ParentObject == LaserSight)
                LaserUpdate(GameObject, Info);
        }
        private void LaserUpdate(GameObject GameObject, List<CollisionInfoClass> Info)
        {
            if (GameObject.VisibleCheckResult)
            {
                // Shortens the beam to the first contact point as a fraction of 24 units (a hit 12
                // units away gives 0.5), never lengthens it, and sets LaserSight_MaxLength to 24
                // each time; PreEvents grows it back afterward.
                Vector3Class.Distance(Info[0].Position, LaserSight.Position, out temp);
                LaserSight_MaxLength = 24f;
                LaserSightLength = Math.Min(temp / LaserSight_MaxLength, LaserSightLength);
            }
        }
        #region New
        /// <summary>
        /// Both of these constructors add the accessory and projectile nodes first and take their
        /// indices from the array length right after each addition, so the order of the additions
        /// sets the indices.
        /// </summary>
        public GunAttack(GameInstance GameInstance, EntityNameStruct GunAccessory, EntityNameStruct Projectile)
            : base(GameInstance)
        {
            AddObject_Instant(Create(GameInstance, GunAccessory, CollectionTypes.Accessory));
            GunAccessoryIndex = CollectionNodes.Length - 1;
            AddObject_Instant(Create(GameInstance, Projectile, CollectionTypes.ProjectileAttack));
            ProjectileIndex = CollectionNodes.Length - 1;
            FireSound = new SoundWrapper(GameInstance, new EntityNameStruct(null, null));
            // Animate(0) runs once before Init; with zero elapsed time it changes no timer or heat
            // value.
            Animate(0);
            Init();
        }
        public GunAttack(GameInstance GameInstance, EntityNameStruct Projectile)
            : base(GameInstance)
        {
            AddObject_Instant(Create(GameInstance, Projectile, CollectionTypes.ProjectileAttack));
            ProjectileIndex = CollectionNodes.Length - 1;
            FireSound = new SoundWrapper(GameInstance, new EntityNameStruct(null, null));
            Animate(0);
            Init();
        }
        /// <summary>
        /// Copies settings from BaseAttack by reference and does not call Init, so the pool,
        /// SimulAttacks, the sounds, the offsets and the light-off delegate are the same objects
        /// BaseAttack uses.
        /// </summary>
        public GunAttack(GunAttack BaseAttack)
            : base(BaseAttack)
        {
            ProjectileCacheSize = BaseAttack.ProjectileCacheSize;
            ProjectileIndex = BaseAttack.ProjectileIndex;
            GunAccessoryIndex = BaseAttack.GunAccessoryIndex;
            ProjectileConnection = BaseAttack.ProjectileConnection;
            ProjectileOffset = BaseAttack.ProjectileOffset;
            ParticleOffset = BaseAttack.ParticleOffset;
            ParticleMachineIndex = BaseAttack.ParticleMachineIndex;
            BaseBody = BaseAttack.BaseBody;
            FireSound = BaseAttack.FireSound;
            FireDirectionOffset = BaseAttack.FireDirectionOffset;
            Auto_FireRate = BaseAttack.Auto_FireRate;
            Auto_OverheatTime = BaseAttack.Auto_OverheatTime;
            Auto_CoolDownTime = BaseAttack.Auto_CoolDownTime;
            Auto_InitialFireDelay = BaseAttack.Auto_InitialFireDelay;
            Auto_InitialFireRate = BaseAttack.Auto_InitialFireRate;
            Auto_OverHeatPMIndex = BaseAttack.Auto_OverHeatPMIndex;
            Auto_BGFireSound = BaseAttack.Auto_BGFireSound;
            Auto_EndSound = BaseAttack.Auto_EndSound;
            Auto_OverHeatPMOffset = BaseAttack.Auto_OverHeatPMOffset;
            SimultaneousProjectileCount = BaseAttack.SimultaneousProjectileCount;
            SimultaneousProjectileAngle = BaseAttack.SimultaneousProjectileAngle;
            SemiAutoBurstDelay = BaseAttack.SemiAutoBurstDelay;
            _SemiAutoBurstCount = BaseAttack.SemiAutoBurstCount;
            FlareIndex = BaseAttack.FlareIndex;
            FlareOffset = BaseAttack.FlareOffset;
            ProjectileCache = BaseAttack.ProjectileCache;
            ProjectileCacheOffset = BaseAttack.ProjectileCacheOffset;
            SimulAttacks = BaseAttack.SimulAttacks;
            Vibrate = BaseAttack.Vibrate;
            CameraShake = BaseAttack.CameraShake;
            FireLightIndex = BaseAttack.FireLightIndex;
            FireLightDuaration = BaseAttack.FireLightDuaration;
            FireLightOffset = BaseAttack.FireLightOffset;
            OnLightsOffDel = BaseAttack.OnLightsOffDel;
            LaserSight_Index = BaseAttack.LaserSight_Index;
            LaserSight_MaxLength = BaseAttack.LaserSight_MaxLength;
            LaserSight_Offset = BaseAttack.LaserSight_Offset;
            LaserSight_GrowSpeed = BaseAttack.LaserSight_GrowSpeed;
            // Reattaches the accessory and laser when the copied base body is an animated body.
            if (BaseBody != null && BaseBody is GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.GameAnimatedBody)
                ConnectGun((GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.GameAnimatedBody)BaseBody);
        }
        /// <summary>
        /// Reads fields in the exact order Write writes them; the particle and flare offsets are
        /// present only when their index resolves to a node, other optional parts follow a boolean
        /// flag or a non-negative index, and any change here needs the same change in Write.
        /// </summary>
        public GunAttack(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
            ProjectileCacheSize = breader.ReadInt32();
            GunAccessoryIndex = breader.ReadInt32();
            ProjectileIndex = breader.ReadInt32();
            ProjectileConnection = breader.ReadString();
            SerialUtilities.ReadMatrix(breader, ProjectileOffset);
            ParticleMachineIndex = breader.ReadInt32();
            // The particle machine node is resolved through ParticleMachineIndex, which was read
            // just above, so this check relies on that order.
            if (ParticleMachine != null)
                ParticleOffset = SerialUtilities.ReadMatrix(breader);
            FireSound = new SoundWrapper(breader, GameInstance);
            SerialUtilities.ReadVector3(breader, FireDirectionOffset);
            Auto_FireRate = breader.ReadSingle();
            Auto_OverheatTime = breader.ReadSingle();
            Auto_CoolDownTime = breader.ReadSingle();
            Auto_InitialFireDelay = breader.ReadSingle();
            Auto_InitialFireRate = breader.ReadSingle();
            Auto_OverHeatPMIndex = breader.ReadInt32();
            if (breader.ReadBoolean())
                Auto_OverHeatPMOffset = SerialUtilities.ReadMatrix(breader);
            Auto_BGFireSound = new SoundWrapper(breader, GameInstance);
            Auto_BGFireSound.DebugLoopTest();
            Auto_EndSound = new SoundWrapper(breader, GameInstance);
            SimultaneousProjectileCount = breader.ReadInt32();
            SimultaneousProjectileAngle = breader.ReadSingle();
            // The burst count comes before the burst delay here and in Write.
            _SemiAutoBurstCount = breader.ReadInt32();
            SemiAutoBurstDelay = breader.ReadSingle();
            FlareIndex = breader.ReadInt32();
            if (FlareObj != null)
                FlareOffset = SerialUtilities.ReadMatrix(breader);
            if (breader.ReadBoolean())
                Vibrate = new VibroClass(breader);
            if (breader.ReadBoolean())
                CameraShake = new CameraShakeClass(breader);
            FireLightIndex = breader.ReadInt32();
            if (FireLightIndex >= 0)
            {
                FireLightOffset = SerialUtilities.ReadMatrix(breader);
                FireLightDuaration = breader.ReadSingle();
            }
            LaserSight_Index = breader.ReadInt32();
            if (LaserSight_Index >= 0)
            {
                LaserSight_MaxLength = breader.ReadSingle();
                LaserSight_Offset = SerialUtilities.ReadMatrix(breader);
                LaserSight_GrowSpeed = breader.ReadSingle();
            }
            Init();
        }
        public override void Write(BinaryWriter bwriter)
        {
            // the cached projectile clones are not written
            GameObject[] AllNodes = CollectionNodes;
            // Keeps only nodes below ProjectileCacheOffset during the base write and restores the
            // full array at the end, so loading rebuilds the clones through Init.
            CollectionNodes = new GameObject[ProjectileCacheOffset];
            Array.Copy(AllNodes, CollectionNodes, CollectionNodes.Length);
            base.Write(bwriter);
            bwriter.Write(ProjectileCacheSize);
            bwriter.Write(GunAccessoryIndex);
            bwriter.Write(ProjectileIndex);
            bwriter.Write(ProjectileConnection);
            SerialUtilities.Write(bwriter, ProjectileOffset);
            bwriter.Write(ParticleMachineIndex);
            if (ParticleMachine != null)
                SerialUtilities.Write(bwriter, ParticleOffset);
            // Missing sounds are replaced with empty wrappers so the reader always finds a sound
            // record at these positions.
            if (FireSound == null)
                FireSound = new SoundWrapper(GameInstance, new EntityNameStruct());
            FireSound.Write(bwriter);
            SerialUtilities.Write(bwriter, FireDirectionOffset);
            bwriter.Write(Auto_FireRate);
            bwriter.Write(Auto_OverheatTime);
            bwriter.Write(Auto_CoolDownTime);
            bwriter.Write(Auto_InitialFireDelay);
            bwriter.Write(Auto_InitialFireRate);
            bwriter.Write(Auto_OverHeatPMIndex);
            if (Auto_OverHeatPMOffset == null)
                bwriter.Write(false);
            else
            {
                bwriter.Write(true);
                SerialUtilities.Write(bwriter, Auto_OverHeatPMOffset);
            }
            if (Auto_BGFireSound == null)
                Auto_BGFireSound = new SoundWrapper(GameInstance, new EntityNameStruct());
            Auto_BGFireSound.Write(bwriter);
            if (Auto_EndSound == null)
                Auto_EndSound = new SoundWrapper(GameInstance, new EntityNameStruct());
            Auto_EndSound.Write(bwriter);
            bwriter.Write(SimultaneousProjectileCount);
            bwriter.Write(SimultaneousProjectileAngle);
            // Writes the getter's value, which for a GunTurret is the capped count, and the reader
            // stores it into _SemiAutoBurstCount.
            bwriter.Write(SemiAutoBurstCount);
            bwriter.Write(SemiAutoBurstDelay);
            bwriter.Write(FlareIndex);
            if (FlareObj != null)
                SerialUtilities.Write(bwriter, FlareOffset);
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
            bwriter.Write(FireLightIndex);
            if (FireLightIndex >= 0)
            {
                SerialUtilities.Write(bwriter, FireLightOffset);
                bwriter.Write(FireLightDuaration);
            }
            bwriter.Write(LaserSight_Index);
            if (LaserSight_Index >= 0)
            {
                bwriter.Write(LaserSight_MaxLength);
                SerialUtilities.Write(bwriter, LaserSight_Offset);
                bwriter.Write(LaserSight_GrowSpeed);
            }
            CollectionNodes = AllNodes;
        }
        /// <summary>
        /// Makes BaseBody the source of all connection transforms and this gun's parent, and
        /// attaches the accessory and laser to it.
        /// </summary>
        public void ConnectGun(GameAnimatedBody BaseBody)
        {
            this.BaseBody = BaseBody;
            if (GunAccessory != null)
                GunAccessory.ConnectAccessory(BaseBody);
            ConnectLaser();
            ParentObject = BaseBody;
        }
        protected void ConnectLaser()
        {
            if (LaserSight != null)
            {
                // An empty connection name attaches the laser to the global sphere, which is a
                // different test from the UseBaseBodyGlobalSphere flag that BaseConnection checks.
                if (string.IsNullOrEmpty(ProjectileConnection))
                    LaserSight.Connect(BaseBody.GlobalConnectionSphere, LaserSight_Offset);
                else
                    LaserSight.Connect(BaseBody.GetConnection(ProjectileConnection), LaserSight_Offset);
            }
        }
        /// <summary>
        /// Builds the firing state from the node array and indices: it trims projectile nodes after
        /// ProjectileIndex, sizes the buffers, and fills the pool with the template plus clones.
        /// </summary>
        protected virtual void Init()
        {
            //temp hack to remove duplicate projectiles
            for (int i = ProjectileIndex + 1; i < CollectionNodes.Length; i++)
                if (CollectionNodes[i] is Projectile.ProjectileAttack)
                {
                    CollectionNodes[i].Dispose();
                    // The array is cut at the first extra projectile, so every node after it is
                    // dropped as well; only the first of those dropped nodes is disposed here.
                    GameObject[] c = CollectionNodes;
                    CollectionNodes = new GameObject[i];
                    Array.Copy(c, CollectionNodes, i);
                    break;
                }
            OnLightsOffDel = OnLightsOff;
            SimulAttacks = new Projectile.ProjectileAttack[SimultaneousProjectileCount];
            ProjectileCache = new Projectile.ProjectileAttack[ProjectileCacheSize];
            Projectile.DisposeOnCollision = false;
            Projectile.Enabled = false;
            // Recorded before clones are appended: with 5 nodes and a cache size of 3, the offset
            // is 5 and the clones sit at indices 5 and 6.
            ProjectileCacheOffset = CollectionNodes.Length;
            for (int i = 0; i < ProjectileCache.Length; i++)
            {
                // Slot 0 reuses the loaded projectile, so a cache size of 1 creates no clones.
                if (i == 0)
                    ProjectileCache[i] = Projectile;
                else
                {
                    ProjectileCache[i] = Projectile.Clone();
                    AddObject_Instant(ProjectileCache[i]);
                }
                ProjectileCache[i].Enabled = false;
                ProjectileCache[i].DisposeOnCollision = false;
                ProjectileCache[i].ParentObject = this;
            }
            if (LaserSight != null)
            {
                // The laser body is immovable, only detects contacts, and collides only with force
                // objects, which limits which objects can shorten the beam.
                LaserSight.PhysicsBody.PhysicsType = (int)PhysicsTypes.NoForceImmovable;
                LaserSight.PhysicsBody.CollisionMode = CollisionModes.CheckOnly | CollisionModes.NoInfo;
                LaserSight.PhysicsBody.ClearAllowedCollision();
                LaserSight.PhysicsBody.AddAllowedCollision((int)PhysicsTypes.ForceObject);
            }
            SubInit();
            Auto_BGFireSound.DebugLoopTest();
            
        }
        /// <summary>
        /// Hides the muzzle particles, flare, fire light and overheat emitter; SubFire and
        /// OnAutoHeatChange turn them back on when needed.
        /// </summary>
        private void SubInit()
        {
            if (ParticleMachine != null)
                ParticleMachine.Enabled = false;
            if (FlareObj != null)
                FlareObj.Enabled = false;
            if (FireLight != null)
                FireLight.Enabled = false;
            if (OverHeatPM != null)
                OverHeatPM.Enabled = false;
        }
        /// <summary>
        /// Builds only the base collection; no nodes, indices or pool are set up, and Init is not
        /// called.
        /// </summary>
        internal GunAttack(GameObjects.GameInstance GameInstance)
            : base(GameInstance)
        {
        }
        #endregion
    }
}
