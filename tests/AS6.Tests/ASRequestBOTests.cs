/*
 * Stores a client request through LPAdvRequest.protocolRequest on a database that
 * DatabaseUpdater.CheckDatabase has set up. It then reads the row and its instcodes back by id and
 * rebuilds an LPAdvRequest from them. The second test checks that when one instcode can not be
 * stored, the request row is not kept either.
 */
using CaltaLia.NET;
using MySql.Data.MySqlClient;
using SelvaLix.Domain.BObjects;
using SelvaLix.Domain.Services;
using SelvaLix.Impl;
using SelvaLix.service;
using Xunit;

namespace AS6.Tests
{
    // The first step of an activation: a client's request stored with its instcodes (LPAdvRequest.protocolRequest -> ASRequestBO.SaveWithInstcodes) and read back
    public class ASRequestBOTests
    {
        private static LPAdvRequest Request(string instcodes)
        {
            // The rebuilt request takes its Requesttype from the argument of buildLPAdvResult (41
            // below), not from this 21.
            return new LPAdvRequest { Projectname = "SampleProject", Modulename = "USERS", EntryKey = "K-1", Requesttype = 21, Hostname = "PC1", DownloadMode = 4, InstCodes = instcodes };
        }

        [Fact]
        public void ARequestIsStoredWithItsInstcodesAndReadBack()
        {
            string cs = TestDb.Create("as6_request");
            Assert.True(DatabaseUpdater.CheckDatabase(cs));

            // The empty slot between the two semicolons survives: the rebuilt InstCodes string is
            // identical. The last argument, 101, comes back as Hosttype.
            ASRequestBO stored = Request("1A2B3C4D;;55AA66BB").protocolRequest(cs, "10.0.0.1", 101);
            Assert.NotNull(stored);

            using (MySqlConnection con = new MySqlConnection(cs))
            {
                ASRequestBO loaded = new ASRequestBO();
                loaded.request = new ASRequestService(con).LoadByQuery("select * from tblWASRequest where idWASRequest = " + stored.request.idWASRequest)[0];
                Assert.True(loaded.LoadInstcodes(new ASInstCodeService(con)));
                Assert.Equal(101, loaded.request.Hosttype);
                Assert.Equal("10.0.0.1", loaded.request.IPAddress);

                LPAdvRequest again = loaded.buildLPAdvResult(41, cs);
                Assert.Equal("1A2B3C4D;;55AA66BB", again.InstCodes);
                Assert.Equal("USERS", again.Modulename);
                Assert.Equal("PC1", again.Hostname);
                Assert.Equal(4, again.DownloadMode);
                Assert.Equal(41, again.Requesttype);
            }
        }

        [Fact]
        public void ARequestWhoseInstcodeCanNotBeStoredIsNotStoredAtAll()
        {
            string cs = TestDb.Create("as6_request_rollback");
            Assert.True(DatabaseUpdater.CheckDatabase(cs));

            // A 300-character instcode can not be stored, so protocolRequest returns null. The
            // count below shows that the request row was not kept either.
            Assert.Null(Request("1A2B3C4D;" + new string('X', 300)).protocolRequest(cs, "10.0.0.1", 0));
            Assert.Equal(0L, SWUtilMySql.getLongByQuery(cs, "select count(*) as n from tblWASRequest", "n", -1));
        }
    }
}
