/*
 * Typed collection of AccessListItem entries. It adds a way to append a value only when no entry
 * already holds the same value, ignoring case.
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
    public class AccessListItemAggregate : Aggregate<AccessListItem>
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public AccessListItemAggregate()
        {
        }

        public AccessListItemAggregate(IEnumerable<AccessListItem> collection)
        {
            AddRange(collection);
        }

        /// <summary>
        /// Scans existing items for the value ignoring case, so "ABC" is not added when "abc" is
        /// present. A null value, or an item with a null Value, throws.
        /// </summary>
        public void AddValue(string value)
        {
            bool alreadyExists = false;
            foreach (AccessListItem item in this)
            {
                if (item.Value.ToLower() == value.ToLower())
                {
                    alreadyExists = true;
                    break;
                }
            }

            if (!alreadyExists)
            {
                // The new item carries only Value. UserBO.saveWithAccessLists sets its
                // idxAccessList from the parent list just before saving it.
                AccessListItem ali = new AccessListItem();
                ali.Value = value;

                this.Add(ali);
            }
        }
    }
}
