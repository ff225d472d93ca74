using System;
using System.Data;
using System.Reflection;
using SelvaLix.DataAccess.Repositories;
using SelvaLix.Domain.Entities;

using PelteLin.NET.Dapper.Domain.Services;

using log4net;

namespace SelvaLix.Domain.Services
{
	public class MDataSectionService : EntityService<MDataSectionRepository, MDataSection>
	{
	#pragma warning disable 1591
		public MDataSectionService(IDbConnection con) : base(new MDataSectionRepository(con))
		{
		}
	#pragma warning restore 1591

		/// <summary>
		/// reads the section of the given project, module, type, section, entry and data type, adds it if it does not exist yet
		/// </summary>
		/// <returns>idMDataSection of the section, a value below 0 on failure</returns>
		public int getOrAddSection(string project, string moduleID, int mdtype, string section, string entry, int dtype, IDbTransaction trans)
		{
			int ret = -1;
			try
			{
				// Looked up by all six values; a new section is saved only when none matches, so
				// repeated calls with the same values give the same id.
				MDataSection sect = Repository.LoadSection(project, moduleID, mdtype, section, entry, dtype, trans);
				if (sect == null)
				{
					sect = new MDataSection();
					sect.Projectname = project;
					sect.ModuleID = moduleID;
					sect.MDType = mdtype;
					sect.MDSection = section;
					sect.MDEntry = entry;
					sect.DType = dtype;
					// A Save that fails without an exception also gives -1. After a successful
					// Save the id is read from the new entity.
					if (!Save(sect, trans))
						return -1;
				}
				ret = sect.idMDataSection;
			}
			catch (Exception ex)
			{
				// Any exception is logged and turned into -1, so callers must test for a value
				// below 0.
				log.Error(string.Format("Error reading or adding MDataSection {0}/{1} of project {2}", section, entry, project), ex);
				ret = -1;
			}
			return ret;
		}
		
		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	}
}
