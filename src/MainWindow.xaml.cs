/*
 * Drives the main window. A side navigation bar swaps a freshly built view into MainContentHost
 * and highlights the matching button. A custom title bar handles dragging, minimizing, maximizing
 * and closing, and a Win32 message hook supplies resize edges. Ctrl+Shift+D flips a saved
 * developer-mode setting that shows or hides four navigation buttons. Settings are read through a
 * new ToolkitSettingsService on each use rather than cached. While maximized, the maximum size is
 * pinned to the work area and border hit-testing is off.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using TorveVia.Toolkit.Services;
using TorveVia.Toolkit.Views;

namespace TorveVia.Toolkit;

public partial class MainWindow : Window
{
    /// <summary>
    /// These are the Win32 message id and hit-test result codes. WndProc returns one of the HT
    /// codes to tell Windows which edge or corner is under the cursor.
    /// </summary>
    private const int WM_NCHITTEST = 0x0084;
    private const int HTLEFT = 10;
    private const int HTRIGHT = 11;
    private const int HTTOP = 12;
    private const int HTTOPLEFT = 13;
    private const int HTTOPRIGHT = 14;
    private const int HTBOTTOM = 15;
    private const int HTBOTTOMLEFT = 16;
    private const int HTBOTTOMRIGHT = 17;

    /// <summary>
    /// Width, in device-independent units, of the band along each edge that counts as a resize
    /// border.
    /// </summary>
    private const int ResizeBorderThickness = 6;

    public MainWindow()
    {
        InitializeComponent();

        PreviewKeyDown += MainWindow_PreviewKeyDown;
        // Visibility is applied here once from the saved setting; later changes arrive only
        // through ToggleDeveloperMode.
        ApplyDeveloperModeVisibility();

        // Highlights Dashboard at startup without adding any view to MainContentHost.
        SetActiveNavButton(DashboardButton);
    }

    private void ApplyDeveloperModeVisibility()
    {
        var settingsService = new ToolkitSettingsService();
        var settings = settingsService.LoadSettings();

        // One visibility value is applied to all four developer buttons. Collapsed also removes
        // them from layout, not just from sight.
        var visibility = settings.DeveloperModeEnabled
            ? Visibility.Visible
            : Visibility.Collapsed;

        PackageBuilderButton.Visibility = visibility;
        PackageImportButton.Visibility = visibility;
        RepositoryTestButton.Visibility = visibility;
        DownloadsButton.Visibility = visibility;
    }

    private void ToggleDeveloperMode()
    {
        // The order is load, flip, save, then ApplyDeveloperModeVisibility, which loads again
        // through a new service, so the buttons follow what was saved.
        var settingsService = new ToolkitSettingsService();
        var settings = settingsService.LoadSettings();

        settings.DeveloperModeEnabled = !settings.DeveloperModeEnabled;

        settingsService.SaveSettings(settings);

        ApplyDeveloperModeVisibility();

        MessageBox.Show(
            settings.DeveloperModeEnabled
                ? "Developer Mode enabled."
                : "Developer Mode disabled.",
            "TorveVia Toolkit",
            MessageBoxButton.OK,
            MessageBoxImage.Information);
    }

    private void MainWindow_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Modifiers must equal exactly Control plus Shift, so Ctrl+Shift+Alt+D does not toggle.
        // Setting Handled in this tunneling event keeps the key from reaching the focused control.
        if (Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift)
            && e.Key == Key.D)
        {
            ToggleDeveloperMode();
            e.Handled = true;
        }
    }

    private void SetActiveNavButton(Button activeButton)
    {
        // Every navigation button is reset to the dark background before the chosen one gets the
        // blue highlight, so exactly one stays highlighted. A new brush is created per button on
        // each call.
        DashboardButton.Background = new SolidColorBrush(Color.FromRgb(35, 39, 46));
        NinjaTraderToolsButton.Background = new SolidColorBrush(Color.FromRgb(35, 39, 46));
        DownloadsButton.Background = new SolidColorBrush(Color.FromRgb(35, 39, 46));
        PackageBuilderButton.Background = new SolidColorBrush(Color.FromRgb(35, 39, 46));
        PackageImportButton.Background = new SolidColorBrush(Color.FromRgb(35, 39, 46));
        RepositoryTestButton.Background = new SolidColorBrush(Color.FromRgb(35, 39, 46));
        NewsCenterButton.Background = new SolidColorBrush(Color.FromRgb(35, 39, 46));
        SettingsButton.Background = new SolidColorBrush(Color.FromRgb(35, 39, 46));

        activeButton.Background = new SolidColorBrush(Color.FromRgb(45, 108, 223));
    }

    private void DashboardButton_Click(object sender, RoutedEventArgs e)
    {
        // Each navigation handler clears the host and adds a newly constructed view, so no view
        // state survives switching away and back.
        MainContentHost.Children.Clear();
        MainContentHost.Children.Add(new DashboardView());

        SetActiveNavButton(DashboardButton);
    }

    private void NinjaTraderToolsButton_Click(object sender, RoutedEventArgs e)
    {
        MainContentHost.Children.Clear();
        MainContentHost.Children.Add(new NinjaTraderToolsView());

        SetActiveNavButton(NinjaTraderToolsButton);
    }

    private void DownloadsButton_Click(object sender, RoutedEventArgs e)
    {
        MainContentHost.Children.Clear();
        MainContentHost.Children.Add(new DownloadsView());

        SetActiveNavButton(DownloadsButton);
    }

    private void PackageBuilderButton_Click(object sender, RoutedEventArgs e)
    {
        MainContentHost.Children.Clear();
        MainContentHost.Children.Add(new PackageBuilderView());

        SetActiveNavButton(PackageBuilderButton);
    }

    private void PackageImportButton_Click(object sender, RoutedEventArgs e)
    {
        MainContentHost.Children.Clear();
        MainContentHost.Children.Add(new PackageImportView());

        SetActiveNavButton(PackageImportButton);
    }

    private void RepositoryTestButton_Click(object sender, RoutedEventArgs e)
    {
        MainContentHost.Children.Clear();
        MainContentHost.Children.Add(new RepositoryTestView());

        SetActiveNavButton(RepositoryTestButton);
    }

    private void SettingsButton_Click(object sender, RoutedEventArgs e)
    {
        MainContentHost.Children.Clear();
        MainContentHost.Children.Add(new SettingsView());

        SetActiveNavButton(SettingsButton);
    }

    private void NewsCenterButton_Click(object sender, RoutedEventArgs e)
    {
        // Opens a web page through the shell instead of loading a view, and leaves the highlighted
        // navigation button unchanged.
        System.Diagnostics.Process.Start(
            new System.Diagnostics.ProcessStartInfo
            {
                FileName = "https://www.vendor-site.example/downloads#product-downloads",
                UseShellExecute = true
            });
    }
    private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Double-click toggles maximize/restore.
        if (e.ClickCount == 2)
        {
            ToggleMaximizeRestore();
            return;
        }

        // DragMove needs the left button still pressed or WPF throws, so a released button ends
        // here.
        if (e.ButtonState != MouseButtonState.Pressed)
        {
            return;
        }

        // Snap back to normal size before dragging from maximized state.
        if (WindowState == WindowState.Maximized)
        {
            // ActualWidth still holds the maximized width until the next layout pass.
            var restoredWidth = RestoreBounds.Width;
            // Restoring first and centring the restored width on the cursor keeps the title bar
            // under the mouse. For example, restored width 1000 and cursor X 900 give Left = 400,
            // with Top pinned to 0.
            WindowState = WindowState.Normal;
            Left = Mouse.GetPosition(null).X - (restoredWidth / 2.0);
            Top = 0;
        }

        try
        {
            // DragMove runs a modal move loop that returns when the button is released.
            DragMove();
        }
        catch
        {
            // Ignore DragMove timing issues.
        }
    }

    private void MinimizeButton_Click(object sender, RoutedEventArgs e)
    {
        WindowState = WindowState.Minimized;
    }

    private void MaximizeButton_Click(object sender, RoutedEventArgs e)
    {
        ToggleMaximizeRestore();
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void ToggleMaximizeRestore()
    {
        if (WindowState == WindowState.Maximized)
        {
            WindowState = WindowState.Normal;
            return;
        }

        WindowState = WindowState.Maximized;
    }

    private void Window_StateChanged(object sender, EventArgs e)
    {
        // Capping MaxHeight and MaxWidth at the work area keeps a maximized window within that
        // area. Any other state removes the caps by setting them to PositiveInfinity.
        if (WindowState == WindowState.Maximized)
        {
            MaxHeight = SystemParameters.WorkArea.Height;
            MaxWidth = SystemParameters.WorkArea.Width;

            if (MaximizeRestoreButton != null)
            {
                MaximizeRestoreButton.Content = "❐";
            }
        }
        else
        {
            MaxHeight = double.PositiveInfinity;
            MaxWidth = double.PositiveInfinity;

            if (MaximizeRestoreButton != null)
            {
                MaximizeRestoreButton.Content = "□";
            }
        }
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);

        // The hook needs the native window handle, which exists from OnSourceInitialized on. The
        // null-conditional skips the hook if the source is not an HwndSource.
        var source = PresentationSource.FromVisual(this) as HwndSource;
        source?.AddHook(WndProc);
    }

    private nint WndProc(
        nint hwnd,
        int msg,
        nint wParam,
        nint lParam,
        ref bool handled)
    {
        // Edge hit-testing runs only when not maximized, so a maximized window cannot be resized
        // from its edges.
        if (msg == WM_NCHITTEST && WindowState != WindowState.Maximized)
        {
            var hit = HitTestNca(lParam);

            if (hit != IntPtr.Zero)
            {
                // A non-zero code is returned with handled set so Windows uses it. Otherwise
                // handled stays false and default processing continues.
                handled = true;
                return hit;
            }
        }

        handled = false;
        return IntPtr.Zero;
    }

    private nint HitTestNca(nint lParam)
    {
        var pos = GetMousePosition(lParam);

        var width = ActualWidth;
        var height = ActualHeight;

        // Corners are tested before single edges, so a point inside two bands resizes diagonally.
        // For example, at width 800, X 797 is right (797 >= 794) and Y 3 is top, giving
        // HTTOPRIGHT.
        var isLeft = pos.X <= ResizeBorderThickness;
        var isRight = pos.X >= width - ResizeBorderThickness;
        var isTop = pos.Y <= ResizeBorderThickness;
        var isBottom = pos.Y >= height - ResizeBorderThickness;

        if (isLeft && isTop)
        {
            return HTTOPLEFT;
        }

        if (isLeft && isBottom)
        {
            return HTBOTTOMLEFT;
        }

        if (isRight && isTop)
        {
            return HTTOPRIGHT;
        }

        if (isRight && isBottom)
        {
            return HTBOTTOMRIGHT;
        }

        if (isLeft)
        {
            return HTLEFT;
        }

        if (isRight)
        {
            return HTRIGHT;
        }

        if (isTop)
        {
            return HTTOP;
        }

        if (isBottom)
        {
            return HTBOTTOM;
        }

        // Zero means the point lies inside all border bands, letting WndProc fall through to
        // default handling.
        return IntPtr.Zero;
    }

    private Point GetMousePosition(nint lParam)
    {
        // lParam packs screen coordinates as X in the low word and Y in the high word. The short
        // casts keep them signed, so positions on monitors left of or above the primary stay
        // negative.
        var x = (short)((uint)lParam & 0xFFFF);
        var y = (short)(((uint)lParam >> 16) & 0xFFFF);

        // PointFromScreen converts screen pixels to window-relative units, the same units as
        // ActualWidth and ActualHeight in HitTestNca.
        return PointFromScreen(new Point(x, y));
    }
}
