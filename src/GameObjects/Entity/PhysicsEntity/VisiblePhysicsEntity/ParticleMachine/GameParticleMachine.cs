/*
 * Drives a group of particle machines that are drawn and animated with this entity's physics
 * transform. Each instance registers itself in a static list when constructed. Once
 * BeginParticleAnimationThread has set the flag, ParticleMachineAnimationThread animates every
 * registered machine under a shared lock and drops disposed ones by swapping two lists; while the
 * flag is clear, each instance animates itself from Animate. When the entity leaves view its
 * particles are flushed and a visibility request keeps them animating until every machine reports
 * reset, after which VisibleCheckResult is forced true.
 */
namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine
{
    using System;
    using System.IO;
    using System.Text;
    using Base3DWrappers;
    using EvteLor.Definitions.MadParticles;
    using EvteLor.Definitions.MadShaders;
    using Microsoft.Xna.Framework;
    using Utilities;

    public class GameParticleMachine : GameVisiblePhysicsEntity
    {
        protected ParticleMachine[] Machines;
        /// <summary>
        /// Set by a reset or flush to keep machines animating while not visible; cleared in Animate
        /// once all machines report reset.
        /// </summary>
        private bool VisibleRequest;

        private static bool ParticleThreadActive = false;
        /// <summary>
        /// Double-buffered with Keepers: survivors are copied into Keepers and the two references
        /// are swapped.
        /// </summary>
        private static ExtendableArray<GameParticleMachine> ParticleMachines = new ExtendableArray<GameParticleMachine>();
        private static ExtendableArray<GameParticleMachine> Keepers = new ExtendableArray<GameParticleMachine>();
        private static readonly object ParticleMachinesLock = new object();

        /// <summary>
        /// Keepers is resized to the main list's capacity and cleared so the next swap always has
        /// room.
        /// </summary>
        private void Init()
        {
            lock (ParticleMachinesLock)
            {
                ParticleMachines.Add(this);
                Keepers.SetLength(ParticleMachines.BaseArray.Length);
                Keepers.Clear();
            }
        }

        private bool EmittersEnabled = true;

        protected GameParticleMachine(GameInstance GameInstance) : base(GameInstance) { Init(); }
        protected GameParticleMachine(GameParticleMachine BaseBody): base(BaseBody)
        {
            // Machines are shared by reference with the source entity.
            Machines = BaseBody.Machines;

            Init();
        }
        public GameParticleMachine(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
            Machines = new ParticleMachine[breader.ReadInt32()];
            for (int a = 0; a < Machines.Length; a++)
            {
                EvteLor.Definitions.MadParticles.ParticleMachineSettings Settings = new ParticleMachineSettings(breader);
                // Each machine is named from the item name plus its index, so an item named
                // "Smoke" yields "Smoke0", "Smoke1" and so on.
                Machines[a] = new ParticleMachine(ItemName.GetString() + a, GameInstance.RenderController, Settings);
            }

            Init();
        }
        public override void Write(System.IO.BinaryWriter bwriter)
        {
            base.Write(bwriter);
            bwriter.Write(Machines.Length);
            for (int a = 0; a < Machines.Length; a++)
                Machines[a].Settings.Write(bwriter);
        }

        public override GameItemTypes ItemType { get { return GameItemTypes.ParticleMachine; } }

        public override void DrawAll(bool DrawWireFrame)
        {
            Draw(DrawWireFrame, -1, DrawOrder.First);
            Draw(DrawWireFrame, -1, DrawOrder.LessThanMinusOne);
            Draw(DrawWireFrame, -1, DrawOrder.GreaterThanAlpha);
            Draw(DrawWireFrame, -1, DrawOrder.LessThanAlpha);
        }

        public override void Draw(DrawOrder Level) { Draw(false, -1, Level); }

        /// <summary>
        /// A SelectedEmitter of -1 draws every machine, any other value only that index, and only
        /// machines whose AlphaSort equals Level; DrawOrder.All is not treated as a wildcard here.
        /// </summary>
        public void Draw(bool DrawWireFrame, int SelectedEmitter, DrawOrder Level)
        {
            for (int a = 0; a < Machines.Length; a++)
            {
                if (SelectedEmitter >= 0 && SelectedEmitter != a) continue;
                if (Machines[a].Settings.ParticleShader.AlphaSort != Level) continue;
                Machines[a].Draw(GameInstance.RenderController, PhysicsBody.NonScaledTransform);
            }
        }

        public void StopEmitting() { EmittersEnabled = false; }
        public void StartEmitting() { EmittersEnabled = true; }

        public bool IsEmitting { get { return EmittersEnabled; } }

        public override void Animate(float ElapsedTimeInSeconds)
        {
            base.Animate(ElapsedTimeInSeconds);

            // Without the particle thread, animation runs inline on this call.
            if (!ParticleThreadActive) ThreadedAnimate(ElapsedTimeInSeconds);

            if (VisibleRequest)
            {
                // A pending visibility request completes only when every machine reports reset.
                bool Reset = true;
                for (int a = 0; a < Machines.Length; a++)
                {
                    if (Machines[a].IsReset) continue;

                    Reset = false;
                    break;
                }
                if (Reset)
                {
                    VisibleRequest = false;
                    VisibleCheckResult = true;
                }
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
                // Enabling restarts the emitters; disabling leaves them as they were.
                if (value) EmittersEnabled = true;
            }
        }

        
        public bool IsDead
        {
            get
            {
                // A pending visibility request keeps the entity alive; otherwise each machine
                // judges death against the current emitter state.
                if (VisibleRequest) return false;

                for (int a = 0; a < Machines.Length; a++)
                    if (!Machines[a].IsDead(EmittersEnabled))
                        return false;

                return true;
            }
        }
        public void Reset()
        { Reset(false); }
        public void Reset(bool VisibleAfterReset)
        {
            EmittersEnabled = true;
            VisibleRequest = VisibleAfterReset;

            for (int a = 0; a < Machines.Length; a++)
                Machines[a].Reset();
        }
        public void SoftReset()
        {
            for (int a = 0; a < Machines.Length; a++)
                Machines[a].SoftReset();
        }

        public override void Dispose()
        {
            base.Dispose();
            for (int a = 0; a < Machines.Length; a++)
                Machines[a].Dispose(GameInstance.RenderController);
            Machines = new EvteLor.Definitions.MadParticles.ParticleMachine[0];
        }

        public override bool UseDrawOrder(DrawOrder DrawOrder)
        {
            for (int a = 0; a < Machines.Length; a++)
                if (Machines[a].Enabled && !Machines[a].IsDead(EmittersEnabled) && Machines[a].Settings.ParticleShader.AlphaSort == DrawOrder)
                    return true;
            return false;
        }

        public override bool IsAlphaBlended
        {
            get 
            {
                for (int a = 0; a < Machines.Length; a++)
                    if (Machines[a].Enabled && !Machines[a].IsDead(EmittersEnabled))
                        if (Machines[a].Settings.MinAlpha >= 0)
                            return true;
                return false; 
            }
        }


        public override bool IsShadowed { get { return false; } }
        public override void SetAlpha(float Alpha) { throw new NotSupportedException(); }

        /// <summary>
        /// This only sets a flag, and a second start without a kill throws.
        /// </summary>
        public static void BeginParticleAnimationThread()
        {
            if (ParticleThreadActive) throw new Exception("Double Start :Particle Animation Thread");
            ParticleThreadActive = true;
        }
        public static void KillParticleAnimationThread()
        {
            ParticleThreadActive = false;
        }
        /// <summary>
        /// The getter reports the underlying array's capacity, not the count of registered
        /// machines; the setter resizes both lists together under the lock.
        /// </summary>
        public static int ParticleMachineCount
        {
            get { return ParticleMachines.BaseArray.Length; }
            set 
            {
                lock (ParticleMachinesLock)
                {
                    ParticleMachines.SetBaseSize(value);
                    Keepers.SetBaseSize(value);
                }
            }
        }
        /// <summary>
        /// Each tick animates machines that are enabled, visible or awaiting visibility, copies all
        /// non-disposed ones into Keepers and swaps, so disposed machines leave the list.
        /// </summary>
        public static void ParticleMachineAnimationThread(float SecondsElapsed)
        {
            lock (ParticleMachinesLock)
            {
                int a = 0;

                Keepers.Clear();

                while (a < ParticleMachines.Count)
                {
                    if (ParticleMachines[a].Enabled || ParticleMachines[a].VisibleCheckResult || ParticleMachines[a].VisibleRequest)
                        ParticleMachines[a].ThreadedAnimate(SecondsElapsed);
                    if (!ParticleMachines[a].Disposed)
                        Keepers.Add(ParticleMachines[a]);
                    a++;
                }

                ExtendableArray<GameParticleMachine> EE = ParticleMachines;
                ParticleMachines = Keepers;
                Keepers = EE;
            }
        }

        /// <summary>
        /// Prunes disposed machines without animating; ClearAndNull clears the spare list both
        /// before and after the swap so dropped machines are no longer referenced.
        /// </summary>
        public static void ClearDisposed()
        {
            lock (ParticleMachinesLock)
            {
                int a = 0;

                Keepers.ClearAndNull(null);

                while (a < ParticleMachines.Count)
                {
                    if (!ParticleMachines[a].Disposed)
                        Keepers.Add(ParticleMachines[a]);
                    a++;
                }

                ExtendableArray<GameParticleMachine> EE = ParticleMachines;
                ParticleMachines = Keepers;
                Keepers = EE;

                Keepers.ClearAndNull(null);
            }
        }

        public override void VisibleCheck()
        {
            bool Old = VisibleCheckResult;
            base.VisibleCheck();
            // On the transition from visible to hidden, particles are flushed with a visibility
            // request so the machines keep running until they reset.
            if (Old && !VisibleCheckResult)
                FlushParticles(true);
        }
        public void FlushParticles(bool VisibleAfterFlush)
        {
            VisibleRequest = VisibleAfterFlush;
            for (int a = 0; a < Machines.Length; a++)
                Machines[a].FlushParticles();
        }

        private void ThreadedAnimate(float SecondsElapsed)
        {
            for (int a = 0; a < Machines.Length; a++)
            {
                // A machine runs only while the entity is enabled and either visible or awaiting
                // visibility.
                Machines[a].Enabled = Enabled && (VisibleCheckResult || VisibleRequest);
                Machines[a].Animate(SecondsElapsed, GameInstance.RenderController.Camera, PhysicsBody.NonScaledTransform, EmittersEnabled);
            }
        }
    }
}
