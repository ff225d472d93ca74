namespace SelvaLix.DataAccess.Repositories
{
    using System.Data;
    using SelvaLix.Domain.Entities;
    using SelvaLix.Domain.Aggregates;
    using System.Reflection;
    using log4net;
    using PelteLin.NET.Dapper.DataAccess.Repositories;

    /// <summary>
    /// Repository for MDataSection rows: a typed loader, a lookup by the six key columns, and
    /// single and bulk save.
    /// </summary>
    public class MDataSectionRepository : Repository
    {
        #region Properties
        private static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs a new MDataSectionRepository.
        /// </summary>    
        public MDataSectionRepository(IDbConnection con) : base(con) { }
        #endregion

        /// <summary>
        /// Loads a Aggregate of MDataSection using the specified Query.
        /// </summary>      
        public MDataSectionAggregate LoadByQuery(string qry, IDbTransaction trans = null)
        {
            return new MDataSectionAggregate(base.LoadByQuery<MDataSection>(qry, trans));
        }

        /// <summary>
        /// Loads the MDataSection matching the specified project, module, type, section, entry and data type.
        /// </summary>
        /// <returns>null when no data could be found, else the first loaded object.</returns>
        public MDataSection LoadSection(string project, string moduleID, int mdtype, string section, string entry, int dtype, IDbTransaction trans)
        {
            // All six filter values go in as parameters, not as text spliced into the SQL.
            var qry = "SELECT * FROM tblMDataSection WHERE Projectname = @pname AND ModuleID = @modid AND MDType = @mdt AND MDSection = @mdsec AND MDEntry = @mdentr AND DType = @dtyp";
            MDataSectionAggregate aggr = new MDataSectionAggregate(base.LoadByQuery<MDataSection>(qry, trans, new { pname = project, modid = moduleID, mdt = mdtype, mdsec = section, mdentr = entry, dtyp = dtype }));
            // When more than one row matches, only the first row in result order is returned. The
            // caller cannot tell how many matched.
            if (aggr.Count > 0)
            {
                return aggr[0];
            }
            return null;
        }

        /// <summary>
        /// Saves the specified aggregate into the mdatasection table.
        /// </summary>
        public bool Save(MDataSectionAggregate aggr, IDbTransaction trans = null)
        {
            var ret = true;

            // Every element is saved even after one fails, because &= does not short-circuit.
            foreach (var obj in aggr)
            {
                ret &= this.Save(obj, trans);
            }

            // Returns true only if every save succeeded. An empty aggregate gives true.
            return ret;
        }

        /// <summary>
        /// Saves the specified object into the mdatasection table.
        /// </summary>             
        public bool Save(MDataSection obj, IDbTransaction trans = null)
        {
            return base.Save<MDataSection>(obj, trans);
        }
    }
}
