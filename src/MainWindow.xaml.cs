using AutoUpdaterDotNET;
using Ionic.Zip;
using Launcher.HelpClasses;
using Launcher.Properties;
using Launcher.UI;
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shell;
using System.Windows.Threading;
using System.Xml;

namespace Launcher
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private XmlDocument newPatches;
        private XmlDocument currentPatches;
        private bool _doMD5Check = true;
        private int _currentPatchVersion = 0;
        private int _tryNumber = 0;
        private string divider = "".PadRight(112, '-');
        public Stopwatch StopWatch = new Stopwatch();
        public Stopwatch RunTime = new Stopwatch();
        public bool isGerman = false;
        private readonly string _tempPath = Path.Combine(Path.GetDirectoryName(Environment.ProcessPath), "tmp");
        private string _vidBGFile = Path.Combine(Path.GetDirectoryName(Environment.ProcessPath), "arthas.mp4");
        public DispatcherTimer updateTimer = new DispatcherTimer() { Interval = TimeSpan.FromMinutes(10) };
        public bool isUpdateAvailable = false;

        public MainWindow()
        {
            this.InitializeComponent();

            RunTime.Start();

            lock (logLock)
            {
                Log($"Starting {DateTime.Now:s} UTC:{TimeZoneInfo.Local.GetUtcOffset(DateTime.Now):h\\:mm}", MethodBase.GetCurrentMethod().Name);
            }
            lock (logLock)
            {
                Log($"{Assembly.GetExecutingAssembly().Location} --- {Assembly.GetExecutingAssembly().GetName().Version}", MethodBase.GetCurrentMethod().Name);
            }

            updateTimer.Stop();
            updateTimer.Tick += patches_CheckForUpdatesNoDownload;

            Stream stream = Application.GetResourceStream(new Uri("pack://application:,,,/img/cursors/wow.cur"))?.Stream;
            Stream stream2 = Application.GetResourceStream(new Uri("pack://application:,,,/img/cursors/wow-escrivir.cur"))?.Stream;

            gridMain.Cursor = new Cursor(stream ?? throw new NullReferenceException("Keine Ressource gefunden wow.cur"));

            SetProgressType(Properties.Settings.Default.ProgressBarType);

            var culture = System.Globalization.CultureInfo.CurrentUICulture;

            lock (logLock)
            {
                Log("Current culture: " + culture.Name, MethodBase.GetCurrentMethod().Name);
            }

            if (culture.Name == "de-DE" || culture.Name == "de-CH" || culture.Name == "de-AT")
            {
                lock (logLock)
                {
                    Log("Setting display language to German", MethodBase.GetCurrentMethod().Name);
                }

                isGerman = true;
            }
            else
            {
                lock (logLock)
                {
                    Log("Setting display language to English", MethodBase.GetCurrentMethod().Name);
                }
            }

            try
            {
                lock (logLock)
                {
                    Log("Loading saved settings from file...", MethodBase.GetCurrentMethod().Name);
                }

                XmlDocument xSettings = new XmlDocument();
                xSettings.Load("tempSettings.xml");
                XmlNodeList xSettingValues = xSettings.SelectNodes("/Settings")[0].ChildNodes;

                foreach (XmlNode node in xSettingValues)
                {
                    lock (logLock)
                    {
                        Log("    " + node.Name + " : " + node.InnerText, MethodBase.GetCurrentMethod().Name);
                    }

                    switch (node.Name)
                    {
                        case "GamePath":
                            Properties.Settings.Default.GameFolder = node.InnerText.Length > 0 ? node.InnerText : string.Empty;
                            break;

                        case "ShouldMinimizeToTray":
                            Properties.Settings.Default.ShouldMinimizeToTray = node.InnerText == "True";
                            break;

                        case "ShouldCloseOnLaunch":
                            Properties.Settings.Default.ShouldCloseOnLaunch = node.InnerText == "True";
                            break;

                        case "CheckPatchesAfterDownload":
                            Properties.Settings.Default.CheckPatchesAfterDownload = node.InnerText == "True";
                            break;

                        case "AutomaticRetry":
                            Properties.Settings.Default.AutomaticRetry = node.InnerText == "True";
                            break;

                        case "DisableVideoBG":
                            Properties.Settings.Default.DisableVideoBG = node.InnerText == "True";
                            break;

                        case "DisableVideoBGOnBackground":
                            Properties.Settings.Default.DisableVideoBGOnBackground = node.InnerText == "True";
                            break;

                        case "DisableIngameVideos":
                            Properties.Settings.Default.DisableIngameVideos = node.InnerText == "True";
                            break;

                        default:
                            break;
                    }
                }
                Properties.Settings.Default.Save();
                Properties.Settings.Default.Reload();

                System.IO.File.Delete("tempSettings.xml");
            }
            catch (Exception exc)
            {
                lock (logLock)
                {
                    Log(exc.Message, MethodBase.GetCurrentMethod().Name);
                }
                // this exception is expected on first load
            }
        }

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        private const uint WmKeydown = 0x0100;

        private const uint WmKeyup = 0x0101;

        private const uint WmChar = 0x0102;

        private const int VkReturn = 0x0D;

        private const int VkTab = 0x09;

        private void DoAutoUpdate()
        {
            AutoUpdater.SetOwner(System.Windows.Application.Current.MainWindow);
            AutoUpdater.Synchronous = true;
            AutoUpdater.RunUpdateAsAdmin = false;
            AutoUpdater.CheckForUpdateEvent += HandleUpdateEvent;
            AutoUpdater.Start(Properties.Settings.Default.LauncherVersionXmlURL);
        }

        private void HandleUpdateEvent(UpdateInfoEventArgs e)
        {
            if (e.Error == null)
            {
                if (e.IsUpdateAvailable)
                {
                    Launcher.UI.AutoUpdateDialog aud = new Launcher.UI.AutoUpdateDialog();
                    aud.lblHeading.Content = "LAUCHER UPDATE " + e.CurrentVersion;
                    aud.lblMessage.Content = isGerman
                        ? $"Eine neue Version des Launchers steht zum Download bereit.\nDu hast Version {e.InstalledVersion} installiert. Die neueste Version ist {e.CurrentVersion}"
                        : $"A new version of the launcher is available.\nYou have version {e.InstalledVersion} with version {e.CurrentVersion} available.";
                    aud.webChangelog.Source = new Uri(isGerman ? Properties.Settings.Default.ChangelogDE : Properties.Settings.Default.ChangelogEN);
                    DarkenOverlay.Visibility = Visibility.Visible;

                    if (aud.ShowDialog() == true)
                    {
                        DarkenOverlay.Visibility = Visibility.Hidden;
                        try
                        {
                            lock (logLock)
                            {
                                Log("AutoUpdate: starting " + e.CurrentVersion, MethodBase.GetCurrentMethod().Name);
                            }
                            if (AutoUpdater.DownloadUpdate(e))
                            {
                                System.Windows.Application.Current.Shutdown();
                            }
                        }
                        catch (Exception exc)
                        {
                            lock (logLock)
                            {
                                Log("Starting AutoUpdate: " + exc.ToString(), MethodBase.GetCurrentMethod().Name);
                            }
                            MessageBox.Show(UIStrings.AUTOUPDATE_ERROR + ": " + exc.ToString(), UIStrings.GEN_ERROR, MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    else
                    {
                        DarkenOverlay.Visibility = Visibility.Hidden;
                        lock (logLock)
                        {
                            Log("AutoUpdate: dialogResult false", MethodBase.GetCurrentMethod().Name);
                        }
                    }
                }
            }
        }

        private void AutoUpdate()
        {
            progress.Visibility = Visibility.Visible;
            lock (logLock)
            {
                Log("Running AutoUpdate", MethodBase.GetCurrentMethod().Name);
            }

            WriteSettingsToXML();
            DoAutoUpdate();

            lock (logLock)
            {
                Log("AutoUpdate finished.", MethodBase.GetCurrentMethod().Name);
            }

            DownloadBar.Visibility = Visibility.Hidden;

            version.Content = $"ver. {Assembly.GetExecutingAssembly().GetName().Version}";
            DownloadBar.Visibility = Visibility.Visible;
            btn_play.IsEnabled = false;
            TaskbarPlay.IsEnabled = false;
            progress.Value = 0;
            labelmsg.Content = UIStrings.LBL_INIT;

            _count = 0;

            FileSync();
        }

        /// <summary>
        /// Löscht die im Cache gespeicherten Dateien
        ///
        /// </summary>
        public void deleteClientCache()
        {
            try
            {
                string[] fileNames =
                    Directory.GetFiles(_gPath + "\\Cache", "*.*", SearchOption.AllDirectories);

                foreach (string fileName in fileNames)
                {
                    File.Delete(fileName);
                }
            }
            catch (Exception e)
            {
                lock (logLock)
                {
                    Log(e.ToString(), MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public void checkAndDownloadFiles(bool doMD5Check)
        {
            updateTimer.Stop();
            lock (logLock)
            {
                LogDivider();
            }
            lock (logLock)
            {
                Log($"Running update, MD5Check is {doMD5Check}", MethodBase.GetCurrentMethod().Name);
            }

            if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Properties.Settings.Default.ClientExeName)).Length > 0)
            {
                lock (logLock)
                {
                    Log("ZWoW.exe running, aborting patching.", MethodBase.GetCurrentMethod().Name);
                }
                MessageBox.Show(UIStrings.UPDATE_GAME_RUNNING, UIStrings.GEN_ERROR, MessageBoxButton.OK,
                    MessageBoxImage.Error);
                forceClose();
            }

            _doMD5Check = doMD5Check;
            AnyDownloads = true;
            currentPatches = new XmlDocument();
            BackgroundWorker patches_patchesDownload = new BackgroundWorker();

            patches_patchesDownload.DoWork += delegate
            {
                lock (tempfileLock)
                {
                    new HttpClientSync(Properties.Settings.Default.PatchesXML)
                        .DownloadToFile(_tempPath);
                }
            };

            patches_patchesDownload.RunWorkerCompleted +=
                patches_DownloadPatchesXMLCompleted;

            // Downloading patches.xml from source.
            lock (logLock)
            {
                Log("Downloading patches XML...", MethodBase.GetCurrentMethod().Name);
            }
            patches_patchesDownload.RunWorkerAsync();
        }

        private void patches_DownloadPatchesXMLCompleted(object sender,
            RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled || e.Error != null)
            {
                lock (logLock)
                {
                    Log("Downloading patches.xml: " + e.Error.Message, MethodBase.GetCurrentMethod().Name);
                }
                if (File.Exists(Path.Combine(_gPath, "patches.xml")))
                {
                    MessageBox.Show(UIStrings.PATCHESXML_DL_ERROR_SOFT + "\n\n" + e.Error.Message,
                        UIStrings.GEN_ERROR, MessageBoxButton.OK, MessageBoxImage.Error);
                    AnyDownloads = false;
                    Dispatcher.Invoke(new MakeVisibleInvisible(DownloadCompleted), false);
                    StopWatch.Reset();
                    return;
                } 
                else
                {
                    MessageBox.Show(UIStrings.PATCHESXML_DL_ERROR_HARD + $"\n\n" + e.Error.Message,
                        UIStrings.GEN_ERROR, MessageBoxButton.OK, MessageBoxImage.Error);
                    forceClose();
                }
            }

            // seems to avoid connection issues, weird
            Thread.Sleep(100);

            _currentPatchVersion =
                patches_determineLocalPatchVersion();

            newPatches = new XmlDocument();

            lock (tempfileLock)
            {
                newPatches.Load(_tempPath);
            }

            // Checks MD5s.
            if (_doMD5Check || _currentPatchVersion == 0)
            {
                lock (logLock)
                {
                    Log("Checking existing file MD5s...", MethodBase.GetCurrentMethod().Name);
                }
                BackgroundWorker patches_md5Worker = new BackgroundWorker();
                patches_md5Worker.WorkerReportsProgress = true;
                patches_md5Worker.DoWork += patches_checkMD5s;
                patches_md5Worker.RunWorkerCompleted += patches_WorkerCompleted;
                patches_md5Worker.RunWorkerCompleted +=
                    delegate (object s, RunWorkerCompletedEventArgs args) { if (args.Error == null) patches_startPatchesDownload(); };
                patches_md5Worker.RunWorkerAsync();
            }
            else
            {
                patches_startPatchesDownload();
            }
        }

        private void patches_startPatchesDownload()
        {
            // Downloading and patching.
            BackgroundWorker patches_worker = new BackgroundWorker();
            patches_worker.WorkerReportsProgress = true;
            patches_worker.DoWork += patches_UpdatePatches;
            patches_worker.RunWorkerCompleted += patches_WorkerCompleted;

            _tryNumber = 0;
            patches_worker.RunWorkerAsync();
        }

        /// <summary>
        /// Reports an error that stopped the checksum or patching worker and returns the window to
        /// its ready state, as a failed patches.xml download does.
        /// </summary>
        private void patches_WorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null) return;

            lock (logLock)
            {
                Log("Patching: " + e.Error.ToString(), MethodBase.GetCurrentMethod().Name);
            }
            MessageBox.Show(UIStrings.UPDATE_ERRORS + "\n\n" + e.Error.Message,
                UIStrings.GEN_ERROR, MessageBoxButton.OK, MessageBoxImage.Error);
            AnyDownloads = false;
            Dispatcher.Invoke(new MakeVisibleInvisible(DownloadCompleted), false);
            updateTimer.Start();
        }

        private int patches_determineLocalPatchVersion()
        {
            lock (logLock)
            {
                Log("Parsing local patches XML...", MethodBase.GetCurrentMethod().Name);
            }

            int currentPatchVersion = 0;

            if (File.Exists(Path.Combine(_gPath, "patches.xml")) &&
                new FileInfo(Path.Combine(_gPath, "patches.xml")).Length > 5)
            {
                lock (logLock)
                {
                    Log(Path.Combine(_gPath, "patches.xml"), MethodBase.GetCurrentMethod().Name);
                }

                currentPatches.Load(Path.Combine(_gPath, "patches.xml"));

                foreach (XmlNode patch in currentPatches.SelectNodes("Patches")[0]
                             .ChildNodes)
                {
                    int lastchange = Convert.ToInt32(patch
                        .SelectNodes("LastChangedInPatchNumber")[0].InnerText);
                    if (lastchange > currentPatchVersion)
                    {
                        currentPatchVersion = lastchange;
                    }
                }
            }

            return currentPatchVersion;
        }

        private delegate void MakeVisibleInvisible(bool visible);

        private void patches_checkMD5s(object sender, DoWorkEventArgs e)
        {
            Thread.Sleep(100);
            Dispatcher.Invoke(new MakeVisibleInvisible(DownloadCompleted),
                true); //Hack to update the appropriate elements via the MainUI thread.
            int n = 1;
            int numberOfPatches = newPatches.SelectNodes("Patches")[0].ChildNodes.Count;

            bool atLeastOne = false;
            XmlWriter writer = null;

            if (File.Exists(Path.Combine(_gPath, "patches.xml")))
                File.Delete(Path.Combine(_gPath, "patches.xml"));

            foreach (XmlNode entry in newPatches.SelectNodes("Patches")[0].ChildNodes)
            {
                Dispatcher.Invoke(
                    new UpdateMD5Progress(MD5CheckProgress), (((double)n) / (double)numberOfPatches * 100), entry.Name, Convert.ToInt64(entry.SelectNodes("FileSize")[0].InnerText));

                string fileName = entry.SelectNodes("RelativePath")[0].InnerText.TrimStart('\\');
                if (!IsInGameFolder(fileName))
                {
                    lock (logLock)
                    {
                        Log(@"Not checking " + fileName + ": outside of game folder", MethodBase.GetCurrentMethod().Name);
                    }
                    n++;
                    continue;
                }
                if (File.Exists(Path.Combine(_gPath, fileName)) && entry.SelectNodes("Delete")[0].InnerText != "True")
                {
                    string targetMD5 = entry.SelectNodes("MD5")[0].InnerText;
                    string currentMD5 = String.Empty;
                    using (MD5 md5 = MD5.Create())
                    {
                        using (FileStream stream = File.OpenRead(Path.Combine(_gPath, fileName)))
                        {
                            byte[] hash = md5.ComputeHash(stream);
                            currentMD5 = BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                        }
                    }

                    lock (logLock)
                    {
                        Log(Path.Combine(_gPath, fileName) + Environment.NewLine +
                            "Target: " + targetMD5 + Environment.NewLine +
                            "Actual: " + currentMD5
                        , MethodBase.GetCurrentMethod().Name);
                    }

                    if (currentMD5 == targetMD5)
                    {
                        if (!atLeastOne)
                        {
                            writer = XmlWriter.Create(
                                Path.Combine(_gPath, "patches.xml"),
                                new XmlWriterSettings
                                {
                                    Indent = true,
                                    Encoding = Encoding.UTF8
                                });

                            writer.WriteStartDocument();
                            writer.WriteComment(
                                "DO NOT EDIT THIS FILE. IT IS AUTOMATICALLY GENERATED BY THE LAUNCHER.");
                            writer.WriteComment("DIESE DATEI NICHT BEARBEITEN. SIE WIRD VOM LAUNCHER VERWALTET.");
                            writer.WriteStartElement("Patches");
                            atLeastOne = true;
                        }

                        entry.WriteTo(writer);
                    }
                    else
                    {
                        File.Delete(Path.Combine(_gPath, fileName));
                    }
                }
                else
                {
                    if (entry.SelectNodes("Delete")[0].InnerText == "True") {
                        lock (logLock) {
                            Log(@"Not checking " + Path.Combine(_gPath, fileName) + ": set to delete", MethodBase.GetCurrentMethod().Name);
                        }
                    }
                    else if (!File.Exists(Path.Combine(_gPath, fileName))) {
                        lock (logLock) {
                            Log(@"Error checking " + Path.Combine(_gPath, fileName) + ": not found", MethodBase.GetCurrentMethod().Name);
                        }
                    }
                    else {
                        lock (logLock) {
                            Log(@"Error checking " + Path.Combine(_gPath, fileName), MethodBase.GetCurrentMethod().Name);
                        }
                    }
                }

                n++;
            }

            if (atLeastOne)
            {
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }
            else
            {
                writer =
                    XmlWriter.Create(Path.Combine(_gPath, "patches.xml"),
                        new XmlWriterSettings()
                        {
                            Indent = true,
                            Encoding = System.Text.Encoding.UTF8
                        });
                writer.WriteStartDocument();
                writer.WriteComment("DO NOT EDIT THIS FILE. IT IS AUTOMATICALLY GENERATED BY THE LAUNCHER.");
                writer.WriteComment("DIESE DATEI NICHT BEARBEITEN. SIE WIRD VOM LAUNCHER VERWALTET.");
                writer.WriteStartElement("Patches");
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
            }

            lock (logLock)
            {
                Log("Check finished, setting folder " + _gPath, MethodBase.GetCurrentMethod().Name);
            }
            Properties.Settings.Default.GameFolder = _gPath;
            Properties.Settings.Default.Save();

            Dispatcher.Invoke(new UpdateMD5Progress(MD5CheckProgress), 101, "", 0);
            AnyDownloads = false;
        }

        /// <summary>
        /// patches check backgroundworker, only check for downloads
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void patches_CheckForUpdatesNoDownload(object sender, EventArgs e)
        {
            lock (logLock)
            {
                LogDivider();
            }
            lock (logLock)
            {
                Log("Checking for updates without downloading...", MethodBase.GetCurrentMethod().Name);
            }

            updateTimer.Stop();

            Dispatcher.Invoke(new UpdateLabel(Setlabelprogress), UIStrings.LBL_CHECKUPDATES);

            currentPatches = new XmlDocument();
            BackgroundWorker patches_patchesDownload = new BackgroundWorker();

            patches_patchesDownload.DoWork += delegate
            {
                try
                {
                    lock (tempfileLock)
                    {
                        new HttpClientSync(Properties.Settings.Default.PatchesXML)
                            .DownloadToFile(_tempPath);
                    }

                    // seems to avoid connection issues, weird
                    Thread.Sleep(100);

                    _currentPatchVersion = patches_determineLocalPatchVersion();

                    newPatches = new XmlDocument();
                    lock (tempfileLock)
                    {
                        newPatches.Load(_tempPath);
                    }

                    bool isDownloadNeeded = false;
                    if (_currentPatchVersion > 0 && patches_GetOperationsToRun().Count > 0)
                        isDownloadNeeded = true;

                    Dispatcher.Invoke(new MakeVisibleInvisible(DownloadCompleted), (object)false);

                    if (isDownloadNeeded)
                    {
                        lock (logLock)
                        {
                            Log("Updates pending", MethodBase.GetCurrentMethod().Name);
                        }
                        Dispatcher.Invoke(new UpdateButton(SetButtonText), UIStrings.BUTTON_UPDATE);
                        isUpdateAvailable = true;
                    }
                    else
                    {
                        updateTimer.Start();
                    }
                }
                catch (Exception exc)
                {
                    lock (logLock)
                    {
                        Log("Downloading patches.xml: " + exc.ToString(), MethodBase.GetCurrentMethod().Name);
                    }
                }
            };
            patches_patchesDownload.RunWorkerAsync();
        }
        private bool IsInGameFolder(string relativePath)
        {
            string basePath = Path.GetFullPath(Path.Combine(_gPath, "."));
            if (!Path.EndsInDirectorySeparator(basePath))
                basePath += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(Path.Combine(_gPath, relativePath));
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private List<HelpClasses.UpdateOperation> patches_GetOperationsToRun()
        {
            lock (logLock)
            {
                LogDivider();
            }

            lock (logLock)
            {
                Log("Parsing new patches XML...", MethodBase.GetCurrentMethod().Name);
            }

            List<HelpClasses.UpdateOperation> updateOperations = new List<HelpClasses.UpdateOperation>();

            try
            {
                currentPatches = new XmlDocument();
                currentPatches.Load(Path.Combine(_gPath, "patches.xml"));
            }
            catch (Exception exc)
            {
                lock (logLock)
                {
                    Log(exc.ToString() + exc.Source, MethodBase.GetCurrentMethod().Name);
                }
                MessageBox.Show(UIStrings.NO_LOCAL_XML, UIStrings.GEN_ERROR, MessageBoxButton.OK, MessageBoxImage.Error);
                forceClose();
            }

            foreach (XmlNode incomingNode in
                     newPatches.SelectNodes("Patches")[0].ChildNodes) {
                
                lock (logLock) {
                    Log("Parsing " + incomingNode.Name, MethodBase.GetCurrentMethod().Name);
                }

                int LastChangedInPatchNoOfIncomingNode =
                    Convert.ToInt32(incomingNode.SelectNodes("LastChangedInPatchNumber")[0]
                        .InnerText);

                HelpClasses.UpdateOperation operation
                    = new HelpClasses.UpdateOperation
                    {
                        FileName = incomingNode.Name,
                        RelativePath = incomingNode.SelectNodes("RelativePath")[0].InnerText.TrimStart('\\'),
                        NewXML = incomingNode,
                        Delete = incomingNode.SelectNodes("Delete")[0].InnerText == "True"
                    };

                if (!IsInGameFolder(operation.RelativePath))
                {
                    lock (logLock) {
                        Log("Skipping " + operation.RelativePath + ": outside of game folder", MethodBase.GetCurrentMethod().Name);
                    }
                    continue;
                }

                int LastChangedInPatchNoOfCurrentNode = 0;

                try
                {
                    XmlNode currentNode =
                        currentPatches.SelectNodes("Patches")[0].ChildNodes
                            .Cast<XmlNode>()
                            .Where(n => n.Name == operation.FileName)
                            .First();

                    operation.CurrentXML = currentNode;

                    LastChangedInPatchNoOfCurrentNode =
                        Convert.ToInt32(currentNode.SelectNodes("LastChangedInPatchNumber")[0].InnerText);
                }
                catch (Exception exc)
                {
                    lock (logLock)
                    {
                        Log(exc.ToString() + " on finding " + incomingNode.Name + " in current local patches.xml", System.Reflection.MethodBase.GetCurrentMethod().Name);
                    }
                }

                if (
                    LastChangedInPatchNoOfIncomingNode > LastChangedInPatchNoOfCurrentNode
                    || (!File.Exists(Path.Combine(_gPath, operation.RelativePath)) && !operation.Delete)
                    )
                {
                    if (Properties.Settings.Default.DisableIngameVideos && operation.FileName.ToLower().Contains(".avi"))
                    {
                        lock (logLock) {
                            Log("Skipping " + operation.RelativePath + ": ingame videos disabled", MethodBase.GetCurrentMethod().Name);
                        }
                        continue;
                    }
                    operation.FileSize = Convert.ToInt64(incomingNode.SelectNodes("FileSize")[0].InnerText);
                    if(!operation.Delete) operation.TargetMD5 = incomingNode.SelectNodes("MD5")[0].InnerText;
                    updateOperations.Add(operation);
                }
                else
                {
                    XmlHelper.AppendOrChangeFileNode(incomingNode,
                        Path.Combine(_gPath, "patches.xml"));
                }
            }

            return updateOperations;
        }

        private int _count;

        private int _length;

        private string _gPath;

        public bool AnyDownloads;

        private long _totalBytes;

        private long _currentBytes;

        private long _currentFileBytes;

        public long CurrentBytes2;

        public long CurrentFileBytes2;

        //
        // Worker: checks the files up against the XML files downloaded, and patches if needed.
        private void patches_UpdatePatches(object sender, DoWorkEventArgs e)
        {
            _tryNumber++;

            Dispatcher.Invoke(new MakeVisibleInvisible(DownloadCompleted), true);
            
            List<HelpClasses.UpdateOperation> updateOperations = patches_GetOperationsToRun();

            lock (logLock)
            {
                LogDivider();
            }

            if (updateOperations.Count > 0)
            {
                // updateOperations is never empty in this spot
                _count = 0;

                lock (logLock)
                {
                    Log("Checking for files to delete...", MethodBase.GetCurrentMethod().Name);
                }

                foreach (HelpClasses.UpdateOperation updateOperation in updateOperations.Where(i => i.Delete))
                {
                    string currentPath = Path.Combine(_gPath, updateOperation.RelativePath);
                    if (File.Exists(currentPath))
                    {
                        lock (logLock)
                        {
                            Log("Deleting " + updateOperation.RelativePath, MethodBase.GetCurrentMethod().Name);
                        }

                        File.Delete(currentPath);
                    }

                    _count++;
                }

                lock (logLock)
                {
                    Log($"Processed deletion of {_count} files.", MethodBase.GetCurrentMethod().Name);
                }

                lock (logLock)
                {
                    Log("Checking for files to download...", MethodBase.GetCurrentMethod().Name);
                }

                // filter out deleteions
                if (updateOperations.FindIndex(i => !i.Delete) != -1)
                {
                    IEnumerable<HelpClasses.UpdateOperation> onlyDownloads = updateOperations.Where(i => !i.Delete);
                    _length = onlyDownloads.Count();

                    lock (logLock)
                    {
                        Log($"Preparing to download {_length} files...", MethodBase.GetCurrentMethod().Name);
                    }

                    _count = 0;
                    _totalBytes = onlyDownloads.Sum(
                        i => i.FileSize);
                    _currentBytes = 0;
                    _currentFileBytes = 0;
                    AnyDownloads = true;

                    try
                    {
                        DriveInfo driveLauncher = new DriveInfo(Environment.ProcessPath);
                        DriveInfo driveGame = new DriveInfo(_gPath);

                        long maxFile = onlyDownloads.OrderByDescending(i => i.FileSize).First().FileSize;
                        if (driveLauncher.IsReady && driveGame.IsReady)
                        {
                            lock (logLock)
                            {
                                Log($"{maxFile}B ({maxFile / 1024 / 1024}M) largest file size", MethodBase.GetCurrentMethod().Name);
                                Log($"{driveLauncher.AvailableFreeSpace}B ({driveLauncher.AvailableFreeSpace / 1024 / 1024}M) free space on {Environment.ProcessPath[0]} (launcher)", MethodBase.GetCurrentMethod().Name);
                                Log($"{driveGame.AvailableFreeSpace}B ({driveGame.AvailableFreeSpace / 1024 / 1024}M) free space on {_gPath[0]} (game)", MethodBase.GetCurrentMethod().Name);
                            }
                        }
                        if (driveLauncher.IsReady && driveLauncher.AvailableFreeSpace < maxFile)
                        {
                            MessageBox.Show(string.Format(UIStrings.PART_SPACE_ON_DRIVE, Environment.ProcessPath[0], maxFile), UIStrings.GEN_ERROR
                                , MessageBoxButton.OK, MessageBoxImage.Error);
                            forceClose();
                        }

                        if (driveGame.IsReady && driveGame.AvailableFreeSpace < _totalBytes)
                        {
                            MessageBox.Show(string.Format(UIStrings.PART_SPACE_ON_DRIVE, _gPath[0], _totalBytes), UIStrings.GEN_ERROR, MessageBoxButton.OK, MessageBoxImage.Error);
                            forceClose();
                        }
                    }
                    catch (Exception exc)
                    {
                        lock (logLock)
                        {
                            Log("Couldn't check drive space", MethodBase.GetCurrentMethod().Name);
                        }
                        lock (logLock)
                        {
                            Log(exc.ToString(), MethodBase.GetCurrentMethod().Name);
                        }
                    }

                    int errorCounter = 0;
                    List<(string File, string Message)> errorQueue =
                        new List<Tuple<string, string>>()
                            .Select(t => (File: (string)null, Message: (string)null))
                            .ToList();

                    byte[] buffer = new byte[4096];

                    StopWatch.Restart();
                    DLSpeedUpdateTimer.Restart();
                    foreach (HelpClasses.UpdateOperation updateOperation in onlyDownloads)
                    {
                        lock (logLock)
                        {
                            Log("Downloading " + updateOperation.FileName, MethodBase.GetCurrentMethod().Name);
                        }

                        _currentFileBytes = 0;
                        CurrentFileBytes2 = 0;

                        string currentPath = Path.Combine(_gPath, updateOperation.RelativePath);

                        string url = Properties.Settings.Default.PatchesServerLocation;
                        if (!url.EndsWith("/")) url += "/";
                        bool errored = false;

                        var uriRaw = url + "/" + updateOperation.RelativePath.Replace('\\', '/');
                        var uriClean = uriRaw.Replace("//", "/").Replace("https:/", "https://");
                        HttpClientSync patches_currentFileDownload = new HttpClientSync(uriClean);
                        

                        try
                        {
                            using Stream receiveStream =
                                patches_currentFileDownload.GetStream();
                            
                            lock (tempfileLock)
                            {
                                using FileStream fs =
                                    new FileStream(_tempPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                                int len = 0;
                                while (receiveStream != null &&
                                       (len = receiveStream.Read(buffer, 0, 4096)) != 0)
                                {
                                    fs.Write(buffer, 0, len);
                                    Dispatcher.Invoke(new UpdateProgress(UpdateProgressbar), len,
                                        updateOperation.FileSize, updateOperation.FileName);
                                }
                            }

                            StopWatch.Stop();

                            if (Properties.Settings.Default.CheckPatchesAfterDownload)
                            {
                                StopWatch.Stop();
                                Dispatcher.Invoke(new UpdateLabel(Setlabelprogress),
                                    $"{UIStrings.PART_CHECKING_FILE} {updateOperation.FileName}");
                                string curentMD5;

                                using (MD5 md5 = MD5.Create())
                                {
                                    lock (tempfileLock)
                                    {
                                        using (FileStream stream = File.OpenRead(_tempPath))
                                        {
                                            byte[] hash = md5.ComputeHash(stream);
                                            curentMD5 = BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                                        }
                                    }
                                }

                                lock (logLock)
                                {
                                    Log("Checked " + updateOperation.FileName + Environment.NewLine +
                                        "Target: " + updateOperation.TargetMD5 + Environment.NewLine +
                                        "Actual: " + curentMD5
                                    , MethodBase.GetCurrentMethod().Name);
                                }

                                if (curentMD5 != updateOperation.TargetMD5)
                                {
                                    errorCounter++;
                                    errored = true;
                                    errorQueue.Add(new (updateOperation.FileName, UIStrings.MD5_ERROR));
                                }

                                StopWatch.Start();
                            }
                            try
                            {
                                if (!errored){
                                    Log($"Copying {_tempPath} -> {currentPath}", MethodBase.GetCurrentMethod().Name);
                                    var fileInfo = new System.IO.FileInfo(currentPath);
                                    fileInfo.Directory.Create();
                                    Dispatcher.Invoke(new UpdateLabel(Setlabelprogress),
                                        $"{UIStrings.PART_PATCHING} {updateOperation.FileName}");
                                    lock (tempfileLock) {
                                        File.Copy(_tempPath, currentPath, true);
                                    }
                                }
                            }
                            catch (Exception e1)
                            {
                                lock (logLock)
                                {
                                    Log(e1.ToString(), MethodBase.GetCurrentMethod().Name);
                                }
                                errorCounter++;
                                errored = true;
                                errorQueue.Add(new (updateOperation.FileName, UIStrings.PART_COPYING + ": " + e1.ToString()));
                            }
                            finally
                            {
                                StopWatch.Start();
                            }
                        }
                        catch (Exception exc)
                        {
                            errorCounter++;
                            errored = true;
                            _totalBytes -= updateOperation.FileSize - _currentFileBytes;
                            lock (logLock)
                            {
                                Log($"{exc.ToString()} from {patches_currentFileDownload.RequestUri}", MethodBase.GetCurrentMethod().Name);
                            }
                            errorQueue.Add(new (updateOperation.FileName, UIStrings.PART_COULDNT_DL + ": " + exc.ToString()));
                        }
                        finally {
                            if (!errored) {
                                XmlHelper.AppendOrChangeFileNode(updateOperation.NewXML,
                                Path.Combine(_gPath, "patches.xml"));
                            }
                            else if (updateOperation.CurrentXML != null) {
                                XmlHelper.AppendOrChangeFileNode(updateOperation.CurrentXML,
                                Path.Combine(_gPath, "patches.xml"));
                            }
                        }

                        _count++;
                    }

                    AnyDownloads = false;
                    Dispatcher.Invoke(new MakeVisibleInvisible(DownloadCompleted), false);
                    StopWatch.Reset();

                    if (errorCounter != 0 && !Properties.Settings.Default.AutomaticRetry)
                    {
                        lock (logLock)
                        {
                            Log($"Encountered {errorCounter} errors during update", MethodBase.GetCurrentMethod().Name);
                        }
                        string errorString = $"{errorCounter} {UIStrings.UPDATE_ERRORS}\n\n";
                        foreach ((string File, string Message) in errorQueue)
                        {
                            errorString += $"{File}: {Message}\n";
                        }
                        if (MessageBox.Show(errorString + UIStrings.TRY_AGAIN, UIStrings.GEN_ERROR,
                                MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.Yes)
                        {
                            lock (logLock)
                            {
                                Log("Trying again", MethodBase.GetCurrentMethod().Name);
                            }
                            patches_UpdatePatches(sender, e);
                        }
                        else
                            forceClose();
                    }
                    else if (errorCounter != 0 && Properties.Settings.Default.AutomaticRetry)
                    {
                        if (_tryNumber < 5)
                        {
                            lock (logLock)
                            {
                                Log($"Encountered {errorCounter} errors during update, automatic retry enabled. Attempt {_tryNumber}: trying again.", MethodBase.GetCurrentMethod().Name);
                            }
                            patches_UpdatePatches(sender, e);
                        }
                        else
                        {
                            lock (logLock)
                            {
                                Log($"Encountered {errorCounter} errors during update, automatic retry enabled. Attempt {_tryNumber}: NOT trying again.", MethodBase.GetCurrentMethod().Name);
                            }
                            string errorString = $"{errorCounter} {UIStrings.UPDATE_ERRORS}\n\n";
                            foreach ((string File, string Message) in errorQueue)
                            {
                                errorString += $"{File}: {Message}\n";
                            }
                            MessageBox.Show($"{5} {UIStrings.PART_MAX_AUTO_RETRY}", UIStrings.GEN_ERROR, MessageBoxButton.OK, MessageBoxImage.Error);
                            forceClose();
                        }
                    }
                    else
                    {
                        AnyDownloads = false;
                        Dispatcher.Invoke(new MakeVisibleInvisible(DownloadCompleted), false);
                        lock (logLock)
                        {
                            Log("Done patching, ready.", MethodBase.GetCurrentMethod().Name);
                        }
                        lock (logLock)
                        {
                            LogDivider();
                        }
                    }
                }
                else
                {
                    AnyDownloads = false;
                    Dispatcher.Invoke(new MakeVisibleInvisible(DownloadCompleted), false);
                    lock (logLock)
                    {
                        Log("No downloads needed, ready.", MethodBase.GetCurrentMethod().Name);
                    }
                    lock (logLock)
                    {
                        LogDivider();
                    }

                }

                // Patching is complete, so delete cache.
                deleteClientCache();
            }
            else
            {
                AnyDownloads = false;
                Dispatcher.Invoke(new MakeVisibleInvisible(DownloadCompleted), false);
                lock (logLock)
                {
                    Log("No patches needed, ready.", MethodBase.GetCurrentMethod().Name);
                }
                lock (logLock)
                {
                    LogDivider();
                }
            }

            isUpdateAvailable = false;
            updateTimer.Start();
        }

        public int DLSpeedMeasurements = 0;
        public const int DLSpeedMaxDataPoints = 10;
        public double[] DLSpeedDataPoints = new double[DLSpeedMaxDataPoints];
        public long DLSpeedSizeCache = 0;
        public Stopwatch DLSpeedUpdateTimer = new Stopwatch();
        public const int DLUpdateInterval = 100;
        public const int DLSpeedUpdateInterval = 1000;

        private void UpdateProgressbar(long bytesReceived, long totalBytesToReceive, string filename)
        {
            _currentBytes += bytesReceived;
            CurrentBytes2 += bytesReceived;
            _currentFileBytes += bytesReceived;
            CurrentFileBytes2 += bytesReceived;
            DLSpeedSizeCache += bytesReceived;

            if ((StopWatch.ElapsedMilliseconds > DLUpdateInterval))
            {
                if ((DLSpeedUpdateTimer.ElapsedMilliseconds > DLSpeedUpdateInterval))
                {
                    DLSpeedDataPoints[(DLSpeedMeasurements++) % DLSpeedMaxDataPoints] = ((double)DLSpeedSizeCache / ((double)DLSpeedUpdateTimer.ElapsedMilliseconds / 1000d));
                    DLSpeedUpdateTimer.Restart();
                    DLSpeedSizeCache = 0;
                }

                double percentage = (_currentBytes / (double)_totalBytes);
                double percentage_file = (_currentFileBytes / (double)totalBytesToReceive);

                TaskbarProgress.ProgressValue = percentage;
                progress.Value = Math.Floor(percentage * 1000) / 10;
                progress_file.Value = Math.Floor(percentage_file * 1000) / 10;

                var averageSpeed = DLSpeedDataPoints.Average();

                string dlspeed = HelpClasses.Utilities.Updater.DetectSize((long)averageSpeed);
                string cdl = HelpClasses.Utilities.Updater.DetectSize(_currentBytes);
                string tdl = HelpClasses.Utilities.Updater.DetectSize(_totalBytes);

                string label = $"{UIStrings.PART_DOWNLOADED} ({_count}/{_length}) : {cdl} / {tdl}";

                var remainingseconds = (_totalBytes - _currentBytes) / averageSpeed;
                labelprogress.Content = $"{label}  ({dlspeed}/s) ~{(int)(remainingseconds / 3600):0}h {(int)((remainingseconds % 3600) / 60):0}min - {filename}";

                StopWatch.Restart();
            }
        }

        private delegate void UpdateClientZipProgress(long bytesReceived);

        private delegate void UpdateProgress(long bytesReceived, long totalBytesReceive, string filename);

        private delegate void UpdateLabel(string label);


        private void Setlabelprogress(string label)
        {
            labelprogress.Content = label;
        }


        private delegate void UpdateButton(string label);

        private void SetButtonText(string label)
        {
            btn_play.Content = label;
        }

        private delegate void UpdateExtracting(double percent, string filename, long filesize);     

        private delegate void UpdateMD5Progress(double percent, string filename, long filesize);

        private delegate void ShowBar();

        private delegate void dlgt_loadVidBG();

        private delegate void dlgt_restoreFromSysTray();

        private void MD5CheckProgress(double percent, string filename, long filesize)
        {
            if (percent < 101)
            {
                DownloadBar.Visibility = Visibility.Visible;
                TaskbarProgress.ProgressState = TaskbarItemProgressState.Normal;
                currentProgressGrid.Visibility = Visibility.Hidden;
                ProgressPanel.IsEnabled = true;
                TaskbarPlay.IsEnabled = false;
                btn_play.IsEnabled = false;

                TaskbarProgress.ProgressValue = percent / 100;
                progress.Value = Convert.ToInt32(percent);
                labelmsg.Content = UIStrings.LBL_CHECKING;
                labelprogress.Content = $"{UIStrings.PART_CHECKING} {filename} ({HelpClasses.Utilities.Updater.DetectSize(filesize)})";
            }
            else
            {
                currentProgressGrid.Visibility = Visibility.Visible;
                DownloadBar.Visibility = Visibility.Hidden;
                TaskbarProgress.ProgressState = TaskbarItemProgressState.None;
                ProgressPanel.IsEnabled = false;
                TaskbarPlay.IsEnabled = true;
                btn_play.IsEnabled = true;
                labelmsg.Content = UIStrings.LBL_READY;
            }
        }

        private void DownloadClientZipProgress(long bytesReceived)
        {
            _currentFileBytes += bytesReceived;
            DLSpeedSizeCache += bytesReceived;

            if ((StopWatch.ElapsedMilliseconds > DLUpdateInterval))
            {
                if ((DLSpeedUpdateTimer.ElapsedMilliseconds > DLSpeedUpdateInterval))
                {
                    DLSpeedDataPoints[(DLSpeedMeasurements++) % DLSpeedMaxDataPoints] = ((double)DLSpeedSizeCache / ((double)DLSpeedUpdateTimer.ElapsedMilliseconds / 1000d));
                    DLSpeedUpdateTimer.Restart();
                    DLSpeedSizeCache = 0;
                }

                double percentage = (_currentFileBytes / (double)_totalBytes);

                TaskbarProgress.ProgressValue = percentage;
                progress.Value = Math.Floor(percentage * 1000) / 10;

                var averageSpeed = DLSpeedDataPoints.Average();

                string dlspeed = HelpClasses.Utilities.Updater.DetectSize((long)averageSpeed);
                string cdl = HelpClasses.Utilities.Updater.DetectSize(_currentFileBytes);
                string tdl = HelpClasses.Utilities.Updater.DetectSize(_totalBytes);

                string label = $"{UIStrings.PART_DOWNLOADED}: {cdl} / {tdl}";

                var remainingseconds = (_totalBytes - _currentFileBytes) / averageSpeed;
                labelprogress.Content = $"{label}  ({dlspeed}/s) ~{(int)(remainingseconds / 3600):0}h {(int)((remainingseconds % 3600) / 60):0}min";

                StopWatch.Restart();
            }
        }

        private void DownloadCompleted(bool visible)
        {
            if (visible)
            {
                DownloadBar.Visibility = Visibility.Visible;
                TaskbarProgress.ProgressState = TaskbarItemProgressState.Normal;
                ProgressPanel.IsEnabled = true;
                TaskbarPlay.IsEnabled = false;
                btn_play.IsEnabled = false;
                labelmsg.Content = UIStrings.LBL_UPDATING;
            }
            else
            {
                DownloadBar.Visibility = Visibility.Hidden;
                TaskbarProgress.ProgressState = TaskbarItemProgressState.None;
                ProgressPanel.IsEnabled = false;
                this.IsEnabled = true;
                TaskbarPlay.IsEnabled = true;
                btn_play.Content = UIStrings.BUTTON_PLAY;
                labelmsg.Content = UIStrings.LBL_READY;
                btn_play.IsEnabled = true;
                StopWatch.Reset();
                DLSpeedUpdateTimer.Reset();
            }
        }

        private void ShowSingleBar()
        {
            DownloadBar.Visibility = Visibility.Visible;
            TaskbarProgress.ProgressState = TaskbarItemProgressState.Normal;
            currentProgressGrid.Visibility = Visibility.Hidden;
            ProgressPanel.IsEnabled = true;
            TaskbarPlay.IsEnabled = false;
            btn_play.IsEnabled = false;
            labelmsg.Content = UIStrings.LBL_DOWNLOADING_CLIENT;
        }

        public void DPatches(bool shouldClose)
        {
            string[] safeFolders = {
                "ace.dll", "Battle.net.dll", "dbghelp.dll",
                "DivxDecoder.dll", "ijl15.dll",
                "libmysql.dll", "msvcr80.dll",
                "Scan.dll", "SFmpq.dll", "unicows.dll",
                "Wow.exe",
                "Data\\common-2.MPQ", "Data\\common.MPQ",
                "Data\\expansion.MPQ", "Data\\lichking.MPQ",
                "Data\\patch-2.MPQ", "Data\\patch-3.MPQ",
                "Data\\patch.MPQ",
                "Data\\deDE\\Documentation", "Data\\deDE\\AccountBilling.url", "Data\\deDE\\backup-deDE.MPQ", "Data\\deDE\\base-deDE.MPQ", "Data\\deDE\\connection-help.html", "Data\\deDE\\Credits.html", "Data\\deDE\\Credits_BC.html", "Data\\deDE\\Credits_LK.html", "Data\\deDE\\eula.html", "Data\\deDE\\expansion-locale-deDE.MPQ", "Data\\deDE\\expansion-speech-deDE.MPQ", "Data\\deDE\\lichking-locale-deDE.MPQ", "Data\\deDE\\lichking-speech-deDE.MPQ", "Data\\deDE\\locale-deDE.MPQ", "Data\\deDE\\patch-deDE-2.MPQ", "Data\\deDE\\patch-deDE-3.MPQ", "Data\\deDE\\patch-deDE.MPQ", "Data\\deDE\\realmlist.wtf", "Data\\deDE\\scan.html", "Data\\deDE\\speech-deDE.MPQ", "Data\\deDE\\TechSupport.url", "Data\\deDE\\termination.html", "Data\\deDE\\tos.html", "Data\\deDE\\Interface\\Cinematics\\Logo_1024.avi", "Data\\deDE\\Interface\\Cinematics\\Logo_800.avi", "Data\\deDE\\Interface\\Cinematics\\WOW_FotLK_1024.avi", "Data\\deDE\\Interface\\Cinematics\\WOW_FotLK_800.avi", "Data\\deDE\\Interface\\Cinematics\\WOW_Intro_1024.avi", "Data\\deDE\\Interface\\Cinematics\\WOW_Intro_800.avi", "Data\\deDE\\Interface\\Cinematics\\WOW_Intro_BC_1024.avi", "Data\\deDE\\Interface\\Cinematics\\WOW_Intro_BC_800.avi", "Data\\deDE\\Interface\\Cinematics\\WOW_Intro_LK_1024.avi", "Data\\deDE\\Interface\\Cinematics\\WOW_Intro_LK_800.avi", "Data\\deDE\\Interface\\Cinematics\\WOW_Wrathgate_1024.avi", "Data\\deDE\\Interface\\Cinematics\\WOW_Wrathgate_800.avi",
                "Data\\enGB\\Documentation", "Data\\enGB\\AccountBilling.url", "Data\\enGB\\backup-enGB.MPQ", "Data\\enGB\\base-enGB.MPQ", "Data\\enGB\\connection-help.html", "Data\\enGB\\Credits.html", "Data\\enGB\\Credits_BC.html", "Data\\enGB\\Credits_LK.html", "Data\\enGB\\eula.html", "Data\\enGB\\expansion-locale-enGB.MPQ", "Data\\enGB\\expansion-speech-enGB.MPQ", "Data\\enGB\\lichking-locale-enGB.MPQ", "Data\\enGB\\lichking-speech-enGB.MPQ", "Data\\enGB\\locale-enGB.MPQ", "Data\\enGB\\patch-enGB-2.MPQ", "Data\\enGB\\patch-enGB-3.MPQ", "Data\\enGB\\patch-enGB.MPQ", "Data\\enGB\\realmlist.wtf", "Data\\enGB\\speech-enGB.MPQ", "Data\\enGB\\TechSupport.url", "Data\\enGB\\termination.html", "Data\\enGB\\tos.html", 
                "Data\\enUS\\Documentation", "Data\\enUS\\Interface", "Data\\enUS\\AccountBilling.url", "Data\\enUS\\backup-enUS.MPQ", "Data\\enUS\\base-enUS.MPQ", "Data\\enUS\\connection-help.html", "Data\\enUS\\Credits.html", "Data\\enUS\\Credits_BC.html", "Data\\enUS\\Credits_LK.html", "Data\\enUS\\eula.html", "Data\\enUS\\expansion-locale-enUS.MPQ", "Data\\enUS\\expansion-speech-enUS.MPQ", "Data\\enUS\\lichking-locale-enUS.MPQ", "Data\\enUS\\lichking-speech-enUS.MPQ", "Data\\enUS\\locale-enUS.MPQ", "Data\\enUS\\patch-enUS-2.MPQ", "Data\\enUS\\patch-enUS-3.MPQ", "Data\\enUS\\patch-enUS.MPQ", "Data\\enUS\\realmlist.wtf", "Data\\enUS\\speech-enUS.MPQ", "Data\\enUS\\TechSupport.url", "Data\\enUS\\tos.html",
                "Interface\\AddOns", "WTF"
            };

            string[] directories = Directory.GetFiles(_gPath, "*.*",
                SearchOption.AllDirectories);
            foreach (string file in directories)
            {
                if (!safeFolders.Any(s => file.ToLower().Contains(s.ToLower()) || file.ToLower().Contains(s.ToLower().Replace('\\', '/'))))
                {
                    lock (logLock)
                    {
                        Log(file + " not Blizzlike, deleting.", MethodBase.GetCurrentMethod().Name);
                    }

                    File.Delete(file);
                }
                else
                {
                    lock (logLock)
                    {
                        Log(file + " matches pattern, not deleting.", MethodBase.GetCurrentMethod().Name);
                    }
                }
            }

            MessageBox.Show(UIStrings.DPATCHES_SUCCESS, UIStrings.GEN_SUCCESS, MessageBoxButton.OK, MessageBoxImage.Information);

            if (shouldClose)
                forceClose();
        }

        private static readonly string[] CleanBlizzlikeFiles = {
                "ace.dll", "Battle.net.dll", "dbghelp.dll",
                "DivxDecoder.dll", "ijl15.dll",
                "libmysql.dll", "msvcr80.dll",
                "Scan.dll", "SFmpq.dll", "unicows.dll",
                "Wow.exe",
                "Data\\common-2.MPQ", "Data\\common.MPQ",
                "Data\\expansion.MPQ", "Data\\lichking.MPQ",
                "Data\\patch-2.MPQ", "Data\\patch-3.MPQ",
                "Data\\patch.MPQ",
                "Data\\deDE\\Documentation", "Data\\deDE\\AccountBilling.url", "Data\\deDE\\backup-deDE.MPQ", "Data\\deDE\\base-deDE.MPQ", "Data\\deDE\\connection-help.html", "Data\\deDE\\Credits.html", "Data\\deDE\\Credits_BC.html", "Data\\deDE\\Credits_LK.html", "Data\\deDE\\eula.html", "Data\\deDE\\expansion-locale-deDE.MPQ", "Data\\deDE\\expansion-speech-deDE.MPQ", "Data\\deDE\\lichking-locale-deDE.MPQ", "Data\\deDE\\lichking-speech-deDE.MPQ", "Data\\deDE\\locale-deDE.MPQ", "Data\\deDE\\patch-deDE-2.MPQ", "Data\\deDE\\patch-deDE-3.MPQ", "Data\\deDE\\patch-deDE.MPQ", "Data\\deDE\\realmlist.wtf", "Data\\deDE\\scan.html", "Data\\deDE\\speech-deDE.MPQ", "Data\\deDE\\TechSupport.url", "Data\\deDE\\termination.html", "Data\\deDE\\tos.html", "Data\\deDE\\Interface\\Cinematics\\Logo_1024.avi", "Data\\deDE\\Interface\\Cinematics\\Logo_800.avi", "Data\\deDE\\Interface\\Cinematics\\WOW_FotLK_1024.avi", "Data\\deDE\\Interface\\Cinematics\\WOW_FotLK_800.avi", "Data\\deDE\\Interface\\Cinematics\\WOW_Intro_1024.avi", "Data\\deDE\\Interface\\Cinematics\\WOW_Intro_800.avi", "Data\\deDE\\Interface\\Cinematics\\WOW_Intro_BC_1024.avi", "Data\\deDE\\Interface\\Cinematics\\WOW_Intro_BC_800.avi", "Data\\deDE\\Interface\\Cinematics\\WOW_Intro_LK_1024.avi", "Data\\deDE\\Interface\\Cinematics\\WOW_Intro_LK_800.avi", "Data\\deDE\\Interface\\Cinematics\\WOW_Wrathgate_1024.avi", "Data\\deDE\\Interface\\Cinematics\\WOW_Wrathgate_800.avi",
                "Data\\enGB\\Documentation", "Data\\enGB\\AccountBilling.url", "Data\\enGB\\backup-enGB.MPQ", "Data\\enGB\\base-enGB.MPQ", "Data\\enGB\\connection-help.html", "Data\\enGB\\Credits.html", "Data\\enGB\\Credits_BC.html", "Data\\enGB\\Credits_LK.html", "Data\\enGB\\eula.html", "Data\\enGB\\expansion-locale-enGB.MPQ", "Data\\enGB\\expansion-speech-enGB.MPQ", "Data\\enGB\\lichking-locale-enGB.MPQ", "Data\\enGB\\lichking-speech-enGB.MPQ", "Data\\enGB\\locale-enGB.MPQ", "Data\\enGB\\patch-enGB-2.MPQ", "Data\\enGB\\patch-enGB-3.MPQ", "Data\\enGB\\patch-enGB.MPQ", "Data\\enGB\\realmlist.wtf", "Data\\enGB\\speech-enGB.MPQ", "Data\\enGB\\TechSupport.url", "Data\\enGB\\termination.html", "Data\\enGB\\tos.html", 
                "Data\\enUS\\Documentation", "Data\\enUS\\Interface", "Data\\enUS\\AccountBilling.url", "Data\\enUS\\backup-enUS.MPQ", "Data\\enUS\\base-enUS.MPQ", "Data\\enUS\\connection-help.html", "Data\\enUS\\Credits.html", "Data\\enUS\\Credits_BC.html", "Data\\enUS\\Credits_LK.html", "Data\\enUS\\eula.html", "Data\\enUS\\expansion-locale-enUS.MPQ", "Data\\enUS\\expansion-speech-enUS.MPQ", "Data\\enUS\\lichking-locale-enUS.MPQ", "Data\\enUS\\lichking-speech-enUS.MPQ", "Data\\enUS\\locale-enUS.MPQ", "Data\\enUS\\patch-enUS-2.MPQ", "Data\\enUS\\patch-enUS-3.MPQ", "Data\\enUS\\patch-enUS.MPQ", "Data\\enUS\\realmlist.wtf", "Data\\enUS\\speech-enUS.MPQ", "Data\\enUS\\TechSupport.url", "Data\\enUS\\tos.html",
                "Interface\\Addons\\Blizzard_AchievementUI", "Interface\\Addons\\Blizzard_ArchaeologyUI", "Interface\\Addons\\Blizzard_ArenaUI", "Interface\\Addons\\Blizzard_AuctionUI", "Interface\\Addons\\Blizzard_AuthChallengeUI", "Interface\\Addons\\Blizzard_BarbershopUI", "Interface\\Addons\\Blizzard_BattlefieldMinimap", "Interface\\Addons\\Blizzard_BindingUI", "Interface\\Addons\\Blizzard_BlackMarketUI", "Interface\\Addons\\Blizzard_Calendar", "Interface\\Addons\\Blizzard_ChallengesUI", "Interface\\Addons\\Blizzard_ClientSavedVariables", "Interface\\Addons\\Blizzard_CombatLog", "Interface\\Addons\\Blizzard_CombatText", "Interface\\Addons\\Blizzard_CompactRaidFrames", "Interface\\Addons\\Blizzard_CUFProfiles", "Interface\\Addons\\Blizzard_DebugTools", "Interface\\Addons\\Blizzard_EncounterJournal", "Interface\\Addons\\Blizzard_GlyphUI", "Interface\\Addons\\Blizzard_GMChatUI", "Interface\\Addons\\Blizzard_GMSurveyUI", "Interface\\Addons\\Blizzard_GuildBankUI", "Interface\\Addons\\Blizzard_GuildControlUI", "Interface\\Addons\\Blizzard_GuildUI", "Interface\\Addons\\Blizzard_InspectUI", "Interface\\Addons\\Blizzard_ItemAlterationUI", "Interface\\Addons\\Blizzard_ItemSocketingUI", "Interface\\Addons\\Blizzard_ItemUpgradeUI", "Interface\\Addons\\Blizzard_LookingForGuildUI", "Interface\\Addons\\Blizzard_MacroUI", "Interface\\Addons\\Blizzard_MovePad", "Interface\\Addons\\Blizzard_PetBattleUI", "Interface\\Addons\\Blizzard_PetJournal", "Interface\\Addons\\Blizzard_PVPUI", "Interface\\Addons\\Blizzard_QuestChoice", "Interface\\Addons\\Blizzard_RaidUI", "Interface\\Addons\\Blizzard_ReforgingUI", "Interface\\Addons\\Blizzard_StoreUI", "Interface\\Addons\\Blizzard_TalentUI", "Interface\\Addons\\Blizzard_TimeManager", "Interface\\Addons\\Blizzard_TokenUI", "Interface\\Addons\\Blizzard_TradeSkillUI", "Interface\\Addons\\Blizzard_TrainerUI", "Interface\\Addons\\Blizzard_VoidStorageUI", "WTF\\Config.wtf" 
        };

        private void Play()
        {
            try
            {
                if (!String.IsNullOrWhiteSpace(_gPath) &&
                    Directory.Exists(_gPath) &&
                    File.Exists(Path.Combine(_gPath, "patches.xml")) &&
                    File.Exists(Path.Combine(_gPath, Properties.Settings.Default.ClientExeName)))
                {
                    // delete saved variables
                    try
                    {
                        string[] accounts =
                            Directory.GetDirectories(Path.Combine(_gPath, "WTF\\Account"), "*", SearchOption.TopDirectoryOnly);
                        foreach (string path in accounts)
                        {
                            string filePath = Path.Combine(path, "SavedVariables.lua");
                            if (File.Exists(filePath))
                            {
                                File.Delete(filePath);
                                lock (logLock)
                                {
                                    Log("Deleted " + filePath, MethodBase.GetCurrentMethod().Name);
                                }
                            }
                        }

                    }
                    catch (Exception exc)
                    {
                        lock (logLock)
                        {
                            Log(exc.Message, MethodBase.GetCurrentMethod().Name);
                        }
                        // this exception is expected on first load
                    }
                    // remove cinematics
                    try
                    {
                        if (Properties.Settings.Default.DisableIngameVideos)
                        {
                            string[] fileNames =
                                Directory.GetFiles(_gPath + "\\Data", "*.avi", SearchOption.AllDirectories);

                            foreach (string fileName in fileNames)
                            {
                                lock (logLock)
                                {
                                    Log("Deleting cinematic " + fileName, MethodBase.GetCurrentMethod().Name);
                                }
                                File.Delete(fileName);
                            }

                        }

                    }
                    catch (Exception exc)
                    {
                        lock (logLock)
                        {
                            Log(exc.Message, MethodBase.GetCurrentMethod().Name);
                        }
                    }      

                    Process process = Process.Start($"{_gPath}\\{Properties.Settings.Default.ClientExeName}");
                    process.EnableRaisingEvents = true;
                    lock (logLock)
                    {
                        Log("Game started from " + _gPath, MethodBase.GetCurrentMethod().Name);
                    }

                    unloadVidBG();

                    if (Properties.Settings.Default.ShouldMinimizeToTray)
                        MinimizeToSystemTray();
                    if (Properties.Settings.Default.ShouldCloseOnLaunch)
                        forceClose();

                    process.Exited += (sender, e) =>
                    {
                        lock (logLock)
                        {
                            Log("Game closed.", MethodBase.GetCurrentMethod().Name);
                        }
                        Dispatcher.Invoke(new dlgt_loadVidBG(loadVidBG));
                        if (Properties.Settings.Default.ShouldMinimizeToTray)
                            Dispatcher.Invoke(new dlgt_restoreFromSysTray(RestoreFromSystemTray));
                    };
                }
                else
                {
                    var result = MessageBox.Show(UIStrings.NO_PATH, UIStrings.GEN_WARNING, MessageBoxButton.OK, MessageBoxImage.Information);

                    ShowFolderDialog();
                }
            }
            catch (Exception exc)
            {
                lock (logLock)
                {
                    Log("Launching game: " + exc.ToString(), MethodBase.GetCurrentMethod().Name);
                }
                MessageBox.Show(exc.ToString(), UIStrings.GEN_ERROR, MessageBoxButton.OK, MessageBoxImage.Error);
                forceClose();
            }
        }

        private void PrepareLogFile()
        {
            try
            {
                var dir = Path.GetDirectoryName(Environment.ProcessPath);
                var files = new DirectoryInfo(dir)
                    .GetFiles("Log-*.txt", SearchOption.TopDirectoryOnly)
                    .OrderByDescending(x => x.CreationTime)
                    .Skip(1);

                foreach (var file in files)
                {
                    file.Delete();
                }

                _currentLogFile = Path.Combine(dir, $"Log-{DateTime.Now:yyyyMMdd}.txt");
                File.AppendAllText(_currentLogFile, "".PadRight(112, '=') + Environment.NewLine);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private const int columnWidth = 56;

        private string _currentLogFile;

        private static object logLock = new object();
        private static object tempfileLock = new object();

        public void Log(string message, string method)
        {
            try
            {
                if (string.IsNullOrEmpty(_currentLogFile) || !File.Exists(_currentLogFile))
                    PrepareLogFile();

                Console.WriteLine(message);
                string messageToLog = $"[{RunTime.Elapsed:h\\:mm\\:ss}] {method}".PadRight(columnWidth) + message + Environment.NewLine;

                File.AppendAllText(_currentLogFile, messageToLog);
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show((isGerman ? "Konnte Log nicht schreiben, schließe. Bitte erneut probieren oder Ticket im Discord öffnen." : "Couldn't write log, aborting. Please try again or open a ticket in Discord.") + "\n" + e.ToString());
                Environment.Exit(0);
            }
        }

        public void LogDivider()
        {
            Console.WriteLine(divider);
            File.AppendAllText(_currentLogFile, divider + Environment.NewLine);
        }
        private void LogEnd()
        {
            Console.WriteLine($"Closing after {RunTime.Elapsed:h\\:mm\\:ss}");
            string EOL = divider + Environment.NewLine +
                $"[{RunTime.Elapsed:h\\:mm\\:ss}] Closing" + Environment.NewLine +
                divider + Environment.NewLine + Environment.NewLine + Environment.NewLine + Environment.NewLine;

            File.AppendAllText(_currentLogFile, EOL);
        }

        //
        // Check user's path, download requirements if needed, check neccesity of update
        //
        public void FileSync()
        {
            _gPath = Properties.Settings.Default.GameFolder;
            lock (logLock)
            {
                Log("Checking path: " + _gPath, MethodBase.GetCurrentMethod().Name);
            }

            IsEnabled = true;

            // if path is not given.
            if (String.IsNullOrWhiteSpace(_gPath))
            {
                lock (logLock)
                {
                    Log("Path not set", MethodBase.GetCurrentMethod().Name);
                }
                DownloadCompleted(false);
                labelmsg.Content = UIStrings.LBL_READY;
                btn_play.Content = UIStrings.BUTTON_DOWNLOAD;
            }
            else
            // if path is given.
            {
                // check if given path has Wow.exe and patches.xml.
                if (File.Exists(Path.Combine(_gPath, "Wow.exe"))
                    && File.Exists(Path.Combine(_gPath, "patches.xml"))
                    && (new FileInfo(Path.Combine(_gPath, "patches.xml")).Length > 5))
                {
                    UpdateClientPath(_gPath, false);
                    btn_play.Content = UIStrings.BUTTON_PLAY;
                }
                else
                {
                    if (!File.Exists(Path.Combine(_gPath, "Wow.exe")))
                    {
                        MessageBox.Show(UIStrings.PART_PATH_NO_EXE + " " + _gPath + ".", UIStrings.GEN_ERROR, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else if (!File.Exists(Path.Combine(_gPath, "patches.xml")) || !(new FileInfo(Path.Combine(_gPath, "patches.xml")).Length > 5))
                    {
                        MessageBox.Show(UIStrings.PART_PATH_NO_XML + " " + _gPath + ".", UIStrings.GEN_ERROR, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    
                    ShowFolderDialog();
                }
            }
        }

        //
        // TryToFindFolder: Asks user to try and set path again if false, or exit if true.
        private void TryToFindFolder(MessageBoxResult retryResult)
        {
            switch (retryResult)
            {
                case MessageBoxResult.OK:
                case MessageBoxResult.Yes:
                    ShowFolderDialog();
                    break;

                case MessageBoxResult.No:
                    _gPath = "";
                    Properties.Settings.Default.GameFolder = "";
                    FileSync();
                    break;
            }
        }

        //
        // ShowFolderDialog: Shows a folder navigation window so the user can find the install folder of their client.
        private void ShowFolderDialog()
        {
            // Show the 'choose folder' dialog.
            System.Windows.Forms.FolderBrowserDialog patches_pathSelect = new System.Windows.Forms.FolderBrowserDialog
            {
                RootFolder = Environment.SpecialFolder.MyComputer,
                ShowNewFolderButton = true
            };
            var chooseFolderResult = patches_pathSelect.ShowDialog();

            if (chooseFolderResult != System.Windows.Forms.DialogResult.OK)
            {
                // user closed the dialog.. retry, exit?
                lock (logLock)
                {
                    Log("Path selection canceled", MethodBase.GetCurrentMethod().Name);
                }
                _gPath = "";
                Properties.Settings.Default.GameFolder = "";
                FileSync();
            }
            else
            {
                // user selected a folder, check if it has the client in it.
                lock (logLock)
                {
                    Log("Path selected " + patches_pathSelect.SelectedPath, MethodBase.GetCurrentMethod().Name);
                }

                _gPath = patches_pathSelect.SelectedPath;

                if (File.Exists(Path.Combine(patches_pathSelect.SelectedPath, "Wow.exe")))
                {
                    // client found


                    // check if it's an already patched client dir and if it's missing stuff
                    if (File.Exists(Path.Combine(patches_pathSelect.SelectedPath, "patches.xml"))
                        && (new FileInfo(Path.Combine(patches_pathSelect.SelectedPath, "patches.xml")).Length > 5))
                    {
                        lock (logLock)
                        {
                            Log("Path is patches.xml and ZWoW.exe", MethodBase.GetCurrentMethod().Name);
                        }
                        
                        Properties.Settings.Default.GameFolder = patches_pathSelect.SelectedPath;
                        Properties.Settings.Default.Save();

                        FileSync();
                    }
                    else if (File.Exists(Path.Combine(patches_pathSelect.SelectedPath, Properties.Settings.Default.ClientExeName)))
                    {
                        lock (logLock)
                        {
                            Log("Path is ZWoW.exe", MethodBase.GetCurrentMethod().Name);
                        }
                        _gPath = patches_pathSelect.SelectedPath;

                        UpdateClientPath(_gPath, true);
                    }
                    else
                    {
                        lock (logLock)
                        {
                            Log("Path is foreign client", MethodBase.GetCurrentMethod().Name);
                        }
                        var claimForeignClient = MessageBox.Show(UIStrings.FOREIGN_CLIENT, UIStrings.GEN_WARNING, MessageBoxButton.YesNo, MessageBoxImage.Warning);
                        switch (claimForeignClient)
                        {
                            case MessageBoxResult.No:
                                ShowFolderDialog();
                                break;

                            case MessageBoxResult.Yes:
                                Properties.Settings.Default.GameFolder = patches_pathSelect.SelectedPath;
                                Properties.Settings.Default.Save();

                                DPatches(false);
                                UpdateClientPath(patches_pathSelect.SelectedPath, true);
                                break;
                        }
                    }
                }
                else
                {
                    lock (logLock)
                    {
                        Log("Path is not recognized as client", MethodBase.GetCurrentMethod().Name);
                    }

                    // check if the path is empty, and offer to download the client
                    if (Directory.GetFiles(patches_pathSelect.SelectedPath).Length <= 1 
                        && (Directory.GetFiles(patches_pathSelect.SelectedPath).Length != 1
                           || Directory.GetFiles(patches_pathSelect.SelectedPath).Any(x => x.Contains("client.zip")))
                        && Directory.GetDirectories(patches_pathSelect.SelectedPath).Length == 0)
                    {
                        // write log
                        lock (logLock)
                        {
                            Log("Path is empty", MethodBase.GetCurrentMethod().Name);
                        }

                        // set the path
                        _gPath = patches_pathSelect.SelectedPath;
                        Properties.Settings.Default.GameFolder = patches_pathSelect.SelectedPath;
                        Properties.Settings.Default.Save();

                        // download client.zip
                        AnyDownloads = true;
                        BackgroundWorker client_downloadClientZip = new BackgroundWorker();
                                
                        client_downloadClientZip.DoWork += client_DownloadClientZip;
#nullable enable
                        client_downloadClientZip.RunWorkerCompleted += delegate(object? sender, RunWorkerCompletedEventArgs e)
                        {
                            // set "locale"
                            const string configWtfPath = "WTF" + @"\" + "Config.wtf";
                            string fullConfigWtfPath = Path.Combine(_gPath, configWtfPath);
                            if (File.Exists(fullConfigWtfPath))
                            {
                                string[] configWtf = File.ReadAllLines(fullConfigWtfPath);

                                bool setProperty = false;
                                for (int i = 0; i < configWtf.Length; i++)
                                {
                                    if (configWtf[i].Contains("SET locale"))
                                    {
                                        string property = configWtf[i].Substring(0, configWtf[i].IndexOf('"'));
                                        property +=  (
                                            isGerman 
                                                ? "\"deDE\"" 
                                                : "\"enUS\""
                                            );
                                        configWtf[i] = property;
                                        setProperty = true;
                                    }
                                }

                                if (!setProperty)
                                {
                                    configWtf = configWtf.Append("SET locale " + (isGerman ? "\"deDE\"" : "\"enUS\"")).ToArray();
                                }
                                
                                File.WriteAllLines(fullConfigWtfPath, configWtf);
                            }
                            else
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(fullConfigWtfPath));
                                File.WriteAllText(fullConfigWtfPath, ("SET locale " + (isGerman ? "\"deDE\"" : "\"enUS\"")));
                            }
                            
                            // now run the regular update path procedure
                            UpdateClientPath(_gPath, true);
                        };
#nullable disable
                        client_downloadClientZip.RunWorkerAsync();
                    }
                    else
                    {
                        lock (logLock)
                        {
                            Log("Path is not empty", MethodBase.GetCurrentMethod().Name);
                        }
                        MessageBoxResult retryResult = MessageBox.Show(UIStrings.PATH_NO_EXE_NOT_EMPTY + "\n\n" + UIStrings.TRY_AGAIN, UIStrings.GEN_ERROR, MessageBoxButton.YesNo, MessageBoxImage.Question);
                        TryToFindFolder(retryResult);
                    }
                }
            }
        }

        private void client_DownloadClientZip(object sender, DoWorkEventArgs e)
        {
            lock (logLock)
            {
                Log($"Downloading zip, target {_gPath}", MethodBase.GetCurrentMethod().Name);
            }
            Dispatcher.Invoke(new ShowBar(ShowSingleBar));
            string _tempLocation = Path.Combine(_gPath, "client.zip");
            _count = 1;
            AnyDownloads = true;

            var httpClient = new HttpClientSync(Properties.Settings.Default.ClientZip);

            try
            {
                Stream receiveStream =
                    httpClient
                        .GetStream();
                _totalBytes = (long)httpClient.ContentLength;
                _currentFileBytes = 0;

                var freeSpace = new DriveInfo(_tempLocation);
                if (freeSpace.IsReady && freeSpace.AvailableFreeSpace < _totalBytes * 2)
                {
                    throw new Exception(string.Format(UIStrings.PART_SPACE_ON_DRIVE, _tempLocation[0], _totalBytes * 2));
                }

                using (FileStream fs =
                    new FileStream(_tempLocation, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                {
                    byte[] buffer = new byte[4096];
                    int len = 0;

                    StopWatch.Restart();
                    DLSpeedUpdateTimer.Restart();
                    while (receiveStream != null && (len = receiveStream.Read(buffer, 0, 4096)) != 0)
                    {
                        fs.Write(buffer, 0, len);
                        try
                        {
                            Dispatcher.Invoke(new UpdateClientZipProgress(DownloadClientZipProgress), len);
                        }
                        catch (Exception exc)
                        {
                            lock (logLock)
                            {
                                Log(exc.ToString(), MethodBase.GetCurrentMethod().Name);
                            }
                        }
                    }
                }
                receiveStream.Close();

                // Extract client files
                try
                {
                    lock (logLock)
                    {
                        Log($"Extracting zip, target {_gPath}", MethodBase.GetCurrentMethod().Name);
                    }
                    using (ZipFile zip = ZipFile.Read(_tempLocation))
                    {
                        int fileCount = 0;
                        int currentFileNumber = 0;
                        long totalBytes = 0;
                        long doneBytes = 0;
                        long doneBytesFile = 0;
                        foreach (var archiveFile in zip)
                        {
                            fileCount++;
                            totalBytes += archiveFile.UncompressedSize;
                        }

                        Dispatcher.Invoke(() => { currentProgressGrid.Visibility = Visibility.Visible; });
                        zip.ExtractProgress += (sender, e) =>
                        {
                            if (e.EventType == ZipProgressEventType.Extracting_EntryBytesWritten)
                            {
                                doneBytes += e.BytesTransferred - doneBytesFile;
                                doneBytesFile = e.BytesTransferred;

                                var progressFraction = (double)doneBytes / totalBytes;
                                Dispatcher.Invoke(() =>
                                {
                                    TaskbarProgress.ProgressValue = progressFraction;
                                    progress.Value = Math.Floor(progressFraction * 1000) / 10;
                                    progress_file.Value =
                                        Math.Floor((double)e.BytesTransferred / (double)e.CurrentEntry.UncompressedSize * 1000) / 10;
                                    labelmsg.Content = UIStrings.LBL_UNPACKING_CLIENT;
                                    labelprogress.Content =
                                        $"{UIStrings.PART_UNPACKING} ({HelpClasses.Utilities.Updater.DetectSize(totalBytes)}) {currentFileNumber}/{fileCount}: {Path.GetFileName(e.CurrentEntry.FileName)} ({HelpClasses.Utilities.Updater.DetectSize(e.CurrentEntry.UncompressedSize)})";
                                });
                            }
                        };

                        foreach (var archiveFile in zip)
                        {
                            lock (logLock)
                            {
                                Log($"Extracting {archiveFile.FileName}", MethodBase.GetCurrentMethod().Name);
                            }
                            currentFileNumber++;
                            doneBytesFile = 0;
                            if (!IsInGameFolder(archiveFile.FileName))
                            {
                                lock (logLock)
                                {
                                    Log($"Skipping {archiveFile.FileName}: outside of game folder", MethodBase.GetCurrentMethod().Name);
                                }
                                continue;
                            }
                            archiveFile.Extract(_gPath, ExtractExistingFileAction.OverwriteSilently);
                        }
                        Dispatcher.Invoke(new MakeVisibleInvisible(DownloadCompleted), false);
                    }
                }
                catch (Exception exc)
                {
                    lock (logLock)
                    {
                        Log(exc.ToString(), MethodBase.GetCurrentMethod().Name);
                    }
                    MessageBox.Show(UIStrings.EXTRACTION_ERROR + ": " + exc.ToString(), exc.Source, MessageBoxButton.OK, MessageBoxImage.Error);
                    Properties.Settings.Default.Reset();
                    Properties.Settings.Default.Save();
                    forceClose();
                }
            }
            catch (Exception exc)
            {
                lock (logLock)
                {
                    Log(exc.ToString(), MethodBase.GetCurrentMethod().Name);
                }
                string excString = exc.ToString();
                if (exc is WebException)
                {
                    excString = $"{UIStrings.DOWNLOAD_ERROR}\n{httpClient.RequestUri}\n{exc.ToString()}";
                }
                MessageBox.Show(excString, UIStrings.GEN_ERROR, MessageBoxButton.OK, MessageBoxImage.Error);
                Properties.Settings.Default.Reset();
                Properties.Settings.Default.Save();
                forceClose();
            }

            // Delete temporary zip file
            File.Delete(_tempLocation);

            StopWatch.Reset();
        }

        private void UpdateClientPath(string gPath, bool isFirstPatch)
        {
            if (!Directory.Exists(gPath))
            {
                MessageBox.Show(UIStrings.NO_PATH, UIStrings.GEN_ERROR, MessageBoxButton.OK, MessageBoxImage.Error);
                ShowFolderDialog();
                return;
            }

            // Check client version
            string[] fileVersionParts = FileVersionInfo.GetVersionInfo(Path.Combine(gPath, "Wow.exe")).FileVersion.Split(char.Parse(","));
            switch (fileVersionParts[3].Trim())
            {
                case "12340": // 3.3.5
                    break;

                default:
                    MessageBoxResult retryResult = MessageBox.Show(UIStrings.WRONG_CLIENT_VER, UIStrings.GEN_ERROR, MessageBoxButton.OK, MessageBoxImage.Error);
                    TryToFindFolder(retryResult);
                    return;
            }

            // Write current launcher settings to file for retrieval after update.
            WriteSettingsToXML();

            // Set up localization (realmlist.wtf in the Data\deDE and Data\enUS folders.)

            Directory.CreateDirectory(Path.Combine(gPath, $@"Data\deDE"));
            Directory.CreateDirectory(Path.Combine(gPath, $@"Data\enUS"));
            try
            {
                lock (logLock)
                {
                    Log("Getting realmlist", MethodBase.GetCurrentMethod().Name);
                }

                var realmlistFile =
                    new HttpClientSync(Properties.Settings.Default.RealmlistURL)
                        .GetString();

                foreach (string folder in Constants.I18NFolders)
                {
                    string lngPath = Path.Combine(gPath, $@"Data\{folder}");
                    if (Directory.Exists(lngPath))
                    {
                        string realmlistPath =
                            Path.Combine(lngPath, $@"realmlist.wtf");
                        if (File.Exists(realmlistPath))
                        {
                            lock (logLock)
                            {
                                Log("Setting realmlist on " + realmlistPath, MethodBase.GetCurrentMethod().Name);
                            }
                            FileAttributes attributes = File.GetAttributes(realmlistPath);
                            if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                            {
                                attributes = HelpClasses.Utilities.File.RemoveAttribute(attributes, FileAttributes.ReadOnly);
                                File.SetAttributes(realmlistPath, attributes);
                            }
                            using (StreamWriter sw = new StreamWriter(realmlistPath))
                            {
                                sw.WriteLine(realmlistFile);
                            }
                        }
                        else
                        {
                            lock (logLock)
                            {
                                Log("Creating realmlist on " + realmlistPath, MethodBase.GetCurrentMethod().Name);
                            }
                            using (StreamWriter sw = File.CreateText(realmlistPath))
                            {
                                sw.WriteLine(realmlistFile);
                            }
                        }
                    }
                }

                // Now run the patching procedure to get a vanilla client.
                if (isFirstPatch)
                {
                    checkAndDownloadFiles(true);
                }
                else
                {
                    if (File.Exists(Path.Combine($"{_gPath}", "patches.xml")) && !String.IsNullOrWhiteSpace(_gPath))
                    {
                        checkAndDownloadFiles(false);
                    }
                    else
                    {
                        FileSync();
                    }
                }
            }
            catch (Exception exc)
            {
                lock (logLock)
                {
                    Log(exc.ToString(), MethodBase.GetCurrentMethod().Name);
                }
                // Getting realmlist failed, but if the patch file are already there, just don't bother with the realmlist...
                if (File.Exists(Path.Combine($"{_gPath}", "patches.xml")) && !String.IsNullOrWhiteSpace(_gPath))
                {
                    checkAndDownloadFiles(false);
                    return;
                }
                lock (logLock)
                {
                    Log("Patches.xml not present or path not set, closing.", MethodBase.GetCurrentMethod().Name);
                }
                MessageBox.Show(exc.ToString() + "\n\n" + exc.InnerException?.ToString(), exc.Source);
                forceClose();
            }
        }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            loadVidBG();

            lock (logLock)
            {
                Log("Setting UI strings according to culture", MethodBase.GetCurrentMethod().Name);
            }

            TraxxFox.ToolTip = UIStrings.TRAXX_TOOLTIP;
            labelmsg.Content = UIStrings.LBL_INIT;
            btn_play.Content = UIStrings.BUTTON_PLAY;
            btn_settings.ToolTip = UIStrings.BTN_SETTINGS_TLTP_READY;

            lock (logLock)
            {
                Log("Loaded", MethodBase.GetCurrentMethod().Name);
            }
            lock (logLock)
            {
                LogDivider();
            }

            bool isConnected;
            try
            {
                isConnected = new HttpClientSync("https://launcher.game-server.example/v4/conntest.txt").IsHeadersOK();
            }
            catch (Exception exc)
            {
                isConnected = false;
                try
                {
                    lock (logLock)
                    {
                        Log("Connectivity test: " + exc.ToString(), MethodBase.GetCurrentMethod().Name);
                    }
                }
                catch (Exception)
                {
                }
            }

            if (isConnected)
            {
                AutoUpdate();
            }
            else
            {
                MessageBox.Show(UIStrings.NO_CONNECTION, UIStrings.GEN_ERROR, MessageBoxButton.OK, MessageBoxImage.Error);
                forceClose();
            }
        }

        // Mouse events.
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;


            Cursor = Cursors.SizeAll;
            DragMove();
            Cursor = Cursors.Arrow;
        }

        public void SetProgressType(int index)
        {
            switch (index)
            {
                // Default

                case 0:
                    totalProgressGrid.SetValue(Grid.RowProperty, 1);
                    totalProgressGrid.Visibility = Visibility.Visible;
                    currentProgressGrid.Visibility = Visibility.Visible;
                    break;

                // Inside

                case 1:
                    totalProgressGrid.SetValue(Grid.RowProperty, 2);
                    totalProgressGrid.Visibility = Visibility.Visible;
                    currentProgressGrid.Visibility = Visibility.Hidden;
                    break;

                // Twoway
                case 2:
                    totalProgressGrid.Visibility = Visibility.Hidden;
                    currentProgressGrid.Visibility = Visibility.Visible;
                    break;
            }
        }

        private void btn_play_Click(object sender, RoutedEventArgs e)
        {
            if (isUpdateAvailable)
            {
                checkAndDownloadFiles(false);
            }
            else
                Play();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            forceClose();
        }

        private void TaskbarPlay_Click(object sender, EventArgs e)
        {
            Play();
        }

        private void vidArthasBackground_Loaded(object sender, RoutedEventArgs e)
        {
            if (!Properties.Settings.Default.DisableVideoBG)
                arthasBGVid.Play();
        }

        private void vidArthasBackground_MediaEnded(object sender, RoutedEventArgs e)
        {
            arthasBGVid.Position = TimeSpan.FromMilliseconds(0);
            arthasBGVid.Play();
        }

        public void loadVidBG()
        {
            if (!Properties.Settings.Default.DisableVideoBG)
            {
                try
                {
                    if (!File.Exists(_vidBGFile))
                    {
                        using FileStream vidBGStream = new FileStream(_vidBGFile, FileMode.Create);
                        Assembly.GetExecutingAssembly().GetManifestResourceStream(@"Launcher.img.arthas.mp4").CopyTo(vidBGStream);
                    }

                    arthasBGVid.Source = new Uri(_vidBGFile, UriKind.Absolute);

                    arthasBGVid.Play();
                    arthasBGVid.Visibility = Visibility.Visible;
                }
                catch (Exception e)
                {
                    lock (logLock)
                    {
                        Log(e.ToString(), MethodBase.GetCurrentMethod().Name);
                    }
                }
            }
        }

        public void unloadVidBG()
        {
            arthasBGVid.Stop();
            arthasBGVid.Visibility = Visibility.Hidden;
        }

        System.Windows.Forms.NotifyIcon ni = null;
        private void MinimizeToSystemTray()
        {
            ni?.Dispose();
            ni = new System.Windows.Forms.NotifyIcon
            {
                Icon = new Icon(Application.GetResourceStream(new Uri("pack://application:,,,/img/icon.ico"))?.Stream ?? throw new NullReferenceException("No source for icon.ico")),
                Visible = true
            };

            ni.ShowBalloonTip(2000, "Launcher", UIStrings.LAUNCHER_TRAY, System.Windows.Forms.ToolTipIcon.Info);

            this.Hide();

            ni.DoubleClick += (e, i) =>
            {
                this.Show();
                ni.Visible = false;
            };
        }
        private void RestoreFromSystemTray()
        {
            this.Show();
            if (ni != null)
                ni.Visible = false;
        }

        private void ShowModalWithEffect(Window modalWindow)
        {
            {
                if (modalWindow is Settings sw && AnyDownloads)
                {
                    sw.BtnDel.IsEnabled = false;
                    sw.BtnCheck.IsEnabled = false;
                    sw.ResetPath.IsEnabled = false;

                    string txt = UIStrings.SETS_NOT_DURING_UPDATE;

                    sw.BtnDel.ToolTip = txt;
                    sw.BtnCheck.ToolTip = txt;
                    sw.ResetPath.ToolTip = txt;
                }

                BlurEffect blurEffect = new BlurEffect();
                System.Windows.Media.Brush tmp = this.Background;
                blurEffect.Radius = 15.0;
                this.Effect = blurEffect;
                modalWindow.Owner = this;
                modalWindow.ShowDialog();
                this.Effect = null;
                this.Background = tmp;
            }
        }

        private void WriteSettingsToXML()
        {
            lock (logLock)
            {
                Log("Writing settings to XML", MethodBase.GetCurrentMethod().Name);
            }
            XmlWriterSettings writerSettings = new XmlWriterSettings()
            {
                Indent = true,
                Encoding = System.Text.Encoding.UTF8
            };

            XmlWriter writer = XmlWriter.Create("tempSettings.xml", writerSettings);

            writer.WriteStartDocument();
            writer.WriteComment("DO NOT EDIT THIS FILE. IT IS AUTOMATICALLY OVERWRITTEN ON EVERY PROGRAM LAUNCH.");
            writer.WriteComment("DIESE DATEI NICHT BEARBEITEN. SIE WIRD BEI JEDEM PROGRAMMSTART ÜBERSCHRIEBEN.");

            writer.WriteStartElement("Settings");

            writer.WriteElementString("GamePath", Properties.Settings.Default.GameFolder);

            writer.WriteElementString("ShouldMinimizeToTray", Properties.Settings.Default.ShouldMinimizeToTray.ToString());
            writer.WriteElementString("ShouldCloseOnLaunch", Properties.Settings.Default.ShouldCloseOnLaunch.ToString());
            writer.WriteElementString("CheckPatchesAfterDownload", Properties.Settings.Default.CheckPatchesAfterDownload.ToString());
            writer.WriteElementString("AutomaticRetry", Properties.Settings.Default.AutomaticRetry.ToString());
            writer.WriteElementString("DisableVideoBG", Properties.Settings.Default.DisableVideoBG.ToString());
            writer.WriteElementString("DisableVideoBGOnBackground", Properties.Settings.Default.DisableVideoBGOnBackground.ToString());
            writer.WriteElementString("DisableIngameVideos", Properties.Settings.Default.DisableIngameVideos.ToString());

            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Flush();
            writer.Close();
        }

        private void forceClose()
        {
            window_Closing(null, null);
            Environment.Exit(0);
        }

        private void window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                try
                {
                    if (File.Exists(_tempPath))
                        File.Delete(_tempPath);
                    if (File.Exists(_vidBGFile))
                        File.Delete(_vidBGFile);
                }
                catch (Exception exc)
                {
                    lock (logLock)
                    {
                        Log(exc.ToString(), MethodBase.GetCurrentMethod().Name);
                    }
                }
            }
            finally
            {
                Properties.Settings.Default.Save();
                WriteSettingsToXML();
            }

            LogEnd();
            RunTime.Stop();
        }

        private void btn_min_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void btn_settings_Click(object sender, RoutedEventArgs e)
        {
            Settings settings = new Settings();
            ShowModalWithEffect(settings);
        }

        private void version_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ChangelogDialog changelog = new ChangelogDialog();
            changelog.webChangelog.Source = new Uri(isGerman ? Properties.Settings.Default.ChangelogDE : Properties.Settings.Default.ChangelogEN);
            ShowModalWithEffect(changelog);
        }

        private void link_main_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo { FileName = "https://www.game-server.example", UseShellExecute = true });
        }

        private void window_Deactivated(object sender, EventArgs e)
        {
            if (Properties.Settings.Default.DisableVideoBGOnBackground)
                unloadVidBG();
        }

        private void window_Activated(object sender, EventArgs e)
        {
            if (Properties.Settings.Default.DisableVideoBGOnBackground)
                loadVidBG();
        }

        private void link_registration_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo { FileName = "https://www.game-server.example/register", UseShellExecute = true });
        }

        private void link_vote_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo { FileName = "https://www.game-server.example/vote", UseShellExecute = true });
        }

        private void link_social_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo { FileName = "https://discord.gg/INVITE_CODE", UseShellExecute = true });
        }
        private void link_instagram_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo { FileName = "https://www.instagram.com/example-server/", UseShellExecute = true });
        }
    }
}
