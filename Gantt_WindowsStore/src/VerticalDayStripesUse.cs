/*
 * Declares a three-member enumeration; foreground is 0, so it is the default.
 */
namespace MelriLia.GTP
{
    public enum VerticalDayStripesUse
    {
        foreground,
        background,
        none
    }
}
