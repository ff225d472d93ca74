// Part of the stand-ins stubs/AutoLicGenerator and stubs/ALGWAS (linked into both projects): the command lines of
// both tools are pairs "-option value", and both write their log lines (log4net) to the file named by "-l".
using System.Collections.Generic;

namespace StandIns
{
    public static class ToolCommandLine
    {
        /// <summary>the options of the command line by name; starts the log into the file of -l, if given</summary>
        public static Dictionary<string, string> Read(string[] args)
        {
            Dictionary<string, string> opts = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                opts[args[i]] = args[i + 1];
            }
            if (opts.ContainsKey("-l"))
            {
                log4net.Layout.PatternLayout layout = new log4net.Layout.PatternLayout("%date %-5level %logger - %message%newline");
                layout.ActivateOptions();
                log4net.Appender.FileAppender appender = new log4net.Appender.FileAppender { File = opts["-l"], AppendToFile = true, Layout = layout };
                appender.ActivateOptions();
                log4net.Config.BasicConfigurator.Configure(appender);
            }
            return opts;
        }
    }
}
