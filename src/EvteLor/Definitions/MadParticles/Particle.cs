/*
 * Simulates a single billboard particle. Animate advances age, motion, fade, size and rotation,
 * and applies the parent machine's forces. UpdateTransform then builds a camera-facing world
 * matrix from the particle's position, rotation and size. SetMaterial blends material colours by
 * MergeValue, the fraction of life or loop elapsed, so it should run after Animate in each frame.
 * All particles share the static scratch vectors and matrices, so two calls that overlap on
 * different threads would overwrite each other's intermediate values.
 */
using System;
using Base3DWrappers;
using EvteLor.Definitions.MadMaterial;
using EvteLor.Definitions.MadCamera;

namespace EvteLor.Definitions.MadParticles
{
    /// <summary>
    /// Completely Windows/Xbox360 Compatible
    /// </summary>
    public class Particle
    {
        public Vector3Class Position=Vector3Class.Create(0,0,0);
        /// <summary>
        /// Shared scratch vector. Animate, UpdateTransform and SetMaterial each overwrite it before
        /// they read it.
        /// </summary>
        private static Vector3Class TempVector3_1 = Vector3Class.Create();
        private static Vector3Class TempVector3_2 = Vector3Class.Create();
        public Vector3Class Velocity=Vector3Class.Create(0,0,0);
        public Vector3Class Acceleration= Vector3Class.Create(0,0,0);
        public float AlphaDeltaPerSecond;
        public float SizeDeltaPerSecond;
        public float AspectRatioDeltaPerSecond;
        public float Rotation;
        public float RotationDeltaPerSecond;
        public float Age;
        public float MaxAge;
        public ParticleMachine ParentMachine;
        public float MergeValue;
        public float CurrentAniTextureTime;

        public MatrixClass CurrentTransform=MatrixClass.CreateFromIdentity();
        /// <summary>
        /// Height is derived rather than stored. For example, Width 2 with AspectRatio 0.5 gives
        /// Height 4.
        /// </summary>
        public float Height { get { return Width / AspectRatio; } }
        public float Alpha=1;
        public float AspectRatio = 1;
        public float Width = 1;

        public MaterialClass Material = MaterialClass.DefaultMaterial;

        public bool IsDead
        {
            // A MaxAge of zero or less means the particle never dies; it either loops or lives
            // forever.
            get { return MaxAge > 0 && Age >= MaxAge; }
        }

        public void Animate(float ElapsedTimeInSeconds,float LoopDuration)
        {
            if (IsDead)
                return;
            
            // With a positive MaxAge, age simply grows until IsDead. Otherwise, a positive
            // LoopDuration wraps the age: with LoopDuration 2, an Age of 1.5 plus 0.7 becomes 2.2
            // and then 0.2. If both values are zero or less, Age does not advance.
            if (MaxAge>0)
            {
                Age += ElapsedTimeInSeconds;
            }
            else if (LoopDuration>0)
            {
                Age += ElapsedTimeInSeconds;
                // The test is strictly greater, so an Age exactly equal to LoopDuration is kept
                // and not reset to 0.
                while (Age>LoopDuration)
                    Age-=LoopDuration;
            }

            // Position uses the velocity from before this step's acceleration is added, so motion
            // lags acceleration by one step.
            TempVector3_1.SetAs_Multiply(Velocity, ref ElapsedTimeInSeconds);
            Position.SetAs_Add(TempVector3_1, Position);
            TempVector3_1.SetAs_Multiply(Acceleration, ref ElapsedTimeInSeconds);
            Velocity.SetAs_Add(TempVector3_1, Velocity);
            // Alpha is clamped to the range 0 to 1. AspectRatio, Width and Rotation are not
            // clamped.
            Alpha = Math.Max(0, Math.Min(1, Alpha + AlphaDeltaPerSecond * ElapsedTimeInSeconds));
            AspectRatio += AspectRatioDeltaPerSecond * ElapsedTimeInSeconds;
            Width += SizeDeltaPerSecond * ElapsedTimeInSeconds;
            Rotation += RotationDeltaPerSecond * ElapsedTimeInSeconds;
            float tempfloat = 0;
            // ParentMachine must be set before Animate is called, because it is dereferenced here.
            if (ParentMachine.ParticleForces != null)
            {
                foreach (ParticleForce pf in ParentMachine.ParticleForces)
                {
                    // dir points from the particle toward the force centre, and its squared length
                    // is the squared distance.
                    dir.SetAs_Subtract(pf.Position, Position);
                    Vector3Class.LengthSq(dir, out tempfloat);

                    // Comparing squared values avoids a square root; only forces whose radius
                    // reaches the particle act on it.
                    if (tempfloat < pf.ForceRadius * pf.ForceRadius)
                    {
                        switch (pf.ForceType)
                        {
                            case ParticleForce.ForceTypes.Gravity:
                                // Scaling the unnormalised dir by Force over the squared distance
                                // gives a pull of magnitude Force divided by distance. For
                                // example, at distance 2 with Force 8, the velocity changes by a
                                // vector of length 4. The change is applied once per call,
                                // independent of ElapsedTimeInSeconds.
                                tempfloat = pf.Force / tempfloat;

                                TempVector3_2.SetAs_Multiply(dir, ref tempfloat);
                                Velocity.SetAs_Add(Velocity, TempVector3_2);
                                break;

                            case ParticleForce.ForceTypes.Dampening:
                                // Dampening removes a Force fraction of the current velocity, so
                                // Force 0.1 leaves 90 percent of it.
                                tempfloat = pf.Force;

                                TempVector3_2.SetAs_Multiply(Velocity, ref tempfloat);
                                Velocity.SetAs_Subtract(Velocity, TempVector3_2);
                                break;
                        }
                    }
                }                
            }            
            // Progress fraction for SetMaterial. For example, Age 1 with MaxAge 4 gives 0.25.
            // Looping particles use Age over LoopDuration, and particles that neither die nor loop
            // stay at 0.
            MergeValue = MaxAge > 0 ? Age / MaxAge : (LoopDuration > 0 ? Age / LoopDuration : 0);
        }

        private static Vector3Class dir=Vector3Class.Create();
        
        private static MatrixClass TempMatrix_1 = MatrixClass.CreateFromIdentity();
        private static MatrixClass TempMatrix_2 = MatrixClass.CreateFromIdentity();
        private static MatrixClass TempMatrix_3 = MatrixClass.CreateFromIdentity();
        private static MatrixClass BB = MatrixClass.CreateFromIdentity();
        private static MatrixClass tempM = MatrixClass.Create();
        private static Vector3Class true_position = Vector3Class.Create();

        /// <summary>
        /// Rebuilds CurrentTransform from the current Position, Rotation, Width and Height. Call it
        /// after Animate so the matrix reflects this frame's state.
        /// </summary>
        public void UpdateTransform(CameraInterface Camera)
        {
            true_position.SetValue(0, 0, 0);

            tempM.SetAs_Translation(Position);
            // Transforming the origin by a translation to Position leaves true_position equal to
            // Position.
            true_position.TransformCoordinate(tempM);

            Utilities3D.Billboard(Camera, true_position, tempM, TempMatrix_1, TempMatrix_2, TempVector3_1);
            TempMatrix_1.SetAs_RotationY((float)Math.PI);
            // BB is the billboard matrix from Utilities3D.Billboard combined with a half turn
            // around Y.
            BB.SetAs_Multiply(TempMatrix_1, tempM);
            
            TempMatrix_1.SetAs_RotationZ(Rotation);
            TempMatrix_2.SetAs_Scaling(Width, Height, 1);
            TempMatrix_3.SetAs_Translation(true_position);
            // The result combines the Z rotation, the width-by-height scaling, the billboard
            // orientation and the translation, multiplied in that order.
            CurrentTransform.SetAs_Multiply(TempMatrix_1,TempMatrix_2,BB,TempMatrix_3);
        }

        /// <summary>
        /// Each colour channel becomes the initial channel plus MergeValue times its step. For
        /// example, an initial red of 100 with a step X of 50 at MergeValue 0.5 gives 125. A null
        /// step leaves that colour unchanged, and a SpecularSharpnessStep of zero leaves the
        /// sharpness unchanged.
        /// </summary>
        public void SetMaterial(MaterialClass InitialMaterial, 
            Vector3Class AmbientColorStep, 
            Vector3Class DiffuseColorStep,
            Vector3Class SpecularColorStep,
            float SpecularSharpnessStep)
        {
            if (AmbientColorStep != null)
            {
                Vector3Class.Multiply(AmbientColorStep, ref MergeValue, TempVector3_1);

                Material.Ambient.SetValue((byte)(TempVector3_1.X + InitialMaterial.Ambient.R),
                                          (byte)(TempVector3_1.Y + InitialMaterial.Ambient.G),
                                          (byte)(TempVector3_1.Z + InitialMaterial.Ambient.B));
            }
            if (DiffuseColorStep != null)
            {
                Vector3Class.Multiply(DiffuseColorStep, ref MergeValue, TempVector3_1);

                Material.Diffuse.SetValue((byte)(TempVector3_1.X + InitialMaterial.Diffuse.R),
                                          (byte)(TempVector3_1.Y + InitialMaterial.Diffuse.G),
                                          (byte)(TempVector3_1.Z + InitialMaterial.Diffuse.B));
            }
            if (SpecularSharpnessStep != 0)
            {
                float temp = MergeValue * SpecularSharpnessStep;
                Material.SpecularSharpness = temp + InitialMaterial.SpecularSharpness;
            }
        }        
    }
}
