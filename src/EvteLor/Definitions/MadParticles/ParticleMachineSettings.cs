/*
 * Bundles a particle emitter's settings (shader, particle counts, motion vectors, alpha, size,
 * aspect-ratio and rotation rates, lifetime, two materials and a list of forces) and moves them
 * through a binary stream. Write and the BinaryReader constructor walk the fields in the same
 * fixed order. Nested ShaderInfo, MaterialClass and ParticleForce objects write and read their own
 * parts inline, so any change to one side must be mirrored in the other.
 */
using System.IO;

using Base3DWrappers;
using EvteLor.Definitions.MadMesh;
using EvteLor.Definitions.MadMaterial;
using EvteLor.Definitions.MadShaders;

namespace EvteLor.Definitions.MadParticles
{
    public class ParticleMachineSettings
    {
        public ShaderInfo ParticleShader;
        public int MaxParticleCount;
        public int TotalParticleCount;
        public Vector3Class Origin;
        public Vector3Class InitialVelocity;
        public Vector3Class InitialVelocityOffset;
        public Vector3Class Acceleration;
        public Vector3Class AccelerationOffset;
        public float InitialAlpha;
        public float AlphaDeltaPerSecond;
        public float AlphaDeltaOffset;
        public float InitialAspectRatio;
        public float Width; // used only if the ParticleMachine is in Particle mode
        public float WidthOffset; // used only if the ParticleMachine is in Particle mode
        public float SizeDeltaPerSecond;
        public float SizeDeltaOffset;
        public float AspectRatioDeltaPerSecond;
        public float AspectRatioDeltaOffset;
        public float InitialRotation;
        public float RotationDeltaPerSecond;
        public float RotationDeltaOffset;
        public float AddRateInSeconds;
        public float MaxAge;
        public float MaxAgeOffset;
        public bool Sort;
        public float MinAlpha;
        public MaterialClass InitialMaterial;
        public MaterialClass FinalMaterial;

        public ParticleForce[] ParticleForces;

        /// <summary>
        /// ParticleShader, both materials and ParticleForces are dereferenced directly here, and
        /// the parameterless constructor leaves all of them null, so they must be set before
        /// calling.
        /// </summary>
        public void Write(BinaryWriter bwriter)
        {
            ParticleShader.Write(bwriter);
            bwriter.Write(MaxParticleCount);
            bwriter.Write(TotalParticleCount);

            // Vectors go through SerialUtilities, matching the ReadVector3 calls in the reading
            // constructor.
            Utilities.SerialUtilities.Write(bwriter, Origin);
            Utilities.SerialUtilities.Write(bwriter, InitialVelocity);
            Utilities.SerialUtilities.Write(bwriter, InitialVelocityOffset);
            Utilities.SerialUtilities.Write(bwriter, Acceleration);
            Utilities.SerialUtilities.Write(bwriter, AccelerationOffset);

            bwriter.Write(InitialAlpha);
            bwriter.Write(AlphaDeltaPerSecond);
            bwriter.Write(AlphaDeltaOffset);
            bwriter.Write(InitialAspectRatio);
            bwriter.Write(Width);
            bwriter.Write(WidthOffset);
            bwriter.Write(SizeDeltaPerSecond);
            bwriter.Write(SizeDeltaOffset);
            bwriter.Write(AspectRatioDeltaPerSecond);
            bwriter.Write(AspectRatioDeltaOffset);
            bwriter.Write(InitialRotation);
            bwriter.Write(RotationDeltaPerSecond);
            bwriter.Write(RotationDeltaOffset);
            bwriter.Write(AddRateInSeconds);
            bwriter.Write(MaxAge);
            bwriter.Write(MaxAgeOffset);
            bwriter.Write(Sort);
            bwriter.Write(MinAlpha);

            // The initial material comes before the final one, each as ambient, diffuse, specular
            // index and sharpness.
            InitialMaterial.Write(bwriter);
            FinalMaterial.Write(bwriter);

            // The forces are prefixed by their count, so an empty array writes just 0.
            bwriter.Write(ParticleForces.Length);
            for (int i = 0; i < ParticleForces.Length; i++)
                ParticleForces[i].Write(bwriter);

            // Instanced is the last value of the record, after the forces.
            bwriter.Write(Instanced);
        }

        /// <summary>
        /// This default applies only to instances built with the parameterless constructor; the
        /// reading constructor always overwrites it.
        /// </summary>
        public bool Instanced = true;

        public ParticleMachineSettings()
        {
        }

        /// <summary>
        /// Reads in Write's order, building nested objects from the stream as it goes. A truncated
        /// stream makes the reader throw part-way, so no instance is produced.
        /// </summary>
        public ParticleMachineSettings(BinaryReader breader)
        {
            ParticleShader = new ShaderInfo(breader);
            MaxParticleCount = breader.ReadInt32();
            TotalParticleCount = breader.ReadInt32();

            Origin = Utilities.SerialUtilities.ReadVector3(breader);
            InitialVelocity = Utilities.SerialUtilities.ReadVector3(breader);
            InitialVelocityOffset = Utilities.SerialUtilities.ReadVector3(breader);
            Acceleration = Utilities.SerialUtilities.ReadVector3(breader);
            AccelerationOffset = Utilities.SerialUtilities.ReadVector3(breader);

            InitialAlpha = breader.ReadSingle();
            AlphaDeltaPerSecond = breader.ReadSingle();
            AlphaDeltaOffset = breader.ReadSingle();
            InitialAspectRatio = breader.ReadSingle();
            Width = breader.ReadSingle();
            WidthOffset = breader.ReadSingle();
            SizeDeltaPerSecond = breader.ReadSingle();
            SizeDeltaOffset = breader.ReadSingle();
            AspectRatioDeltaPerSecond = breader.ReadSingle();
            AspectRatioDeltaOffset = breader.ReadSingle();
            InitialRotation = breader.ReadSingle();
            RotationDeltaPerSecond = breader.ReadSingle();
            RotationDeltaOffset = breader.ReadSingle();
            AddRateInSeconds = breader.ReadSingle();
            MaxAge = breader.ReadSingle();
            MaxAgeOffset = breader.ReadSingle();
            Sort = breader.ReadBoolean();
            MinAlpha = breader.ReadSingle();
            InitialMaterial = new MaterialClass(breader);
            FinalMaterial = new MaterialClass(breader);

            // The array length comes from the stored count: 0 gives an empty array, and a negative
            // count throws when the array is created.
            ParticleForces = new ParticleForce[breader.ReadInt32()];
            for (int i = 0; i < ParticleForces.Length; i++)
                ParticleForces[i] = new ParticleForce(breader);

            Instanced = breader.ReadBoolean();
        }
    }
}
