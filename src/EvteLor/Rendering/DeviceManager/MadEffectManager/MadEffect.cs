using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Base3DWrappers;

namespace EvteLor.Rendering.DeviceManager.MadEffectManager
{
    /// <summary>
    /// An effect of the effect manager. The renderer draws with it as with XNA 3.1's effects
    /// (Begin, BeginPass, CommitChanges, EndPass, End); on XNA 4.0 a pass is applied instead.
    /// </summary>
    class MadEffect : Mad3DObject
    {
        #region Fields

        public Effect Effect;
        /// <summary>
        /// -1 means no pass is active, and CommitChanges then does nothing.
        /// </summary>
        private int CurrentPass = -1;

        #endregion

        #region Constructor

        public MadEffect(string Name, Effect Effect)
            : base(Name)
        {
            this.Effect = Effect;
        }

        #endregion

        #region Begin End

        public void Begin()
        {
            this.CurrentPass = -1;
        }

        /// <summary>
        /// Applies at once, so values set before BeginPass are already on the device.
        /// </summary>
        public void BeginPass(int Pass)
        {
            this.CurrentPass = Pass;
            this.Effect.CurrentTechnique.Passes[Pass].Apply();
        }

        /// <summary>
        /// Hands the values set during a pass to the device: XNA 4.0 applies the pass again.
        /// </summary>
        public void CommitChanges()
        {
            // Outside a pass, values set stay on the effect and reach the device at the next
            // BeginPass.
            if (this.CurrentPass >= 0)
            {
                this.Effect.CurrentTechnique.Passes[this.CurrentPass].Apply();
            }
        }

        /// <summary>
        /// Clears the active pass whatever Pass is given.
        /// </summary>
        public void EndPass(int Pass)
        {
            this.CurrentPass = -1;
        }

        public void End()
        {
            this.CurrentPass = -1;
        }

        #endregion

        #region Set Values

        public void SetValue(string Name, bool Value)
        {
            this.Effect.Parameters[Name].SetValue(Value);
        }

        public void SetValue(string Name, float Value)
        {
            this.Effect.Parameters[Name].SetValue(Value);
        }

        public void SetValue(string Name, float[] Value)
        {
            this.Effect.Parameters[Name].SetValue(Value);
        }

        public void SetValue(string Name, Matrix Value)
        {
            this.Effect.Parameters[Name].SetValue(Value);
        }

        public void SetValue(string Name, Matrix[] Value)
        {
            this.Effect.Parameters[Name].SetValue(Value);
        }

        public void SetValue(string Name, Vector4[] Value)
        {
            this.Effect.Parameters[Name].SetValue(Value);
        }

        public void SetValue(string Name, Texture Value)
        {
            this.Effect.Parameters[Name].SetValue(Value);
        }

        public void SetValue(string Name, Vector3Class Value)
        {
            // Only the wrapped BaseVector goes to the effect.
            this.Effect.Parameters[Name].SetValue(Value.BaseVector);
        }

        public void SetValue(string Name, ColorClass Value)
        {
            // 255 maps channels of 0 to 255 onto 0 to 1; e.g. 128 becomes about 0.502.
            this.SetValue(Name, Value, 255);
        }

        /// <summary>
        /// Sets a color whose channels (0 to 255) are divided by Divisor, as a float3 or float4 parameter.
        /// </summary>
        public void SetValue(string Name, ColorClass Value, float Divisor)
        {
            EffectParameter Parameter = this.Effect.Parameters[Name];
            Vector4 Color = new Vector4(Value.R, Value.G, Value.B, Value.A) / Divisor;
            // A float3 parameter gets the color without alpha; any other column count gets all
            // four channels.
            if (Parameter.ColumnCount == 3)
            {
                Parameter.SetValue(new Vector3(Color.X, Color.Y, Color.Z));
            }
            else
            {
                Parameter.SetValue(Color);
            }
        }

        #endregion

        #region Device

        public override void Dispose()
        {
            this.Effect.Dispose();
        }

        /// <summary>
        /// The effect is left as it is across a lost and reset device.
        /// </summary>
        public override void OnDeviceLost() { }
        public override void OnDeviceReset(GraphicsDevice device) { }

        #endregion
    }
}
