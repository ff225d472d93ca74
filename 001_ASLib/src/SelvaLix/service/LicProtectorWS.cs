/*
 * A SOAP web service that hands each method call to one shared WSWorker, adding the caller's IP
 * address, a fresh request ID and the fixed system type 0 where the worker takes them. The first
 * instance to be constructed starts the application and creates that worker. Every later instance,
 * and every request, reuses it. Request IDs come from one static counter that all threads share.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Web.Services;
using log4net;
using CaltaLia.NET;
using SelvaLix.Impl;

namespace SelvaLix.service
{
    /// <summary>
    /// The web service LicProtectorWS (LicProtectorWS.asmx): the soap interface of the activation server, each method handed on to the one WSWorker
    /// </summary>
    public class LicProtectorWS : WebService
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Null until the first constructor runs. After that it is shared by every instance and
        /// never replaced.
        /// </summary>
        private static WSWorker worker = null;
        private static readonly object startLock = new object();
        private static int lastRequestID = 0;

        // the objects of the soap interface come from .NET (Windows) clients: system type 0, as TestConfiguration calls it
        // and as LPWebConstants.convertCTypeToSystemtype gives for a Windows client
        private const int systemtype = 0;

        public LicProtectorWS()
        {
            // The lock makes sure that concurrent first requests run start only once. The null
            // check inside it lets later instances skip start.
            lock (startLock)
            {
                if (worker == null)
                    worker = start(Server);
            }
        }

        /**
         * start of the application: logging, language file, database, the server's own licence and the worker (which imports the projects)
        */
        private static WSWorker start(HttpServerUtility server)
        {
            // Logging is configured before anything else, so the later start steps and their
            // failures are logged.
            log4net.Config.XmlConfigurator.ConfigureAndWatch(new FileInfo(SWUtil.getAppConfig("logconfig", "log.config", true)));
            log.Info("Starting LicProtectorWS...");
            ASConfiguration.Server = server;
            LanguageCollection.ReadLanguageFile(ASConfiguration.ApplicationPath + "language.xml");
            // A failed database check is only logged. Start still goes on and returns a worker.
            if (!DatabaseUpdater.CheckDatabase(ASConfiguration.ConnectionString))
                log.Error("Checking the database failed");
            ASConfiguration.ObtainLicenceInfo();
            return new WSWorker();
        }

        private string ip
        {
            get { return Context.Request.UserHostAddress; }
        }

        private static string reqID
        {
            // Interlocked.Increment gives each read a distinct ID, even across threads. Each read
            // uses up one number, so the first request gets "1" and two later reads give, for
            // example, "5" and then "6". Past int.MaxValue the counter wraps to negative values.
            get { return Interlocked.Increment(ref lastRequestID).ToString(); }
        }

        [WebMethod]
        public LPAdvResult ActivateModule(LPRequest req)
        {
            // Each web method reads the ip and reqID properties once per call, so every call to
            // the worker carries a new ID.
            return worker.ActivateModule(req, ip, reqID, systemtype);
        }

        [WebMethod]
        public LPAdvResult AdvActivateModule(LPAdvRequest req)
        {
            return worker.AdvActivateModule(req, ip, true, reqID, systemtype);
        }

        [WebMethod]
        public int UploadLic(LPAdvRequest req)
        {
            return worker.UploadLic(req, ip, reqID, systemtype);
        }

        [WebMethod]
        public LPAdvResult DownloadLic(LPAdvRequest req)
        {
            return worker.DownloadLic(req, ip, reqID, systemtype);
        }

        [WebMethod]
        public int SendCustomerinfo(LPCustomerinfo cust)
        {
            return worker.SendCustomerinfo(cust, reqID, true);
        }

        [WebMethod]
        public int Acknowledge(string ticket, int ackID, bool ok)
        {
            return worker.Acknowledge(ip, ticket, ackID, ok, reqID);
        }

        [WebMethod]
        public string ASReq(string projectname, int ctype, string parms)
        {
            return worker.ASReq(projectname, ctype, parms, ip, reqID);
        }

        [WebMethod]
        public string ChkLic(string projectname, int ctype, string entrykey, string sysid, string customer, string email, string version, string hostname)
        {
            return worker.ChkLic(projectname, ctype, entrykey, sysid, customer, email, version, ip, hostname, reqID);
        }

        [WebMethod]
        public string Version(bool fullInfo)
        {
            return worker.Version(fullInfo, reqID);
        }

        [WebMethod]
        public string TestConfiguration(string project, string moduleID)
        {
            return worker.TestConfiguration(project, moduleID, reqID);
        }

        // refresh() of the worker is called with the Ping
        [WebMethod]
        public int Ping()
        {
            return worker.Refresh(reqID);
        }
    }
}
