/*
 * Typed collection of the user-to-project link rows. It can mark every row for deletion, and
 * UserBO.saveProjects later acts on that mark.
 */
using PelteLin.NET.Dapper.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using System.Collections.Generic;
using System.Collections;
using log4net;
using System.Reflection;

namespace SelvaLix.Domain.Aggregates
{
    public class ASProjectUserAggregate : Aggregate<ASProjectUser>
	{
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public ASProjectUserAggregate()
		{
		}
		
		public ASProjectUserAggregate(IEnumerable<ASProjectUser> collection)
		{
			AddRange(collection);
		}

        /// <summary>
        /// Sets ToDelete on every row without removing any. The rows stay in the collection until
        /// saveProjects deletes each flagged row from the database.
        /// </summary>
        public void setAllToDelete()
        {
            foreach (var item in this)
            {
                item.ToDelete = true;
            }
        }
	}
}
