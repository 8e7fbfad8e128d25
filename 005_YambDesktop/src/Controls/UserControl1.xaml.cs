using System.Windows.Controls;

namespace YambDesktop.Controls;

/// <summary>
/// Interaction logic for UserControl1.xaml
/// </summary>
public partial class UserControl1 : UserControl
{
    /// <summary>
    /// InitializeComponent is called, so the XAML content loads.
    /// </summary>
    public UserControl1()
    {
        InitializeComponent();
    }
}
