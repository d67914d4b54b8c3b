/*
 * Changelog window whose WebView2 profile browsing data is cleared when it closes; the OK button
 * just closes it.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Microsoft.Web.WebView2;
using Microsoft.Web.WebView2.Wpf;

namespace Launcher.UI
{
    public partial class ChangelogDialog : Window
    {
        public ChangelogDialog()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // CoreWebView2 is null until the control initializes, so ?. skips that case.
            webChangelog.CoreWebView2?.Profile.ClearBrowsingDataAsync();
        }
    }
}
