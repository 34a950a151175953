/*
 * A list box container for one row entry that holds its row, the bound data object and the
 * TimeItem drawn inside it, and stays collapsed until it is positioned. Layout passes and
 * NeedPositionUpdate flag the time item for repositioning unless the row is currently moving it.
 * UpdatePosition finds the TimeItem in the template when it is not yet set, makes the container
 * visible through a dispatched task, and then asks the time item to place itself. Setting TimeItem
 * links it back through EnsureGanttRowItemConnection and raises PropertyChanged, and CleanForFree
 * releases everything when the container is recycled.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Automation.Peers;

namespace MelriLia.GTP
{
    public class GanttRowItem : System.Windows.Controls.ListBoxItem, INotifyPropertyChanged
    {
        GanttRow _owner;
        object _item;
        /// <summary>
        /// Set through the TimeItem setter, by SetTimeItem, or by the template lookup in
        /// UpdatePosition; null again after CleanForFree.
        /// </summary>
        TimeItem _timeItem;

        public GanttRowItem()
        {
            // Starts collapsed; UpdatePosition makes it visible once virtualization allows.
            Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Cleans the time item before dropping the owner and item, so the recycled container keeps
        /// no references; Init must run again before it is used.
        /// </summary>
        public virtual void CleanForFree()
        {
            if (_timeItem != null)
            {
                _timeItem.CleanForFree();
                _timeItem = null;
            }
            _owner = null;
            _item = null;
        }
        public virtual void Init(GanttRow owner, object item)
        {
            _owner = owner;
            _item = item;
        }

        public GanttRow GanttRow
        {
            get
            {
                return _owner;
            }
        }

        public TimeItem TimeItem
        {
            get
            {
                return _timeItem;
            }
            set
            {
                _timeItem = value;

                if (_timeItem != null)
                    _timeItem.EnsureGanttRowItemConnection();
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("TimeItem"));
            }
        }

        public object Item
        {
            get
            {
                return _item;
            }
        }

        protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint)
        {
            // Skipped for a time item the row is currently moving, so layout does not reposition a
            // bar that is being dragged.
            if ((null != GanttRow) && (_timeItem != null) && (false == GanttRow.IsThisPartOfCurrentMove(_timeItem)))
            {
                _timeItem.NeedPositionUpdate(true);
                // Measuring against the container's own size keeps the bar from growing to the
                // offered space; a size that is not yet set (NaN) is left to the offered one.
                if (!double.IsNaN(this.Width))
                    constraint.Width = this.Width;
                if (!double.IsNaN(this.Height))
                    constraint.Height = this.Height;
            }
            return base.MeasureOverride(constraint);
        }
        protected override System.Windows.Size ArrangeOverride(System.Windows.Size arrangeBounds)
        {
            // Same rule as measuring: an item that is part of the current move is not flagged.
            if ((_timeItem != null) && (false == GanttRow.IsThisPartOfCurrentMove(_timeItem)))
            {
                _timeItem.NeedPositionUpdate(true);
            }
            return base.ArrangeOverride(arrangeBounds);
        }

        internal void UpdatePosition()
        {
            // _timeItem should get set in GanttRowInItem's PrepareContainerForItemOverride because this is where the time item container is also created. If not, the if block will fix it.
            // _timeItem will get nulled from within here whenever the GanttRowInItem gets recycled.
            if (_timeItem == null)
            {
                // Only a collapsed container that has a row asks for visibility; without an owning
                // Gantt it defaults to Visible.
                if ((null != GanttRow) && (Visibility == Visibility.Collapsed))
                {
                    Visibility suggestvis = System.Windows.Visibility.Visible;

                    if (GanttRow.OwningGanttRef != null)
                    {
                        suggestvis = GanttRow.OwningGanttRef.VirtualizationDecideVisibility(this, this.Item);
                    }

                    if (suggestvis == Visibility.Visible)
                    {
                        // Enter is paired with the Leave inside the dispatched task, so the row
                        // can count updates still pending. The row is captured in gr because the
                        // task runs later, when CleanForFree may already have set GanttRow to
                        // null.
                        this.GanttRow.TimeItemInDispatchUpdateEnter();

                        GanttRow gr = this.GanttRow;
                        GanttRow.PerformTaskDispatched(gr, () =>
                        {
                            Visibility = suggestvis;
                            gr.TimeItemInDispatchUpdateLeave();
                        }
                        );
                    }
                }

                // Walks the template's first-child chain, Grid then ContentPresenter then its
                // first child, and adopts that child if it is a TimeItem. Any other shape leaves
                // _timeItem null until a later pass.
                int childcount = VisualTreeHelper.GetChildrenCount(this);
                if (childcount > 0)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(this, 0);
                    if (child is Grid && VisualTreeHelper.GetChildrenCount(child as Grid) >0)
                    {
                        child = VisualTreeHelper.GetChild(child as Grid, 0);
                        if( child is ContentPresenter && VisualTreeHelper.GetChildrenCount(child as ContentPresenter) > 0)
                        {
                            child = VisualTreeHelper.GetChild(child as ContentPresenter, 0);
                            if (child is TimeItem)
                            {
                                SetTimeItem(child as TimeItem);
                            }
                        }
                    }
                }
            }

            // Positioning is delegated to the time item and skipped while the row is moving it.
            if (_timeItem != null && (null != GanttRow) && (false == GanttRow.IsThisPartOfCurrentMove(_timeItem)))
            {
                _timeItem.UpdatePosition();
            }
        }
        public virtual void SetTimeItem(TimeItem timeItem)
        {
            // Acts only on a change: the setter connects the item and notifies, then the item's
            // pending updates are reset.
            if (_timeItem != timeItem)
            {
                this.TimeItem = timeItem;
                _timeItem.ResetPendingUpdates();
            }
        }
        public virtual void MoveToMoveCanvas()
        {
            // Both move methods forward to the owning row, passing this container.
            GanttRow.MoveToMoveCanvas(this);
        }
        public virtual void MoveBackToNormalParent()
        {
            GanttRow.MoveBackToNormalParent(this);
        }


        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        internal void NeedPositionUpdate(bool fromwithinArrangeLoop)
        {
            // Forwards to the time item when one is set; otherwise the request is dropped.
            if (_timeItem != null)
                _timeItem.NeedPositionUpdate(fromwithinArrangeLoop);
        }
    }


}
