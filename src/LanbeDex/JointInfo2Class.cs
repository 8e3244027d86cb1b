using Utilities;

namespace LanbeDex
{
    /// <summary>
    /// Where a joint writes its constraint rows: the jacobian JA (J1lp/J1ap: linear and angular part of the
    /// first body, J2lp/J2ap of the second, rows rowskip apart) and, from offset cp/cfmp/lop/hip/findexp, the
    /// right hand side, constraint force mixing, bounds and friction index of each row.
    /// </summary>
    public class JointInfo2Class
    {
        public float fps;
        public float erp;
        /// <summary>
        /// Floats between the starts of consecutive rows in JA, so row k of the first body's linear
        /// part starts at J1lp + k * rowskip.
        /// </summary>
        public int rowskip;

        public ExtendableArray<float> JA;
        public int J1lp, J1ap, J2lp, J2ap;

        public ExtendableArray<float> cA;
        public int cp;
        public ExtendableArray<float> cfmA;
        public int cfmp;
        public ExtendableArray<float> loA;
        public int lop;
        public ExtendableArray<float> hiA;
        public int hip;
        public ExtendableArray<int> findexA;
        public int findexp;
    }
}
