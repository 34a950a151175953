/*
 * Delegate type for handlers that receive the date scaler, typed as object, and
 * BeforeScaleOrSpanChangeArgs.
 */
namespace MelriLia.GTP
{
    public delegate void BeforeScaleOrSpanChangeEventHandler(object dateScaler, BeforeScaleOrSpanChangeArgs e);
}
