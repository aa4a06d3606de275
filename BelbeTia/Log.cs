using System;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace BelbeTia
{
    /// <summary>
    /// The log4net logger that AppHost.log writes to; null until InitLogging has run.
    /// </summary>
    public static class Log
    {
        public static ILog Logger { get; private set; }

        /// <summary>
        /// Sets up a logger for the type that appends to AppHost.GetLogFilePath().
        /// </summary>
        public static void InitLogging(Type type)
        {
            var layout = new PatternLayout("%date [%thread] %-5level %message%newline");
            layout.ActivateOptions();
            var appender = new FileAppender
            {
                File = AppHost.GetLogFilePath(),
                AppendToFile = true,
                Layout = layout,
                LockingModel = new FileAppender.MinimalLock()
            };
            appender.ActivateOptions();

            var repository = (Hierarchy)LogManager.GetRepository(type.Assembly);
            repository.Root.RemoveAllAppenders();
            repository.Root.AddAppender(appender);
            repository.Root.Level = log4net.Core.Level.All;
            repository.Configured = true;

            Logger = LogManager.GetLogger(type);
        }
    }
}
