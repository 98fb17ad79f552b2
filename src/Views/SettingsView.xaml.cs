/*
 * Code-behind for the settings page with two button handlers. One builds a diagnostics bundle,
 * opens the folder holding it in the shell, and tells the user to attach the ZIP. The other opens
 * a fixed support page in the default browser.
 */
using TorveVia.Toolkit.Services;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace TorveVia.Toolkit.Views;

public partial class SettingsView : UserControl
{
    public SettingsView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The folder is opened before the dialog, so it is already on screen while the user reads the
    /// message.
    /// </summary>
    private void GenerateSupportBundleButton_Click(object sender, RoutedEventArgs e)
    {
        var supportBundleService = new SupportBundleService();

        var bundlePath = supportBundleService.CreateSupportBundle();

        Process.Start(new ProcessStartInfo
        {
            FileName = Path.GetDirectoryName(bundlePath)!,
            UseShellExecute = true
        });

        MessageBox.Show(
            "Diagnostics package created.\n\nAttach the ZIP file when contacting TorveVia Support.",
            "TorveVia Toolkit",
            MessageBoxButton.OK,
            MessageBoxImage.Information);
    }

    private void OpenSupportPageButton_Click(object sender, RoutedEventArgs e)
    {
        Process.Start(new ProcessStartInfo
        {
            FileName = "https://www.vendor-support.example/#Support",
            UseShellExecute = true
        });
    }
}
