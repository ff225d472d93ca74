/*
 * Typed collection of ASProject entities. Beyond the generic Aggregate base, it adds a lookup of a
 * project by its name.
 */
using PelteLin.NET.Dapper.Domain.Aggregates;
using SelvaLix.Domain.Entities;
using System.Collections.Generic;
using System.Collections;
using System;
using log4net;
using System.Reflection;

namespace SelvaLix.Domain.Aggregates
{
    public class ASProjectAggregate : Aggregate<ASProject>
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ASProjectAggregate()
        {
        }

        public ASProjectAggregate(IEnumerable<ASProject> collection)
        {
            AddRange(collection);
        }

        /// <summary>
        /// Returns the first project whose name equals the argument ignoring case, or null if none
        /// does. Example: "Demo" finds "DEMO". A null argument or a project with a null Projectname
        /// throws when ToLower is called.
        /// </summary>
        public ASProject getByProjectname(string projectname)
        {
            foreach (ASProject prj in this)
            {
                if (prj.Projectname.ToLower() == projectname.ToLower())
                    return prj;
            }
            return null;
        }

    }
}
