using System.Collections.Generic;
using PelteLin.NET.Dapper.Attributes;

namespace PelteLin.NET.Dapper.Domain.Entities
{
    /// <summary>
    /// Base of all entities: the physical table name and the names of the properties changed since the last load or save.
    /// </summary>
    public abstract class Entity
    {
        /// <summary>
        /// Subclasses set this in their constructor. Repository.LoadAll reads it from a new
        /// instance.
        /// </summary>
        protected string _tablename;

        // initialised here, for Dapper calls the setters while it materialises a row
        protected HashSet<string> _changedAttributes = new HashSet<string>();

        protected Entity()
        {
        }

        [Database(IgnoreProperty = true)]
        public string Tablename
        {
            get { return _tablename; }
        }

        /// <summary>
        /// Repository clears this after every load and every successful save.
        /// </summary>
        [Database(IgnoreProperty = true)]
        public HashSet<string> ChangedAttributes
        {
            get { return _changedAttributes; }
        }
    }
}
