using System.Collections.Generic;
using PelteLin.NET.Dapper.Domain.Entities;

namespace PelteLin.NET.Dapper.Domain.Aggregates
{
    /// <summary>
    /// A list of entities of one type.
    /// </summary>
    public class Aggregate<T> : List<T> where T : Entity
    {
        /// <summary>
        /// A plain List&lt;T&gt;, limited to entity types. It adds no state or behaviour.
        /// </summary>
        public Aggregate() : base()
        {
        }
    }
}
