/*
 * Event argument types carried by the Gantt's events, each a set of public fields naming the rows,
 * time items, links or areas involved. Besides data, several hold flags such as
 * ContinueWithDefaultAction, StopOperationForFollowingTimeItems and RevertMoveInTime.
 * RevertMoveInTime starts false in both classes that declare it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MelriLia.GTP
{
    public class OnConsiderRowAutoScrollArgs : EventArgs
    {
        public bool IsUp;
        public bool ScrollDoneReMeassure;
        public TimeItem TimeItem; 
    }

    /// <summary>
    /// Describes one time item whose visibility is being decided against the time window from
    /// VisibleAreaStart to VisibleAreaStop, with SuggestedVisibility as a proposed value.
    /// </summary>
    public class OnVirtualizeTimeItemCheckArgs : EventArgs
    {
        public Visibility SuggestedVisibility;
        public DateTime VisibleAreaStart;
        public DateTime VisibleAreaStop;
        public object TimeItemObject;
        public GanttRow GanttRow;
    }
    public class MoveStateChangeArgs : EventArgs
    {
        public GanttRow GanttRow; 
        public MoveState MoveState;
    }
    public class LinkCreateArgs : EventArgs
    {
        public TimeItem StartTimeItem;
        public TimeItem TargetTimeItem;
        public Point TargetPoint;
    }
    public class LinkChangeTargetArgs : EventArgs
    {
        public TimeItemLink LinkBeingChanged; 
        public MoveState MoveState;
        public TimeItem NewTimeItemTarget;
        public bool ContinueWithDefaultAction;
    }
    
    public class ExternalGanttClipArgs : EventArgs
    {
        public System.Windows.Media.Geometry ClipBackCanvas;
        public System.Windows.Media.Geometry ClipForeCanvas;
    }
    /// <summary>
    /// Describes a time item moving from OldRow to NewRow. AllTimeItemsInMoveOperation lists every
    /// item in the same operation, and Diff holds a TimeSpan offset.
    /// </summary>
    public class RowChangeArgs : EventArgs
    {
        public GanttRow OldRow;
        public GanttRow NewRow;
        public TimeItem TimeItem;
        public TimeItem[] AllTimeItemsInMoveOperation;
        public bool StopOperationForFollowingTimeItems;
        public TimeSpan Diff;
        public bool RevertMoveInTime = false;
    }
    public class GanttUserDrawArgs : EventArgs
    {
        public Canvas Canvas;
    }
    /// <summary>
    /// Same move fields as RowChangeArgs, but without a NewRow or Diff.
    /// </summary>
    public class ExternalDropArgs : EventArgs
    {
        public GanttRow OldRow;
        public TimeItem TimeItem;
        public TimeItem[] AllTimeItemsInMoveOperation;
        public bool StopOperationForFollowingTimeItems;
        public bool RevertMoveInTime = false;
    }

    public  class ConflictArea_UpdateArgs : EventArgs
    {
        public ConflictArea ConflictArea;
        public ConflictAreaUpdateKind ConflictAreaUpdateKind;

    }
    public class CollisionDetectEventArgs : EventArgs { 
        public GanttRow GanttRow; 
        public TimeDistinctItem TimeDistinctItem; 
    }

}
