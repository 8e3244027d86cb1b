namespace LanbeDex
{
    /// <summary>
    /// A joint's constraint row count (m) and how many of them are unbounded (nub).
    /// </summary>
    public class JointInfo1Class
    {
        public int m;
        /// <summary>
        /// Counted within m, not in addition to it.
        /// </summary>
        public int nub;
    }
}
