/*
 * Collects the log files listed in a JSON logger config and copies them, along with their rotated
 * archives, into an export folder. Each public export method pairs one of two config locations
 * with an application key. The locations are the per-user roaming application data folder and the
 * machine-wide common application data folder. The key is either the service executable name or
 * the running app's name. RetrieveLogs turns the config into a list of absolute file paths, and
 * CopyLogs copies those files into a named subfolder of the target.
 */
namespace Evmetix.Live.PenAccess.Client
{
    using Evmetix.Live.PenAccess.Common;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization.Json;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.XPath;

    class LogUtils
    {
        // Executable name of the Windows Service
        static readonly string _serviceExeName = "PafWindowsService.exe";

        // Location of the log config which contains location of log files configured for each respective tool.
        static readonly string _evmetixLogConfigPath = "Evmetix\\Common\\Logger.json";
        /// <summary>
        /// The per-user and machine-wide configs share the same relative path and differ only in
        /// their base folder.
        /// </summary>
        static readonly string _userLoggerConfig = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
            _evmetixLogConfigPath);

        static readonly string _systemLoggerConfig = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
            _evmetixLogConfigPath);

        /// <summary>
        /// Each export writes into its own subfolder name, so service and client logs from both
        /// profiles can go to the same folderToExport without mixing.
        /// </summary>
        public static void ExportServiceLogSystemProfile(string folderToExport)
        {
            List<string> serviceLogFiles = RetrieveLogs(_systemLoggerConfig, _serviceExeName);
            CopyLogs(folderToExport, "PafServiceSysProfile", serviceLogFiles);
        }

        public static void ExportServiceLogUserProfile(string folderToExport)
        {
            List<string> serviceLogFiles = RetrieveLogs(_userLoggerConfig, _serviceExeName);
            CopyLogs(folderToExport, "PafServiceUserProfile", serviceLogFiles);
        }

        public static void ExportClientLogSystemProfile(string folderToExport)
        {
            List<string> clientLogFiles = RetrieveLogs(_systemLoggerConfig, GetRunningApp());
            CopyLogs(folderToExport, "PafClientSysProfile", clientLogFiles);
        }

        public static void ExportClientLogUserProfile(string folderToExport)
        {
            List<string> clientLogFiles = RetrieveLogs(_userLoggerConfig, GetRunningApp());
            CopyLogs(folderToExport, "PafClientUserProfile", clientLogFiles);
        }        

        /// <summary>
        /// Returns an empty list, never null, when the config file is missing or lacks the
        /// application's entry or its writers section; content that is not valid JSON throws out of
        /// this method uncaught.
        /// </summary>
        private static List<string> RetrieveLogs(string logConfigFile, string applicationName)
        {
            List<string> logFiles = new List<string>();
            
            if (!File.Exists(logConfigFile))
            {
                PAFLogger.Info($"Log not configured for: {logConfigFile} Skipping...");
                return logFiles;
            }

            PAFLogger.Info($"Retrieving logs for application: {applicationName}");

            using (Stream jsonStream = new FileStream(logConfigFile, FileMode.Open, FileAccess.Read))
            {
                // The JSON is read as XML, so each object key becomes a child element of the root
                // and can be looked up by name with XPath.
                XElement loggerConfigXml = XElement.Load(JsonReaderWriterFactory.CreateJsonReader(jsonStream, new XmlDictionaryReaderQuotas()));

                if(loggerConfigXml == null)
                {
                    PAFLogger.Error($"Failed to load logger root config");
                    return logFiles;
                }

                XElement loggerConfigApp = loggerConfigXml.XPathSelectElement(applicationName);

                if (loggerConfigApp == null)
                {
                    PAFLogger.Error($"Log application hasn't been configured.");
                    return logFiles;
                }

                XElement logWriters = loggerConfigApp.XPathSelectElement("writers");

                if (logWriters == null)
                {
                    PAFLogger.Error($"Log file writers haven't been configured.");
                    return logFiles;
                }

                // Every writer except the one named "console" is examined, and only a "file" value
                // that is an absolute path is kept, so relative paths are skipped.
                foreach (var writer in logWriters.Elements().Where(elem => elem.Name.ToString() != "console"))
                {
                    string logFile = writer.XPathSelectElement("file")?.Value;

                    if (logFile != null && Path.IsPathRooted(logFile))
                    {
                        logFiles.Add(logFile);
                    }
                }
            }

            return logFiles;
        }

        private static void CopyLogs(string logFolder, string destFolderName, List<string> logFiles)
        {
            // With nothing to copy, it returns before creating the destination subfolder.
            if (logFiles.Count == 0)
            {
                return;
            }

            string destFolder = Path.Combine(logFolder, destFolderName);

            if (!Directory.Exists(destFolder))
            {
                Directory.CreateDirectory(destFolder);
            }

            foreach(string logFile in logFiles)
            {
                // Errors are caught per log file, so one unreadable or locked file does not stop
                // the remaining copies.
                try
                {
                    if (File.Exists(logFile))
                    {                       
                        FileInfo logFileInfo = new FileInfo(logFile);
                        File.Copy(logFile, Path.Combine(destFolder, logFileInfo.Name), true);
                        // For a log named app.log the filter is "app.*.log", which matches rotated
                        // siblings such as app.1.log in the same directory; overwrite is on, so a
                        // repeated export replaces earlier copies.
                        string fileNameFilter = string.Format("{0}.*{1}", Path.GetFileNameWithoutExtension(logFileInfo.Name), logFileInfo.Extension);
                        
                        foreach (string archiveLogFiles in Directory.GetFiles(logFileInfo.Directory.FullName, fileNameFilter))
                        {
                            FileInfo archiveLogFileInfo = new FileInfo(archiveLogFiles);
                            File.Copy(archiveLogFiles, Path.Combine(destFolder, archiveLogFileInfo.Name), true);
                        }
                    }
                }
                catch (Exception exc)
                {
                    PAFLogger.Error($"Failed to copy PAF CPP logs.", exc);
                }
            }         
        }
        
        /// <summary>
        /// This name is the client's key into the logger config, just as the service is looked up
        /// by its executable name.
        /// </summary>
        private static string GetRunningApp()
        {
            return AppDomain.CurrentDomain.FriendlyName;
        }
    }
}
