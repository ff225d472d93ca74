// ALGWAS: a STAND-IN FOR ALGWAS.exe, the activation server's own licence tool (not the maker's program).
//
// ALGWASWorker_obsolete (CheckAndReadWASLicense, ApplyWASKey) starts the program named by ASConfiguration.ALGWAS
// (appSetting "ALGWAS", else alg/ALGWAS.exe of the web application) with
//   -lic "<command file>" -xlic "<result file>" [-tck <ticket>] -l "<log file>"
// The command file is <ALGWASCmd><Version/><Commands><Command id="…" type="check|checkmodule|applyoractivate">…
// The tool that checks and activates the server's licence can not be had, so this stand-in ALWAYS REFUSES: it
// answers every command of the command file in the result file
//   <ALGWASRes><ResultVersion/><ResultTicket/><Commands><Command id="…" type="…" result="…">…</Commands></ALGWASRes>
// with a result that is not a licence: check/checkmodule give result -1 (not licensed) and ActivationState 0,
// applyoractivate gives result 3014 (refused: the key is not applied). ResultVersion is this program's own
// version, ResultTicket SWUtil.scrambleTimestamp(now, "<RESULT_TICKET_KEY>", 5), as the worker checks them.
// The log (-l) gets this program's log lines. Exit codes: 0 answered; 1 wrong arguments or unreadable command file.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using CaltaLia.NET;
using log4net;

namespace ALGWAS
{
    public class Program
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>Result of check and checkmodule: not licensed (0 and 1 would be licensed).</summary>
        public const int RESULT_NOT_LICENSED = -1;

        /// <summary>Result of applyoractivate: the key is refused.</summary>
        public const int RESULT_REFUSED = 3014;

        public static int Main(string[] args)
        {
            Dictionary<string, string> opts = StandIns.ToolCommandLine.Read(args);
            if (!opts.ContainsKey("-lic") || !opts.ContainsKey("-xlic"))
            {
                Console.WriteLine("Usage: ALGWAS -lic <command file> -xlic <result file> [-tck <ticket>] [-l <log>]");
                return 1;
            }
            log.Info("ALGWAS (stand-in, always refuses) called with: " + string.Join(" ", args));

            XmlDocument cmd = new XmlDocument();
            try
            {
                cmd.XmlResolver = null;
                cmd.Load(opts["-lic"]);
            }
            catch (Exception e)
            {
                log.Error("The command file " + opts["-lic"] + " can not be read", e);
                return 1;
            }

            XmlDocument res = new XmlDocument();
            XmlElement root = res.CreateElement("ALGWASRes");
            res.AppendChild(root);
            SWUtil.AddXMLNode(res, root, "ResultVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
            SWUtil.AddXMLNode(res, root, "ResultTicket", SWUtil.scrambleTimestamp(DateTime.Now, "<RESULT_TICKET_KEY>", 5));
            XmlElement commands = res.CreateElement("Commands");
            root.AppendChild(commands);
            foreach (XmlNode command in cmd.SelectNodes("//Commands/Command"))
            {
                string type = SWUtil.readXmlAttribute(command, "type", "");
                int result = type == "applyoractivate" ? RESULT_REFUSED : RESULT_NOT_LICENSED;
                XmlElement answer = res.CreateElement("Command");
                answer.SetAttribute("id", SWUtil.readXmlAttribute(command, "id", ""));
                answer.SetAttribute("type", type);
                answer.SetAttribute("result", result.ToString());
                if (type == "check")
                {
                    SWUtil.AddXMLNode(res, answer, "ActivationState", "0");
                }
                commands.AppendChild(answer);
                log.Info("Command " + answer.GetAttribute("id") + " (" + type + ", module " + SWUtil.ReadXMLNode(command, "ModuleID", "") + "): refused with " + result);
            }
            res.Save(opts["-xlic"]);
            return 0;
        }
    }
}
