/*
 * Emits, ages and draws a group of particles that share one configured shader. The constructor
 * derives a hard particle cap and sizes per-machine buffers and static scratch lists from it.
 * Animate carries out pending reset or flush requests, moves forces into world space and calls
 * AnimateEmitter, which ages particles, recycles dead ones, spawns new ones on a timer and
 * publishes a snapshot. Draw swaps that snapshot in under a lock and renders it either with one
 * shader per particle or in one instanced call, drawing Particle objects from a static pool shared
 * by all machines.
 */
using System;
using System.Collections.Generic;
using EvteLor.Definitions.MadMesh;
using EvteLor.Definitions.MadShaders;
using Base3DWrappers;
using EvteLor.Definitions.MadCamera;
using Utilities;
using EvteLor.Definitions;

namespace EvteLor.Definitions.MadParticles
{
    /// <summary>
    /// Intent of this class is to create a collection of particles
    /// of the same type. Since each particle has a copy of the shader
    /// inside of it, each unique shader is only loaded once, and is only 
    /// where it is used. This is so that if none are visible, we don't
    /// have to update them.
    /// </summary>
    public class ParticleMachine
    {
        /// <summary>
        /// Selects the static GlobalReusableParticles pool over the per-machine ReusableParticles
        /// list in the constructor, RealFlushParticles, AnimateEmitter and InitParticle; being
        /// static readonly, every machine uses the same choice.
        /// </summary>
        private static readonly bool UseGlobalParticle = true;

        private string UniqueName;
        /// <summary>
        /// Three parallel lists indexed alike: a name, the shader list shared by machines with that
        /// name, and how many live machines use it. They are read and changed only under lock on
        /// ExistingPMs.
        /// </summary>
        private static List<string> ExistingPMNames = new List<string>();
        private static List<List<ShaderInfo>> ExistingPMs = new List<List<ShaderInfo>>();
        private static List<int> ExistingPMInstanceCount = new List<int>();

        /// <summary>
        /// The public methods only request a reset or flush; Animate carries them out at its start,
        /// and Draw skips frames while either is pending.
        /// </summary>
        bool ResetRequest;
        bool FlushRequest;
        bool IsSoftReset;
        internal ParticleForce[] ParticleForces = new ParticleForce[0];
        ParticleMachineSettings settings;
        public bool Enabled = true;
        /// <summary>
        /// Particles is the snapshot AnimateEmitter publishes and RenderParticles the one Draw
        /// reads, swapped by Draw when ParticlesUpdated is set; AnimateParticles is the working set
        /// and LivingParticles its per-frame scratch partner.
        /// </summary>
        ExtendableArray<Particle> Particles;
        ExtendableArray<Particle> AnimateParticles;
        ExtendableArray<Particle> RenderParticles;
        ExtendableArray<Particle> ReusableParticles;
        /// <summary>
        /// Pool of idle Particle objects shared by all machines; dead and flushed particles return
        /// to it, and every access locks on it.
        /// </summary>
        static ExtendableArray<Particle> GlobalReusableParticles = new ExtendableArray<Particle>();
        ExtendableArray<Particle> LivingParticles;
        bool ParticlesUpdated;
        private readonly object ParticlesLock = new object();
        ShaderInfo Shader;
        /// <summary>
        /// Particles left to emit; it stays at 1 and is never decremented when TotalParticleCount
        /// is zero or less, so such machines emit without end.
        /// </summary>
        int ParticlesRemaining;
        float TimeSinceLastAdd;
        Vector3Class AmbientColorStep, DiffuseColorStep, SpecularColorStep;
        float SpecularSharpnessStep;

        static Random Random = new Random();
        /// <summary>
        /// Camera read by the static Comparison method; it has to be set just before sorting
        /// because a Comparison&lt;Particle&gt; receives only the two particles.
        /// </summary>
        static CameraInterface CompCamera;
        Vector3Class LastCameraPosition = Vector3Class.Create(0, 0, 0);

        Comparison<Particle> PComp = new Comparison<Particle>(Comparison);

        /// <summary>
        /// Scratch world matrices shared by all machines; grown to the largest cap seen and
        /// overwritten from index 0 on every draw, so only the first count entries handed to the
        /// render call matter.
        /// </summary>
        static List<MatrixClass> RenderWorlds = new List<MatrixClass>();
        List<ShaderInfo> RenderShaders;

        /// <summary>
        /// Position of "MergeValue" in the shader's float keys, looked up only for Merged3DTextured
        /// shaders; stays -1 otherwise, and IndexOf also gives -1 if the key is absent.
        /// </summary>
        int MergeIndex = -1;
        /// <summary>
        /// Per-instance colour and alpha for instanced drawing, grown only by instanced machines up
        /// to their cap.
        /// </summary>
        static List<Vector4Class> MaterialSet = new List<Vector4Class>();

        public ParticleMachine(string UniqueName, RenderControllerInterface RenderController, ParticleMachineSettings Settings)
        {
            settings = Settings;

            this.UniqueName = UniqueName;
	        Shader = Settings.ParticleShader.Clone();

	        Shader.MaterialStruct = Settings.InitialMaterial;

            // Instanced machines switch to the instanced particle effect and mesh and drop
            // per-shader extras, since one call draws every particle with this single shader;
            // lighting goes off here before the diffuse and specular steps below test it, so those
            // steps stay unset.
            if (Settings.Instanced)
            {
                Shader.Effect = StandardShaders.ParticleShader;
                Shader.Animated_Textures = -1;
                Shader.Extra_FloatArrays_Keys = null;
                Shader.Extra_Floats_Keys = null;
                Shader.Extra_Ints_Keys = null;
                Shader.Extra_Matrices_Keys = null;
                Shader.Extra_TextureNames = null;
                Shader.Extra_Textures_Keys = null;
                Shader.MeshPrimitive = MadPrimitives.InstancedPlane;
                Shader.TotalPasses = 1;
                Shader.LightingOn = false;
            }

            if(settings.ParticleForces != null)
            {
                ParticleForces = new ParticleForce[settings.ParticleForces.Length];
                for (int i = 0; i < ParticleForces.Length; i++)
                {
                    ParticleForces[i] = new ParticleForce(settings.ParticleForces[i]);
                }
            }

	        // Starts the timer already full so the first AnimateEmitter call with the emitter
	        // enabled spawns a particle at once.
	        TimeSinceLastAdd = settings.AddRateInSeconds;
	        ParticlesRemaining = Settings.TotalParticleCount;
	        if(ParticlesRemaining <= 0)
            {
                ParticlesRemaining = 1;
            }

	        // Channels are widened to int before subtracting so a falling value gives a negative
	        // step; for example ambient red going from 200 to 50 gives -150.
	        if (Settings.InitialMaterial.Ambient != Settings.FinalMaterial.Ambient)
            {
                AmbientColorStep = Vector3Class.Create(
                    (float)((int)Settings.FinalMaterial.Ambient.R - (int)Settings.InitialMaterial.Ambient.R),
                    (float)((int)Settings.FinalMaterial.Ambient.G - (int)Settings.InitialMaterial.Ambient.G),
                    (float)((int)Settings.FinalMaterial.Ambient.B - (int)Settings.InitialMaterial.Ambient.B));
            }
            if (Shader.LightingOn && Settings.InitialMaterial.Diffuse != Settings.FinalMaterial.Diffuse)
            {
                DiffuseColorStep = Vector3Class.Create(
                    (float)((int)Settings.FinalMaterial.Diffuse.R - (int)Settings.InitialMaterial.Diffuse.R),
                    (float)((int)Settings.FinalMaterial.Diffuse.G - (int)Settings.InitialMaterial.Diffuse.G),
                    (float)((int)Settings.FinalMaterial.Diffuse.B - (int)Settings.InitialMaterial.Diffuse.B));
            }
            if (Shader.LightingOn && Settings.InitialMaterial.SpecularSharpness != Settings.FinalMaterial.SpecularSharpness)
            {
                SpecularSharpnessStep = Settings.FinalMaterial.SpecularSharpness - Settings.InitialMaterial.SpecularSharpness;
            }

	        Shader.Initialize(RenderController);

            // DrawGroup later writes each particle's MergeValue at this index in every render
            // shader's Extra_Floats_Values.
            if (Settings.ParticleShader.Effect == StandardShaders.Merged3DTextured)
            {
                MergeIndex = Settings.ParticleShader.Extra_Floats_Keys.IndexOf("MergeValue");
            }


            // The cap is the smallest of up to three limits, each counted only when positive: how
            // many particles can be alive at once given the longest possible age and the emit
            // rate, MaxParticleCount, and TotalParticleCount.
            int max_pc = Int32.MaxValue;
            // Guard against infinite particles
            if (settings.MaxAge > 0 && settings.AddRateInSeconds > 0)
            {
                // Example: MaxAge 2, MaxAgeOffset 0.5 and AddRateInSeconds 0.25 give a longest age
                // of 3 seconds and a cap of 1 + ceil(3 / 0.25) = 13.
                float max_age = (1 + settings.MaxAgeOffset) * settings.MaxAge;
                max_pc = 1 + (int)Math.Ceiling(max_age / settings.AddRateInSeconds);

            }
            if (settings.MaxParticleCount > 0)
            {
                max_pc = Math.Min(max_pc, settings.MaxParticleCount);
            }
            if (settings.TotalParticleCount > 0)
            {
                max_pc = Math.Min(max_pc, settings.TotalParticleCount);
            }
            // With no positive limit the cap would be unbounded, and the buffers and shader lists
            // below are sized by it, so construction throws instead.
            if (max_pc == Int32.MaxValue)
            {
                throw new Exception("PM logic error 9z8ud0");
            }

            // The computed cap is written back into settings; AnimateEmitter reads
            // MaxParticleCount to find the room left for new particles.
            settings.MaxParticleCount = max_pc;

            if (!UseGlobalParticle)
            {
                ReusableParticles = new ExtendableArray<Particle>(max_pc);
                for (int i = 0; i < max_pc; i++)
                {
                    ReusableParticles.Add(new Particle());
                }
            }
            else
            {
                // When creating a pm, add particles to the global bucket
                lock (GlobalReusableParticles)
                {
                    // The pool is seeded with 5000 particles only while its base array is empty;
                    // after that, machines add nothing and all of them draw from the same stock.
                    if (GlobalReusableParticles.BaseArray.Length == 0)
                    {
                        GlobalReusableParticles.SetBaseSize(5000);
                        for (int i = 0; i < GlobalReusableParticles.BaseArray.Length; i++)
                        {
                            GlobalReusableParticles.Add(new Particle());
                        }
                    }
                }
            }

            if (!Settings.Instanced)
            {
                // Non-instanced machines need one shader per particle; a named machine reuses the
                // list already built for an existing machine with the same name.
                RenderShaders = GetShaders(UniqueName, Shader, max_pc);
            }

            // The count is checked outside the lock, and the loop inside restarts from the current
            // count, so two machines growing the list at once add no extra entries.
            if (RenderWorlds.Count < max_pc)
            {
                lock (RenderWorlds)
                {
                    for (int i = RenderWorlds.Count; i < max_pc; i++)
                    {
                        RenderWorlds.Add(MatrixClass.CreateFromIdentity());
                    }
                }
            }

            if (Settings.Instanced)
            {
                lock (MaterialSet)
                {
                    for (int i = MaterialSet.Count; i < max_pc; i++)
                    {
                        MaterialSet.Add(new Vector4Class());
                    }
                }
            }

            AnimateParticles = new ExtendableArray<Particle>(max_pc);
            RenderParticles = new ExtendableArray<Particle>(max_pc);
            Particles = new ExtendableArray<Particle>(max_pc);

            LivingParticles = new ExtendableArray<Particle>(max_pc);
        }

        /// <summary>
        /// Static and shared: reads the size of the scratch world list and only ever grows it, so
        /// setting a smaller value does nothing.
        /// </summary>
        public static int MaxParticleCount
        {
            get
            {
                return RenderWorlds.Count;
            }
            set
            {
                if (RenderWorlds.Count < value)
                {
                    for (int i = RenderWorlds.Count; i < value; i++)
                    {
                        RenderWorlds.Add(MatrixClass.Create());
                    }
                }
            }
        }

        /// <summary>
        /// For a known non-empty name, returns the registered list and bumps its count. Otherwise
        /// it clones the shader max_pc times and registers the list with count 1 only if the name
        /// is non-empty.
        /// </summary>
        private static List<ShaderInfo> GetShaders(string Name, ShaderInfo Shader, int max_pc)
        {
            List<ShaderInfo> ret;
            lock (ExistingPMs)
            {
                if (!string.IsNullOrEmpty(Name) &&
                    ExistingPMNames.Contains(Name))
                {
                    int index = ExistingPMNames.IndexOf(Name);
                    ret = ExistingPMs[index];
                    ExistingPMInstanceCount[index] = ExistingPMInstanceCount[index] + 1;
                }
                else
                {
                    ret = new List<ShaderInfo>();
                    for (int i = 0; i < max_pc; i++)
                    {
                        ret.Add(Shader.Clone());
                    }

                    if (!string.IsNullOrEmpty(Name))
                    {
                        ExistingPMs.Add(ret);
                        ExistingPMNames.Add(Name);
                        ExistingPMInstanceCount.Add(1);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Undoes one GetShaders registration. The entry leaves all three lists when its count
        /// reaches zero, so a later machine with that name clones a fresh list; empty names were
        /// never registered and are ignored.
        /// </summary>
        private static void ClearShaders(string Name)
        {
            if (string.IsNullOrEmpty(Name))
            {
                return;
            }

            lock (ExistingPMs)
            {
                int index = ExistingPMNames.IndexOf(Name);
                ExistingPMInstanceCount[index] = ExistingPMInstanceCount[index] - 1;

                if (ExistingPMInstanceCount[index] == 0)
                {
                    ExistingPMs.RemoveAt(index);
                    ExistingPMNames.RemoveAt(index);
                    ExistingPMInstanceCount.RemoveAt(index);
                }
            }
        }


        public bool IsReset
        {
            get
            {
                return !ResetRequest && !FlushRequest;
            }
        }

        public void Reset()
        {
            IsSoftReset = false;
            ResetRequest = true;
        }

        public void SoftReset()
        {
            IsSoftReset = true;
            ResetRequest = true;
        }

        public void FlushParticles()
        {
            FlushRequest = true;
        }

        private void RealFlushParticles()
        {
            if (UseGlobalParticle)
            {
                lock (GlobalReusableParticles)
                {
                    GlobalReusableParticles.AddRange(AnimateParticles);
                }
            }
            else
            {
                ReusableParticles.AddRange(AnimateParticles);
            }
            AnimateParticles.Clear();
            lock (ParticlesLock)
            {
                Particles.Clear();
                ParticlesUpdated = true;
            }
        }

        /// <summary>
        /// A hard reset only requests a flush, and Animate checks FlushRequest after calling this,
        /// so particles return to the pool in the same Animate call. A soft reset keeps live
        /// particles and only restarts the timer and count.
        /// </summary>
        private void RealReset()
        {
	        if(!IsSoftReset)
            {
                FlushParticles();
            }
            TimeSinceLastAdd = settings.AddRateInSeconds;
            ParticlesRemaining = this.Settings.TotalParticleCount;
	        if(ParticlesRemaining <= 0)
            {
                ParticlesRemaining = 1;
            }
        }

        public ParticleMachineSettings Settings
        {
            get
            {
                return settings;
            }
        }

        /// <summary>
        /// With emitters enabled, a machine stays alive while a reset is pending or particles
        /// remain to emit, which never ends when TotalParticleCount is zero or less; otherwise it
        /// is dead once no particle is animating.
        /// </summary>
        public bool IsDead(bool EmittersEnabled)
        {
            if (EmittersEnabled)
            {
                if (ResetRequest || ParticlesRemaining > 0)
                {
                    return false;
                }
            }
            if (AnimateParticles.Count > 0)
            {
                return false;
            }
            return true;
        }

        public void Animate(float ElapsedTimeInSeconds, CameraInterface Camera, MatrixClass CurrentWorld, bool EmitterEnabled)
        {
            if(ResetRequest)
            {
                RealReset();
                ResetRequest = false;
            }
            if (FlushRequest)
            {
                RealFlushParticles();
                FlushRequest = false;
            }

            // Forces keep their local positions in settings and are placed in world space again on
            // each call, so they follow the emitter's current world matrix.
            for (int i = 0; i < ParticleForces.Length; i++)
            {
                Vector3Class.TransformCoordinate(settings.ParticleForces[i].Position, CurrentWorld, ParticleForces[i].Position);
            }

            AnimateEmitter(ElapsedTimeInSeconds, Camera, CurrentWorld, EmitterEnabled);
        }

        public void AnimateEmitter(float ElapsedTimeInSeconds, CameraInterface Camera, MatrixClass CurrentWorld, bool EmitterEnabled)
        {
            // Dead particles go back to the pool and living ones are copied into LivingParticles,
            // which is then swapped in as the working set; the old working list becomes next
            // frame's scratch list and is cleared here.
            LivingParticles.Clear();

            Particle p;
            if (AnimateParticles.Count > 0)
            {
                for (int i = 0; i < AnimateParticles.Count; i++)
                {
                    p = AnimateParticles[i];
		            
                    p.Animate(ElapsedTimeInSeconds, Shader.Duration);
		            p.UpdateTransform(Camera);
                    p.SetMaterial(this.Settings.InitialMaterial, AmbientColorStep,
                        DiffuseColorStep, SpecularColorStep, SpecularSharpnessStep);

                    if (!p.IsDead)
                    {
                        LivingParticles.Add(p);
                    }
                    else
                    {
                        if (UseGlobalParticle)
                        {
                            lock (GlobalReusableParticles)
                            {
                                GlobalReusableParticles.Add(p);
                            }
                        }
                        else
                        {
                            ReusableParticles.Add(p);
                        }
                    }
                }
                ExtendableArray<Particle> temp = AnimateParticles;
                AnimateParticles = LivingParticles;
                LivingParticles = temp;
            }

            // Room left under the cap once dead particles are gone; spawning below also stops when
            // the timer runs short, emission is disabled, or ParticlesRemaining reaches 0.
            int newcount = this.Settings.MaxParticleCount - AnimateParticles.Count;

            // Time builds up only while both the machine and the emitter are enabled, so
            // re-enabling does not release a burst.
            if(Enabled)
            {
                if (EmitterEnabled)
                {
                    TimeSinceLastAdd += ElapsedTimeInSeconds;
                }
            }

            bool addedany = false;
            for (int i = 0; i < newcount; i++)
            {
                if (!Enabled || !EmitterEnabled || TimeSinceLastAdd < this.Settings.AddRateInSeconds || ParticlesRemaining <= 0)
                {
                    break;
                }

                // Example: with AddRateInSeconds 0.25, a timer of 0.25 and 0.5 seconds elapsed,
                // the timer holds 0.75, so three particles spawn and it ends at 0, room allowing.
                TimeSinceLastAdd -= this.Settings.AddRateInSeconds;
                Particle newp = InitParticle(CurrentWorld, Camera);
                // An empty pool yields null: the slot is skipped, yet the timer and
                // ParticlesRemaining are still used up.
                if (newp != null)
                {
                    AnimateParticles.Add(newp);
                    addedany = true;
                }
                if (this.Settings.TotalParticleCount > 0)
                {
                    ParticlesRemaining--;
                }
            }

            // Sorting is redone only when particles were added or the camera moved more than 0.1
            // units, since the squared-distance test compares against 0.01.
            if (addedany || CameraHasMoved(Camera))
            {
                if (Enabled && settings.Sort)
                {
                    CompCamera = Camera;
                    AnimateParticles.Sort(PComp);
                }
                LastCameraPosition.SetValue(Camera.Position);
            }

            lock (ParticlesLock)
            {
                Particles.Clear();
                Particles.AddRange(AnimateParticles);
                ParticlesUpdated = true;
            }
        }

        /// <summary>
        /// Orders by squared distance from CompCamera, larger first, so the farthest particles come
        /// first in the list.
        /// </summary>
        static int Comparison(Particle p1, Particle p2)
        {
            float d1 = 0;
            Vector3Class.DistanceSq(CompCamera.Position, p1.Position, out d1);
            float d2 = 0;
            Vector3Class.DistanceSq(CompCamera.Position, p2.Position, out d2);
            return d2.CompareTo(d1);
        }

        private bool CameraHasMoved(CameraInterface Camera)
        {
            float dist = 0;
            Vector3Class.DistanceSq(LastCameraPosition, Camera.Position, out dist);
            return dist > 0.01f;
        }

        private float RandomNeg1To1()
        {
            return 2.0f * ((float)Random.NextDouble() - 0.5f);
        }

        /// <summary>
        /// Returns a random scale factor around 1; an offset of 0.2 gives a value in [0.8, 1.2).
        /// </summary>
        private float FindOffset(float offset)
        {
            return 1f + (offset * RandomNeg1To1());
        }

        private void FindOffset(Vector3Class val, Vector3Class offset, Vector3Class result)
        {
            result.X = val.X + RandomNeg1To1() * offset.X;
            result.Y = val.Y + RandomNeg1To1() * offset.Y;
            result.Z = val.Z + RandomNeg1To1() * offset.Z;
        }

        private Particle InitParticle(MatrixClass World, CameraInterface Camera)
        {
            Particle ret;
            if (UseGlobalParticle)
            {
                lock (GlobalReusableParticles)
                {
                    if (GlobalReusableParticles.Count == 0)
                    {
                        return null;
                    }
                    ret = GlobalReusableParticles.RemoveFromTail();
                }
            }
            else
            {
                ret = ReusableParticles.RemoveFromTail();
            }

            ret.ParentMachine = this;

	        ret.Position.SetValue(settings.Origin);
	        // The origin is transformed as a point so the world translation applies; velocity and
	        // acceleration go through TransformNormal below and take only rotation and scale.
	        ret.Position.TransformCoordinate(World);
	
	        FindOffset(settings.InitialVelocity, settings.InitialVelocityOffset, ret.Velocity);
	        ret.Velocity.TransformNormal(World);
	
	        FindOffset(settings.Acceleration, settings.AccelerationOffset, ret.Acceleration);
	        ret.Acceleration.TransformNormal(World);
	
	        ret.Age = 0.0f;
	        ret.Alpha = this.Settings.InitialAlpha;
	        ret.AlphaDeltaPerSecond = this.Settings.AlphaDeltaPerSecond * FindOffset(this.Settings.AlphaDeltaOffset);
	        ret.AspectRatio = this.Settings.InitialAspectRatio;
	        ret.AspectRatioDeltaPerSecond = this.Settings.AspectRatioDeltaPerSecond * FindOffset(this.Settings.AspectRatioDeltaOffset);
	        ret.MaxAge = this.Settings.MaxAge * FindOffset(this.Settings.MaxAgeOffset);
	        ret.Rotation = this.Settings.InitialRotation;
	        ret.RotationDeltaPerSecond = this.Settings.RotationDeltaPerSecond * FindOffset(this.Settings.RotationDeltaOffset);
	        ret.SizeDeltaPerSecond = this.Settings.SizeDeltaPerSecond * FindOffset(this.Settings.SizeDeltaOffset);
	        ret.Width = this.Settings.Width * FindOffset(this.Settings.WidthOffset);
            ret.CurrentAniTextureTime = 0;

            ret.UpdateTransform(Camera);

            ret.Material.Ambient.SetValue(this.Settings.InitialMaterial.Ambient);
            ret.Material.Diffuse.SetValue(this.Settings.InitialMaterial.Diffuse);
            ret.Material.SpecularIndex = this.Settings.InitialMaterial.SpecularIndex;
            ret.Material.SpecularSharpness = this.Settings.InitialMaterial.SpecularSharpness;
            ret.SetMaterial(this.Settings.InitialMaterial, AmbientColorStep,
                        DiffuseColorStep, SpecularColorStep, SpecularSharpnessStep);

	        return ret;
        }


        

        public static int WorldCount
        {
            get
            {
                return ParticleMachine.RenderWorlds.Count;
            }
            set
            {
                for (int i = ParticleMachine.RenderWorlds.Count; i < value; i++)
                {
                    ParticleMachine.RenderWorlds.Add(MatrixClass.Create());
                }
            }
        }

        /// <summary>
        /// Swaps the newest published snapshot into RenderParticles under ParticlesLock, then draws
        /// it per particle or instanced; if no new snapshot arrived since the last draw, the
        /// previous one is drawn again.
        /// </summary>
        public void Draw(RenderControllerInterface RenderController, MatrixClass CurrentWorld)
        {
            // Skip this frame
            if (ResetRequest || FlushRequest)
            {
                return;
            }

            if (Particles.Count == 0)
            {
                return;
            }

            lock (ParticlesLock)
            {
                if (ParticlesUpdated)
                {
                    ExtendableArray<Particle> temp = Particles;
                    Particles = RenderParticles;
                    RenderParticles = temp;
                    ParticlesUpdated = false;
                }
            }

            if (this.Settings.Instanced)
            {
                DrawInstanced(RenderController, CurrentWorld);
            }
            else
            {
                DrawGroup(RenderController, CurrentWorld);
            }
        }

        private void DrawGroup(RenderControllerInterface RenderController, MatrixClass CurrentWorld)
        {
            int i;
            for (i = 0; i < RenderParticles.Count; i++)
            {
                Particle p = RenderParticles[i];

                // To be safe
                if (RenderShaders.Count <= i)
                {
                    // The list length comes from GetShaders, which keeps the length of the first
                    // list built for a reused name.
                    throw new Exception("PM max count logic error");
                }

                RenderShaders[i].Alpha = Shader.Alpha * p.Alpha;
                RenderWorlds[i].SetValue(p.CurrentTransform);
                if (this.Settings.ParticleShader.Effect == StandardShaders.AnimatedTextured)
                {
                    // The shader gets the age stored at the previous draw and the current age is
                    // kept for the next one, so animated textures run one draw behind.
                    RenderShaders[i].CurentTime = p.CurrentAniTextureTime;
                    p.CurrentAniTextureTime = p.Age;
                }
                else if(this.Settings.ParticleShader.Effect == StandardShaders.Merged3DTextured)
                {
                    RenderShaders[i].Extra_Floats_Values[MergeIndex] = p.MergeValue;
                }

                RenderShaders[i].MaterialStruct = p.Material;
            }
            // i equals RenderParticles.Count here, so only that many shared shaders and world
            // matrices are rendered.
            RenderController.RenderGroup(RenderShaders, RenderWorlds, i);

        }

        private void DrawInstanced(RenderControllerInterface RenderController, MatrixClass CurrentWorld)
        {
            int i;
            for (i = 0; i < RenderParticles.Count; i++)
            {
                Particle p = RenderParticles.BaseArray[i];
                // Colour bytes are scaled to 0..1 and W combines shader and particle alpha, giving
                // one Vector4 per instance.
                MaterialSet[i].X = (float)p.Material.Ambient.R / 255f;
                MaterialSet[i].Y = (float)p.Material.Ambient.G / 255f;
                MaterialSet[i].Z = (float)p.Material.Ambient.B / 255f;
                MaterialSet[i].W = Shader.Alpha * p.Alpha;
                RenderWorlds[i].SetValue(p.CurrentTransform);
            }
            RenderController.InstancedRender(Shader, RenderWorlds, MaterialSet, i);
        }

        /// <summary>
        /// Returns live particles to the pool, frees the shader and, for non-instanced machines,
        /// drops this machine's share of the named shader list.
        /// </summary>
        public void Dispose(RenderControllerInterface RenderController)
        {
            RealFlushParticles();
            Shader.Dispose(RenderController);
            if (!this.Settings.Instanced)
            {
                ClearShaders(UniqueName);
            }
        }


        /// <summary>
        /// Stores separate copies in the working forces and in settings; Animate derives the
        /// working position from the settings copy again on each call.
        /// </summary>
        public void CreationSetParticleForce(int Index, ParticleForce ParticleForce)
        {

            ParticleForces[Index] = new ParticleForce(ParticleForce);
            settings.ParticleForces[Index] = new ParticleForce(ParticleForce);
        }
    }
}
