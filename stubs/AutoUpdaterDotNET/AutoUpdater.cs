// Stand-in for the AutoUpdater.NET library, which no package registry here serves. It holds only
// the members that the launcher calls, and shows no window of its own: the caller handles
// CheckForUpdateEvent.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;

namespace AutoUpdaterDotNET
{
    public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

    /// <summary>
    /// Reads a version file of the form &lt;item&gt;&lt;version&gt;1.2.0.0&lt;/version&gt;&lt;url&gt;…&lt;/url&gt;&lt;/item&gt;
    /// and compares it with the running program's version.
    /// </summary>
    public static class AutoUpdater
    {
        /// <summary>
        /// When true, Start checks on the calling thread and raises CheckForUpdateEvent before it
        /// returns; otherwise the check runs in the background.
        /// </summary>
        public static bool Synchronous;

        /// <summary>
        /// When true, DownloadUpdate starts the downloaded installer as administrator.
        /// </summary>
        public static bool RunUpdateAsAdmin;

        public static event CheckForUpdateEventHandler CheckForUpdateEvent;

        /// <summary>
        /// The window that the update belongs to. This stand-in opens no window of its own, so
        /// there is nothing for it to own.
        /// </summary>
        public static void SetOwner(Window owner)
        {
        }

        public static void Start(string appCast)
        {
            if (Synchronous)
            {
                CheckForUpdate(appCast);
            }
            else
            {
                Task.Run(() => CheckForUpdate(appCast));
            }
        }

        private static void CheckForUpdate(string appCast)
        {
            UpdateInfoEventArgs args = new UpdateInfoEventArgs
            {
                InstalledVersion = Assembly.GetEntryAssembly().GetName().Version
            };

            try
            {
                string xml;
                using (HttpClient client = new HttpClient())
                {
                    xml = client.GetStringAsync(appCast).GetAwaiter().GetResult();
                }

                XmlDocument document = new XmlDocument();
                document.LoadXml(xml);
                args.CurrentVersion = document.SelectSingleNode("item/version").InnerText.Trim();
                args.DownloadURL = document.SelectSingleNode("item/url")?.InnerText.Trim();
                args.IsUpdateAvailable = new Version(args.CurrentVersion) > args.InstalledVersion;
            }
            catch (Exception exc)
            {
                args.Error = exc;
            }

            CheckForUpdateEvent?.Invoke(args);
        }

        /// <summary>
        /// Downloads the installer to the temporary folder and starts it. A failure throws.
        /// </summary>
        public static bool DownloadUpdate(UpdateInfoEventArgs args)
        {
            string installerPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(args.DownloadURL).LocalPath));

            using (HttpClient client = new HttpClient())
            using (Stream download = client.GetStreamAsync(args.DownloadURL).GetAwaiter().GetResult())
            using (FileStream file = new FileStream(installerPath, FileMode.Create))
            {
                download.CopyTo(file);
            }

            ProcessStartInfo startInfo = new ProcessStartInfo(installerPath) { UseShellExecute = true };
            if (RunUpdateAsAdmin)
            {
                startInfo.Verb = "runas";
            }
            Process.Start(startInfo);

            return true;
        }
    }
}
