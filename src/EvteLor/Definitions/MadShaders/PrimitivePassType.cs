using System;

namespace EvteLor.Definitions.MadShaders
{
    /// <summary>
    /// The passes of the StandardShaders.DRAWPRIMITIVE effect
    /// </summary>
    public enum PrimitivePassType
    {
        /// <summary>
        /// This is the only pass, numbered zero.
        /// </summary>
        Normal = 0,
    }
}
