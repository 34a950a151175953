/*
 * Four resizing modes, numbered 0 to 3, each naming what stays locked.
 */
namespace MelriLia.GTP
{
    public enum ResizingType
    {
        StartAndStopLocked = 0,
        StartLocked = 1,
        StopLocked = 2,
        CenterLocked = 3,
    }
}
