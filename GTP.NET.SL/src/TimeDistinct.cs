/*
 * Gives overlapping time items within each group key a lane number, DistinctPosition, so that
 * items which overlap in time get different lanes, and can record which items collide. Callers
 * fill List and then call Start_Syncron, or Start to do the work on a BackgroundWorker; each
 * instance can be started only once while running. ConflictLoop fixes empty or reversed ranges and
 * splits the items by group key. ConflictLoopInner then sweeps each group in time order.
 * OnCollisionDetectDone is raised when the work ends, unless NeverMind was called first.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using MelriLia.GTP;
using System.Collections;
using System.Windows.Threading;
using System.ComponentModel;

namespace MelriLia.GTP
{
    /// <summary>
    /// One time range to be placed. The sweep writes DistinctPosition, MainOffenderReference and
    /// CollisionNotes back into it.
    /// </summary>
    public class TimeDistinctItem
    {
        public DateTime Start;
        public DateTime Stop;
        /// <summary>
        /// One-based lane among overlapping items. An item that never overlaps another keeps the
        /// value it already had, which is 0 for a new item.
        /// </summary>
        public int DistinctPosition;
        public TimeItem Reference;
        /// <summary>
        /// Set to the Reference of the oldest still-ongoing item at the moment this item started
        /// while others were running.
        /// </summary>
        public object MainOffenderReference;
        public string GroupKey;
        /// <summary>
        /// Stays null until CollectConflictNotes is on and this item overlaps another one.
        /// </summary>
        public List<CollisionNote> CollisionNotes = null;
    }

    /// <summary>
    /// One overlap from the point of view of the item that owns the note. ConflictDepth is the
    /// largest number of items seen running at once while the two overlapped.
    /// </summary>
    public class CollisionNote
    {
        public TimeDistinctItem InCollision;
        public DateTime OverlapStarts;
        public DateTime OverlapStops;
        public int ConflictDepth;
    }

    public class TimeDistinctThread
    {
        public List<TimeDistinctItem> List
        {
            get
            {
                return timeDistinctItemList;
            }
        }

        bool started = false;

        public bool Started
        {
            get { return started; }
        }

        /// <summary>
        /// Once set, the flag is never cleared, so this instance will not raise
        /// OnCollisionDetectDone again.
        /// </summary>
        bool neverMind = false;
        public void NeverMind()
        {
            neverMind = true;
        }
        /// <summary>
        /// Runs the whole sweep on the calling thread and raises the event before it returns.
        /// </summary>
        public void Start_Syncron()
        {
            if (started) throw new Exception("Already started");
            started = true;
            ConflictLoop();
            ReturnResults();
        }

        GanttRow ganttRowToInvalidate;
        /// <summary>
        /// The row is kept so CallbackMethod can reach its Dispatcher. It is stored before the
        /// started check, so a rejected second call still replaces it.
        /// </summary>
        public void Start( GanttRow aControlToInvalidate)
        {
            ganttRowToInvalidate = aControlToInvalidate;

            if (started) throw new Exception("Already started");
            started = true;

            BackgroundWorker bw = new BackgroundWorker();

            // define the event handlers   
            bw.DoWork +=
              new DoWorkEventHandler(bw_DoWork);
            bw.RunWorkerCompleted +=
              new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);

            // start the asynchronous operation  
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// If NeverMind was called, only the started flag is cleared, so no event is raised.
        /// </summary>
        void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!neverMind)
            {
                ReturnResults();
            }
            else
                started = false;
        }



        // run all of the work in the event handler    
        void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            
            // Runs on a worker thread and changes the shared items, so callers should not read
            // List until OnCollisionDetectDone is raised.
            ConflictLoop();
        }



        bool collectConflictNotes = false;
        public bool CollectConflictNotes
        {
            get
            {
                return collectConflictNotes;
            }
            set
            {
                collectConflictNotes = value;
            }
        }
        public  delegate void AsyncDelegate();

        public event EventHandler OnCollisionDetectDone;

        /// <summary>
        /// Ends an asynchronous delegate call passed in as AsyncState. It then posts ReturnResults
        /// to the UI dispatcher of the stored row. Any exception from that hand-off is swallowed.
        /// </summary>
        void CallbackMethod(IAsyncResult ar)
        {
            if (!neverMind)
            {
                AsyncDelegate mainD = (AsyncDelegate)ar.AsyncState;

                mainD.EndInvoke(ar);
                // private members still intact. we're in same class

                try
                {
                    if (neverMind) return;// The main thread has gone home   ..

                    Dispatcher mainDispatcher = ganttRowToInvalidate.Dispatcher;
                    Action returnResultsAction = new Action(delegate()
                    {
                        ReturnResults();
                    });

                    mainDispatcher.BeginInvoke(returnResultsAction);
                }
                catch (Exception)
                {
                    //no action here
                }
            }
        }
        /// <summary>
        /// Clears started before raising the event, so a handler sees Started as false.
        /// </summary>
        protected void ReturnResults()
        {
            started = false;
            if (!neverMind)
            {
                if (OnCollisionDetectDone != null)
                {
                    OnCollisionDetectDone(this, new EventArgs());
                }
            }
        }

        //This one will loop through all entries, and invoke ConflictLoopInner, 
        //for every group key.
        //Usually (when only one group key), ConflictLoop will just invoke ConflictLoopInner for the whole list
        //Knowing that no conflicts across group key boundaries can exist
        void ConflictLoop()
        {
            List<string> distinctGroupKeys = new List<string>();

            // An item whose Stop is not after its Start is widened to one second. For example,
            // Start 10:00:00 with Stop 09:59 becomes 10:00:00 to 10:00:01, so every item has a
            // positive length before the sweep.
            for (int i = 0; i < this.List.Count; i++)
            {
                if (List[i].Start >= List[i].Stop)
                {
                    List[i].Stop = List[i].Start.AddMilliseconds(1000);
                }

                bool found = false;
                for (int x = 0; x < distinctGroupKeys.Count; x++)
                {
                    if (distinctGroupKeys[x] == List[i].GroupKey)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found) distinctGroupKeys.Add(List[i].GroupKey);
            }

            // With a single key, the whole list is swept without being copied. Otherwise each
            // key's items are gathered in list order and swept on their own, so items in different
            // groups never share lanes.
            if (distinctGroupKeys.Count == 1) ConflictLoopInner(this.List);
            else
            {
                for (int i = 0; i < distinctGroupKeys.Count; i++)
                {
                    List<TimeDistinctItem> list = new List<TimeDistinctItem>();
                    for (int x = 0; x < this.List.Count; x++)
                    {
                        if (this.List[x].GroupKey == distinctGroupKeys[i])
                        {
                            list.Add(this.List[x]);
                        }
                    }
                    ConflictLoopInner(list);
                }
            }

        }

        /// <summary>
        /// Keeps at most one note per partner. A repeated pair overwrites the overlap range and
        /// raises ConflictDepth only when the new depth is larger.
        /// </summary>
        private void EnsureConflictNote(TimeDistinctItem first, TimeDistinctItem second, DateTime conflictstart, DateTime conflictstop, int currentConflictDepth)
        {
            if (first.CollisionNotes == null) first.CollisionNotes = new List<CollisionNote>();

            for (int y = 0; y < first.CollisionNotes.Count; y++)
            {
                if (first.CollisionNotes[y].InCollision == second)
                {
                    CollisionNote note = first.CollisionNotes[y];
                    note.OverlapStarts = conflictstart;
                    note.OverlapStops = conflictstop;
                    if (note.ConflictDepth < currentConflictDepth) note.ConflictDepth = currentConflictDepth;
                    return;
                }

            }
            CollisionNote nw = new CollisionNote();
            nw.InCollision = second;
            nw.OverlapStarts = conflictstart;
            nw.OverlapStops = conflictstop;
            nw.ConflictDepth = currentConflictDepth;
            first.CollisionNotes.Add(nw);
        }

        /// <summary>
        /// Writes notes for every pair of items that are running at the same time, in both
        /// directions, each with depth equal to the current ongoing count.
        /// </summary>
        private void EnsureConflictNotes( List<TimeDistinctItem> ongoing)
        {
            for (int c = 0; c < ongoing.Count - 1; c++)
            {
                for (int d = c + 1; d < ongoing.Count; d++)
                {
                    TimeDistinctItem earlier = ongoing[c];
                    TimeDistinctItem later = ongoing[d];
                    // Items in ongoing keep the order in which they started, so the later item's
                    // Start begins the overlap and the earlier of the two Stops ends it.
                    DateTime conflictstart = later.Start;
                    DateTime conflictstop = earlier.Stop;
                    if (later.Stop < conflictstop) conflictstop = later.Stop;
                    EnsureConflictNote(earlier, later, conflictstart, conflictstop, ongoing.Count);
                    EnsureConflictNote( later, earlier,  conflictstart, conflictstop, ongoing.Count);
                }
            }
        }


        //The purpose of this function is to create the distinct position
        //so that no entries, within the range, overlaps in time
        private void ConflictLoopInner(List<TimeDistinctItem> List)
        {
            //sort by start
            List<TimeDistinctItem> starters = new List<TimeDistinctItem>();
            List<TimeDistinctItem> stoppers = new List<TimeDistinctItem>();
            List<TimeDistinctItem> ongoing = new List<TimeDistinctItem>();
            starters.AddRange(List);
            stoppers.AddRange(List);

            starters.Sort(new StartComparer());
            stoppers.Sort(new StopComparer ());


            // Each cursor points at the last element used, so the next starter and stopper are at
            // index plus one.
            int cStarter = -1;
            int cStopper = -1;

            while (cStarter < starters.Count - 1)
            {
                TimeDistinctItem currentStarter = starters[cStarter + 1];
                TimeDistinctItem currentStopper = null;

                DateTime nextStart = currentStarter.Start;
                // If no stopper is left, this far-future date makes the next step a start.
                DateTime nextStop = new DateTime(9999, 01, 01);

                if (cStopper + 1 < stoppers.Count)
                {
                    currentStopper = stoppers[cStopper + 1];
                    nextStop = currentStopper.Stop;
                }

            
                // When the next start equals the next stop, the stop is handled first. Ranges that
                // only touch are therefore not counted as overlapping.
                if (nextStart < nextStop)
                {
                    cStarter++;
                    ongoing.Add(starters[cStarter]);
                    if (ongoing.Count > 1)
                    {
                        starters[cStarter].MainOffenderReference = ongoing[0].Reference;
                        // The oldest ongoing item is moved out of lane 0 as soon as something
                        // overlaps it.
                        if (ongoing[0].DistinctPosition == 0) ongoing[0].DistinctPosition = 1;
                        List<int> distinctPositions = new List<int>();
                        for (int count = 0; count < ongoing.Count - 1; count++)
                        {
                            distinctPositions.Add(ongoing[count].DistinctPosition);
                        }
                        distinctPositions.Sort();
                        // Finds the smallest lane not used by the other ongoing items. For
                        // example, sorted lanes [1,1,3] give 1→2, then 1 and 3 do not match, so
                        // the result is 2.
                        int lookingPosition = 1;
                        for (int count = 0; count < distinctPositions.Count; count++)
                        {
                            if (lookingPosition == distinctPositions[count])
                                lookingPosition++;
                        }

                        ongoing[ongoing.Count - 1].DistinctPosition = lookingPosition;
                        if (CollectConflictNotes) EnsureConflictNotes(ongoing);
                    }
                }
                else
                {
                    cStopper++;
                    // Removes the item with the earliest Stop that is still pending, which frees
                    // its lane for later starters.
                    ongoing.Remove(stoppers[cStopper]);
                }

            }
        }



        private class StopComparer : Comparer<TimeDistinctItem>
        {
            public override int Compare(TimeDistinctItem x, TimeDistinctItem y)
            {
                return x.Stop.CompareTo(y.Stop);
            }
        }
        private class StartComparer : Comparer<TimeDistinctItem>
        {
            public override int Compare(TimeDistinctItem x, TimeDistinctItem y)
            {
                return x.Start.CompareTo(y.Start);
            }
        }

        /// <summary>
        /// True only for items in the same group whose ranges overlap strictly; ranges that only
        /// touch do not count.
        /// </summary>
        bool Conflict(TimeDistinctItem one, TimeDistinctItem two)
        {
            bool conflict = false;
            if (one.GroupKey == two.GroupKey)
            {
                conflict = one.Stop > two.Start && one.Start < two.Stop;
            }

            return conflict;
        }

        /// <summary>
        /// First-fit placement. The item goes into the first lane in listOfList where it conflicts
        /// with nothing, and gets that lane index plus one. If no lane fits, a new lane is added at
        /// the end.
        /// </summary>
        private void MoveToConflictFreePos(TimeDistinctItem one)
        {
            for (int i = 0; i < listOfList.Count; i++)
            {
                List<TimeDistinctItem> lane = listOfList[i];
                bool safeToPut = true;
                for (int j = 0; j < lane.Count && safeToPut; j++)
                {
                    if (Conflict(one, lane[j]))
                    {
                        safeToPut = false;
                    }
                }

                if (safeToPut)
                {
                    lane.Add(one);
                    one.DistinctPosition = i + 1;
                    return;
                }
            }

            List<TimeDistinctItem> newLane = new List<TimeDistinctItem>();
            listOfList.Add(newLane);
            newLane.Add(one);
            one.DistinctPosition = listOfList.Count;

        }
        /// <summary>
        /// The lanes used by MoveToConflictFreePos, one list of items per lane, in lane order.
        /// </summary>
        List<List<TimeDistinctItem>> listOfList = new List<List<TimeDistinctItem>>();


        List<TimeDistinctItem> timeDistinctItemList = new List<TimeDistinctItem>();
    }
}
