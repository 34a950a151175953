/*
 * Records one overlap between an owning and a conflicting time item: its span, nesting depth and
 * an optional user object. GetOtherEnd finds the matching record held by the other item.
 */
using System;

namespace MelriLia.GTP
{
    public class ConflictArea
    {

        public TimeItem OwningTimeItem;
        public TimeItem ConflictingTimeItem;
        public int ConflictDepth;
        public DateTime Start;
        public DateTime Stop;
        public object UserReference;
        internal DateTime TimeStamp;

        public bool InVisibleDateTimeArea
        {
            get
            {
                // Interval overlap with the row's visible range: an area whose Stop equals the
                // scaler's StartTime is not visible.
                return (this.Stop > this.OwningTimeItem.GanttRow.EffectiveDateScaler.StartTime && this.Start < this.OwningTimeItem.GanttRow.EffectiveDateScaler.StopTime);
            }
        }
        /// <summary>
        /// Returns the first area on the conflicting item that points back to the owner, or null.
        /// </summary>
        public ConflictArea GetOtherEnd()
        {
            if (ConflictingTimeItem != null)
            {
                for (int xi = 0; xi < ConflictingTimeItem.ConflictAreas.Count; xi++)
                {
                    if (ConflictingTimeItem.ConflictAreas[xi].ConflictingTimeItem == OwningTimeItem)
                        return ConflictingTimeItem.ConflictAreas[xi];
                }
            }

            return null;
        }
        internal void CleanForFree()
        {
            this.OwningTimeItem = null;
            this.ConflictingTimeItem = null;
        }
    }
}
