/*
 * Keeps a locked list of detected items, each an engine id with a timestamp and two flag bits, and
 * wraps the native engine calls that read, quarantine, release or delete them. Every change
 * happens under the list's SyncRoot. ItemChanged or ListChanged is raised through the
 * MarshalWindow only after the lock is released. Callers may pass an index hint with an id, which
 * FindItem tries first before scanning. flaggedCount tracks the Flagged items so GetActiveCount
 * can subtract them without walking the list.
 */
using Common;
using System;
using System.Collections;
using System.Text;

namespace JalviBex.Mobile.AntiVirus {
   public class ThreatList {
      private EventHandler itemChanged;
      private EventHandler listChanged;
      /// <summary>
      /// Delegates that wrap OnItemChanged and OnListChanged, handed to the MarshalWindow so the
      /// public events are raised through it.
      /// </summary>
      private EventHandler itemChangedHandler;
      private EventHandler listChangedHandler;
      /// <summary>
      /// Separator between the fields of an item's text as the engine returns it.
      /// </summary>
      private readonly char[] delimiter = new char[] { '\u0001' };
      private ArrayList items = new ArrayList();
      /// <summary>
      /// Must equal the number of items with the Flagged bit set; every removal path decrements it
      /// for flagged items, and Clear resets it.
      /// </summary>
      private int flaggedCount = 0;
      private MarshalWindow marshalWindow = new MarshalWindow();

      public ThreatList() {
         itemChangedHandler = new EventHandler(this.OnItemChanged);
         listChangedHandler = new EventHandler(this.OnListChanged);
      }

      public event EventHandler ItemChanged {
         add {
            itemChanged += value;
         }
         remove {
            itemChanged -= value;
         }
      }

      public event EventHandler ListChanged {
         add {
            listChanged += value;
         }
         remove {
            listChanged -= value;
         }
      }

      /// <summary>
      /// ListChanged fires even when the list was already empty.
      /// </summary>
      public void Clear() {
         lock (items.SyncRoot) {
            items.Clear();
            flaggedCount = 0;
         }
         marshalWindow.Invoke(listChangedHandler);
      }

      /// <summary>
      /// serverId is stored as the item's timestamp. An existing id keeps its flags and takes the
      /// new timestamp, while a new one starts with only Updated set.
      /// </summary>
      public void AddOrUpdate(uint id, uint serverId) {
         int index;
         ListItem entry;
         lock (items.SyncRoot) {
            index = -1;
            entry = FindItem(id, ref index);
            if (entry == null) {
               items.Add(new ListItem(id, serverId));
            } else {
               entry.SetTimestamp(serverId);
            }
         }
         // Raises ListChanged for both add and update.
         marshalWindow.Invoke(listChangedHandler);
      }

      /// <summary>
      /// logItemIndex is only a lookup hint.
      /// </summary>
      public bool DeleteItem(uint id, int logItemIndex) {
         bool removed = false;
         ListItem entry;
         lock (items.SyncRoot) {
            int index = logItemIndex;
            entry = FindItem(id, ref index);
            // Removes only when the native engine confirms action 2 (delete); otherwise the
            // list is unchanged and false is returned.
            if ((entry != null) && NativeMethods.ApplyItemAction(id, 2)) {
               items.Remove(entry);
               if (entry.HasFlag(ItemFlags.Flagged)) {
                  flaggedCount--;
               }
               removed = true;
            }
         }
         if (removed) {
            marshalWindow.Invoke(listChangedHandler);
         }
         return removed;
      }

      /// <summary>
      /// Drops the item without asking the engine, unlike DeleteItem.
      /// </summary>
      public bool Remove(uint id) {
         bool removed = false;
         ListItem entry;
         lock (items.SyncRoot) {
            int index = -1;
            entry = FindItem(id, ref index);
            if (entry != null) {
               items.Remove(entry);
               if (entry.HasFlag(ItemFlags.Flagged)) {
                  flaggedCount--;
               }
               removed = true;
            }
         }
         if (removed) {
            marshalWindow.Invoke(listChangedHandler);
         }
         return removed;
      }

      /// <summary>
      /// Sets the Updated bit only when the native engine does action 0 (quarantine); the event
      /// carries the id as sender.
      /// </summary>
      public bool QuarantineItem(uint id) {
         bool quarantined;
         ListItem entry;
         lock (items.SyncRoot) {
            int index = -1;
            entry = FindItem(id, ref index);
            if (entry == null) {
               return false;
            }
            // The engine call runs while the lock is held, so the engine action and the flag
            // change stay paired as other threads see them.
            quarantined = NativeMethods.ApplyItemAction(id, 0);
            if (quarantined) {
               entry.AddFlag(ItemFlags.Updated);
            }
         }
         if (quarantined) {
            marshalWindow.InvokeWithArgs(itemChangedHandler, id, EventArgs.Empty);
         }
         return quarantined;
      }

      /// <summary>
      /// Clears the Updated bit only when the native engine does action 1 (release).
      /// </summary>
      public bool ReleaseItem(uint id) {
         bool released;
         ListItem entry;
         lock (items.SyncRoot) {
            int index = -1;
            entry = FindItem(id, ref index);
            if (entry == null) {
               return false;
            }
            released = NativeMethods.ApplyItemAction(id, 1);
            if (released) {
               entry.RemoveFlag(ItemFlags.Updated);
            }
         }
         if (released) {
            marshalWindow.InvokeWithArgs(itemChangedHandler, id, EventArgs.Empty);
         }
         return released;
      }

      /// <summary>
      /// An out-of-range index returns false with every output cleared. In range, isResourceRelated
      /// reports the Flagged bit and the rest comes from TryGetDetails; even when that returns
      /// false, eventId stays set.
      /// </summary>
      public bool GetItemAt(int itemIndex, out uint eventId, out string eventDesc, out UpdateResult eventType, out bool detailsReady, bool redoEventData, out string[] details, out bool isResourceRelated) {
         ListItem action;
         lock (items.SyncRoot) {
            if ((itemIndex >= 0) && (itemIndex < items.Count)) {
               action = (ListItem)items[itemIndex];
               eventId = action.Id;
               isResourceRelated = action.HasFlag(ItemFlags.Flagged);
               return TryGetDetails(action.Id, itemIndex, out eventDesc, out eventType, out detailsReady, redoEventData, out details);
            }

            eventId = 0;
            eventDesc = null;
            eventType = UpdateResult.Success;
            detailsReady = false;
            details = null;
            isResourceRelated = false;
         }
         return false;
      }

      /// <summary>
      /// Makes three engine reads in order: the path, the text size and, only when redoEventData is
      /// true, the text itself split on the delimiter. Any failing step returns false.
      /// encounteredError is set just before the successful return, so the finally block clears
      /// every output on each early return. The quarantined flag from GetItemPath maps to Failure
      /// when true and to Success otherwise.
      /// </summary>
      public bool TryGetDetails(uint id, int logItemIndex, out string eventDesc, out UpdateResult eventType, out bool detailsReady, bool redoEventData, out string[] details) {
         bool encounteredError = false;
         int index;
         ListItem firstAction;
         StringBuilder longNameBuilder;
         bool dataReady;
         uint size;
         bool hasResourceData;
         StringBuilder bodyBuilder;
         string body;
         lock (items.SyncRoot) {
            try {
               eventDesc = null;
               eventType = UpdateResult.Success;
               detailsReady = false;
               details = null;
               index = logItemIndex;
               firstAction = FindItem(id, ref index);
               if (firstAction == null) {
                  return false;
               }

               longNameBuilder = new StringBuilder(261);
               if (!NativeMethods.GetItemPath(id, firstAction.Timestamp, longNameBuilder, out dataReady)) {
                  return false;
               }
               eventDesc = longNameBuilder.ToString();
               eventType = dataReady ? UpdateResult.Failure : UpdateResult.Success;

               if (!NativeMethods.GetItemTextSize(id, firstAction.Timestamp, out size, out hasResourceData)) {
                  return false;
               }
               detailsReady = hasResourceData;
               if (redoEventData) {
                  // The buffer is sized from the length the engine reported for the same id and
                  // timestamp.
                  bodyBuilder = new StringBuilder((int)size);
                  if (!NativeMethods.GetItemText(id, firstAction.Timestamp, bodyBuilder)) {
                     return false;
                  }

                  body = bodyBuilder.ToString();
                  details = body.Split(delimiter);
               }
               encounteredError = true;
               return true;
            } finally {
               if (!encounteredError) {
                  eventDesc = null;
                  eventType = UpdateResult.Success;
                  detailsReady = false;
                  details = null;
               }
            }
         }
      }

      /// <summary>
      /// Reports the Updated bit; it returns false also when the id is not found.
      /// </summary>
      public bool HasActiveFlag(uint id, int logItemIndex) {
         ListItem logEntry;
         bool fileExists;
         lock (items.SyncRoot) {
            int index = logItemIndex;
            logEntry = FindItem(id, ref index);
            if (logEntry == null) {
               return false;
            }

            fileExists = logEntry.HasFlag(ItemFlags.Updated);
         }

         return fileExists;
      }

      /// <summary>
      /// Each found position becomes the hint for the next id. Items with Updated count as treated
      /// and all others as active. Ids not in the list are ignored, and the loop stops once both
      /// results are true.
      /// </summary>
      public void CheckItems(ArrayList logListing, out bool hasTreatedEvents, out bool hasActiveEvents) {
         hasTreatedEvents = false;
         hasActiveEvents = false;
         ListItem logEntry;
         lock (items.SyncRoot) {
            int logItemIndex = -1;
            foreach (uint id in logListing) {
               logEntry = FindItem(id, ref logItemIndex);
               if (logEntry != null) {
                  if (logEntry.HasFlag(ItemFlags.Updated)) {
                     hasTreatedEvents = true;
                  } else {
                     hasActiveEvents = true;
                  }
                  if (hasTreatedEvents && hasActiveEvents) {
                     break;
                  }
               }
            }
         }
      }

      /// <summary>
      /// Walks from the end so removals do not shift items not yet visited. An item is dropped once
      /// the engine can no longer give its path, and ListChanged fires once if anything was
      /// removed.
      /// </summary>
      public void Prune() {
         bool targetChanged = false;
         StringBuilder longNameBuilder;
         bool longNameAvailable;
         int count;
         ListItem entry;
         lock (items.SyncRoot) {
            longNameBuilder = new StringBuilder(261);
            count = items.Count;
            for (int i = count - 1; i >= 0; i--) {
               entry = (ListItem)items[i];
               if (!NativeMethods.GetItemPath(entry.Id, entry.Timestamp, longNameBuilder, out longNameAvailable)) {
                  items.Remove(entry);
                  if (entry.HasFlag(ItemFlags.Flagged)) {
                     flaggedCount--;
                  }
                  targetChanged = true;
               }
            }
         }
         if (targetChanged) {
            marshalWindow.Invoke(listChangedHandler);
         }
      }

      /// <summary>
      /// Returns a copy, so callers can iterate it outside the lock.
      /// </summary>
      public ArrayList GetIds() {
         ArrayList eventListing;
         lock (items.SyncRoot) {
            eventListing = new ArrayList(items.Count);
            foreach (ListItem entry in items) {
               eventListing.Add(entry.Id);
            }
         }
         return eventListing;
      }

      /// <summary>
      /// Flags the first targetHintCount items in list order, capped at the list size: 5 with 3
      /// items flags all 3. Items already flagged are not counted twice, and ItemChanged fires only
      /// if a bit changed.
      /// </summary>
      public void FlagFirst(int targetHintCount) {
         if (targetHintCount < 1) {
            return;
         }

         bool targetChanged = false;
         lock (items.SyncRoot) {
            int totalCount = Math.Min(targetHintCount, items.Count);
            ListItem entry;
            for (int i = 0; i < totalCount; i++) {
               entry = (ListItem)items[i];
               if (!entry.HasFlag(ItemFlags.Flagged)) {
                  entry.AddFlag(ItemFlags.Flagged);
                  flaggedCount++;
                  targetChanged = true;
               }
            }
         }
         if (targetChanged) {
            marshalWindow.Invoke(itemChangedHandler);
         }
      }

      public void FlagItem(uint id, int logItemIndex) {
         bool updated = false;
         int index;
         ListItem entry;
         lock (items.SyncRoot) {
            index = logItemIndex;
            entry = FindItem(id, ref index);
            if ((entry != null) && !entry.HasFlag(ItemFlags.Flagged)) {
               entry.AddFlag(ItemFlags.Flagged);
               flaggedCount++;
               updated = true;
            }
         }
         if (updated) {
            marshalWindow.Invoke(itemChangedHandler);
         }
      }

      /// <summary>
      /// Exposes the lock so callers can hold it across several calls; the locks inside re-enter on
      /// the same thread.
      /// </summary>
      public object SyncRoot {
         get {
            return this.items.SyncRoot;
         }
      }

      public int Count {
         get {
            int count;
            lock (items.SyncRoot) {
               count = items.Count;
            }
            return count;
         }
      }

      /// <summary>
      /// Counts items without the Flagged bit: 10 items with 4 flagged gives 6.
      /// </summary>
      public int GetActiveCount() {
         int count;
         lock (items.SyncRoot) {
            count = items.Count - flaggedCount;
         }
         return count;
      }

      protected void OnItemChanged(object sender, EventArgs e) {
         if (itemChanged != null) {
            itemChanged(sender, e);
         }
      }

      protected void OnListChanged(object sender, EventArgs e) {
         if (listChanged != null) {
            listChanged(sender, e);
         }
      }

      /// <summary>
      /// A hint of 0 or below, or one past the end, skips the direct check. The ref index is
      /// rewritten only when the scan finds the id, so a hit at the hint leaves it unchanged.
      /// </summary>
      private ListItem FindItem(uint id, ref int logItemIndex) {
         ListItem action;
         int count;
         lock (items.SyncRoot) {
            if ((logItemIndex > 0) && (logItemIndex < items.Count)) {
               action = (ListItem)items[logItemIndex];
               if (action.Id == id) {
                  return action;
               }
            }

            for (count = 0; count < items.Count; count++) {
               action = (ListItem)items[count];
               if (action.Id == id) {
                  logItemIndex = count;
                  return action;
               }
            }
         }
         return null;
      }

      internal class ListItem {
         private uint id;
         private uint timestamp;
         private ItemFlags flags;

         public uint Id {
            get {
               return id;
            }
         }

         public uint Timestamp {
            get {
               return timestamp;
            }
         }

         public void SetTimestamp(uint t) {
            timestamp = t;
         }

         public ItemFlags Flags {
            get {
               return flags;
            }
         }

         public void SetFlags(ItemFlags t) {
            flags = t;
         }

         /// <summary>
         /// New items start with Updated set and Flagged clear.
         /// </summary>
         public ListItem(uint id, uint origin) {
            this.id = id;
            timestamp = origin;
            flags = ItemFlags.Updated;
         }

         public void AddFlag(ItemFlags k) {
            flags |= k;
         }

         public void RemoveFlag(ItemFlags k) {
            // Casts through byte because ItemFlags is byte-based and ~ on a byte yields an int
            // mask, which has to be cast back.
            flags = (ItemFlags)((byte)flags & ~(byte)k);
         }

         /// <summary>
         /// True only when every bit of k is set.
         /// </summary>
         public bool HasFlag(ItemFlags k) {
            return ((flags & k) == k);
         }
      }

      [Flags]
      internal enum ItemFlags : byte {
         Updated = 1,
         Flagged = 2,
      }
   }
}
