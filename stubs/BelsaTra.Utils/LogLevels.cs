// Replaces BelsaTra.Utils.LogLevels of the maker's BelsaTra.Utils library: the severities (and the qa channels)
// that Logger.WriteLog takes. Every spelling the code uses is here; spellings of one severity are aliases.
namespace BelsaTra.Utils
{
    public enum LogLevels
    {
        logVERBOSE = 0,
        VERBOSE = logVERBOSE,
        traceLogLevelLocal = logVERBOSE,

        logDEBUG = 10,
        DEBUG = logDEBUG,
        Debug = logDEBUG,
        l_debug = logDEBUG,
        eLogDebug = logDEBUG,
        PRIO_LOG_DEBUG = logDEBUG,
        DEBUG_PLUS = logDEBUG,
        UI_EVENT = logDEBUG,
        Level_40 = logDEBUG,

        logINFO = 20,
        INFO = logINFO,
        Info = logINFO,
        eLogInfo = logINFO,
        LOG_INFORMATIONAL = logINFO,
        LOG_LEVEL_INFO_RESOURCE_STATE = logINFO,
        LOGLVL_MESSAGE = logINFO,
        LOGLEVEL_IMPORTANT = logINFO,

        logWARN = 30,
        WARN = logWARN,
        Warning = logWARN,
        warning = logWARN,
        eLogWarn = logWARN,

        logERROR = 40,
        ERROR = logERROR,
        Error = logERROR,
        LOG_ERROR = logERROR,
        LOGLEVEL_ERROR = logERROR,
        PRIO_LOG_ERROR = logERROR,
        Level_10 = logERROR,
        ASSERT = logERROR,

        logFATAL = 50,

        // qa channels: written at info level into their own named loggers
        qaRadio = 100,
        qaReport = 101,
        qaImport = 102,
    }
}
