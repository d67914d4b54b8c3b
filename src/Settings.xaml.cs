/*
 * Settings window that mirrors the user-scoped values of Properties.Settings.Default in its
 * controls. Window_Loaded fills the checkboxes and folder box from the stored values and sets the
 * localized texts. ButtonSave_Click writes them back and saves, then uses the owning MainWindow to
 * run a file sync when the game folder changed and to load or unload the background video. The
 * other buttons hand work to MainWindow; all but ButtonCheck_Click reach it through Owner, so they
 * do nothing when the window was opened without a MainWindow owner.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using Launcher.Properties;

namespace Launcher
{
    public partial class Settings : Window
    {
        public Settings()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Folder.Text = Properties.Settings.Default.GameFolder;
            // The open button depends on the stored folder, not on the text box. For example, the
            // default GameFolder of "" leaves it disabled.
            OpenPath.IsEnabled = !string.IsNullOrEmpty(Properties.Settings.Default.GameFolder);
            MinimizeToTray.IsChecked = Properties.Settings.Default.ShouldMinimizeToTray;
            CloseOnLaunch.IsChecked = Properties.Settings.Default.ShouldCloseOnLaunch;
            CheckPatches.IsChecked = Properties.Settings.Default.CheckPatchesAfterDownload;
            AutomaticRetry.IsChecked = Properties.Settings.Default.AutomaticRetry;
            DisableVideoBG.IsChecked = Properties.Settings.Default.DisableVideoBG;
            DisableVideoBGOnBackground.IsChecked = Properties.Settings.Default.DisableVideoBGOnBackground;
            DisableIngameVideos.IsChecked = Properties.Settings.Default.DisableIngameVideos;

            LblHeader.Content = Launcher.Properties.UIStrings.SETS_SETTINGS;
            LblRepair.Content = Launcher.Properties.UIStrings.SETS_LBL_REPAIR;
            LblPath.Content = Launcher.Properties.UIStrings.SETS_LBL_PATH;
            OpenPath.Content = Launcher.Properties.UIStrings.SETS_BTN_OPEN;
            MinimizeToTray.Content = Launcher.Properties.UIStrings.SETS_LBL_MINIMIZE;
            CloseOnLaunch.Content = Launcher.Properties.UIStrings.SETS_LBL_CLOSE;
            DisableVideoBG.Content = Launcher.Properties.UIStrings.SETS_DISABLE_VIDBG;
            DisableVideoBGOnBackground.Content = Launcher.Properties.UIStrings.SETS_DISABLE_VIDBG_BACKGROUND;
            DisableVideoBGOnBackground.ToolTip = Launcher.Properties.UIStrings.SETS_DISABLE_VIDBG_BACKGROUND_TLTP;
            DisableIngameVideos.Content = Launcher.Properties.UIStrings.SETS_DISABLE_INGAME_VIDEOS;
            DisableIngameVideos.ToolTip = Launcher.Properties.UIStrings.SETS_DISABLE_INGAME_VIDEOS_TLTP;
            LblCheckFiles.Text = Launcher.Properties.UIStrings.SETS_LBL_CHECKNOW;
            BtnCheck.Content = Launcher.Properties.UIStrings.SETS_BTN_CHECKNOW;
            LblDel.Text = Launcher.Properties.UIStrings.SETS_LBL_DPATCHES;
            BtnDel.Content = Launcher.Properties.UIStrings.SETS_BTN_DPATCHES;
            CheckPatches.Content = Launcher.Properties.UIStrings.SETS_CHK_CHECKFILES;
            CheckPatches.ToolTip = Launcher.Properties.UIStrings.SETS_CHK_CHECKFILES_TLTP;
            AutomaticRetry.Content = Launcher.Properties.UIStrings.SETS_CHK_AUTORETRY;
            AutomaticRetry.ToolTip = Launcher.Properties.UIStrings.SETS_CHK_AUTORETRY_TLTP;
            LblCache.Text = Launcher.Properties.UIStrings.SETS_LBL_CACHE;
            BtnCache.Content = Launcher.Properties.UIStrings.SETS_BTN_CACHE;

        }
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            // GetValueOrDefault turns an unset (null) checkbox state into false.
            Properties.Settings.Default.ShouldMinimizeToTray = MinimizeToTray.IsChecked.GetValueOrDefault();
            Properties.Settings.Default.ShouldCloseOnLaunch = CloseOnLaunch.IsChecked.GetValueOrDefault();
            Properties.Settings.Default.CheckPatchesAfterDownload = CheckPatches.IsChecked.GetValueOrDefault();
            Properties.Settings.Default.AutomaticRetry = AutomaticRetry.IsChecked.GetValueOrDefault();
            Properties.Settings.Default.DisableVideoBG = DisableVideoBG.IsChecked.GetValueOrDefault();
            Properties.Settings.Default.DisableVideoBGOnBackground = DisableVideoBGOnBackground.IsChecked.GetValueOrDefault();
            Properties.Settings.Default.DisableIngameVideos = DisableIngameVideos.IsChecked.GetValueOrDefault();
            Properties.Settings.Default.Save();

            // Owner is only a MainWindow if the caller set it. With any other owner, or none, the
            // folder change and the video toggle below are skipped, but the checkbox values above
            // are already saved.
            MainWindow MainWindow = Owner as MainWindow;

            if (MainWindow != null)
            {
                // Check if we're downloading or not. If not - do a file sync
                if (!MainWindow.AnyDownloads && Properties.Settings.Default.GameFolder != Folder.Text)
                {
                    Properties.Settings.Default.GameFolder = Folder.Text;
                    // GameFolder is saved before FileSync runs, so the sync sees the new folder.
                    Properties.Settings.Default.Save();
                    MainWindow.FileSync();
                }
                // Disable / enable BG Video
                if (DisableVideoBG.IsChecked.GetValueOrDefault())
                {
                    MainWindow.unloadVidBG();
                } else
                {
                    MainWindow.loadVidBG();
                }
            }

            this.Close();
        }
        private void ResetPath_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the box makes ButtonSave_Click see "" as a changed folder whenever a path
            // was stored. With no downloads running, it then stores the empty path and runs
            // FileSync.
            Folder.Text = "";
            OpenPath.IsEnabled = false;
            MessageBox.Show(Launcher.Properties.UIStrings.SETS_MSG_PATHRESET, Launcher.Properties.UIStrings.GEN_SUCCESS, MessageBoxButton.OK, MessageBoxImage.Information);
            // Reusing the save handler also saves the checkboxes, toggles the video and closes
            // this window.
            ButtonSave_Click(sender, e);
        }
        private void ButtonCheck_Click(object sender, RoutedEventArgs e)
        {
            // This looks up the application's main window rather than Owner. The cast throws if
            // that window is not a MainWindow.
            MainWindow main = (MainWindow)Application.Current.MainWindow;
            // While the StopWatch is running, the click is ignored and the window stays open.
            if (main.StopWatch.IsRunning) return;

            // SettingsWindow is closed before the check starts.
            SettingsWindow.Close();
            main.checkAndDownloadFiles(true);
        }
        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            // Only Yes goes on; No and Cancel both leave the patches alone.
            if (MessageBox.Show(Launcher.Properties.UIStrings.DPATCHES_CONFIRM, Launcher.Properties.UIStrings.GEN_CONFIRM, MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                MainWindow main = Owner as MainWindow;
                if (main != null) main.DPatches(true);
            }
        }
        private void BtnCache_Click(object sender, RoutedEventArgs e)
        {
            MainWindow main = Owner as MainWindow;
            if (main != null)
            {
                main.deleteClientCache();
                // The success message is shown once deleteClientCache has returned, and only when
                // a MainWindow owner exists.
                MessageBox.Show(Launcher.Properties.UIStrings.SETS_MSG_CACHEDEL, Launcher.Properties.UIStrings.GEN_SUCCESS, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void OpenPath_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // This opens the saved folder, not the text in Folder, and does nothing when that
            // directory does not exist.
            if (Directory.Exists(Properties.Settings.Default.GameFolder)) Process.Start("explorer.exe", Properties.Settings.Default.GameFolder);
        }
    }
}
