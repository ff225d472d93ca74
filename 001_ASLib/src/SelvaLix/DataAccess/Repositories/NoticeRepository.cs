namespace SelvaLix.DataAccess.Repositories
{
    using System.Data;
    using SelvaLix.Domain.Entities;
    using SelvaLix.Domain.Aggregates;
    using log4net;
    using PelteLin.NET.Dapper.DataAccess.Repositories;

    /// <summary>
    /// Repository for Notice rows. It offers only single and bulk save, no loader.
    /// </summary>
    public class NoticeRepository : Repository
    {
        #region Constructors
        /// <summary>
        /// Constructs a new NoticeRepository.
        /// </summary>    
        public NoticeRepository(IDbConnection con) : base(con) { }
        #endregion

        /// <summary>
        /// Saves the specified aggregate into the notice table.
        /// </summary>
        public bool Save(Notices aggr, IDbTransaction trans = null)
        {
            var ret = true;

            // Saves every notice even after an earlier failure, because &= does not short-circuit.
            foreach (var obj in aggr)
            {
                ret &= this.Save(obj, trans);
            }

            // True only if all saves succeeded. An empty Notices collection yields true.
            return ret;
        }

        /// <summary>
        /// Saves the specified object into the notice table.
        /// </summary>             
        public bool Save(Notice obj, IDbTransaction trans = null)
        {
            return base.Save<Notice>(obj, trans);
        }
    }
}
