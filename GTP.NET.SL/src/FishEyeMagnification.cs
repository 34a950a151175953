/*
 * Ten magnification steps, M1 to M10, each backed by one less than its number, so M1 is 0 and M10
 * is 9.
 */
namespace MelriLia.GTP
{
    public enum FishEyeMagnification
    {
        M1 = 0,
        M2 = 1,
        M3 = 2,
        M4 = 3,
        M5 = 4,
        M6 = 5,
        M7 = 6,
        M8 = 7,
        M9 = 8,
        M10 = 9
    }
}
