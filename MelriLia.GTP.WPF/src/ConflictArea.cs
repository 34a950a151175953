/*
 * Records one overlap between an owning time item and the item it collides with over a Start–Stop
 * span. It can report whether that span is on screen and find the matching record held by the
 * other item.
 */
using System;

namespace MelriLia.GTP
{
    public class ConflictArea
    {
        public TimeItem OwningTimeItem;
        public TimeItem ConflictingTimeItem;
        public int ConflictDepth;
        public DateTime Start; // generic start and stop
        public DateTime Stop;
        public object UserReference;
        internal DateTime TimeStamp;

        public bool InVisibleDateTimeArea
        {
            get
            {
                // Strict overlap with the row's effective date range: with a range of 08:00–10:00,
                // a conflict starting exactly at 10:00 counts as not visible.
                return Stop > OwningTimeItem.GanttRow.EffectiveDateScaler.StartTime &&
                    Start < OwningTimeItem.GanttRow.EffectiveDateScaler.StopTime;
            }
        }

        public ConflictArea GetOtherEnd()
        {
            if (ConflictingTimeItem != null)
            {
                // Returns the first area on the other item that points back at this owner, or null
                // if there is none.
                for (int i = 0; i < ConflictingTimeItem.ConflictAreas.Count; i++)
                {
                    if (ConflictingTimeItem.ConflictAreas[i].ConflictingTimeItem == OwningTimeItem)
                        return ConflictingTimeItem.ConflictAreas[i];
                }
            }
            return null;
        }

        internal void CleanForFree()
        {
            OwningTimeItem = null;
            ConflictingTimeItem = null;
        }
    }
}
