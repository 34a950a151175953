using System;
using System.Windows;

namespace MelriLia.GTP
{
    /// <summary>
    /// These argument types hold plain public fields, so a handler's writes are seen by anyone
    /// holding the same instance.
    /// </summary>
    public class OnConsiderRowAutoScrollArgs : EventArgs
    {
        public bool IsUp;
        public bool ScrollDoneReMeassure;
        public TimeItem TimeItem;
    }
    public class OnVirtualizeTimeItemCheckArgs : EventArgs
    {

        public Visibility SuggestedVisibility;
        /// <summary>
        /// A time that is before ANY time on this DateScaler can possibly get
        /// </summary>
        public DateTime VisibleAreaStart;
        /// <summary>
        /// A time that is later then ANY time on this DateScaler can possibly get
        /// </summary>
        public DateTime VisibleAreaStop;
        public object TimeItemObject;
        public GanttRow GanttRow;
    }
    public class MoveStateChangeArgs : EventArgs
    {
        public GanttRow GanttRow;
        /// <summary>
        /// Moving: Before Mouse down / Update during drag
        /// LinkCreating: Before Mouse down / Update during drag
        /// </summary>
        public MoveState MoveState;
    }
    public class LinkCreateArgs : EventArgs
    {
        public TimeItem StartTimeItem;
        public TimeItem TargetTimeItem;
        public System.Windows.Point TargetPoint;
    }
    public class LinkChangeTargetArgs : EventArgs
    {
        /// <summary>
        /// Holds the link that is being relocated, can be null, indicating this event we are creating a new link.
        /// </summary>
        public TimeItemLink LinkBeingChanged;

        public MoveState MoveState;
        /// <summary>
        /// Is NOT null - ALWAYS points to the target time item - even if ContinueWithDefaultAction is false...
        /// </summary>
        public TimeItem NewTimeItemTarget;
        /// <summary>
        /// Controls whether or not to continue with the event and make the link updated to new target, or to just not effect the existing target or create the new linkany such created.
        /// </summary>
        public bool ContinueWithDefaultAction;

    }
    /// <summary>
    /// One clip geometry is held for the back canvas and one for the fore canvas.
    /// </summary>
    public class ExternalGanttClipArgs : EventArgs
    {
        public System.Windows.Media.Geometry ClipBackCanvas;
        public System.Windows.Media.Geometry ClipForeCanvas;
    }

    /// <summary>
    /// Unlike ExternalDropArgs, this carries the destination row and the time difference in Diff.
    /// </summary>
    public class RowChangeArgs : EventArgs
    {
        public GanttRow OldRow;
        /// <summary>
        /// NULL if revert is set to true 
        /// </summary>
        public GanttRow NewRow;
        public TimeItem TimeItem;
        public TimeItem[] AllTimeItemsInMoveOperation;

        public bool StopOperationForFollowingTimeItems;
        public bool RevertMoveInTime = false;
        public TimeSpan Diff;

    }

    public class GanttUserDrawArgs : EventArgs
    {
        public System.Windows.Controls.Canvas Canvas;
    }

    /// <summary>
    /// This has the same stop and revert flags as RowChangeArgs, but has no destination row or time
    /// difference.
    /// </summary>
    public class ExternalDropArgs : EventArgs
    {
        public GanttRow OldRow;
        public TimeItem TimeItem;
        public TimeItem[] AllTimeItemsInMoveOperation;

        public bool StopOperationForFollowingTimeItems;
        public bool RevertMoveInTime = false;

    }

    public class ConflictArea_UpdateArgs : EventArgs
    {
        public ConflictArea ConflictArea;
        public ConflictAreaUpdateKind ConflictAreaUpdateKind;
    }
    public class CollisionDetectEventArgs : EventArgs
    {
        public GanttRow GanttRow;
        public TimeDistinctItem TimeDistinctItem;

    }
}
