/*
 * Wraps a named log4net logger behind the ILogger methods and a settable severity level. Each
 * constructor first makes sure a log4net repository exists, creating it and configuring it from an
 * XML file on first use, then fetches the logger from it and fills the level lookup tables. Two
 * constructors write a built-in default configuration into the user's application data folder when
 * none exists there, and set the process-wide LogName property that the file appender's path
 * pattern reads. Every log method tests the matching enabled flag before building its message
 * text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using ILogger = Evmetix.Logging.Interfaces.ILogger;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Repository.Hierarchy;

namespace Evmetix.Logging
{
    public class Log4NetLogger : ILogger
    {
        /// <summary>
        /// Set by every constructor after ConfigureRepository; all log methods and Level go through
        /// it.
        /// </summary>
        private log4net.ILog _log;
        /// <summary>
        /// Stored by ConfigureRepository; LogFilePath uses it to find the repository whose
        /// appenders it inspects.
        /// </summary>
        private string _repositoryName = null;
        private FileInfo _configurationFile = null;

        /// <summary>
        /// Uses the caller's configuration file as it is; the global LogName property is left
        /// untouched, so any %property{LogName} in that file resolves to whatever value was last
        /// set in the process.
        /// </summary>
        public Log4NetLogger(FileInfo configurationFile, string repositoryName, string loggerName)
        {
            ConfigureRepository(repositoryName, configurationFile);
            _log = LogManager.GetLogger(repositoryName, loggerName);
            Initialize();
        }

        /// <summary>
        /// Uses the shared default configuration file. LogName lives in log4net's global context,
        /// shared by all loggers in the process, and is set before ConfigureRepository so the file
        /// path pattern can read it when the XML is applied.
        /// </summary>
        public Log4NetLogger(string repositoryName, string nameOfLogger, string nameOfLogFile)
        {
            // The default file is only checked for when the log name changes; constructing again
            // with the same name skips the file check.
            if ((string)log4net.GlobalContext.Properties["LogName"] != nameOfLogFile)
            {
                log4net.GlobalContext.Properties["LogName"] = nameOfLogFile;
                CreateDefaultConfigurationFileIfNeeded();
            }

            ConfigureRepository(repositoryName, new FileInfo(ConfigurationFilePath));
            _log = LogManager.GetLogger(repositoryName, nameOfLogger);
            Initialize();
        }

        /// <summary>
        /// The configuration file lives in a folder named after productName and is created, if
        /// missing, before LogName is compared, so this variant checks for the file on every
        /// construction.
        /// </summary>
        public Log4NetLogger(string productName, string repositoryName, string nameOfLogger, string nameOfLogFile)
        {
            string configurationFilePath = CreateDefaultConfigurationFileIfNeeded(productName);
            if ((string)log4net.GlobalContext.Properties["LogName"] != nameOfLogFile)
            {
                log4net.GlobalContext.Properties["LogName"] = nameOfLogFile;
            }

            ConfigureRepository(repositoryName, new FileInfo(configurationFilePath));
            _log = LogManager.GetLogger(repositoryName, nameOfLogger);
            Initialize();
        }

        private void Initialize()
        {
            // Seven entries, one per LogLevel member; the Level setter throws KeyNotFoundException
            // for any other value cast to LogLevel.
            _mapExternalLevelToInternal[LogLevel.All] = log4net.Core.Level.All;
            _mapExternalLevelToInternal[LogLevel.Debug] = log4net.Core.Level.Debug;
            _mapExternalLevelToInternal[LogLevel.Info] = log4net.Core.Level.Info;
            _mapExternalLevelToInternal[LogLevel.Warn] = log4net.Core.Level.Warn;
            _mapExternalLevelToInternal[LogLevel.Error] = log4net.Core.Level.Error;
            _mapExternalLevelToInternal[LogLevel.Fatal] = log4net.Core.Level.Fatal;
            _mapExternalLevelToInternal[LogLevel.Off] = log4net.Core.Level.Off;

            // Inverse table for the Level getter; each enum value maps to a distinct log4net
            // level, so ToDictionary meets no duplicate key.
            _mapInternalLevelToExternal = _mapExternalLevelToInternal.ToDictionary(x => x.Value, x => x.Key);
        }

        /// <summary>
        /// A repository that already exists is reused without reading configurationFile again, so a
        /// second instance with the same repository name keeps the first configuration even if it
        /// passes another file.
        /// </summary>
        private void ConfigureRepository(string repositoryName, FileInfo configurationFile)
        {
            _repositoryName = repositoryName;
            _configurationFile = configurationFile;
            log4net.Repository.ILoggerRepository rep = null;
            try
            {
                // log4net throws when no repository has this name; the empty catch turns that, and
                // any other failure here, into the create path below.
                rep = LogManager.GetRepository(repositoryName);
            }
            catch (System.Exception)
            {
            }
            if (rep == null)
            {
                rep = LogManager.CreateRepository(repositoryName);
                // Configuration is applied only to a newly created repository.
                XmlConfigurator.Configure(rep, configurationFile);
            }
        }

        /// <summary>
        /// Writes the template only when the file is missing; an existing file, edited or not, is
        /// kept as it is.
        /// </summary>
        private void CreateDefaultConfigurationFileIfNeeded()
        {
            if (!File.Exists(ConfigurationFilePath))
            {
                if (!Directory.Exists(ConfigurationFolderPath))
                {
                    Directory.CreateDirectory(ConfigurationFolderPath);
                }

                // StreamWriter writes UTF-8 by default, matching the encoding named in the
                // template's XML declaration.
                FileStream fs = File.Create(ConfigurationFilePath);
                StreamWriter sw = new StreamWriter(fs);
                sw.Write(ExpandTempPath(_defaultConfiguration));
                sw.Flush();
                fs.Close();
            }
        }

        /// <summary>
        /// Returns the file path whether or not it wrote the file. The template's fixed product
        /// folder name is replaced by productName, so the log folder under the temp path also moves
        /// under that product's name.
        /// </summary>
        private string CreateDefaultConfigurationFileIfNeeded(string productName)
        {
            string folderPath =
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Evmetix\" + productName;
            string configurationFilePath = folderPath + @"\Log4Net.xml";

            if (!File.Exists(configurationFilePath))
            {
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }

                FileStream fs = File.Create(configurationFilePath);
                StreamWriter sw = new StreamWriter(fs);
                sw.Write(ReplaceLiveSDKPath(ExpandTempPath(_defaultConfiguration), productName));
                sw.Flush();
                fs.Close();
            }

            return configurationFilePath;
        }

        private string ExpandTempPath(string xml)
        {
            // Path.GetTempPath ends with a directory separator, which is why the template puts the
            // next folder name right after the placeholder.
            return xml.Replace("${TEMP}", Path.GetTempPath());
        }

        private string ReplaceLiveSDKPath(string xml, string productName)
        {
            return xml.Replace("LiveSdk", productName);
        }

        /// <summary>
        /// Static, so it names the default file regardless of the repository an instance uses; the
        /// productName constructor builds its own path instead.
        /// </summary>
        public static string ConfigurationFilePath
        {
            get
            {
                return ConfigurationFolderPath + @"\Log4Net.xml";
            }
        }

        public static string ConfigurationFolderPath
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                       @"\Evmetix\LiveSdk";
            }
        }

        public LogLevel Level
        {
            get
            {
                Logger l = (Logger)_log.Logger;

                // A logger with no level of its own has a null Level; this reports it as Off
                // rather than the level it would inherit from its parents.
                if (l.Level == null) return LogLevel.Off;

                return _mapInternalLevelToExternal[l.Level];
            }
            // Sets the level on this logger only. Because the default template sets the root to
            // OFF, nothing is written through it until a level is set here.
            set
            {
                ((Logger)_log.Logger).Level = _mapExternalLevelToInternal[value];
            }
        }

        public string LogFilePath
        {
            get 
            {
                // Searches the root logger's appenders in order and returns the file of the first
                // FileAppender, which includes the template's RollingFileAppender; with no
                // appenders, or none writing to a file, it returns an empty string.
                if (_repositoryName != null)
                {
                    AppenderCollection appenders = ((Hierarchy)LogManager.GetRepository(_repositoryName)).Root.Appenders;
                    if (appenders.Count == 0)
                    {
                        return "";
                    }

                    FileAppender fileAppender = null;
                    foreach (var appender in appenders)
                    {
                        fileAppender = appender as FileAppender;
                        if (fileAppender != null)
                        {
                            break;
                        }
                    }
                    if (fileAppender == null)
                    {
                        return "";
                    }
                    return fileAppender.File;
                }
                else
                {
                    // Reached only while no repository name is stored; it asks the default
                    // repository for its appenders and returns the file of the first
                    // RollingFileAppender.
                    IAppender[] appenders = LogManager.GetRepository().GetAppenders();
                    if (appenders.Count() > 0)
                    {
                        RollingFileAppender fileAppender =
                            (RollingFileAppender)LogManager.GetRepository().GetAppenders().First(
                                appender =>
                                    appender is RollingFileAppender);
                        return fileAppender.File;
                    }
                    return "";
                }
            }
        }

        /// <summary>
        /// Ordered from most verbose to silent, mirroring log4net's level names; values reach
        /// log4net only through the dictionaries filled by Initialize.
        /// </summary>
        public enum LogLevel
        {
            All = 0,
            Debug,
            Info,
            Warn,
            Error,
            Fatal,
            Off
        } ;

        /// <summary>
        /// The lone text is logged without a prefix, unlike the single-text Info, Warn, Debug and
        /// Fatal overloads, which prepend their level word.
        /// </summary>
        public void Error(string title)
        {
            // Checking the enabled flag first skips building the message string when this level is
            // filtered out.
            if (_log.IsErrorEnabled)
            {
                _log.Error(title);
            }
        }

        public void Error(string title, string message)
        {
            if (_log.IsErrorEnabled)
            {
                // Joins title and message with a colon and space: Error("Save", "disk full") logs
                // "Save: disk full".
                _log.Error(title + ": " + message);
            }
        }

        public void Error(string title, Exception exception)
        {
            if (_log.IsErrorEnabled)
            {
                // log4net takes the title as the message and renders the exception after it.
                _log.Error(title, exception);
            }
        }

        public void Info(string message)
        {
            if (_log.IsInfoEnabled)
            {
                // Prefixes the level word, so Info("started") logs "Info: started".
                _log.Info("Info: " + message);
            }
        }

        public void Info(string title, Exception exception)
        {
            if (_log.IsInfoEnabled)
            {
                _log.Info(title, exception);
            }
        }

        public void Info(string title, string message)
        {
            if (_log.IsInfoEnabled)
            {
                _log.Info(title + ": " + message);
            }
        }

        public void Warn(string message)
        {
            if(_log.IsWarnEnabled)
            {
                // The prefix is the full word, so Warn("slow") logs "Warning: slow".
                _log.Warn("Warning: " + message);
            }
        }

        public void Warn(string title, Exception exception)
        {
            if (_log.IsWarnEnabled)
            {
                _log.Warn(title, exception);
            }
        }

        public void Warn(string title, string message)
        {
            if(_log.IsWarnEnabled)
            {
                _log.Warn(title + ": " + message);
            }
        }

        public void Debug(string message)
        {
            if(_log.IsDebugEnabled)
            {
                // Debug("tick") logs "Debug: tick".
                _log.Debug("Debug: " + message);
            }
        }

        public void Debug(string message, Exception exception)
        {
            if (_log.IsDebugEnabled)
            {
                _log.Debug(message, exception);
            }
        }

        public void Debug(string title, string message)
        {
            if(_log.IsDebugEnabled)
            {
                _log.Debug(title + ": " + message);
            }
        }

        public void Fatal(string message)
        {
            if (_log.IsFatalEnabled)
            {
                // Fatal("halt") logs "Fatal: halt".
                _log.Fatal("Fatal: " + message);
            }
        }

        public void Fatal(string message, Exception exception)
        {
            if (_log.IsFatalEnabled)
            {
                _log.Fatal(message, exception);
            }
        }

        public void Fatal(string title, string message)
        {
            if (_log.IsFatalEnabled)
            {
                _log.Fatal(title + ": " + message);
            }
        }


        /// <summary>
        /// Filled by Initialize, which each constructor calls last; Level reads both maps.
        /// </summary>
        private Dictionary<LogLevel, log4net.Core.Level> _mapExternalLevelToInternal =
            new Dictionary<LogLevel, log4net.Core.Level>();
        private Dictionary<log4net.Core.Level, LogLevel> _mapInternalLevelToExternal =
            new Dictionary<log4net.Core.Level, LogLevel>();

        private const string DefaultInfoTitle = "Info";
        private const string DefaultWarnTitle = "Warning";
        private const string DefaultWarnDebug = "Debug";
        private const string DefaultWarnFatal = "Fatal";

        /// <summary>
        /// Default log4net configuration. It defines a rolling file appender under the temp folder,
        /// named by the LogName global property with a date suffix, rolled by both date and size
        /// (5MB, ten backups), and using MinimalLock so the file is held open only while writing.
        /// It also defines a debug-output appender and a UDP appender sending log4j-schema XML.
        /// ExpandTempPath fills in ${TEMP} when the file is written. The root level is OFF.
        /// </summary>
        private const string _defaultConfiguration =
@"<?xml version=""1.0"" encoding=""utf-8"" ?>
<log4net>
  <appender name=""GeneralLog"" type=""log4net.Appender.RollingFileAppender"">
    <file type=""log4net.Util.PatternString"" value=""${TEMP}Evmetix\LiveSdk\Logs\%property{LogName}""/>
    <appendToFile value=""true""/>
    <rollingStyle value=""Composite""/>
    <staticLogFileName value=""false""/>
    <datePattern value=""_yyyyMMdd.'log'""/>
    <maxSizeRollBackups value=""10""/>
    <maximumFileSize value=""5MB""/>
    <lockingModel type=""log4net.Appender.FileAppender+MinimalLock""/>
    <layout type=""log4net.Layout.PatternLayout"">
      <conversionPattern value=""%d{HH:mm:ss.fff} [%t] %-5p %c - %m%n""/>
    </layout>
  </appender>
  <appender name=""DebugAppender"" type=""log4net.Appender.DebugAppender"">
    <layout type=""log4net.Layout.PatternLayout"">
      <conversionPattern value=""%d [%t] %-5level %logger - %message%newline""/>
    </layout>
  </appender>
  <appender name=""UdpAppender"" type=""log4net.Appender.UdpAppender"">
    <remoteAddress value=""127.0.0.2""/>
    <remotePort value=""7071""/>
    <layout type=""log4net.Layout.XmlLayoutSchemaLog4j""/>
  </appender>
  <!-- Setup the root category, add the appenders and set the default level
                ALL
                DEBUG
                INFO
                WARN
                ERROR
                FATAL
                OFF
            For example, setting the threshold of an appender to DEBUG will also allow INFO,
            WARN, ERROR and FATAL messages to log along with DEBUG messages. (DEBUG is the
            lowest level). This is usually acceptable as there is little use for DEBUG
            messages without the surrounding INFO, WARN, ERROR and FATAL messages.
            Similarly, setting the threshold of an appender to ERROR will filter out DEBUG,
            INFO and ERROR messages but not FATAL messages.
        -->
  <root>
    <level value=""OFF""/>
    <appender-ref ref=""GeneralLog""/>
    <appender-ref ref=""DebugAppender""/>
    <appender-ref ref=""UdpAppender""/>
  </root>
</log4net>
";
    }
}
