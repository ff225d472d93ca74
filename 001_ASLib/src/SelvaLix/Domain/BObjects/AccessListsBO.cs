/*
 * Keeps several access list objects in an ArrayList and finds them by position, name or id.
 * Lookups scan in order and return the first match or null, and the name indexer's setter replaces
 * every entry with that name.
 */
using SelvaLix.Domain.Aggregates;
using System;
using System.Linq;
using System.Collections;
using System.Reflection;

using log4net;

namespace SelvaLix.Domain.BObjects
{
    public class AccessListsBO: ArrayList
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// Because of the "as" cast, an element that is not an AccessListBO reads back as null
        /// instead of throwing.
        /// </summary>
        public new AccessListBO this[int index]
        {
            get
            {
                return base[index] as AccessListBO;
            }
            set
            {
                base[index] = value;
            }
        } //Indexer

        /// <summary>
        /// Name comparison is exact and case-sensitive. A name that is not found gives null, and
        /// each search is logged at debug level.
        /// </summary>
        public AccessListBO this[string accesslistname]
        {
            get
            {
                log.Debug(String.Format(@"Looking for AccessList {0} in collection with {1} items...", accesslistname, this.Count));
                for (int i = 0; i < this.Count; i++)
                {
                    AccessListBO ap = this[i];
                    if (ap.AccessList.Name == accesslistname)
                    {
                        log.Debug(String.Format(@"AccessList {0} found.", accesslistname));
                        return ap;
                    }
                }
                log.Debug(String.Format(@"AccessList {0} could not be found.", accesslistname));
                return null;
            }
            // Replaces every entry with that name. If no entry has the name, the collection is
            // left unchanged and nothing is added.
            set
            {
                for (int i = 0; i < this.Count; i++)
                {
                    if (this[i].AccessList.Name == accesslistname)
                        this[i] = value;
                }
            }
        } // Indexer for looking up by name

        /// <summary>
        /// Compares the id's string form with the argument, so an id of 5 matches "5" but not " 5".
        /// The foreach casts each element, so every element must be an AccessListBO.
        /// </summary>
        public AccessListBO getByID(string id)
        {
            foreach (AccessListBO ap in this)
            {
                if (ap.AccessList.idAccessList.ToString() == id)
                    return ap;
            }

            return null;
        }

        /// <summary>
        /// Gives the same result as the name indexer's getter, but without logging.
        /// </summary>
        public AccessListBO getByName(string accessListName)
        {
            foreach (AccessListBO ap in this)
            {
                if (ap.AccessList.Name == accessListName)
                    return ap;
            }

            return null;
        }

    }
}
