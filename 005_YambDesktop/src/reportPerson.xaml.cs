/*
 * Code-behind for a user control whose constructor loads its XAML content and stores the main
 * window and the shared Facade instance in public fields.
 */
using System.Windows;
using System.Windows.Controls;
using Common;
using AppRes;
using Businnes.Facade;

namespace YambDesktop
{
    /// <summary>
    /// Interaction logic for reportPerson.xaml
    /// </summary>
    public partial class reportPerson : UserControl
    {
        /// <summary>
        /// The as cast leaves this null when the application's main window is not a MainWindow.
        /// </summary>
        public MainWindow mainWindow;
        public Facade interfaceGame;
        public reportPerson()
        {
            InitializeComponent();
            this.interfaceGame = Facade.Instance;
            mainWindow = Application.Current.MainWindow as MainWindow;
            SetComboBoxInvalidLabel();
        }

      
        private static void SetComboBoxInvalidLabel()
        {
        }
    }
}
