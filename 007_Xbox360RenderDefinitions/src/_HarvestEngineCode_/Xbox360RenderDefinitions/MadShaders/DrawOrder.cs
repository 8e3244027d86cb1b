namespace EvteLor.Definitions.MadShaders
{
    public enum DrawOrder
    {
        Initial_Lit_LinearDepth = 0,
        Initial_Lit_AlphaTest = 4,
        AlphaBlend_Unsorted = 2,
        AlphaBlend_Sorted = 1,
        Lighting = 3,
        /// <summary>
        /// Used by the HarvestShadowMapper to specify that and item needs shadow mapping.
        /// </summary>
        Shadow = 5
    }
}
