/*
 * Three update kinds, add, update and remove, numbered 0 to 2.
 */
namespace MelriLia.GTP
{
    public enum ConflictAreaUpdateKind
    {
       add=0,
       update=1,
       remove=2


    }
}
