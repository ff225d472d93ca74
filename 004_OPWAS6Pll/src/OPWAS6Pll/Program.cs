/*
 * Console entry point that reads a mode word and settings from the command line, falling back to
 * application config values and then to built-in defaults, and drives a WAS6UpgraderPll built from
 * an MSSQL and a MySql connection string. In "run" or "runfast" mode it checks that the script
 * file exists, calls copyAll2MySql and, only if that succeeds, slotCreation, setting exit codes 0,
 * 1, 2 or 3. In "check" mode it asks the upgrader for an estimated duration and prints it.
 * Upgrader progress events go to two static handlers, and every message is written to both log4net
 * and the console.
 */
using System;
using PelteLin.NET;
using CaltaLia.NET;
using WAS2MySqlPll;
using ProgressMadeEvent;

using System.IO;
using System.Reflection;
using log4net;

[assembly: log4net.Config.XmlConfigurator(ConfigFile = "OPWAS6Upg.log4net", Watch = true)]
namespace OPWAS6UpgPll
{
    class Program
    {
        /// <summary>
        /// One logger named after the declaring type, shared by every static method here.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Scans the whole command line, including args[0], and returns the argument right after
        /// the first exact match of token; "-t 4" gives "4". If the token is the last argument, or
        /// missing, the default is returned. Any exception is logged and also yields the default.
        /// </summary>
        private static string getParam(string token, string defvalue)
        {
            string ret = defvalue;
            try
            {
                string[] args = Environment.GetCommandLineArgs();
                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i] == token)
                    {
                        // The value is taken as is, even if it starts with "-".
                        if (args.Length > i + 1)
                        {
                            ret = args[i + 1];
                            log.Debug(string.Format("Found command line argument {0} as {1}", token, ret));
                        }
                        else
                        {
                            log.Debug(string.Format("Found command line argument {0} without following value. Using default", token));
                        }
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("Error reading command line param {0}", token), e);
            }
            return ret;
        }
        /// <summary>
        /// Skips args[0] and returns the first non-empty argument not starting with "-". A switch
        /// value also qualifies, so in "-t 4 run" the mode found is "4"; the mode word has to come
        /// before any switch that takes a value.
        /// </summary>
        private static string getMode()
        {
            string ret = string.Empty;
            try
            {
                string[] args = Environment.GetCommandLineArgs();
                for (int i = 1; i < args.Length; i++)
                {
                    if (!string.IsNullOrEmpty(args[i]) && args[i].Substring(0, 1) != "-")
                    {
                        ret = args[i];
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("Error reading mode"), e);
            }
            return ret;
        }

        static void Main(string[] args)
        {
            try
            {
                string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

                OutputInfo("OPWAS6Upg " + version + " started...");

                const int ACTION_UNKNOWN = 0;
                const int ACTION_RUN = 1;
                const int ACTION_CHECK = 2;

                string csMSSQL;
                string csMySql;
                string scriptFile;
                int noThreads;
                int speedLevel;
                int startAt;
                int doAction;

                // No mode word at all means "run".
                string mode = getMode();
                if (string.IsNullOrEmpty(mode))
                {
                    mode = "run";
                }
                // Each connection string and the script path are resolved in the same order:
                // command-line switch, then app config key, then an empty string.
                csMSSQL = getParam("-csms", "");
                if (string.IsNullOrEmpty(csMSSQL))
                {
                    csMSSQL = SWUtil.getAppConfig("ConnectionStringMSSQL", "");
                }
                csMySql = getParam("-csmy", "");
                if (string.IsNullOrEmpty(csMySql))
                {
                    csMySql = SWUtil.getAppConfig("ConnectionStringMySql", "");
                }
                scriptFile = getParam("-s", "");
                if (string.IsNullOrEmpty(scriptFile))
                {
                    scriptFile = SWUtil.getAppConfig("Scriptfile", "");
                }
                if (string.IsNullOrEmpty(scriptFile))
                {
                    // Last resort for the script is a file in the application's base directory.
                    scriptFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "prepareV6script.sql");
                }
                // A switch value of 0, or one that does not parse, counts as not given, and the
                // config value "NoOfThreads" (default "2", parse fallback 1) is used. The result
                // is clamped to 1..16, so "-t 40" gives 16.
                noThreads = SWUtil.strToIntDef(getParam("-t", "0"), 0);
                if (0 == noThreads)
                {
                    noThreads = SWUtil.strToIntDef(SWUtil.getAppConfig("NoOfThreads", "2"), 1);
                }
                if (noThreads < 1)
                {
                    noThreads = 1;
                }
                if (noThreads > 16)
                {
                    noThreads = 16;
                }

                // -1 marks "not given"; any negative value, even an explicit "-sl -1", falls back
                // to config "SpeedLevel". The final value is clamped to 0..3.
                speedLevel = SWUtil.strToIntDef(getParam("-sl", "-1"), -1);
                if ( speedLevel < 0)
                {
                    speedLevel = SWUtil.strToIntDef(SWUtil.getAppConfig("SpeedLevel", "0"), 0);
                }
                if (speedLevel < 0)
                {
                    speedLevel = 0;
                }
                if (speedLevel > 3)
                {
                    speedLevel = 3;
                }
                // Same sentinel pattern as the speed level, but only the lower bound is enforced;
                // "StartAtStep" has no maximum here.
                startAt = SWUtil.strToIntDef(getParam("-start", "-1"), -1);
                if (startAt < 0)
                {
                    startAt = SWUtil.strToIntDef(SWUtil.getAppConfig("StartAtStep", "0"), 0);
                }
                if (startAt < 0)
                {
                    startAt = 0;
                }
                doAction = ACTION_UNKNOWN;
                // The mode is compared trimmed and lower-cased, so " RunFast " matches "runfast".
                switch (mode.Trim().ToLower())
                {
                    case "run":
                        doAction = ACTION_RUN;
                        break;
                    case "runfast":
                        doAction = ACTION_RUN;
                        // Overrides whatever speed level came from the switch or config.
                        speedLevel = 3;
                        break;
                    case "check":
                        doAction = ACTION_CHECK;
                        break;
                    default:
                        // An unknown mode prints usage and leaves with exit code 0; neither action
                        // below runs.
                        OutputInfo("Usage: OPWas6Upg run|runfast|check");
                        doAction = ACTION_UNKNOWN;
                        Environment.ExitCode = 0;
                        break;
                }

                if (ACTION_RUN == doAction)
                {

                    OutputInfo(string.Format("Using {0} threads and speed level {1}...", noThreads, speedLevel));
                    bool bOk = true;

                    // The script file is checked before any upgrader is created, so a missing file
                    // gives exit code 1 without touching either database.
                    if (!File.Exists(scriptFile))
                    {
                        bOk = false;
                        OutputError(string.Format("Scriptfile {0} can not be found!", scriptFile));
                    }
                    if (bOk)
                    {
                        WAS6UpgraderPll wpa = new WAS6UpgraderPll(csMSSQL, csMySql);
                        // Handlers are attached before the copy starts so that all its progress
                        // reaches the console.
                        wpa.ProgressMade += c_ProgressMade;
                        wpa.ProgressCounter += c_ProgressCounter;

                        // startAt is passed to both the copy and the slot creation; slot creation
                        // runs only when the copy returned true.
                        bOk = wpa.copyAll2MySql(scriptFile, noThreads, speedLevel, startAt);

                        if (bOk)
                        {
                            OutputInfo("Now creating slots...");
                            bOk = wpa.slotCreation(startAt);
                            if (bOk)
                            {
                                OutputInfo("MySql database is ready to be used in ActivationServer 6.");
                                Environment.ExitCode = 0;
                            }
                            else
                            {
                                OutputError("Slot Creation failed. Please check the Logfile for details.");
                                Environment.ExitCode = 3;
                            }
                        }
                        else
                        {
                            OutputError("Migration to MySql failed. Please check the Logfile for details.");
                            Environment.ExitCode = 2;
                        }
                        // These durations are logged whether the steps succeeded or failed.
                        log.Debug(string.Format("Duration for copying table data:     {0}", wpa.Timespan_Copied));
                        log.Debug(string.Format("Duration for running prepare script: {0}", wpa.Timespan_Script));
                        log.Debug(string.Format("Duration for creating slots:         {0}", wpa.Timespan_Slots));

                    }
                    else
                    {
                        //  manage error
                        Environment.ExitCode = 1;
                    }
                }
                else if (ACTION_CHECK == doAction)
                {
                    // Check mode needs no script file and uses neither the thread count nor the
                    // speed level.
                    WAS6UpgraderPll wpa = new WAS6UpgraderPll(csMSSQL, csMySql);
                    wpa.ProgressMade += c_ProgressMade;
                    wpa.ProgressCounter += c_ProgressCounter;

                    double minMinutes = 0.0;
                    double maxMinutes = 0.0;
                    // Both values are filled through ref; a false return leaves them unused and
                    // sets exit code 1.
                    if (wpa.getExpectedMinutes(ref minMinutes, ref maxMinutes))
                    {
                        // Convert.ToInt32 rounds to the nearest integer (ties to even); for
                        // example 125.4 minutes becomes 125, printed as "2 hours 5 minutes".
                        int iMinMinutes = Convert.ToInt32(minMinutes);
                        int iMaxMinutes = Convert.ToInt32(maxMinutes);
                        OutputInfo(string.Format("The estimated running time to convert the AS database to MySql will be about {0} hours {1} minutes.", iMinMinutes / 60, iMinMinutes % 60));
                        // maxMinutes is what is reported as the "Improve Speed" estimate.
                        OutputInfo(string.Format("By checking the option: Improve Speed the estimated migration time will be about {0} hours {1} minutes.",iMaxMinutes/60, iMaxMinutes %60));
                        OutputInfo("");
                        OutputInfo("Notice that these values are estimated and depend strongly on the speed and current load of your system. It may take up to 50% longer on a weak machine but the speed can also be up to 50% faster on a stronger machine.");
                    }
                    else
                    {
                        OutputInfo(string.Format("Check failed!   -     Please check the configuration and try again."));
                        Environment.ExitCode = 1;
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception escaping setup or either action is reported by message only,
                // without stack trace, and sets exit code 1.
                OutputError(string.Format("Error in OPWAS6Upg: {0}", ex.Message));
                Environment.ExitCode = 1;
            }

        }

        /// <summary>
        /// Maps Actiontype 1 to a warning and 2 to an error; any other value is printed as info.
        /// </summary>
        private static void c_ProgressMade(
            object sender,
            ProgressMadeEvent.ProgressMadeEventArgs e)
        {
            switch (e.Actiontype)
            {
                case 1:
                    OutputWarning(e.Description);
                    break;
                case 2:
                    OutputError(e.Description);
                    break;
                default:
                    OutputInfo(e.Description);
                    break;
            }
        }
        /// <summary>
        /// Renders counter events. A Done event with negative Current means that step failed. The
        /// description "Preparing Data" gets its own wording. The leading "\r" and trailing spaces
        /// let a line overwrite shorter leftovers of the previous one.
        /// </summary>
        private static void c_ProgressCounter(
                object sender,
                ProgressMadeEvent.ProgressCounterEventArgs e)
        {

            if (e.Done)
            {
                if (e.Description == "Preparing Data")
                {
                    if (e.Current >= 0)
                    {
                        Console.WriteLine(string.Format("\rCopied Data successfully prepared.         "));
                    }
                    else
                    {
                        Console.WriteLine(string.Format("\rPreparation of copied Data FAILED    "));
                    }
                }
                else
                {
                    if (e.Current >= 0)
                    {
                        // On success Total is shown as the number of records processed.
                        Console.WriteLine(string.Format("\rProcessing {0} - {1} records done    ", e.Description, e.Total));
                    }
                    else
                    {
                        Console.WriteLine(string.Format("\rProcessing {0} - FAILED    ", e.Description));
                    }
                }
            }
            else
            {
                if (e.Description == "Preparing Data")
                {
                    // Write without a newline keeps updating the same console line; the Total > 0
                    // guard avoids dividing by zero. Current 50 of Total 200 shows 25%.
                    Console.Write(string.Format("\rPreparing Data {0}%    ", (e.Total > 0) ? Convert.ToInt32(((double)e.Current / (double)e.Total) * 100.0) : 0));
                }
                else
                {
                    // WriteLine here gives each update its own line, unlike the "Preparing Data"
                    // case.
                    Console.WriteLine(string.Format("\rProcessing {0} record {2} of {3}  ({1}%)    ",
                        e.Description,
                        (e.Total > 0) ? Convert.ToInt32(((double)e.Current / (double)e.Total) *100.0) : 0,
                        e.Current,
                        e.Total));
                }
            }
        }
        /// <summary>
        /// Info text goes to the log and the console unchanged.
        /// </summary>
        private static void OutputInfo(string txt)
        {
            log.Info(txt);
            Console.WriteLine(txt);
        }
        private static void OutputWarning(string txt)
        {
            log.Warn(txt);
            // The "warning: " prefix goes only to the console; the log gets the bare text.
            Console.WriteLine("warning: " + txt);
        }
        private static void OutputError(string txt)
        {
            log.Error(txt);
            // As with warnings, "ERROR: " is added only on the console.
            Console.WriteLine("ERROR: " + txt);
        }
    }
}
