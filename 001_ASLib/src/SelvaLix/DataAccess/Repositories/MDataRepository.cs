namespace SelvaLix.DataAccess.Repositories
{
    using System.Data;
    using SelvaLix.Domain.Entities;
    using SelvaLix.Domain.Aggregates;
    using System.Reflection;
    using log4net;
    using PelteLin.NET.Dapper.DataAccess.Repositories;

    /// <summary>
    /// Repository for MData rows, with a typed loader and single and bulk save.
    /// </summary>
    public class MDataRepository : Repository
    {
        #region Properties
        private static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs a new MDataRepository.
        /// </summary>    
        public MDataRepository(IDbConnection con) : base(con) { }
        #endregion

        /// <summary>
        /// Loads a Aggregate of MData using the specified Query.
        /// </summary>      
        public MDataAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            return new MDataAggregate(base.LoadByQuery<MData>(qry, trans));
        }

        /// <summary>
        /// Saves the specified aggregate into the mdata table.
        /// </summary>
        public bool Save(MDataAggregate aggr, IDbTransaction trans = null)
        {
            var ret = true;

            // Saves every element even after an earlier failure, because &= does not
            // short-circuit.
            foreach (var obj in aggr)
            {
                ret &= this.Save(obj, trans);
            }

            // Returns true only if all saves succeeded. An empty aggregate yields true.
            return ret;
        }

        /// <summary>
        /// Saves the specified object into the mdata table.
        /// </summary>             
        public bool Save(MData obj, IDbTransaction trans = null)
        {
            return base.Save<MData>(obj, trans);
        }
    }
}
