/*
 * Describes one overlap between two time items: the span from Start to Stop, the item holding this
 * record and the item it clashes with. GetOtherEnd returns the mirrored record by scanning the
 * other item's ConflictAreas for one that points back at the owner.
 */
using System;

namespace MelriLia.GTP
{
    public class ConflictArea
    {
        public System.DateTime Start;

        public System.DateTime Stop;

        public TimeItem OwningTimeItem;

        public TimeItem ConflictingTimeItem;

        public int ConflictDepth;

        public object UserReference; // No guarantee that this will stay between updates in the ConflictArea strut. For that kind of longevity, you would use the "owner" relation.

        internal System.DateTime TimeStamp;

        public bool InVisibleDateTimeArea
        {
            // Both comparisons are strict, so a span that only touches an edge of the visible
            // range counts as not visible; an unset owner or row throws.
            get { return (Stop > OwningTimeItem.GanttRow.EffectiveDateScaler.StartTime) && (Start < OwningTimeItem.GanttRow.EffectiveDateScaler.StopTime); }
        }

        public ConflictArea GetOtherEnd()
        {
            if (ConflictingTimeItem != null)
            {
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
