/*
 * Code-behind for a user control that keeps a login flag in step with the cbLogin combo box. The
 * flag starts from whether the first item's content equals the localized "YesUserHaveLogin" text,
 * and it changes when the selection does.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Common;
using AppRes;
using Businnes.Facade;

namespace YambDesktop
{
    /// <summary>
    /// Interaction logic for reportQuestion.xaml
    /// </summary>
    public partial class reportQuestion : UserControl
    {
        public MainWindow mainWindow;
        private bool login;

        public reportQuestion()
        {
            InitializeComponent();

            mainWindow = Application.Current.MainWindow as MainWindow;
            
            SetComboBoxInvalidLabel();
            ComboBoxItem comboBoxItem = (ComboBoxItem)cbLogin.Items[0];
            // Equals compares the item's Content object with the resource string, so the flag
            // starts true only when that content is a matching string.
            login = comboBoxItem.Content.Equals(Resource.GetString("YesUserHaveLogin"));
        }

        
        private static void SetComboBoxInvalidLabel()
        {
        }
        private void cbInvalidQuestion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        private void cbLogin_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 sets the flag to true, and any other index, including -1 when nothing is
            // selected, sets it to false.
            if (cbLogin.SelectedIndex == 0)
                login = true;
            else login = false;
        }
        
    }
}
