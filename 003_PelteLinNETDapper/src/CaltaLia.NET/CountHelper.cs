/*
 * Measures elapsed time for named activities and keeps named integer counters, with CountHelpers
 * acting as a case-insensitive registry of helpers. Each helper uses DateTime.MinValue in its time
 * fields to mean "not set": Start stamps the start and clears the end and split state, Split logs
 * and moves the split marker, and End stamps the end. Durations are worked out from these fields,
 * against DateTime.Now while a measurement is still open. Every CountHelpers method first resolves
 * its helper through the indexer, so naming an unknown id adds a new, unstarted helper.
 */
using System;
using System.Reflection;
using log4net;
using System.Collections.Generic;

namespace CaltaLia.NET {
    public class CountHelper {
        protected int itemsToIgnore;

        protected int itemsToUpdate;

        protected int itemsToCreate;

        protected int itemsToDelete;
        public String Id = String.Empty;
        /// <summary>
        /// DateTime.MinValue is the "not set" marker for startTime, lastSplitTime and endTime, and
        /// every duration method branches on it.
        /// </summary>
        protected DateTime startTime = DateTime.MinValue;
        protected DateTime lastSplitTime = DateTime.MinValue;
        protected String lastSplitTimeInfo = "";
        protected String actioninfo = "";
        protected DateTime endTime = DateTime.MinValue;
        protected CounterItems counteritems = new CounterItems();

        public CountHelper(String helperid)
        {
            this.Id = helperid;
            log.Debug("CountHelper " + this.Id + " was created.");
        }

        public void Start(String infotext)
        {
            // End leaves startTime set, so this branch runs on every Start after the first, not
            // only while a measurement is open.
            if (this.startTime != DateTime.MinValue)
            {
                log.Debug("Time measurement of CountHelper " + this.Id + " already running. Ending...");
                this.End();
            }
            this.actioninfo = infotext;
            // endTime must be cleared so GetDuration measures against Now again, instead of
            // subtracting the new start from the old end.
            this.endTime = DateTime.MinValue;
            this.startTime = DateTime.Now;
            this.lastSplitTime = DateTime.MinValue;
            this.lastSplitTimeInfo = "";
            log.Debug("Time measurement of CountHelper " + this.Id + " started for '" + this.actioninfo + "'...");
        }

        public void Split(String infotext)
        {
            if (this.startTime != DateTime.MinValue)
            {
                // Both durations are read before lastSplitTime moves, so "since split" refers to
                // the previous split. On the first split the label is empty and the time is
                // counted from the start.
                log.Debug("Time measurement of CountHelper " + this.Id + " - Split time '" + infotext + "' for '" + this.actioninfo + "': " + this.GetDuration() + " since start, " + this.GetDurationSinceLastSplit() + " since split '" + this.lastSplitTimeInfo + "'");
                this.lastSplitTime = DateTime.Now;
                this.lastSplitTimeInfo = infotext;
            }
            else
            {
                // Splitting before Start only logs a warning and leaves every field unchanged.
                log.Warn("Time measurement of CountHelper " + this.Id + " not started yet!");
            }
        }

        public void End()
        {
            if (this.startTime != DateTime.MinValue)
            {
                log.Debug("Time measurement of CountHelper " + this.Id + " ended for '" + this.actioninfo + "' after " + this.GetDuration() + ".");
                this.lastSplitTime = DateTime.MinValue;
                this.endTime = DateTime.Now;
                this.lastSplitTimeInfo = "";
            }
            else
            {
                log.Warn("Time measurement of CountHelper " + this.Id + " not started yet!");
            }
        }

        public DateTime GetStart()
        {
            return this.startTime;
        }

        public DateTime GetEnd()
        {
            return this.endTime;
        }

        /// <summary>
        /// Returns the time from the start while no split has been taken, and the time from the
        /// last split once one has. It returns zero after End or before Start. For example, started
        /// at t=0 and split at t=5, a call at t=8 gives 3 seconds.
        /// </summary>
        public TimeSpan GetDurationSinceLastSplit()
        {
            TimeSpan duration = TimeSpan.Zero;
            if (((this.endTime == DateTime.MinValue)
                        && (this.startTime != DateTime.MinValue)
                        && this.lastSplitTime == DateTime.MinValue)) {
                duration = DateTime.Now - this.startTime;
            } else if (((this.endTime == DateTime.MinValue)
                && (this.startTime != DateTime.MinValue))) {
                duration = DateTime.Now - this.lastSplitTime;
            } else {
                duration = TimeSpan.Zero;
            }
            return duration;
        }
        /// <summary>
        /// Returns the live time from the start while the measurement is open, and end minus start
        /// once End has run. It returns zero if Start was never called.
        /// </summary>
        public TimeSpan GetDuration()
        {
            TimeSpan duration = TimeSpan.Zero;
            if (((this.endTime == DateTime.MinValue) && (this.startTime == DateTime.MinValue)))
            {
                duration = TimeSpan.Zero;
            }
            else if (((this.endTime == DateTime.MinValue) && (this.startTime != DateTime.MinValue)))
            {
                duration = DateTime.Now - this.startTime;
            }
            else if (((this.endTime != DateTime.MinValue) && (this.startTime == DateTime.MinValue)))
            {
                duration = TimeSpan.Zero;
            }
            else
            {
                duration = this.endTime - this.startTime;
            }
            return duration;
        }
        /// <summary>
        /// Relies on the CounterItems indexer to return an item for counterid and sets its value
        /// directly.
        /// </summary>
        public void SetCounter(String counterid, Int32 val)
        {
            this.counteritems[counterid].value = val;
            log.Debug("Counter " + counterid + " of CountHelper " + this.Id + " was set to " + val + ".");
        }
        /// <summary>
        /// Returns the counter's value as it stands after Inc has run.
        /// </summary>
        public Int32 IncrementCounter(String counterid)
        {
            CounterItem item = this.counteritems[counterid];
            item.Inc();
            return item.value;
        }
        public Int32 GetCounter(String counterid)
        {
            return this.counteritems[counterid].value;
        }

        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
    public class CountHelpers : List<CountHelper> {
        /// <summary>
        /// Compares ids with ToLower, so "Import" and "import" resolve to the same helper. On a
        /// miss the getter creates and appends a helper, so a lookup can grow the list.
        /// </summary>
        public CountHelper this[String id]
        {
            get
            {
                CountHelper helper;
                for (int i = 0; i < this.Count; i++)
                {
                    if ((this[i].Id.ToLower() == id.ToLower()))
                    {
                        return this[i];
                    }
                }
                helper = new CountHelper(id);
                this.Add(helper);
                return helper;
            }
        }
        /// <summary>
        /// Like every wrapper below, this goes through the indexer, so an unknown helperid creates
        /// that helper first.
        /// </summary>
        public void SetCounter(String helperid, String counterid, Int32 val)
        {
            this[helperid].SetCounter(counterid, val);
        }
        public Int32 IncrementCounter(String helperid, String counterid)
        {
            return this[helperid].IncrementCounter(counterid);
        }
        public Int32 GetCounter(String helperid, String counterid)
        {
            return this[helperid].GetCounter(counterid);
        }
        public void Start(String helperid, String infotext)
        {
            this[helperid].Start(infotext);
        }
        public void Split(String helperid, String infotext)
        {
            this[helperid].Split(infotext);
        }
        public void End(String helperid)
        {
            this[helperid].End();
        }
        public DateTime GetStart(String helperid)
        {
            return this[helperid].GetStart();
        }
        public DateTime GetEnd(String helperid)
        {
            return this[helperid].GetEnd();
        }
        /// <summary>
        /// An id that has never been started gets a fresh helper here, which returns TimeSpan.Zero.
        /// </summary>
        public TimeSpan GetDurationSinceLastSplit(String helperid)
        {
            return this[helperid].GetDurationSinceLastSplit();
        }
        public TimeSpan GetDuration(String helperid)
        {
            return this[helperid].GetDuration();
        }

        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
