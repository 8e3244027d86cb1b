namespace LanbeDex
{
    /// <summary>
    /// ERP 0.2 removes a fifth of an error per step, so a 0.05 gap becomes 0.04 after one step.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Constraint force mixing of every constraint row (softness).
        /// </summary>
        public const float GlobalCFM = 1e-5f;
        /// <summary>
        /// Error reduction: the part of a joint error corrected in one step.
        /// </summary>
        public const float GlobalERP = 0.2f;
        /// <summary>
        /// Whether the world sorts its bodies into a PhysicsQuadrant tree while loaded.
        /// </summary>
        public const bool UseQuadrants = true;
    }
}
