/*
 * Delegate type for handlers that take a Gantt and ConflictArea_UpdateArgs.
 */
namespace MelriLia.GTP
{
    public delegate void ConflictArea_Update(Gantt aGantt, ConflictArea_UpdateArgs e);
}
