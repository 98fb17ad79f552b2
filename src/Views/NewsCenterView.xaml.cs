using System.Windows.Controls;

namespace TorveVia.Toolkit.Views;

public partial class NewsCenterView : UserControl
{
    public NewsCenterView()
    {
        // No navigation handler creates it; the News Center button opens the news page in the browser.
        InitializeComponent();
    }
}
