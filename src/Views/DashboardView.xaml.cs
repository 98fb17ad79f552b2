/*
 * Code-behind for a view whose content comes entirely from its XAML.
 */
using System.Windows.Controls;

namespace TorveVia.Toolkit.Views;

public partial class DashboardView : UserControl
{
    public DashboardView()
    {
        InitializeComponent();
    }
}
