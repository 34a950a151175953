/*
 * Tree nodes form a hierarchy in which each node owns a collection of time items and a collection
 * of subnodes. Collection change handlers keep each subnode's Parent link current and notify the
 * parent whenever a node's item list changes. A node flagged as grouping owner reduces its items
 * to one that spans the earliest Start and latest Stop among its direct subnodes' items, and
 * moving that item's Start shifts all those child items. SuspendCalculations lets a node write its
 * own span or move its children without the two directions triggering each other.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace DemoDataModelForGTPNET_SL_WPF
{
    public class TreeNodeData : INotifyPropertyChanged
    {
        /// <summary>
        /// Each node keeps its own flag.
        /// </summary>
        bool _suspendCalculations;

        /// <summary>
        /// Um temporär die Berechnungen dieser node z.B. während eines Moves zu unterdrücken.
        /// </summary>
        public bool SuspendCalculations
        {
            get
            {
                // Only this node's recalculation and child moves are suspended, so a grouping
                // parent or grouping child still follows while this node updates its own span.
                return _suspendCalculations;
            }
            set
            {
                _suspendCalculations = value;
            }
        }

        TreeNodeData _parent;
        ObservableCollection<TimeItemData> _timeItemData;
        bool _isGroupingTimeItemOwner = false;
        string _text;
        string _text2;
        ObservableCollection<TreeNodeData> _subNodes;

        /// <summary>
        /// Constructor
        /// </summary>
        public TreeNodeData()
        {
            _timeItemData = new ObservableCollection<TimeItemData>();
            _timeItemData.CollectionChanged += new NotifyCollectionChangedEventHandler(_timeItemData_CollectionChanged);

            _subNodes = new ObservableCollection<TreeNodeData>();
            _subNodes.CollectionChanged += new NotifyCollectionChangedEventHandler(_subNodes_CollectionChanged);

        }

        /// <summary>
        /// Handler für subnodes change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _subNodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Runs on any change and re-links every current subnode to this node. It does not
            // recompute a grouping span, so a newly added subnode's items count only once its
            // items or their times change.
            foreach (TreeNodeData subNode in _subNodes)
            {
                subNode.Parent = this;
            }
        }

        /// <summary>
        /// Handler for TimeItemData change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _timeItemData_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove, replace or clear of this node's items lets a grouping parent
            // recompute. This includes the Clear and the new item in ChildTimeItemsWasChanged.
            if (Parent != null)
            {
                Parent.ChildTimeItemsWasChanged();
            }
        }

        /// <summary>
        /// Aktualisiert die Node mit den aktualisierten Time-Werten der subitems
        /// </summary>
        internal void ChildTimeItemsWasChanged()
        {
            if (IsGroupingTimeItemOwner == true && SuspendCalculations == false)
            {
                // Starting from inverted extremes means any item moves them. With no child items,
                // toTime stays below fromTime and the check below leaves the span unchanged, as it
                // does for a zero-length result.
                DateTime toTime = DateTime.MinValue;
                DateTime fromTime = DateTime.MaxValue;

                foreach (TreeNodeData nodeData in SubNodes)
                {
                    foreach (TimeItemData timeItem in nodeData.TimeItemData)
                    {
                        // Only direct subnodes are read, so deeper nodes matter only when a
                        // subnode is grouping and carries their span. Example: children spanning
                        // 08:00–10:00 and 09:00–12:00 give 08:00–12:00.
                        if (timeItem.Start < fromTime) fromTime = timeItem.Start;
                        if (timeItem.Stop > toTime) toTime = timeItem.Stop;  
                    }
                }
                if (toTime > fromTime)
                { 
                    // Zero or several items are replaced by one new item. Clear and the
                    // constructor each notify this node's parent through the collection handler.
                    if (TimeItemData.Count != 1)
                    {
                        TimeItemData.Clear();
                        new TimeItemData(this);
                    }
                    // With the flag set, setting Start on the span item does not shift the
                    // subnodes. A grouping parent of this node is still told to recompute, so the
                    // span propagates upward.
                    this.SuspendCalculations = true;
                    try
                    {
                        TimeItemData[0].Start = fromTime;
                        TimeItemData[0].Stop = toTime;
                    }
                    finally
                    {
                        this.SuspendCalculations = false;
                    }
                }
            }
        }

        /// <summary>
        /// Verschiebt alle Subnode Timeitems um eine Zeitspanne.
        /// </summary>
        /// <param name="diff"></param>
        internal void MoveChilds(TimeSpan diff)
        {
            if (IsGroupingTimeItemOwner == true && SuspendCalculations == false)
            {
                // Suspending this node makes each child item's setter skip this node's
                // ChildTimeItemsWasChanged while the children are mid-move. A grouping subnode
                // still moves its own children, because its own flag is not set.
                SuspendCalculations = true;
                try
                {
                    foreach (TreeNodeData nodeData in SubNodes)
                    {
                        foreach (TimeItemData timeItem in nodeData.TimeItemData)
                        {
                            timeItem.Start = timeItem.Start.Add(diff);
                            timeItem.Stop = timeItem.Stop.Add(diff);
                        }
                    }
                }
                finally
                {
                    // The guard only lets execution in when the flag is false, so resetting it to
                    // false restores the prior state even if a setter throws.
                    SuspendCalculations = false;
                }
            }
        }

        #region Properties

        /// <summary>
        /// Parent
        /// </summary>
        public TreeNodeData Parent
        {
            get { return _parent; }
            // Set by the parent's subnode change handler.
            internal set { _parent = value; }
        }
       
        /// <summary>
        /// TimeItems of this node (can have 0..x timespans - if x=0 this node doesn't have an timespan, otherwise all timespans are logical or)
        /// </summary>
        public ObservableCollection<TimeItemData> TimeItemData
        {
            get { return _timeItemData; }
        }

        public bool IsGroupingTimeItemOwner
        {
            get { return _isGroupingTimeItemOwner; }
            set
            {
                if (_isGroupingTimeItemOwner != value)
                {
                    _isGroupingTimeItemOwner = value;
                    // Turning grouping on computes the span from the children at once; turning it
                    // off leaves the current items as they are.
                    if (_isGroupingTimeItemOwner == true)
                        ChildTimeItemsWasChanged();
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("IsGroupingTimeItemOwner"));
                }
            }
        }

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
        public string Text2
        {
            get { return _text2; }
            set
            {
                if (_text2 != value)
                {
                    _text2 = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("Text2"));
                }
            }
        }
        public int Index
        {
            // IndexOf gives -1 when this node is not in its parent's SubNodes.
            get { return Parent == null ? 0 : Parent.SubNodes.IndexOf(this); }
        }

        public ObservableCollection<TreeNodeData> SubNodes
        {
            get { return _subNodes; }
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
