/*
 * Keeps named integer counters in a list where looking up a missing id creates and appends a zero
 * counter, so callers can increment any counter without registering it first. LogAll writes each
 * counter to the debug log.
 */
using System;
using log4net;

namespace CaltaLia.NET
{
    public class CounterItem
    {
        public string Id = string.Empty;
        public int value = 0;
        public CounterItem(string counterid)
        {
            Id = counterid;
        }
        public void Inc()
        {
            value++;
        }
    }

    public class CounterItems : System.Collections.Generic.List<CounterItem>
    {
        public CounterItem this[string id] {
            get
            {
                foreach (CounterItem item in this)
                {
                    // Ids compare case-insensitively, so "Hits" and "hits" share one counter; a
                    // null id throws.
                    if (item.Id.ToLower() == id.ToLower()) return item;
                }
                // The getter adds to the list, so even a read-only lookup grows it.
                CounterItem newitem=new CounterItem(id);
                this.Add(newitem);
                return newitem;
            }
        }
        /// <summary>
        /// small logging-object.
        /// </summary>
        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public void LogAll()
        {
            log.Debug($"CounterItems containing {Count} items:");
            foreach (CounterItem item in this)
            {
                log.Debug($"{item.Id}: {item.value}");
            }

        }
    }
}
