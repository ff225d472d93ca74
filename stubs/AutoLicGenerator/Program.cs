// AutoLicGenerator: a STAND-IN FOR THE OUTSIDE KEY GENERATOR AutoLicGenerator.exe (not the maker's program).
//
// ALGWorker_obsolete.doALGCall starts <WebProject.GeneratorPath>/<WebProject.GeneratorApp> (default
// <basedir>/alg/AutoLicGenerator.exe) in the folder GeneratorPath with
//   -o <order> -c <config> -xk <key file> -l <log file> -xml yes -xl <licence file> -tck <ticket>
// and reads back the key file (XML) and the licence file. This stand-in answers exactly that call, with this
// project's own code: the config is a workflow file (Connector/Product, as named by the project's GeneratorConfig),
// read by WebProject.readFromXMLNode; the keys of every ordered product are made by KeyGeneration.createActivationKeys
// (the copy protection key for the order's instcode, plus the module key the workflow configures); the licence file
// is the project XML the workflow names (WebProject.getProjectXMLasString), made out to the order's customer.
//
// Order (-o):    <Order><Projectname>SampleProject</Projectname><Customername>…</Customername>
//                <Instcode type="1">1A2B3C4D</Instcode><ProductID>SAMPLE</ProductID>…</Order>
//                (one ProductID per ordered product of the workflow; type = the instcode type, i.e. the copy protection)
// Key file (-xk): <ActKeys><ActKey><ModuleID/><Modulename/><TheKey/><KeyType/></ActKey>…</ActKeys> (KeyType 1 = copy
//                protection/unlock key, 0 = module key), as ALGkeys.readFromXML reads it.
// Licence file (-xl): the project XML as XML (-xml yes; there is no other format here), with the order's CustomerName.
// Ticket (-tck): SWUtil.scrambleTimestamp(now, "<TIMESTAMP_SCRAMBLE_KEY>", 5) of the caller; refused beyond 240 minutes.
// The log (-l) gets this program's log lines and those of the project code it runs.
// Exit codes: 0 done; 1 wrong arguments; 2 invalid ticket; 3 unreadable order; 4 unusable config; 5 no keys for a
// product; 6 no licence file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using CaltaLia.NET;
using log4net;
using SelvaLix.Impl;
using SelvaLix.service;

namespace AutoLicGenerator
{
    public class Program
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static int Main(string[] args)
        {
            Dictionary<string, string> opts = StandIns.ToolCommandLine.Read(args);
            if (!opts.ContainsKey("-o") || !opts.ContainsKey("-c") || !opts.ContainsKey("-xk") || !opts.ContainsKey("-tck"))
            {
                Console.WriteLine("Usage: AutoLicGenerator -o <order> -c <config> -xk <key file> -tck <ticket> [-l <log>] [-xml yes -xl <licence file>]");
                return 1;
            }
            log.Info("AutoLicGenerator (stand-in) called with: " + string.Join(" ", args));

            DateTime ticket = SWUtil.unscrambleTimestamp(opts["-tck"], "<TIMESTAMP_SCRAMBLE_KEY>", 5);
            if (Math.Abs((ticket - DateTime.Now).TotalMinutes) > 240d)
            {
                log.Error("The ticket " + opts["-tck"] + " is not valid.");
                return 2;
            }

            XmlDocument order = new XmlDocument();
            try
            {
                order.Load(opts["-o"]);
            }
            catch (Exception e)
            {
                log.Error("The order " + opts["-o"] + " can not be read", e);
                return 3;
            }
            string projectname = SWUtil.ReadXMLNode(order.DocumentElement, "Projectname", "");
            string instcode = SWUtil.ReadXMLNode(order.DocumentElement, "Instcode", "");
            int instcodeType = SWUtil.strToIntDef(SWUtil.readXmlAttribute(order.DocumentElement.SelectSingleNode("Instcode"), "type", ""), 0);

            // the project as the server reads it, with the config given as its workflow file
            XmlDocument prjDoc = new XmlDocument();
            XmlElement prjNode = prjDoc.CreateElement("Project");
            SWUtil.AddXMLNode(prjDoc, prjNode, "ProjectID", projectname);
            SWUtil.AddXMLNode(prjDoc, prjNode, "GeneratorConfig", Path.GetFullPath(opts["-c"]));
            WebProject project = new WebProject();
            if (project.readFromXMLNode(prjNode) != 0 || project.MainProjectXML == null)
            {
                log.Error("The config " + opts["-c"] + " can not be used for project " + projectname + ".");
                return 4;
            }

            ALGkeys keys = new ALGkeys();
            foreach (XmlNode product in order.DocumentElement.SelectNodes("ProductID"))
            {
                int rc = KeyGeneration.createActivationKeys(project, product.InnerText, instcode, instcodeType, keys);
                if (rc != 0)
                {
                    log.Error("No keys for product " + product.InnerText + ": " + rc);
                    return 5;
                }
            }

            XmlDocument keyDoc = new XmlDocument();
            XmlElement keysNode = keyDoc.CreateElement("ActKeys");
            keyDoc.AppendChild(keysNode);
            foreach (ALGkey key in keys)
            {
                LPModule module = string.IsNullOrEmpty(key.ModuleID) ? null : project.getModuleByIdOrName(key.ModuleID);
                XmlElement keyNode = keyDoc.CreateElement("ActKey");
                SWUtil.AddXMLNode(keyDoc, keyNode, "ModuleID", key.ModuleID);
                SWUtil.AddXMLNode(keyDoc, keyNode, "Modulename", module == null ? "" : module.ModuleName);
                SWUtil.AddXMLNode(keyDoc, keyNode, "TheKey", key.TheKey);
                SWUtil.AddXMLNode(keyDoc, keyNode, "KeyType", key.KeyType.ToString());
                keysNode.AppendChild(keyNode);
            }
            File.WriteAllText(opts["-xk"], keyDoc.OuterXml, new UTF8Encoding(false));
            log.Info(keys.Count + " keys written to " + opts["-xk"]);

            if (opts.ContainsKey("-xl"))
            {
                string licence = "";
                project.MainProjectXML.CustomerName = SWUtil.ReadXMLNode(order.DocumentElement, "Customername", project.MainProjectXML.CustomerName);
                if (!SWUtil.isStrYes(opts.ContainsKey("-xml") ? opts["-xml"] : "") || project.getProjectXMLasString(49, "", ref licence) != 0)
                {
                    log.Error("No licence file written (only the XML licence file, -xml yes, is made here).");
                    return 6;
                }
                File.WriteAllText(opts["-xl"], licence, new UTF8Encoding(false));
                log.Info("Licence file written to " + opts["-xl"]);
            }
            return 0;
        }
    }
}
