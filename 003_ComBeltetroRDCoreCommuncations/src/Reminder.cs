/*
 * Keeps timed reminders in a list sorted by due time, under a lock. Remind inserts entries;
 * Remove, ClealByType and GetReminders all go through RemoveWhere, which takes the matching
 * entries out and returns them.
 */
using System;
using System.Collections;

namespace Com.Beltetro.RD.Core.Communcations
{
    public enum ReminderType
    {
        Panel,
        StreamingStop,
        SendChannel,
        IsConnected,
        Connect,
        TranSchemaChange
    }

    /// <summary>
    /// Reminders that come due after a time; the owner's timer collects them with GetReminders.
    /// </summary>
    public class Reminder
    {
        public class ReminderInfo
        {
            public Guid ReminderID;
            public ReminderType RemType;
            public object ReturnPar;
            public DateTime DueTime;
        }

        private readonly ArrayList Reminders = new ArrayList();

        public Guid Remind(ReminderType RemType, object ReturnPar, int Milliseconds)
        {
            ReminderInfo Info = new ReminderInfo();
            Info.ReminderID = PCGuid.NewGuid();
            Info.RemType = RemType;
            Info.ReturnPar = ReturnPar;
            // A zero or negative Milliseconds makes the reminder due at once.
            Info.DueTime = DateTime.Now.AddMilliseconds(Milliseconds);
            lock (Reminders)
            {
                // Steps past every entry due at or before the new one, so entries with equal due
                // times keep the order they were added. For due times 5, 10, 10 and a new 10, At
                // ends at 3.
                int At = 0;
                while (At < Reminders.Count && ((ReminderInfo)Reminders[At]).DueTime <= Info.DueTime) At++;
                Reminders.Insert(At, Info);
            }
            return Info.ReminderID;
        }

        public void Remove(Guid ReminderID)
        {
            RemoveWhere(Info => Info.ReminderID == ReminderID);
        }

        public void ClealByType(ReminderType RemType)
        {
            RemoveWhere(Info => Info.RemType == RemType);
        }

        /// <summary>
        /// Returns the reminders that are due, in time order, and drops them.
        /// </summary>
        public ArrayList GetReminders()
        {
            DateTime Now = DateTime.Now;
            // Now is read once, so every entry is tested against the same moment. Because the list
            // is sorted, the result comes out in time order.
            return RemoveWhere(Info => Info.DueTime <= Now);
        }

        private ArrayList RemoveWhere(Predicate<ReminderInfo> Match)
        {
            ArrayList Removed = new ArrayList();
            lock (Reminders)
            {
                for (int i = 0; i < Reminders.Count; i++)
                {
                    if (Match((ReminderInfo)Reminders[i]))
                    {
                        Removed.Add(Reminders[i]);
                        // The i-- makes the loop test the entry that moved into position i after
                        // RemoveAt.
                        Reminders.RemoveAt(i--);
                    }
                }
            }
            return Removed;
        }
    }
}
