/*
 * Writes log lines of the form "| component | method | message" at four levels through a single
 * log4net logger named "CaptureRecording". The logger is created once by the static property
 * initializer and shared by every caller, so the component and method names in the text are the
 * only marks of where each line came from.
 */
namespace IxroVex
{
    using log4net;

    public static class LogHelper
    {
        public static void Error(string componentName, string methodName, string message) => Logger.Error($"| {componentName} | {methodName} | {message}");
        public static void Warn(string componentName, string methodName, string message) => Logger.Warn($"| {componentName} | {methodName} | {message}");
        public static void Info(string componentName, string methodName, string message) => Logger.Info($"| {componentName} | {methodName} | {message}");
        public static void Debug(string componentName, string methodName, string message) => Logger.Debug($"| {componentName} | {methodName} | {message}");

        private static ILog Logger { get; } = LogManager.GetLogger("CaptureRecording");
    }
}
