/*
 * A list box container that holds a row's data item and the TimeItem shown for it. After each
 * arrange pass, UpdatePosition finds the TimeItem in the container's own visual tree and attaches
 * it. It then lets the row's virtualization decide when a collapsed container becomes visible,
 * through a dispatched task. Position updates go to the TimeItem, except while the row is moving
 * that item, when the row positions it. Init must run before layout so that GanttRow is set, and
 * CleanForFree releases the TimeItem and both references when the container is freed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;


namespace MelriLia.GTP
{
    /// <summary>
    /// GanttRowItem is container, a standard ListBoxItem, and the contetn (Item)
    /// is a TimeItem.
    /// </summary>
    public class GanttRowItem : ListBoxItem, System.ComponentModel.INotifyPropertyChanged
    {
        GanttRow _owner;
        object _item;
        private TimeItem _timeItem;

        public GanttRowItem(): base()
        {
            // Starts collapsed, so it is not measured before it shows; UpdatePosition shows a
            // container that is not yet visible only once virtualization decides it should show.
            Visibility = System.Windows.Visibility.Collapsed;
        }

        public virtual void CleanForFree()
        {
            // The TimeItem is cleaned first, while this container still holds it, and only then
            // are the row and item references dropped.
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
                // Setting a TimeItem links it back to this container and raises PropertyChanged
                // for bindings. Setting null only raises the event.
                if (_timeItem != null)
                    _timeItem.EnsureGanttRowItemConnection();
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("TimeItem"));
            }
        }

        public object Item
        {
            get
            {
                return _item;
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            if (GanttRow != null && _timeItem != null && !GanttRow.IsThisPartOfCurrentMove(_timeItem))
            {
            }
            return base.MeasureOverride(constraint);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // Each arrange pass flags the TimeItem for a position update, except when the row is
            // currently moving it. Unlike the other paths, this one reads GanttRow without a null
            // check.
            if (_timeItem != null && !GanttRow.IsThisPartOfCurrentMove(_timeItem))
            {
                _timeItem.NeedPositionUpdate(true);
            }
            return base.ArrangeOverride(arrangeBounds);
        }

        internal void UpdatePosition()
        {
            // With no TimeItem attached yet, this branch handles first-time visibility and then
            // tries to find the TimeItem in the visual tree.
            if (_timeItem == null)
            {
                // A container that is not yet visible (it starts collapsed) shows once virtualization decides so.
                if (GanttRow != null && Visibility != System.Windows.Visibility.Visible)
                {
                    Visibility suggestvis = System.Windows.Visibility.Visible;
                    if (GanttRow.OwningGanttRef != null)
                    {
                        suggestvis = GanttRow.OwningGanttRef.VirtualizationDecideVisibility(this, Item);
                    }

                    if (suggestvis == Visibility.Visible)
                    {
                        // The enter call is paired with the leave call inside the dispatched task,
                        // so the row can track how many visibility updates are still pending.
                        GanttRow.TimeItemInDispatchUpdateEnter();
                        // The row is captured in a local so the task still reaches it if
                        // CleanForFree clears _owner before the task runs.
                        GanttRow gr = GanttRow;
                        GanttRow.PerformTaskDispatched(gr, () =>
                        {
                            Visibility = suggestvis;
                            gr.TimeItemInDispatchUpdateLeave();
                        });
                    }
                }


                // The TimeItem is found only when the template has this exact shape: first child
                // Grid, then its first child ContentPresenter, then its first child TimeItem. If
                // any step fails, the item stays unset until a later call.
                int childrencount = VisualTreeHelper.GetChildrenCount(this);
                if (childrencount > 0)
                {
                    DependencyObject o = VisualTreeHelper.GetChild(this, 0);
                    if (o is Grid && VisualTreeHelper.GetChildrenCount(o as Grid) > 0)
                    {
                        o = VisualTreeHelper.GetChild(o as Grid, 0);
                        if (o is ContentPresenter && VisualTreeHelper.GetChildrenCount(o as ContentPresenter) > 0)
                        {
                            o = VisualTreeHelper.GetChild(o as ContentPresenter, 0);
                            if (o is TimeItem)
                            {
                                SetTimeItem(o as TimeItem);
                            }
                        }
                    }
                }
            }

            // The TimeItem may have just been attached above, so it can be positioned in the same
            // call.
            if (_timeItem != null && GanttRow != null && !GanttRow.IsThisPartOfCurrentMove(_timeItem))
            {
                _timeItem.UpdatePosition();
            }
        }

        public virtual void SetTimeItem(TimeItem timeItem)
        {
            // Assigning the same item again is a no-op, so pending updates are not reset twice.
            // The reset runs after the setter has linked the new item to this container.
            if (_timeItem != timeItem)
            {
                TimeItem = timeItem;

                _timeItem.ResetPendingUpdates();
            }
        }

        public virtual void MoveToMoveCanvas()
        {
            GanttRow.MoveToMoveCanvas(this);
        }

        public virtual void MoveBackToNormalParent()
        {
            GanttRow.MoveBackToNormalParent(this);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Forwarded to the TimeItem. The flag tells it whether the request comes from inside an
        /// arrange pass.
        /// </summary>
        internal void NeedPositionUpdate(bool fromwithinArrangeLoop)
        {
            if (_timeItem != null)
                _timeItem.NeedPositionUpdate(fromwithinArrangeLoop);
        }
    }
}
