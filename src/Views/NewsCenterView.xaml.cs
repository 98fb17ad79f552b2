using System.Windows.Controls;

namespace TorveVia.Toolkit.Views;

public partial class NewsCenterView : UserControl
{
    public NewsCenterView()
    {
        // Not created by any shown navigation handler.
        InitializeComponent();
    }
}
