/*
 * Declares a twenty-member enumeration whose underlying values count from zero in declaration
 * order, so secondsBy10000 is 0 and years1000 is 19.
 */
namespace MelriLia.GTP
{
    public enum TimeResolution
    {
        secondsBy10000,
        secondsBy1000,
        secondsBy100,
        secondsBy10,
        seconds,
        seconds10,
        minutes,
        minutes10,
        hours,
        hours3,
        hours6,
        days,
        weeks,
        months,
        quarters,
        years,
        years10, 
        years20, 
        years100,
        years1000
    }
}
