// Stand-in for the AutoUpdater.NET library, which no package registry here serves. It holds only
// the members that the launcher calls.
using System;

namespace AutoUpdaterDotNET
{
    /// <summary>
    /// Result of one update check, handed to AutoUpdater.CheckForUpdateEvent.
    /// </summary>
    public class UpdateInfoEventArgs : EventArgs
    {
        /// <summary>
        /// Set when the version file could not be downloaded or read; the other values are then
        /// not to be trusted.
        /// </summary>
        public Exception Error { get; set; }

        public bool IsUpdateAvailable { get; set; }

        /// <summary>
        /// The version that the server offers, as written in its version file.
        /// </summary>
        public string CurrentVersion { get; set; }

        /// <summary>
        /// The version of the running program (the entry assembly).
        /// </summary>
        public Version InstalledVersion { get; set; }

        /// <summary>
        /// Address of the new version's installer, from the version file's url element.
        /// </summary>
        public string DownloadURL { get; set; }
    }
}
