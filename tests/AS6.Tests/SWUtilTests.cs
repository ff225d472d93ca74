using System;
using CaltaLia.NET;
using Xunit;

namespace AS6.Tests
{
    // job L13: SWUtil tickets and the SWUtilMySql query helpers
    public class SWUtilTests
    {
        [Fact]
        public void TicketIsValidOnlyWithItsKeyAndWithinItsMinutes()
        {
            string ticket = SWUtil.getTicket("K3yOne");
            Assert.True(SWUtil.isTicketValid(ticket, "K3yOne", 5));
            Assert.False(SWUtil.isTicketValid(ticket, "OtherKey", 5));
            string old = SWUtil.scrambleTimestamp(DateTime.Now.ToUniversalTime().AddMinutes(-30), "K3yOne", 12);
            Assert.False(SWUtil.isTicketValid(old, "K3yOne", 5));
            Assert.True(SWUtil.isTicketValid(old, "K3yOne", 60));
        }

        [Fact]
        public void MySqlHelpersAnswerFromTheTable()
        {
            string cs = TestDb.Create("as6_swutilmysql");
            TestDb.Exec(cs, "create table tblProject (idProject int auto_increment primary key, Projectname varchar(50)); insert into tblProject (Projectname) values ('alpha'), ('beta')");
            Assert.Equal(2, SWUtilMySql.getIntegerByQuery(cs, "select idProject from tblProject where Projectname = 'beta'", "idProject"));
            Assert.Equal(0, SWUtilMySql.getIntegerByQuery(cs, "select idProject from tblProject where Projectname = 'gamma'", "idProject"));
            Assert.Equal("alpha", SWUtilMySql.getStringByQuery(cs, "select Projectname from tblProject order by idProject", "Projectname", ""));
            Assert.True(SWUtilMySql.existsRecord(cs, "select * from tblProject where Projectname = 'alpha'"));
            Assert.False(SWUtilMySql.existsRecord(cs, "select * from tblProject where Projectname = 'gamma'"));
        }
    }
}
