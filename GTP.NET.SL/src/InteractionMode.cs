/*
 * Three interaction modes, numbered 0 to 2: moving a time item, creating a link and creating a
 * time item.
 */
namespace MelriLia.GTP
{
    public enum InteractionMode
    {
        MoveTimeItem=0,
        LinkCreate=1,
        TimeItemCreate=2
    }
}
