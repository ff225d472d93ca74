/*
 * On a fresh AS6 schema, ObtainLicenceInfo followed by ApplyNewSerial must leave the server
 * unlicensed. The serial is refused with a nonzero result, neither Windows nor Mac is allowed,
 * BasicLicense is set, and -10 is kept as the serial's last online result. The class is in the
 * ASConfiguration collection because it changes that static configuration.
 */
using SelvaLix.Impl;
using SelvaLix.service;
using Xunit;

namespace AS6.Tests
{
    // The server's own licence (vendor's licence service = stand-in in stubs/OPLicence that always refuses)
    [Collection("ASConfiguration")]
    public class ServerLicenceTests
    {
        [Fact]
        public void ObtainLicenceInfoEndsUnlicensedAndNoSerialChangesThat()
        {
            string cs = TestDb.Create("as6_licence");
            Assert.True(DatabaseUpdater.CheckDatabase(cs));
            TestConfig.UseDatabase(cs);

            ASConfiguration.ObtainLicenceInfo();
            Assert.NotEqual(0, ASConfiguration.ApplyNewSerial("ABCDE-FGHIJ-KLMNO"));

            Assert.False(ASConfiguration.isWinAllowed());
            Assert.False(ASConfiguration.isMacAllowed());
            Assert.True(ASConfiguration.BasicLicense);
            Assert.Equal(-10, ASConfiguration.GetLastOnlineResultFor("ABCDE-FGHIJ-KLMNO"));
        }
    }
}
