/*
 * Enumerates ten edge-coloring choices, numbered from zero, so NoEdge is the default value.
 */
namespace System.Drawing.PieChart
{
    public enum EdgeColorType
    {
        NoEdge,
        SystemColor,
        SurfaceColor,
        DarkerThanSurface,
        DarkerDarkerThanSurface,
        LighterThanSurface,
        LighterLighterThanSurface,
        Contrast,
        EnhancedContrast,
        FullContrast
    }
}
