/*
 * A list box item that hosts one TimeItem inside a Gantt row and passes layout passes on to it. It
 * starts collapsed; UpdatePosition makes it visible through a dispatched task once the owning
 * Gantt's virtualization agrees, and finds its TimeItem by walking the template's first children.
 * Init and CleanForFree bracket its use with a row and a data item, and a TimeItem is skipped
 * whenever the row reports it as part of the current move.
 */
using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using System.ComponentModel;
using Windows.UI.Xaml.Media;

namespace MelriLia.GTP
{
    public class GanttRowItem : ListBoxItem, INotifyPropertyChanged
    {
        public GanttRowItem() : base()
        {
            // Starts hidden until UpdatePosition and the virtualization check decide otherwise.
            this.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
        }

        private GanttRow _owner;
        private object _item;
        private TimeItem _timeItem;

        public virtual void CleanForFree()
        {
            if (_timeItem != null)
            {
                // The hosted TimeItem is freed before the reference is dropped; the row and data
                // references are cleared as well.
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
            get { return _owner; }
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
                // A non-null item is asked to confirm its connection to a row item; null skips
                // that but still raises PropertyChanged.
                if (_timeItem != null)
                    _timeItem.EnsureGanttRowItemConnection();
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("TimeItem"));
            }
        }

        public object Item
        {
            get { return _item; }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            if (this.GanttRow != null && _timeItem != null && !this.GanttRow.IsThisPartOfCurrentMove(_timeItem) )
            { 
            }
            return base.MeasureOverride(constraint);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // Every arrange pass marks the TimeItem as needing a new position, flagged as coming
            // from inside the arrange loop, unless it is being moved.
            if (_timeItem != null && !this.GanttRow.IsThisPartOfCurrentMove(_timeItem))
            {
                _timeItem.NeedPositionUpdate(true);
            }

            return base.ArrangeOverride(arrangeBounds);
        }

        internal void UpdatePosition()
        {
            if  (_timeItem == null)
            {
                // Only a collapsed item with an owning row is considered; with no owning Gantt the
                // suggestion stays Visible.
                if (this.GanttRow != null && this.Visibility == Visibility.Collapsed)
                {
                    var suggestvis = Visibility.Visible;
                    if (this.GanttRow.OwningGanttRef != null)
                    {
                        suggestvis = this.GanttRow.OwningGanttRef.VirtualizationDecideVisibility(this, Item);                        
                    }
                    if (suggestvis != Visibility.Collapsed)
                    {
                        // Enter here is paired with Leave inside the dispatched delegate, after
                        // the visibility is set; gr keeps the row for that delegate even if
                        // CleanForFree clears _owner first.
                        this.GanttRow.TimeItemInDispatchUpdateEnter();
                        GanttRow gr = this.GanttRow;
                        GanttRow.PerformTaskDispatched(gr, delegate() { this.Visibility = suggestvis; gr.TimeItemInDispatchUpdateLeave(); });
                    }
                }

                // Expects the tree Grid, then ContentPresenter, then TimeItem, each at child index
                // 0; any other shape leaves the TimeItem unset until a later call.
                int count = VisualTreeHelper.GetChildrenCount(this);
                if (count > 0)
                {
                    object curchild = VisualTreeHelper.GetChild(this, 0);
                    if (curchild is Grid && VisualTreeHelper.GetChildrenCount(curchild as Grid) > 0)
                    {
                        curchild = VisualTreeHelper.GetChild(curchild as Grid, 0);
                        if (curchild is ContentPresenter && VisualTreeHelper.GetChildrenCount(curchild as ContentPresenter) > 0)
                        {
                            curchild = VisualTreeHelper.GetChild(curchild as ContentPresenter, 0);
                            if (curchild is TimeItem)
                            {
                                SetTimeItem(curchild as TimeItem);
                            }
                        }
                    }
                }
            }

            // Items taking part in the current move are skipped so this update does not fight the
            // drag. Without an owning row there is nothing to place the item in.
            if (_timeItem != null && this.GanttRow != null && !this.GanttRow.IsThisPartOfCurrentMove(_timeItem))
            {
                _timeItem.UpdatePosition();
            }
        }

        public virtual void SetTimeItem(TimeItem timeItem)
        {
            // Setting the same item again does nothing, so pending updates are reset only on a new
            // connection.
            if (_timeItem != timeItem)
            {
                TimeItem = timeItem; // invokes propertychanged
                _timeItem.ResetPendingUpdates(); // extra safety making sure Template is applyed on included elements, and pending updates are ignored because of a new connection                                    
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

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Passed on to the hosted TimeItem; with no TimeItem yet nothing happens.
        /// </summary>
        internal void NeedPositionUpdate(bool fromwithinArrangeLoop)
        {
            if (_timeItem != null)
                _timeItem.NeedPositionUpdate(fromwithinArrangeLoop);
        }
    }
}
