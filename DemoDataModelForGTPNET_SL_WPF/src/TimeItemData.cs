/*
 * Time items hold a start, stop, progress and text for one tree node, and every setter except
 * SubColumn raises PropertyChanged when the value changes. Each TimeItemData adds itself to its
 * owning TreeNodeData's item collection when it is constructed. Changing Start or Stop asks a
 * grouping parent node to recompute its span. Changing Start on an item of a grouping node also
 * shifts every subnode's items by the same amount. TimeItemRelationData is a separate notifying
 * pair of Guid values.
 */
using System;
using System.ComponentModel;

namespace DemoDataModelForGTPNET_SL_WPF
{
    public class TimeItemRelationData : INotifyPropertyChanged
    {
        private Guid _start;
        public Guid Start
        {
            get { return _start; }
            set
            {
                if (_start != value)
                {
                    _start = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("Start"));
                }
            }
        }

        private Guid _stop;
        public Guid Stop
        {
            get { return _stop; }
            set
            {
                if (_stop != value)
                {
                    _stop = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("Stop"));
                }
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }

    public class TimeItemData : INotifyPropertyChanged
    {
        private TreeNodeData _owner;

        /// <summary>
        /// Adding itself to the owner's collection fires that collection's change handler, which
        /// asks the owner's parent to recompute. Start and Stop are still default(DateTime) at that
        /// moment, so a grouping parent sees this item at DateTime.MinValue until they are set.
        /// </summary>
        public TimeItemData( TreeNodeData owner)
        {
            _owner = owner;
            _owner.TimeItemData.Add( this );
        }

        DateTime _start;
        public DateTime Start
        {
            get { return _start; }
            set
            {
                if (_start != value)
                {
                    // diff is taken before the field changes. Moving Start from 08:00 to 10:00
                    // gives +2 hours, which MoveChilds then adds to every child item's Start and
                    // Stop.
                    TimeSpan diff = value.Subtract(_start);
                    _start = value;
                    if (_owner.Parent != null && _owner.Parent.IsGroupingTimeItemOwner == true)
                    {
                        _owner.Parent.ChildTimeItemsWasChanged();
                    }
                    // MoveChilds does nothing while the owner has SuspendCalculations set. This is
                    // how a span written by ChildTimeItemsWasChanged avoids dragging the children
                    // along.
                    if( _owner.IsGroupingTimeItemOwner == true)
                    {
                        // alle childs verschieben
                        _owner.MoveChilds(diff);
                    }
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("Start"));
                }
            }
        }

        DateTime _stop;
        public DateTime Stop
        {
            get { return _stop; }
            set
            {
                if (_stop != value)
                {
                    _stop = value;
                    // Unlike Start, changing Stop never shifts child items; it only lets a
                    // grouping parent recompute its span.
                    if (_owner.Parent != null && _owner.Parent.IsGroupingTimeItemOwner == true)
                    {
                        _owner.Parent.ChildTimeItemsWasChanged();
                    }
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("Stop"));
                }
            }
        }

        private double _progress;
        public double Progress
        {
            get { return _progress; }
            set
            {
                if (_progress != value)
                {
                    _progress = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("Progress"));
                }
            }
        }


        /// <summary>
        /// Assigned once when the instance is created and never changed afterwards.
        /// </summary>
        private Guid _id = Guid.NewGuid();
        public Guid Id
        {
            get
            {
                return _id;
            }
        }

        private double _subColumn;
        public double SubColumn
        {
            // No PropertyChanged is raised here, so bindings do not see changes to SubColumn.
            get => _subColumn;
            set => _subColumn = value;
        }

        private string _text;
        public string Text
        {
            get { return _text; }
            set
            {
                if (_text != value)
                {
                    _text = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("Text"));
                }
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
