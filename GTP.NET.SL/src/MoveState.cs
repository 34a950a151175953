/*
 * Eight drag states, numbered 0 to 7: none, move, two resize kinds, link or item creation, and
 * reassignment of either link end.
 */
namespace MelriLia.GTP
{
    public enum MoveState
    {
        none = 0,
        move = 1,
        resizee = 2,
        resizew = 3,
        linkCreate = 4,
        timeItemCreate = 5,
        linkStartReassign = 6,
        linkStopReassign = 7

    }
}
