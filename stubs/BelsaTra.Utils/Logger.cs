// Replaces BelsaTra.Utils.Logger of the maker's BelsaTra.Utils library: the program's log. WriteLog and the
// channel writers hand the text on to log4net (logger "Tormera", the qa levels and channels to their own
// named loggers). When log4net has no configuration yet, the first use sets up a file appender writing to
// LogFilePath (default <local app data>/BelsaTra/Tormera/Logs/Tormera.log).
using System;
using System.IO;
using System.Reflection;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace BelsaTra.Utils
{
    public class Logger
    {
        private static readonly object sync = new object();
        private static Logger instance;
        private static string logFilePath;

        /// <summary>The file the log is written to when log4net was not configured by the host.</summary>
        public static string LogFilePath
        {
            get
            {
                if (string.IsNullOrEmpty(logFilePath))
                    logFilePath = Path.Combine(GenUtils.GetLocalAppDataFolder("Logs"), "Tormera.log");
                return logFilePath;
            }
            set
            {
                lock (sync)
                {
                    logFilePath = value;
                    // already writing: move our file appender to the new file
                    if (ownAppender != null && !string.IsNullOrEmpty(value))
                    {
                        string dir = Path.GetDirectoryName(value);
                        if (!string.IsNullOrEmpty(dir))
                            Directory.CreateDirectory(dir);
                        ownAppender.File = value;
                        ownAppender.ActivateOptions();
                    }
                }
            }
        }

        private static RollingFileAppender ownAppender;

        /// <summary>
        /// When set before the first log line, verbose lines (scope traces) are written too; otherwise the log
        /// starts at debug level.
        /// </summary>
        public static bool Verbose { get; set; }

        // named channels used directly by the code
        public static ILog kernelLog { get { return Get("Kernel"); } }
        public static ILog licenseManagerLog { get { return Get("LicenseManager"); } }
        public static ILog qaBroadcastStreamLog { get { return Get("qaBroadcastStream"); } }
        public static ILog qaRadioLog { get { return Get("qaRadio"); } }

        private readonly ILog mainLog;
        private readonly ILog dialogApiLog;
        private readonly ILog notifierLog;

        private Logger()
        {
            mainLog = Get("Tormera");
            dialogApiLog = Get("DialogAPI");
            notifierLog = Get("TormeraNotifier");
        }

        public static Logger Instance()
        {
            lock (sync)
            {
                if (instance == null)
                    instance = new Logger();
                return instance;
            }
        }

        /// <summary>Writes one line at the given level into the program log.</summary>
        public void WriteLog(LogLevels level, string message)
        {
            Write(LogFor(level, mainLog), level, message);
        }

        /// <summary>Like WriteLog, with String.Format arguments.</summary>
        public void WriteLog(LogLevels level, string format, params object[] args)
        {
            Write(LogFor(level, mainLog), level, Format(format, args));
        }

        /// <summary>Writes into the Dialog API channel.</summary>
        public void DialogAPILog(LogLevels level, string message)
        {
            Write(LogFor(level, dialogApiLog), level, message);
        }

        /// <summary>Writes into the tray notifier channel.</summary>
        public void TormeraNotifierLog(LogLevels level, string message)
        {
            Write(LogFor(level, notifierLog), level, message);
        }

        private static string Format(string format, object[] args)
        {
            if (args == null || args.Length == 0 || format == null)
                return format;
            try
            {
                return string.Format(format, args);
            }
            catch (FormatException)
            {
                return format + " " + string.Join(", ", args);
            }
        }

        private static ILog LogFor(LogLevels level, ILog channel)
        {
            switch (level)
            {
                case LogLevels.qaRadio: return qaRadioLog;
                case LogLevels.qaReport: return Get("qaReport");
                case LogLevels.qaImport: return Get("qaImport");
                default: return channel;
            }
        }

        private static void Write(ILog log, LogLevels level, string message)
        {
            switch (level)
            {
                case LogLevels.logVERBOSE:
                    log.Logger.Log(typeof(Logger), Level.Verbose, message, null);
                    break;
                case LogLevels.logDEBUG:
                    log.Debug(message);
                    break;
                case LogLevels.logWARN:
                    log.Warn(message);
                    break;
                case LogLevels.logERROR:
                    log.Error(message);
                    break;
                case LogLevels.logFATAL:
                    log.Fatal(message);
                    break;
                default:
                    log.Info(message);
                    break;
            }
        }

        private static ILog Get(string name)
        {
            EnsureConfigured();
            return LogManager.GetLogger(typeof(Logger).Assembly, name);
        }

        private static bool configured;

        /// <summary>Sets up a file appender when nothing configured log4net before.</summary>
        private static void EnsureConfigured()
        {
            if (configured)
                return;
            lock (sync)
            {
                if (configured)
                    return;
                configured = true;
                try
                {
                    var repository = LogManager.GetRepository(typeof(Logger).Assembly);
                    if (repository.Configured)
                        return;
                    var hierarchy = (Hierarchy)repository;
                    string path = LogFilePath;
                    string dir = Path.GetDirectoryName(path);
                    if (!string.IsNullOrEmpty(dir))
                        Directory.CreateDirectory(dir);
                    var layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline");
                    layout.ActivateOptions();
                    var appender = new RollingFileAppender
                    {
                        File = path,
                        AppendToFile = true,
                        RollingStyle = RollingFileAppender.RollingMode.Size,
                        MaxSizeRollBackups = 5,
                        MaximumFileSize = "10MB",
                        StaticLogFileName = true,
                        Layout = layout,
                    };
                    appender.ActivateOptions();
                    hierarchy.Root.AddAppender(appender);
                    ownAppender = appender;
                    hierarchy.Root.Level = Verbose ? Level.All : Level.Debug;
                    hierarchy.Configured = true;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Logger: cannot set up the log file: " + ex.Message);
                }
            }
        }
    }
}
