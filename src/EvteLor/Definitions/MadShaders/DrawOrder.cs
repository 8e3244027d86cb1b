/*
 * Gives each drawing stage an integer; the first six are set by hand, out of declaration order,
 * and several later names are aliases of them.
 */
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
        Shadow = 5,
        LinearDepth = Initial_Lit_LinearDepth,
        Lit_AlphaTest = Initial_Lit_AlphaTest,
        UnSorted_AlphaBlend = AlphaBlend_Unsorted,
        Sorted_AlphaBlend = AlphaBlend_Sorted,
        ShadowMap = Shadow,
        /// <summary>
        /// Initial is pinned to 6 and each following member counts up by one, ending with
        /// LessThanAlpha at 21.
        /// </summary>
        Initial = 6,
        FurBehind,
        AlphaSort,
        PostRender,
        AlwaysUpFront,
        Additive,
        Distortion,
        Stenciled,
        Blend,
        Effects,
        Menu,
        All,
        First,
        LessThanMinusOne,
        GreaterThanAlpha,
        LessThanAlpha
    }
}
