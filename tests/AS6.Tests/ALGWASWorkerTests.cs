/*
 * Runs ALGWASWorker_obsolete against the ALGWAS.exe built under stubs/ALGWAS, and against a path
 * where no program exists, and checks in every test that the server licence ends up read as two
 * unlicensed entries. Each test starts with WorkerWithALGWAS, which points the ALGWAS appSetting
 * at the chosen executable and empties ASConfiguration.ASLicenceInfos, so the worker's calls
 * refill that shared static list. The ASConfiguration collection keeps these tests from running in
 * parallel with other tests that use it.
 */
using System.Configuration;
using System.IO;
using SelvaLix.service;
using Xunit;

namespace AS6.Tests
{
    // ALGWASWorker_obsolete checks and activates the server's own licence with ALGWAS.exe, named by the
    // appSetting ALGWAS; its stand-in (stubs/ALGWAS) always refuses
    [Collection("ASConfiguration")]
    public class ALGWASWorkerTests
    {
        private readonly string algDir = Path.Combine(TestConfig.BaseDir, "algwas");

        private ALGWASWorker_obsolete WorkerWithALGWAS(string exe)
        {
            TestConfig.CopyShippedConfig();
            // Mono: appSettings can be set once System.Web's hosting environment has replaced the configuration
            System.Web.Hosting.HostingEnvironment.MapPath("~/");
            ConfigurationManager.AppSettings.Set("ALGWAS", exe);
            Directory.CreateDirectory(algDir);
            // The list is cleared so the assertions see only what this worker's calls load, not a
            // list left over from an earlier test.
            ASConfiguration.ASLicenceInfos = null;
            return new ALGWASWorker_obsolete(algDir);
        }

        private static void AssertUnlicensed()
        {
            Assert.Equal(2, ASConfiguration.ASLicenceInfos.Count);
            Assert.False(ASConfiguration.ASLicenceInfos[0].Licensed);
            Assert.False(ASConfiguration.ASLicenceInfos[1].Licensed);
        }

        [Fact]
        public void TheServerLicenceIsReadAsUnlicensed()
        {
            ALGWASWorker_obsolete worker = WorkerWithALGWAS(MssqlStandInProcess.FindExe(Path.Combine("stubs", "ALGWAS"), "ALGWAS.exe"));

            Assert.True(worker.CheckAndReadWASLicense(false));
            AssertUnlicensed();
            Assert.Equal("win", ASConfiguration.ASLicenceInfos[0].Type);
            Assert.Equal("mac", ASConfiguration.ASLicenceInfos[1].Type);
            Assert.Equal(-1, ASConfiguration.ASLicenceInfos[1].Result);
            // After the read, no ALGWAS*.xml file may be left in the worker folder.
            Assert.Empty(Directory.GetFiles(algDir, "ALGWAS*.xml"));
        }

        [Fact]
        public void AKeyIsRefusedAndTheLicenceReadAgain()
        {
            ALGWASWorker_obsolete worker = WorkerWithALGWAS(MssqlStandInProcess.FindExe(Path.Combine("stubs", "ALGWAS"), "ALGWAS.exe"));
            ASLicenceInfo info = new ASLicenceInfo { Key = "ABCDE-FGHIJ-KLMNO", CustomerName = "Jane & Co", Email = "jane@example.com" };

            // The refused key comes back as "Error: " followed by the code 3014. An ASLicenceInfo
            // that has no key gives "Unexpected error." instead.
            Assert.Equal("Error: 3014", worker.ApplyWASKey(info, "english"));
            AssertUnlicensed();
            Assert.Empty(Directory.GetFiles(algDir, "ALGWAS*.xml"));
            Assert.Equal("Unexpected error.", worker.ApplyWASKey(new ASLicenceInfo(), "english"));
        }

        [Fact]
        public void WithoutALGWASTheLicenceIsUnlicensedAndAKeyGivesAnError()
        {
            // This path is in a folder that is never created, so no program can start. Even so,
            // the read returns true and lists both licences as unlicensed.
            ALGWASWorker_obsolete worker = WorkerWithALGWAS(Path.Combine(algDir, "missing", "ALGWAS.exe"));

            Assert.True(worker.CheckAndReadWASLicense(true));
            AssertUnlicensed();
            Assert.Equal("Unexpected error.", worker.ApplyWASKey(new ASLicenceInfo { Key = "ABCDE-FGHIJ-KLMNO" }, "english"));
        }
    }
}
