/*
 * Serves MData entities by wrapping the caller's connection in an MDataRepository and handing it
 * to the generic EntityService base, which provides the data operations.
 */
using System.Data;
using System.Reflection;
using SelvaLix.DataAccess.Repositories;
using SelvaLix.Domain.Entities;

using PelteLin.NET.Dapper.Domain.Services;

using log4net;

namespace SelvaLix.Domain.Services
{
	public class MDataService : EntityService<MDataRepository, MData>
	{
	#pragma warning disable 1591
		public MDataService(IDbConnection con) : base(new MDataRepository(con))
		{
		}
	#pragma warning restore 1591
		
		private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	}
}
