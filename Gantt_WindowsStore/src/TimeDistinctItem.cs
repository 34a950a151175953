/*
 * Plain data holders for an item's time span, its reference and group key, and notes on overlaps
 * with other items; CollisionNotes stays null until assigned.
 */
using System;
using System.Collections.Generic;

namespace MelriLia.GTP
{
   public class TimeDistinctItem
   {
      public DateTime Start;
      public DateTime Stop;
      public TimeItem Reference;
      public string GroupKey;
      public int DistinctPosition;
      public List<CollisionNote> CollisionNotes = null;
      public object MainOffenderReference;
   }

   public class CollisionNote
   {
      public TimeDistinctItem InCollision;
      public DateTime OverlapStarts;
      public DateTime OverlapStops;
      public int ConflictDepth;
   }
}
