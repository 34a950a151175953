/*
 * Declares a twenty-one-member enumeration whose values count from zero in declaration order,
 * ending with YearSpan100 at 20.
 */
namespace MelriLia.GTP
{
    public enum TimeStrEnum
    {
        /// <summary>
        /// Being 0, Empty is also the enumeration's default value.
        /// </summary>
        Empty,
        MilliSec,
        SecBy10,
        Sec,
        Min,
        Hour,
        TimeOfDay,
        DayName,
        Day,
        DayOneLetter,
        DayName3,
        Week,
        Month,
        Month3,
        QuarterWithYear,
        QuarterWithoutYear,
        Year2,
        Year4,
        YearSpan10,
        YearSpan20,
        YearSpan100
    }
}
