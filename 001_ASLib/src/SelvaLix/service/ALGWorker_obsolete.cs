/*
 * Runs an external generator program for a WebProject and collects what it produces. doALGCall
 * first saves the order XML into the project's generator directory. It also saves the config XML
 * there when one is given. It then deletes leftover temp_algc_ files and starts the generator with
 * options that point at those files. After a zero exit code it reads the produced key XML into
 * ALGCallKey and the produced lic file, Base64-encoded, into ALGCallLicFileString. Most stages run
 * only while rc is still 0, so the first failure's code is the one returned. fillCPKey separately
 * builds a copy-protection key and appends it to an ALGkeys list.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Diagnostics;
using System.Linq;
using CaltaLia.NET;
using SelvaLix.Domain.Entities;


namespace SelvaLix.service
{
    public class ALGWorker_obsolete
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// ALGCallKey and ALGCallLicFileString hold the output of a generator run; both are reset
        /// to empty only after the generator exits with 0, so after a failed call they still hold
        /// the values of an earlier call.
        /// </summary>
        public string ALGCallKey = "";
        public string ALGCallLicFileString = "";

        /// <summary>
        /// Returns 0 on success, 3051 when the order can't be parsed as XML or saved, 3052 likewise
        /// for a non-empty config, the generator's own exit code when it is nonzero, 3055 when the
        /// key file can't be loaded, or 3054 when the lic file can't be read.
        /// </summary>
        public int doALGCall(WebProject prj, string order, string config)
        {
            int rc = 0;

            string algcDir = prj.GeneratorPath;
            string cfgPathname = "";
            string ordPathname = "";

            if (rc == 0)
            {
                // write order-string to temp-file
                try
                {
                    XmlDocument doc = new XmlDocument();
                    // Parsing before saving rejects order text that isn't well-formed XML; the
                    // failing text is logged at debug level.
                    doc.Load(new StringReader(order));
                    // The order file name is fixed, so every call overwrites the order file of the
                    // previous call in the same directory.
                    ordPathname = SWUtil.fitPath(algcDir) + "algcorder.xml";
                    log.Debug("Trying to store order " + ordPathname);
                    doc.Save(ordPathname);
                }
                catch (Exception e)
                {
                    log.Error("ALGCall - error in order", e);
                    log.Debug("Erroneous order-xml: " + order);
                    rc = 3051;
                }
            }

            if (rc == 0)
            {
                // use config-param if not null, else use config from project (set in project)
                if (config.Trim().Equals(""))
                {
                    cfgPathname = SWUtil.fitPath(algcDir) + prj.GeneratorConfig;
                    log.Debug("using project config " + cfgPathname);
                }
                else
                {
                    // write config-string to temp-file
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(new StringReader(config));
                        cfgPathname = SWUtil.fitPath(algcDir) + "algcconfig.xml";
                        log.Debug("Trying to store config " + cfgPathname);
                        doc.Save(cfgPathname);
                    }
                    catch (Exception e)
                    {
                        log.Error("ALGCall - error in config", e);
                        log.Debug("Erroneous config-xml: " + config);
                        rc = 3052;
                    }
                }
            }

            // Each call builds new GUID-based names for the key and lic output, while the log file
            // name is fixed.
            string logPathname = SWUtil.fitPath(algcDir) + "algc.log";
            string keyPathname = SWUtil.fitPath(algcDir) + "temp_algc_K_" + Guid.NewGuid().ToString() + ".xml";
            string licPathname = SWUtil.fitPath(algcDir) + "temp_algc_X_" + Guid.NewGuid().ToString() + ".lic";

            // Every temp_algc_*.xml and *.lic file in the directory is deleted before the run,
            // including outputs of earlier calls; this happens even when an earlier stage failed,
            // and a failed delete is only logged as a warning.
            foreach (string file in System.IO.Directory.GetFiles(algcDir, "temp_algc_*.xml"))
            {
                if (!SWUtil.deleteFileifExists(file))
                {
                    log.Warn("Deleting file " + file + " failed.");
                }
            }
            foreach (string file in System.IO.Directory.GetFiles(algcDir, "temp_algc_*.lic"))
            {
                if (!SWUtil.deleteFileifExists(file))
                {
                    log.Warn("Deleting file " + file + " failed.");
                }
            }


            Process process = null;

            // The options pass the order file (-o), config file (-c), key output (-xk), log (-l)
            // and lic output (-xl), plus -tck with the current local time run through
            // SWUtil.scrambleTimestamp.
            if (rc == 0)
            {
                // call algc
                string cmdOptions = "-o " + ordPathname + " -c " + cfgPathname
                    + " -xk " + keyPathname
                    + " -l " + logPathname
                    + " -xml yes"
                    + " -xl " + licPathname
                    + " -tck " + SWUtil.scrambleTimestamp(DateTime.Now, "<TIMESTAMP_SCRAMBLE_KEY>", 5)
                    ;


                ProcessStartInfo info = new ProcessStartInfo(SWUtil.fitPath(algcDir) + prj.GeneratorApp, cmdOptions);
                info.WindowStyle = ProcessWindowStyle.Hidden;
                // UseShellExecute must be false for .NET to allow RedirectStandardOutput.
                info.UseShellExecute = false;
                info.RedirectStandardOutput = true;
                info.WorkingDirectory = SWUtil.fitPath(algcDir);

                process = new Process();
                process.StartInfo = info;
                process.Start();

                // Standard output is drained before WaitForExit, because waiting first could block
                // once the child fills the redirected pipe; the text itself is discarded.
                process.StandardOutput.ReadToEnd();

                // and wait until it exits
                process.WaitForExit();

                int exitCode = process.ExitCode;

                // A nonzero exit code becomes rc unchanged, so callers see the generator's own
                // code instead of a 30xx value.
                if (exitCode != 0)
                {
                    log.Error("ALGCall - call to ALG failed with error " + exitCode);
                    rc = exitCode;
                }
            }

            if (rc == 0)
            {
                ALGCallKey = "";
                ALGCallLicFileString = "";

                // A missing key file is not an error: ALGCallKey stays empty and rc stays 0; the
                // lic file below is handled the same way.
                if (System.IO.File.Exists(keyPathname))
                {
                    // read out result key-file
                    try
                    {
                        log.Debug("ALGCall - reading key file " + keyPathname + "...");
                        XmlDocument doc = new XmlDocument();
                        // Loading through XmlDocument checks that the file is XML; OuterXml stores
                        // it re-serialized.
                        doc.Load(keyPathname);
                        ALGCallKey = doc.OuterXml;
                    }
                    catch (Exception e)
                    {
                        log.Error("Error reading output key xml", e);
                        rc = 3055;
                    }
                }
            }

            if (rc == 0)
            {
                if (System.IO.File.Exists(licPathname))
                {
                    try
                    {
                        log.Debug("ALGCall - reading lic file " + licPathname + "...");
                        // The whole lic file is read into a single buffer and Base64-encoded
                        // without line breaks.
                        FileStream fs = new FileStream(licPathname, FileMode.Open, FileAccess.Read);
                        byte[] bytes = new byte[fs.Length];
                        fs.Read(bytes, 0, Convert.ToInt32(fs.Length));
                        ALGCallLicFileString = Convert.ToBase64String(bytes, Base64FormattingOptions.None);
                        log.Debug("Base64 encoded licfile has " + ALGCallLicFileString.Length + " characters");
                    }
                    catch (Exception e)
                    {
                        log.Error("Error converting output lic file in base64", e);
                        rc = 3054;
                    }
                }
            }

            // This kills the generator only if it is still running and CloseMainWindow returns
            // false; process is null when an earlier stage failed.
            if (process != null && !process.HasExited && !process.CloseMainWindow())
            {
                process.Kill();
            }

            return rc;
        }

        /// <summary>
        /// Builds a copy-protection key from PSK, copyProtection and instcode. A non-empty key is
        /// appended to algkeys with KeyType 1, error is cleared and 0 is returned. Otherwise error
        /// gets a message, 3101 is returned and algkeys is left unchanged.
        /// </summary>
        private int fillCPKey(string PSK, string instcode, int copyProtection, ref ALGkeys algkeys, ref string error)
        {
            int rc = 3101;
            // create RT-Unlockkey
            ActivationKeyBuilder akeyBuilder = new ActivationKeyBuilder();
            string cpkey = akeyBuilder.BuildCopyProtectionKey(PSK, copyProtection, instcode);
            if (!string.IsNullOrEmpty(cpkey))
            {
                ALGkey alg = new ALGkey();
                alg.KeyType = 1;
                alg.TheKey = cpkey;
                algkeys.Add(alg);
                error = "";
                rc = 0;
            }
            else
            {
                error = "Error creating a CP/Unlock-key (internal).";
                rc = 3101;
            }
            return rc;
        }



    }
}
