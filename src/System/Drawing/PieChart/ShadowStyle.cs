/*
 * Enumerates three shadow styles; NoShadow, being zero, is the default.
 */
namespace System.Drawing.PieChart
{
    public enum ShadowStyle
    {
        NoShadow,
        UniformShadow,
        GradualShadow
    }
}
