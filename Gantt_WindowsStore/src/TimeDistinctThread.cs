/*
 * Gives time items that overlap within the same group side-by-side positions: each item that
 * starts while others in its group are still running gets the lowest DistinctPosition none of them
 * holds, and CollisionNotes are filled in if asked for. Callers fill List, then call either
 * Start_Syncron, which does everything on the calling thread, or Start, which runs the work on the
 * thread pool and raises OnCollisionDetectDone through the given row's dispatcher. ConflictLoop
 * splits the items by GroupKey and hands each group to ConflictLoopInner, a sweep over the items
 * sorted by start and by stop. The started flag blocks a second run while one is active, and
 * NeverMind stops the completion event from being raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.UI.Core;


namespace MelriLia.GTP
{
    /// <summary>
    /// Holds the items and flags for one run. Because started is cleared when a run ends, the same
    /// instance can be started again.
    /// </summary>
    public class TimeDistinctThread
    {
        /// <summary>
        /// Sorts items by Stop to build the sweep's list of stops, while StartComparer sorts them
        /// by Start to build its list of starts.
        /// </summary>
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
        /// Lanes used only by MoveToConflictFreePos. No two items in a lane pass Conflict, and an
        /// item's position is its lane index plus one.
        /// </summary>
        private List<List<TimeDistinctItem>> listOfList = new List<List<TimeDistinctItem>>();
        private List<TimeDistinctItem> timeDistinctItemList = new List<TimeDistinctItem>();

        private bool collectConflictNotes = false;

        /// <summary>
        /// Returns the live list, not a copy. The sweep writes Stop, DistinctPosition,
        /// MainOffenderReference and notes back onto these items.
        /// </summary>
        public List<TimeDistinctItem> List
        {
            get { return timeDistinctItemList; }
        }

        private bool started = false;
        public bool Started
        {
            get { return started; }
        }

        /// <summary>
        /// Nothing ever clears this flag, so once it is set this instance never raises
        /// OnCollisionDetectDone again.
        /// </summary>
        bool neverMind = false;
        public void NeverMind()
        {
            neverMind = true;
        }

        /// <summary>
        /// Raises the completion event on the calling thread before returning.
        /// </summary>
        public void Start_Syncron()
        {
            if (started)
                throw new Exception("Already started");
            started = true;
            ConflictLoop();
            ReturnResults();

        }
        GanttRow ganttRowToInvalidate;
        /// <summary>
        /// Returns as soon as the background work begins. Started stays true until the results are
        /// returned or the run is dropped through NeverMind.
        /// </summary>
        public void Start(GanttRow aControlToInvalidate)
        {
            ganttRowToInvalidate = aControlToInvalidate;
            if (started)
                throw new Exception("Already started");
            started = true;
            CallbackMethod();
        }

        public bool CollectConflictNotes
        {
            get { return collectConflictNotes; }
            set { collectConflictNotes = value; }
        }

        /// <summary>
        /// Runs ConflictLoop on the thread pool and goes on there once it finishes. Results go back
        /// through the row's dispatcher so listeners run on the UI thread. Exceptions of the
        /// dispatch are swallowed because an async void method has no caller to catch them.
        /// </summary>
        private async void CallbackMethod()
        {
            await Task.Run(ConflictLoop).ConfigureAwait(false);

            try
            {
                // The flag is checked here, before the dispatcher is used, so a dropped run clears
                // started without calling any listener.
                if (neverMind == true)
                {
                    started = false;
                    return;
                }
                await ganttRowToInvalidate.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                {
                    ReturnResults();
                });
            }
            catch (Exception)
            {

            }
        }

        public event EventHandler OnCollisionDetectDone;

        protected void ReturnResults()
        {
            // Cleared before the event is raised, so a handler that calls Start again does not hit
            // the "Already started" exception.
            started = false;
            if (neverMind == false)
                if (OnCollisionDetectDone != null)
                {
                    OnCollisionDetectDone(this, new EventArgs());
                }
        }


        private void ConflictLoop()
        {
            // Collects the distinct group keys in the order they are first seen. A null key forms
            // its own group, since string == treats two nulls as equal.
            List<string> groups = new List<string>();

            for (int i = 0; i < List.Count; i++)
            {
                // Empty or reversed items are stretched to one second. This gives every item Start
                // < Stop, which the sweep needs so that each stop removes an item that was already
                // added.
                if (List[i].Start >= List[i].Stop)
                {
                    List[i].Stop = List[i].Start.AddMilliseconds(1000);
                }
                bool exists = false;
                for (int j = 0; j < groups.Count; j++)
                {
                    if (groups[j] == List[i].GroupKey)
                    {
                        exists = true;
                        break;
                    }
                }
                if (!exists)
                    groups.Add(List[i].GroupKey);
            }
            //Key all are the same
            if (groups.Count == 1)
                ConflictLoopInner(List);
            //different keys, which may be =null, in that case distinct inside null
            else
            {
                // An empty List gives zero groups and ends up here doing nothing. Otherwise each
                // group is swept on its own, so items with different keys never count as
                // overlapping.
                for (int i = 0; i < groups.Count; i++)
                {
                    List<TimeDistinctItem> aGroup = new List<TimeDistinctItem>();
                    for (int j = 0; j < List.Count; j++)
                    {
                        if (List[j].GroupKey == groups[i])
                        {
                            aGroup.Add(List[j]);
                        }
                    }
                    ConflictLoopInner(aGroup);
                }
            }
        }

        /// <summary>
        /// If first already has a note for second, compared with ==, that note gets the new overlap
        /// bounds and keeps the larger depth; otherwise a new note is added.
        /// </summary>
        private void EnsureConflictNote(TimeDistinctItem first, TimeDistinctItem second, DateTime conflictstart, DateTime conflictstop, int currentConflictDepth)
        {
            if (first.CollisionNotes == null)
                first.CollisionNotes = new List<CollisionNote>();
            for (int i = 0; i < first.CollisionNotes.Count; i++)
            {
                if (first.CollisionNotes[i].InCollision == second)
                {
                    CollisionNote note = first.CollisionNotes[i];
                    note.OverlapStarts = conflictstart;
                    note.OverlapStops = conflictstop;
                    if (note.ConflictDepth < currentConflictDepth)
                        note.ConflictDepth = currentConflictDepth;
                    return;
                }
            }
            CollisionNote note2 = new CollisionNote();
            note2.InCollision = second;
            note2.OverlapStarts = conflictstart;
            note2.OverlapStops = conflictstop;
            note2.ConflictDepth = currentConflictDepth;
            first.CollisionNotes.Add(note2);
        }

        private void EnsureConflictNotes(List<TimeDistinctItem> ongoing)
        {
            // Gives every pair of running items a note on each side. Because ongoing keeps start
            // order, the overlap runs from second.Start to the earlier Stop: A 9:00–11:00 and B
            // 10:00–10:30 give 10:00–10:30. This runs on every addition, so a pair's depth rises
            // to the largest number of items running at once.
            for (int i=0;i<ongoing.Count-1;i++)
            {
                for (int j =i+1;j<ongoing.Count;j++)
                {
                    DateTime conflictstart;
                    DateTime conflictstop;
                    TimeDistinctItem first = ongoing[i];
                    TimeDistinctItem second = ongoing[j];
                    conflictstart = second.Start;
                    conflictstop = first.Stop;
                    if (second.Stop < conflictstop)
                        conflictstop = second.Stop;
                    EnsureConflictNote(first, second,conflictstart, conflictstop, ongoing.Count);
                    EnsureConflictNote(second, first, conflictstart, conflictstop, ongoing.Count);
                }
            }
        }

        private void ConflictLoopInner(List<TimeDistinctItem> List)
        {
            // Two sorted cursors drive the sweep, and each step handles whichever comes first, the
            // next start or the next stop. ongoing holds the items that have started but not yet
            // stopped, in start order.
            List<TimeDistinctItem> startList = new List<TimeDistinctItem>();
            List<TimeDistinctItem> stopList = new List<TimeDistinctItem>();
            List<TimeDistinctItem> ongoing = new List<TimeDistinctItem>();

            startList.AddRange(List);
            stopList.AddRange(List);

            startList.Sort(new StartComparer());
            stopList.Sort(new StopComparer());

            int startpos = -1;
            int stoppos = -1;

            while (startpos < startList.Count - 1)
            {

                TimeDistinctItem toBeStarted = startList[startpos + 1];
                TimeDistinctItem toBeStopped = null;
                DateTime startedStart = toBeStarted.Start;
                // Stands in for "no stops left", so any start that remains wins the comparison.
                DateTime stoppedStop = new DateTime(9999, 1, 1);
                if (stoppos + 1 < stopList.Count)
                {
                    toBeStopped = stopList[stoppos + 1];
                    stoppedStop = toBeStopped.Stop;
                }
                // Because the test is strict, a start equal to the next stop handles the stop
                // first. An item ending at 10:00 and one starting at 10:00 therefore do not
                // overlap.
                if (startedStart < stoppedStop)
                {
                    startpos++;
                    ongoing.Add(startList[startpos]);

                    //we are in a conflict loop
                    if (ongoing.Count > 1)
                    {
                        // Points to the earliest-started item that is still running.
                        startList[startpos].MainOffenderReference = ongoing[0].Reference;
                        if (ongoing[0].DistinctPosition == 0)
                            ongoing[0].DistinctPosition = 1;
                        // Finds the lowest position not held by the other running items, using one
                        // pass over the sorted list. For {1,2,4}, newPosition goes 1→2→3, then 4
                        // does not match, so the result is 3.
                        List<int> posList = new List<int>();
                        for (int i = 0; i < ongoing.Count - 1; i++)
                        {
                            posList.Add(ongoing[i].DistinctPosition);
                        }
                        posList.Sort();
                        int newPosition = 1;
                        for (int i = 0; i < posList.Count; i++)
                        {
                            if (newPosition == posList[i])
                                newPosition++;
                        }
                        ongoing[ongoing.Count - 1].DistinctPosition = newPosition;
                        if (CollectConflictNotes)
                            EnsureConflictNotes(ongoing);
                    }

                }
                else
                {
                    stoppos++;
                    // Items that never overlapped anything keep whatever DistinctPosition they
                    // already had.
                    ongoing.Remove(stopList[stoppos]);
                }
            }
        }

        /// <summary>
        /// Two items conflict only if they share a GroupKey and overlap. Intervals that merely
        /// touch at one end do not count.
        /// </summary>
        private bool Conflict(TimeDistinctItem one, TimeDistinctItem two)
        {
            bool conf = false;
            if (one.GroupKey == two.GroupKey)
            {
                conf = one.Stop > two.Start && one.Start < two.Stop;
            }
            return conf;
        }

        /// <summary>
        /// Places the item in the first lane where it conflicts with nothing and sets
        /// DistinctPosition to that lane's index plus one. If no lane fits, it opens a new lane:
        /// with two lanes full, the item gets 3.
        /// </summary>
        private void MoveToConflictFreePos(TimeDistinctItem one)
        {

            for (int i = 0; i < listOfList.Count; i++)
            {
                List<TimeDistinctItem> lane = listOfList[i];
                bool safeToPut = true;
                for (int j = 0; (j < lane.Count) && (safeToPut); j++)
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
    }
}
