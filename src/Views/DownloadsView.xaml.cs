/*
 * Loads the downloads layout and binds it to its own new DownloadsViewModel.
 */
using System.Windows.Controls;
using TorveVia.Toolkit.ViewModels;

namespace TorveVia.Toolkit.Views;

public partial class DownloadsView : UserControl
{
    public DownloadsView()
    {
        InitializeComponent();
        DataContext = new DownloadsViewModel();
    }
}
