/*
 * Code-behind that loads its XAML layout, then binds a new PackageImportViewModel as its data
 * context.
 */
using TorveVia.Toolkit.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace TorveVia.Toolkit.Views;

public partial class PackageImportView : UserControl
{
    public PackageImportView()
    {
        InitializeComponent();
        DataContext = new PackageImportViewModel();
    }
}
