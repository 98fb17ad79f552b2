/*
 * Code-behind that loads its XAML layout, then binds a new PackageBuilderViewModel as its data
 * context.
 */
using TorveVia.Toolkit.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace TorveVia.Toolkit.Views;

public partial class PackageBuilderView : UserControl
{
    public PackageBuilderView()
    {
        InitializeComponent();
        DataContext = new PackageBuilderViewModel();
    }
}
