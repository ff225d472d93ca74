/*
 * Serves MDataHead entities by wrapping the caller's connection in an MDataHeadRepository and
 * passing it to the generic EntityService base, which supplies the data operations.
 */
using System.Data;
using System.Reflection;
using SelvaLix.DataAccess.Repositories;
using SelvaLix.Domain.Entities;

using PelteLin.NET.Dapper.Domain.Services;

using log4net;

namespace SelvaLix.Domain.Services
{
	public class MDataHeadService : EntityService<MDataHeadRepository, MDataHead>
	{
	#pragma warning disable 1591
		public MDataHeadService(IDbConnection con) : base(new MDataHeadRepository(con))
		{
		}
	#pragma warning restore 1591
		
		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	}
}
