/*
 * Keeps a registry of temporary folders, each with a UTC expiry time, and deletes the expired ones
 * from a background thread. A folder that is registered gets an expiry fifteen minutes ahead. The
 * thread wakes once a minute, copies the folder names under a lock, deletes each expired folder
 * and drops it from the registry. The constructor reloads pending entries from a property file,
 * and Stop signals the thread, waits for it, then rewrites that file with whatever is still
 * pending.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Evmetix.Live.PenAccess.Common;
using System.Threading;
using System.ServiceProcess;

namespace Evmetix.Live.PenAccess.LibraryLogic {
    /// <summary>
    /// Class for cleaning up folders created for usage of Ncode binaries.<br/>
    /// Make sure you call Start() and Stop() of this class at appropriate times.
    /// </summary>
    class TempFolderCleaner {
        // Path to xml file where we store folder age.
        static string _cleanupFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + 
                                     "\\evmetix\\PenAccess\\CleanupSettings.xml";

        // Lifetime of folder with extracted binaries.
        static TimeSpan _dirLifeTime = new TimeSpan(0, 15, 0);



        /// <summary>
        /// Created on first access to Instance, so the saved entries are loaded then, before Start
        /// is called.
        /// </summary>
        static private TempFolderCleaner _instance;

        // List of folders and their age.
        private Dictionary<string, DateTime> binaryFolders;

        /// <summary>
        /// Checked at the top of every loop pass. Stop sets it before signalling the event, so a
        /// woken thread exits instead of starting another pass.
        /// </summary>
        private bool stopThread;

        /// <summary>
        /// Null while no thread runs. Start uses this to ignore repeated calls, and Stop resets it
        /// to null after joining.
        /// </summary>
        private Thread _cleanThread;

        // Used to shut down correctly.
        private ManualResetEvent _waitForStop;


        // private constructor
        private TempFolderCleaner() {
            binaryFolders = new Dictionary<string, DateTime>();
            stopThread = false;

            LoadCleanSettings();
        }


        /// <summary>
        /// Runs Stop at finalization, so pending folders are still written to the settings file if
        /// Stop was never called.
        /// </summary>
        ~TempFolderCleaner() {
            Stop();
        }

        /// <summary>
        /// Get singleton instance.
        /// </summary>
        public static TempFolderCleaner Instance {
            get {
                if (_instance == null) {
                    _instance = new TempFolderCleaner();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Starts cleaning thread if not already started.
        /// </summary>
        public void Start() {
            if (_cleanThread != null)
                return;
            try {
                stopThread = false;
                _waitForStop = new ManualResetEvent(false);
                // Start the InitializerThread
                _cleanThread = new Thread(new ThreadStart(InitializerThread));
                _cleanThread.IsBackground = true;
                _cleanThread.Start();
            }
            catch {
                // Don't let whatever exceptions that happened here affect the client.
            }
        }

        /// <summary>
        /// Stops cleaning thread if running.
        /// </summary>
        public void Stop() {
            // When no thread was ever started, Stop returns below without saving settings.
            stopThread = true;

            if (_cleanThread == null)
                return;

            try {
                // Shut down thread by setting the wait to true
                _waitForStop.Set();
                // Setting the event first makes WaitOne return at once, so Join waits only for the
                // current pass rather than up to a minute.
                _cleanThread.Join();
                _cleanThread = null;
            }
            catch {
                _cleanThread = null;
            }
            // Runs after the thread has ended (or Join failed), so no pass is removing entries
            // while they are written.
            SaveCleanSettings();
        }

        /// <summary>
        /// Add folder.
        /// </summary>
        /// <param name="directory">Name of the folder to add.</param>
        public void AddTempDirectory(string directory) {
            // Example: a folder registered at time T expires at T+15 min. With checks every
            // minute, it is deleted between 15 and 16 minutes after registration.
            DateTime timeOut = DateTime.UtcNow + _dirLifeTime;
            lock (binaryFolders) {
                // Dictionary.Add throws on a folder that is already registered, and the existing
                // expiry is kept.
                binaryFolders.Add(directory, timeOut);
            }
        }

        /// <summary>
        /// Remove folder.
        /// </summary>
        /// <param name="directory">Name of the folder to remove.</param>
        public void RemoveTempDirectory(string directory) {
            lock (binaryFolders) {
                binaryFolders.Remove(directory);
            }
        }

        //Thread thats checks the folders for old folders.
        private void InitializerThread() {
            string[] keys;
            int count;
            DateTime current;
            while (true) {
                if (stopThread) {
                    return;
                }
                // Any exception during a pass is swallowed. The folders not yet checked wait for
                // the next pass.
                try {
                    // Copy keys to not hold binaryFolders for too long
                    keys = null;
                    lock (binaryFolders) {
                        count = binaryFolders.Keys.Count;
                        keys = new string[count];
                        // The snapshot lets the slow deletions below run without holding the lock.
                        binaryFolders.Keys.CopyTo(keys, 0);
                    }

                    foreach (string folder in keys) {
                        current = DateTime.UtcNow;
                        DateTime expiry;
                        bool expired;
                        lock (binaryFolders) {
                            expired = binaryFolders.TryGetValue(folder, out expiry) && current > expiry;
                        }
                        if (expired) {
                            //Folder is old. Remove it and from list
                            Util.RemoveTempFolder(folder);
                            // Dropping the entry keeps the folder from being deleted again or
                            // saved on shutdown.
                            RemoveTempDirectory(folder);
                        }
                    }
                }
                catch { }
                // Waits 60,000 ms, or less if Stop sets the event.
                _waitForStop.WaitOne(1000 * 60);
            }
        }

        private void LoadCleanSettings() {
            binaryFolders.Clear();
            if (File.Exists(_cleanupFile)) {
                PropertyReader pr = new PropertyReader(_cleanupFile);

                try {
                    lock (binaryFolders) {
                        Dictionary<string, string> dirDict = pr.GetProperties();
                        string tempDir = Path.GetTempPath();
                        foreach (KeyValuePair<string, string> kvp in dirDict) {
                            try {
                                // The value is read back as DateTime ticks. The key is only a
                                // folder name, rejoined with the current temp path. A malformed
                                // entry is skipped on its own.
                                binaryFolders.Add(Path.Combine(tempDir, kvp.Key), new DateTime(Convert.ToInt64(kvp.Value)));
                            }
                            catch (Exception) {
                                // Ignore this one folder. The corresponding key shouldn't really exist.
                            }
                        }
                    }
                }
                catch (Exception) {
                    // Ignore this. We'll just create a new configuration file.
                }
            }
        }

        private void SaveCleanSettings() {
            try {
                // The old file is removed first, so when nothing is pending no file remains and
                // the next load starts empty.
                if (File.Exists(_cleanupFile)) {
                    File.Delete(_cleanupFile);
                }
            }
            catch {
            }
            if (binaryFolders.Count > 0) {
                try {
                    PropertyReader pr = new PropertyReader(_cleanupFile);

                    lock (binaryFolders) {
                        foreach (KeyValuePair<string, DateTime> kvp in binaryFolders) {
                            // Only the folder name is stored, with the expiry as a tick count,
                            // which matches how LoadCleanSettings rebuilds each entry.
                            try {
                                // This is actually not needed but putting this here in case we change the location of the temp folder.
                                pr.SetProperty(Path.GetFileName(kvp.Key), kvp.Value.Ticks.ToString());
                            }
                            catch (Exception) {
                                // Ignore this one folder.
                            }
                        }
                    }

                    // The file is written once, after every entry has been set.
                    pr.Save();
                }
                catch (Exception) {
                    // Ignore this one since this is a clean up thread of last resort. The next time application dies this will be cleaned up anyway.
                }
            }
        }
    }
}
