using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using CaltaLia.NET;
using Xunit;

namespace AS6.Tests
{
    // The web service over HTTP: the site of 001_ASLib/site/build-site.sh, served by fastcgi-mono-server4 behind nginx on free ports
    // over an empty database; its start creates the schema and imports the example project, then ChkLic answers
    public class LicProtectorWSTests
    {
        private static Process Start(string file, string args)
        {
            // Without the shell the program is started directly.
            return Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false });
        }

        [Fact]
        public void TheServedSiteStartsOnAnEmptyDatabaseAndAnswersChkLicByHttpGet()
        {
            string cs = TestDb.Create("as6_h_site");
            // Two free ports: one for nginx's HTTP, one for the FastCGI server nginx forwards to.
            int port = MssqlStandInProcess.FreePort();
            int fcgiport = MssqlStandInProcess.FreePort();
            string dir = Path.Combine(Path.GetTempPath(), "as6_h_site_" + port);
            string script = TestConfig.BaseDir;
            // Walks up from the test's base directory until a directory holding
            // 001_ASLib/site/build-site.sh is found.
            while (!File.Exists(Path.Combine(script, "001_ASLib", "site", "build-site.sh")))
            {
                script = Path.GetDirectoryName(script.TrimEnd(Path.DirectorySeparatorChar));
            }
            // Arguments: target directory, HTTP port, FastCGI port and the quoted connection
            // string.
            using (Process build = Start("bash", "\"" + Path.Combine(script, "001_ASLib", "site", "build-site.sh") + "\" " + dir + " " + port + " " + fcgiport + " \"" + cs + "\""))
            {
                build.WaitForExit();
                Assert.Equal(0, build.ExitCode);
            }

            // Serves the built site at / on the FastCGI port.
            Process fcgi = Start("fastcgi-mono-server4", "/applications=/:" + dir + "/site/ /socket=tcp:127.0.0.1:" + fcgiport);
            Process nginx = Start("nginx", "-c " + dir + "/nginx.conf");
            try
            {
                // Waits at most 300 × 100 ms, that is 30 seconds, for both ports to accept
                // connections.
                for (int i = 0; i < 300 && !(MssqlStandInProcess.Listening(port) && MssqlStandInProcess.Listening(fcgiport)); i++)
                {
                    Thread.Sleep(100);
                }
                string answer = new WebClient().DownloadString("http://127.0.0.1:" + port + "/LicProtectorWS.asmx/ChkLic?projectname=SampleProject&ctype=715" +
                    "&entrykey=KEY-1&sysid=SYSTEM-1&customer=Customer&email=a@b.example&version=1.0&hostname=PC1");
                Assert.Contains(">0:Standard edition</string>", answer);
                // One request stored for the local caller.
                Assert.Equal(1L, SWUtilMySql.getLongByQuery(cs, "select count(*) as n from tblWASRequest where IPAddress = '127.0.0.1'", "n", -1));
            }
            finally
            {
                nginx.Kill();
                fcgi.Kill();
                // Waits up to 5 seconds for the FastCGI server to end before its directory is
                // deleted.
                fcgi.WaitForExit(5000);
                Directory.Delete(dir, true);
            }
        }
    }
}
