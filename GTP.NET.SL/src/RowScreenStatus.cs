/*
 * Three row visibility states, numbered 0 to 2; TimeItemLinkItem.AdjustPointForTimeItem pushes a
 * link end far off the canvas for either off-screen state.
 */
namespace MelriLia.GTP
{
    public enum RowScreenStatus
    {
        aboveortotheleft = 0,
        onscreen = 1,
        belowortheright = 2

    }
}
