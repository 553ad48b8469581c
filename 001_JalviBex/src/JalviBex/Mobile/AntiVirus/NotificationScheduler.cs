/*
 * Queues notifications, at most one per kind, and shows them one at a time when each comes due.
 * Two timers drive it. The schedule timer fires when the earliest unshown entry is due and asks
 * IsAllowed before showing it. The expiry timer polls each second to hide and remove shown entries
 * whose lifetime has passed. Every change to the list ends in Reschedule, which re-arms the
 * schedule timer for the next unshown entry, while subclasses build new entries and apply fresh
 * arguments to existing ones.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace JalviBex.Mobile.AntiVirus {
   public abstract class NotificationScheduler : INotificationQueue, IDisposable {
      private IAntiVirusHost core;
      private bool disposed = false;
      /// <summary>
      /// GetNext sorts this list in place, so its entries must be comparable with one another for
      /// ArrayList.Sort.
      /// </summary>
      private ArrayList notifications = new ArrayList();
      private Timer scheduleTimer = new Timer();
      private Timer expiryTimer = new Timer();
      /// <summary>
      /// Kept in a field so the same delegate instance is attached to each entry.
      /// </summary>
      private NotificationCallback removedCallback;

      public NotificationScheduler(IAntiVirusHost core) {
         this.core = core;
         scheduleTimer.Enabled = false;
         scheduleTimer.Tick += new EventHandler(OnScheduleTick);

         expiryTimer.Enabled = false;
         expiryTimer.Tick += new EventHandler(this.OnExpiryTick);

         removedCallback = new NotificationCallback(OnNotificationRemoved);
      }

      public void Dispose() {
         DisposeCore(true);
      }

      /// <summary>
      /// A second request for a kind already queued updates that entry's arguments and does not
      /// pass the new time on; a null from CreateNotification queues nothing.
      /// </summary>
      public void Enqueue(DateTime time, NotificationKind kind, string[] args) {
         IScanEntry notification = Find(kind);
         if (notification != null) {
            ApplyNotification(notification, args);
            Reschedule();
            return;
         }

         notification = CreateNotification(time, kind, args);
         if (notification != null) {
            notifications.Add(notification);
            notification.AddChangeHandler(removedCallback);
            Reschedule();
         }
      }

      public void Dismiss(NotificationKind[] kinds) {
         IScanEntry notification;
         foreach (NotificationKind kind in kinds) {
            notification = Find(kind);
            if (notification != null) {
               notification.Hide();
               notifications.Remove(notification);
            }
         }
         Reschedule();
      }

      /// <summary>
      /// Hides found kinds but keeps them in the list.
      /// </summary>
      public void Postpone(NotificationKind[] kinds) {
         IScanEntry notification;
         foreach (NotificationKind kind in kinds) {
            notification = Find(kind);
            if (notification != null) {
               notification.Hide();
            }
         }
         Reschedule();
      }

      public void Clear() {
         Reschedule();
      }

      public bool Contains(NotificationKind kind) {
         return (null != Find(kind));
      }

      protected virtual bool IsAllowed(NotificationKind kind) {
         return this.core.CanShowNotification(kind);
      }

      protected abstract IScanEntry CreateNotification(DateTime time, NotificationKind kind, string[] args);

      /// <summary>
      /// The disposed flag makes a second call do nothing; entries are hidden before the list is
      /// emptied and the timers disposed.
      /// </summary>
      protected virtual void DisposeCore(bool disposing) {
         if (disposed) {
            return;
         }

         if (disposing) {
            foreach (IScanEntry notification in notifications) {
               notification.Hide();
            }

            notifications.Clear();
            scheduleTimer.Dispose();
            expiryTimer.Dispose();
         }

         this.disposed = true;
      }

      protected abstract bool ApplyNotification(IScanEntry notification, string[] args);

      /// <summary>
      /// Delay in milliseconds from ticks: 10,000 ticks per millisecond, e.g. 25,000,000 ticks
      /// gives 2500 ms. Past-due entries clamp to 1 ms since the interval must be positive, and
      /// entries due in more than about 24 days to the largest interval a timer takes.
      /// </summary>
      private void Reschedule() {
         scheduleTimer.Enabled = false;
         if (notifications.Count < 1) {
            return;
         }

         IScanEntry next = GetNext();
         if (next != null) {
            long delta = next.GetTime().Ticks - DateTime.Now.Ticks;
            scheduleTimer.Interval = (int)Math.Max(1, Math.Min(int.MaxValue, delta / 10000));
            scheduleTimer.Enabled = true;
         }
      }

      /// <summary>
      /// IsAllowed can change the list itself (AppState dismisses DatabaseCorrupted while
      /// updating), so next is looked up again. If the refused entry is still next, the timer stays
      /// enabled and retries every minute; if another entry has become next, the timer is re-armed
      /// for that one.
      /// </summary>
      private void OnScheduleTick(object sender, EventArgs args) {
         IScanEntry next = GetNext();
         if (next == null) {
            scheduleTimer.Enabled = false;
            return;
         }

         if (IsAllowed(next.GetKind())) {
            next.Show();
            // uint.MaxValue as lifetime means the entry never expires.
            if (next.GetLifetime() != uint.MaxValue) {
               StartExpiryTimer();
            }
            Reschedule();
         } else if (GetNext() == next) {
            scheduleTimer.Interval = 60000;
         } else {
            Reschedule();
         }
      }

      /// <summary>
      /// Runs only while entries exist; OnExpiryTick turns it off once no shown entry is left
      /// waiting to expire.
      /// </summary>
      private void StartExpiryTimer() {
         expiryTimer.Interval = 1000;
         expiryTimer.Enabled = (notifications.Count > 0);
      }

      /// <summary>
      /// Walks backwards so that removing an entry does not skip the one after it. An entry expires
      /// once now passes its time plus its lifetime in seconds: an entry timed at 10:00:00 with a
      /// lifetime of 30 is removed on the first tick after 10:00:30.
      /// </summary>
      private void OnExpiryTick(object sender, EventArgs args) {
         bool pending = false;
         IScanEntry target;
         TimeSpan delta;
         for (int i = notifications.Count - 1; 0 <= i; i--) {
            target = (IScanEntry)notifications[i];
            if (target.GetIsShown() && (target.GetLifetime() != uint.MaxValue)) {
               delta = TimeSpan.FromSeconds(target.GetLifetime());
               if (DateTime.Now > (target.GetTime() + delta)) {
                  target.Hide();
                  notifications.Remove(target);
               } else {
                  pending = true;
               }
            }
         }
         expiryTimer.Enabled = pending;
      }

      private IScanEntry Find(NotificationKind kind) {
         foreach (IScanEntry notification in notifications) {
            if (notification.GetKind() == kind) {
               return notification;
            }
         }

         return null;
      }

      /// <summary>
      /// Shown entries are skipped, so the result is the earliest unshown entry in sort order, or
      /// null when all are shown.
      /// </summary>
      private IScanEntry GetNext() {
         notifications.Sort();
         foreach (IScanEntry notification in notifications) {
            if (!notification.GetIsShown()) {
               return notification;
            }
         }

         return null;
      }

      /// <summary>
      /// Raised by an entry through the handler attached in Enqueue; the entry is dropped and the
      /// timer re-armed.
      /// </summary>
      private void OnNotificationRemoved(object sender, IndexEventArgs args) {
         notifications.Remove(sender);
         Reschedule();
      }

      private ArrayList Notifications {
         get {
            return notifications;
         }
      }
   }
}
