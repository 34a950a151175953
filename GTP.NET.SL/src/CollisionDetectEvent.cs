/*
 * Delegate type for handlers that take a Gantt and CollisionDetectEventArgs.
 */
namespace MelriLia.GTP
{
    public delegate void CollisionDetectEvent(Gantt aGantt, CollisionDetectEventArgs e);
}
