namespace SelvaLix.DataAccess.Repositories
{
    using System.Data;
    using SelvaLix.Domain.Entities;
    using SelvaLix.Domain.Aggregates;
    using System.Reflection;
    using log4net;
    using PelteLin.NET.Dapper.DataAccess.Repositories;

    /// <summary>
    /// Repository for MDataHead rows, with a typed loader and single and bulk save.
    /// </summary>
    public class MDataHeadRepository : Repository
    {
        #region Properties
        private static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs a new MDataHeadRepository.
        /// </summary>    
        public MDataHeadRepository(IDbConnection con) : base(con) { }
        #endregion

        /// <summary>
        /// Loads a Aggregate of MDataHead using the specified Query.
        /// </summary>      
        public MDataHeadAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            return new MDataHeadAggregate(base.LoadByQuery<MDataHead>(qry, trans));
        }

        /// <summary>
        /// Saves the specified aggregate into the mdatahead table.
        /// </summary>
        public bool Save(MDataHeadAggregate aggr, IDbTransaction trans = null)
        {
            var ret = true;

            // Every element is saved even after an earlier one fails, because &= does not
            // short-circuit.
            foreach (var obj in aggr)
            {
                ret &= this.Save(obj, trans);
            }

            // Returns true only if every save succeeded. An empty aggregate gives true.
            return ret;
        }

        /// <summary>
        /// Saves the specified object into the mdatahead table.
        /// </summary>             
        public bool Save(MDataHead obj, IDbTransaction trans = null)
        {
            return base.Save<MDataHead>(obj, trans);
        }
    }
}
