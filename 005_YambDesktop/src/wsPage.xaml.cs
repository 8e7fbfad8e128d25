/*
 * Code-behind for a user control whose constructor only loads the content defined in its XAML.
 */
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using Businnes.Facade;
using Businnes;

namespace YambDesktop
{
    /// <summary>
    /// Interaction logic for wsPage.xaml
    /// </summary>
    public partial class wsPage : UserControl
    {

        public wsPage()
        {
            InitializeComponent();
        }

    }
}
