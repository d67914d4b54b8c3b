/*
 * Update prompt with a WebView2 changelog. Pressing the update button returns true from
 * ShowDialog, and closing clears the WebView2 profile's browsing data.
 */
using System.Windows;
using System.ComponentModel;
using Microsoft.Web.WebView2;
using Microsoft.Web.WebView2.Wpf;

namespace Launcher.UI
{
    /// <summary>
    /// Interaction logic for AutoUpdateDialog.xaml
    /// </summary>
    public partial class AutoUpdateDialog : Window
    {
        public AutoUpdateDialog()
        {
            InitializeComponent();
            webChangelog.DefaultBackgroundColor = System.Drawing.Color.Black;
        }
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // In a window opened with ShowDialog, setting DialogResult also closes it.
            this.DialogResult = true;
        }

        private void AutoUpdateDialog_window_Closing(object sender, CancelEventArgs e)
        {
            // The ?. skips the clear when CoreWebView2 was never initialized.
            webChangelog.CoreWebView2?.Profile.ClearBrowsingDataAsync();
        }
    }
}
