/*
 * Event argument payloads: a Gantt row with two height values, a time item with a time difference,
 * move state and permission flag, or a lone time item.
 */
using System;
using Windows.UI;

namespace MelriLia.GTP
{
    public class OnGanttRowMinHeightChangeArgs : EventArgs
    {
        public GanttRow GanttRow;
        public double NewHeight;
        public double CurrentValue;
    }//OnGanttRowMinHeightChangeArgs

    public class OnTimeItemChangeArgs : EventArgs
    {
        public TimeItem TimeItem;
        public TimeSpan Diff;
        /// <summary>
        /// Starts as true in every new instance.
        /// </summary>
        public bool Allow = true;
        public MoveState MoveState;
    }

    public class NotifyTimeItem : EventArgs
    {
        public TimeItem TimeItem;
    }

}//NameSpace
