/*
 * Defines the EventArgs payloads the Gantt control passes with its events, each a set of public
 * fields describing rows, time items, links, conflict areas, clip geometry or a drawing canvas,
 * plus an internal canvas that keeps the owning Gantt's background and foreground in step with its
 * date scaler. During each arrange pass, the canvas compares the date scaler's generation, its
 * position relative to the canvas and the Gantt's generation with the values saved at the last
 * refresh, and asks the Gantt to rebuild clip and content only when one of them differs.
 */
using System;
using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Controls;

namespace MelriLia.GTP
{
    public class OnConsiderRowAutoScrollArgs : EventArgs
    {
        public bool IsUp;
        public bool ScrollDoneReMeassure;
        public TimeItem TimeItem;
    }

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
        public Geometry ClipBackCanvas;
        public Geometry ClipForeCanvas;
    }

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

    /// <summary>
    /// Canvas tied to one Gantt, whose arrange pass triggers that Gantt's clip and content refresh;
    /// measuring is left entirely to the base Canvas.
    /// </summary>
    internal class FrontAndBackCanvas : Canvas
    {
        Gantt _owningGantt;
        /// <summary>
        /// Date scaler generation seen at the last refresh; it starts at 0, so a non-zero scaler
        /// generation forces the first refresh.
        /// </summary>
        long _lastDatescalergeneration;
        Point _lastdatescalerpos;
        /// <summary>
        /// Starts at 0, so the first arrange with a Gantt generation above 0 refreshes.
        /// </summary>
        int _generationOnLastUpdate = 0;
        internal FrontAndBackCanvas(Gantt owningGantt)
        {
            _owningGantt = owningGantt;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Skipped when there is no date scaler or the canvas still has zero width or height,
            // so no refresh runs against an area that has not been laid out.
            if (_owningGantt.DateScaler != null && ActualHeight > 0 && ActualWidth > 0)
            {
                if (_owningGantt.DateScaler.IsVisible(null))
                {
                    // Maps the date scaler's origin into this canvas's coordinates; for example, a
                    // scaler moved 40 pixels left of this canvas gives (-40, 0), which differs
                    // from a saved (0, 0) and forces a refresh.
                    Point p = _owningGantt.DateScaler.TransformToVisual(this).Transform(new Point());
                    // The scaler generation triggers a refresh on any change, but the Gantt
                    // generation only when it rises above the saved value.
                    if (_owningGantt.DateScaler.Datescalergeneration != _lastDatescalergeneration || p != _lastdatescalerpos
                           || _owningGantt.Generation > _generationOnLastUpdate)
                    {
                        _owningGantt.UpdateBackAndForegroundClip();
                        _owningGantt.UpdateBackAndForegroundContent();
                        // Saving this snapshot after the update makes later arranges skip the
                        // refresh until the scaler moves or a generation changes.
                        _lastDatescalergeneration = _owningGantt.DateScaler.Datescalergeneration;
                        _lastdatescalerpos = p;
                        _generationOnLastUpdate = _owningGantt.Generation;
                    }
                }
            }
            // The base arrange runs whether or not a refresh happened.
            return base.ArrangeOverride(finalSize);
        }
    }
}
