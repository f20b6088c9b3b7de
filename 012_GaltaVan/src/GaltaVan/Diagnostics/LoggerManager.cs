/*
 * Wraps log4net loggers in Logger objects, supplies a shared do-nothing IDetailedLogger, and
 * configures log4net from a file named after the running executable. Init should run before
 * loggers are expected to write anything, and Shutdown is the matching call when logging ends.
 */
using System;
using System.Diagnostics;
using System.IO;
using log4net;
using log4net.Config;

namespace GaltaVan.Diagnostics
{
    /// <summary>
    /// Creates loggers and configures the logging system.
    /// </summary>
    public class LoggerManager
    {
        /// <summary>
        /// Each call builds a new Logger wrapper, but log4net hands back the same underlying logger
        /// for the same type, so wrappers for one type share its level and appenders.
        /// </summary>
        public static Logger GetLogger(Type type)
        {
            return new Logger(log4net.LogManager.GetLogger(type));
        }

        public static Logger GetLogger(string name)
        {
            return new Logger(log4net.LogManager.GetLogger(name));
        }

        /// <summary>
        /// Every method ignores its arguments and every Is*Enabled flag returns false, so callers
        /// that test the flags before formatting a message skip that work too.
        /// </summary>
        private sealed class _NullLogger : IDetailedLogger
        {
            #region IDetailedLogger Members

            public void Debug(string message, Exception t)
            {
            }

            void ILogger.Debug(string message)
            {
            }

            public void Info(string message, Exception t)
            {
            }

            void ILogger.Info(string message)
            {
            }

            public void Warn(string message, Exception t)
            {
            }

            void ILogger.Warn(string message)
            {
            }

            public void Error(string message, Exception t)
            {
            }

            void ILogger.Error(string message)
            {
            }

            public void Fatal(string message, Exception t)
            {
            }

            void ILogger.Fatal(string message)
            {
            }

            public bool IsDebugEnabled
            {
                get { return false; }
            }

            public bool IsInfoEnabled
            {
                get { return false; }
            }

            public bool IsWarnEnabled
            {
                get { return false; }
            }

            public bool IsErrorEnabled
            {
                get { return false; }
            }

            public bool IsFatalEnabled
            {
                get { return false; }
            }

            void IDetailedLogger.Debug(string message, string detailsText)
            {
            }

            void IDetailedLogger.Info(string message, string detailsText)
            {
            }

            void IDetailedLogger.Warn(string message, string detailsText)
            {
            }

            void IDetailedLogger.Error(string message, string detailsText)
            {
            }

            void IDetailedLogger.Fatal(string message, string detailsText)
            {
            }
            #endregion
        }
        /// <summary>
        /// One instance serves all callers; it holds no state.
        /// </summary>
        private static _NullLogger nullLogger = new _NullLogger();
        public static IDetailedLogger NullLogger
        {
            get { return nullLogger; }
        }

        /// <summary>
        /// The config path comes from the process's main module, so it follows the executable's
        /// location rather than the working directory.
        /// </summary>
        public static void Init()
        {
            string exeName = Process.GetCurrentProcess().MainModule.FileName;
            // If we are using the .NET runtime from Visual Studio to execute the program
            // the executable name will actually be XXX.vshost.exe, where XXX is the executable
            // name without extension.
            if (exeName.EndsWith(".vshost.exe", StringComparison.InvariantCultureIgnoreCase))
                exeName = exeName.Substring(0, exeName.Length - ".vshost.exe".Length) + ".exe";

            // The suffix is added to the full name, extension included: Tool.vshost.exe is first
            // mapped to Tool.exe, which gives Tool.exe.log4net in the same folder.
            string configFile = exeName + ".log4net";
            // Watching the file makes log4net reload its settings when the file is edited while
            // the program runs.
            XmlConfigurator.ConfigureAndWatch(new FileInfo(configFile));
        }

        public static void Shutdown()
        {
            LogManager.Shutdown();
        }
    }
}
