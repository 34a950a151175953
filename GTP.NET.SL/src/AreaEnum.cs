/*
 * Names three areas, NormalFirst, FishEye and NormalSecond, numbered 0 to 2.
 */
namespace MelriLia.GTP
{
    public enum AreaEnum
    {
        NormalFirst = 0,
        FishEye = 1,
        NormalSecond = 2
    }
}
