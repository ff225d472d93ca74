namespace SelvaLix.DataAccess.Repositories
{
    using System.Data;
    using SelvaLix.Domain.Entities;
    using SelvaLix.Domain.Aggregates;
    using log4net;
    using PelteLin.NET.Dapper.DataAccess.Repositories;

    /// <summary>
    /// Repository for SecuritySetting rows. It offers only single and bulk save, no loader.
    /// </summary>
    public class SecuritySettingRepository : Repository
    {
        #region Constructors
        /// <summary>
        /// Constructs a new SecuritySettingRepository.
        /// </summary>    
        public SecuritySettingRepository(IDbConnection con) : base(con) { }
        #endregion

        /// <summary>
        /// Saves the specified aggregate into the securitysetting table.
        /// </summary>
        public bool Save(SecuritySettings aggr, IDbTransaction trans = null)
        {
            var ret = true;

            // Saves every setting even after an earlier failure, because &= does not
            // short-circuit.
            foreach (var obj in aggr)
            {
                ret &= this.Save(obj, trans);
            }

            // True only if all saves succeeded. An empty SecuritySettings collection yields true.
            return ret;
        }

        /// <summary>
        /// Saves the specified object into the securitysetting table.
        /// </summary>             
        public bool Save(SecuritySetting obj, IDbTransaction trans = null)
        {
            return base.Save<SecuritySetting>(obj, trans);
        }
    }
}
