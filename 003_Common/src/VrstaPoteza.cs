/*
 * Pairs a game type with a display name and an enabled flag for binding. Setting either property
 * raises PropertyChanged for it. RefreshName re-raises the Name notification without changing the
 * value, so bound views read it again.
 */
using System.ComponentModel;

namespace Common
{
    public class VrstaPoteza:INotifyPropertyChanged
    {
        public GameTypes Typ { get; set; }
        string name = "";
        public string Name
        {
            get { return name; }
            set { name = value; NotifyPropertyChanged("Name"); }
        }
        /// <summary>
        /// Writing this internal field directly instead of through IsEnabled raises no
        /// notification.
        /// </summary>
        internal bool isEnabled = true;
        public bool IsEnabled
        {
            get { return isEnabled; }
            set { isEnabled = value; NotifyPropertyChanged("IsEnabled"); }
        }
        public event PropertyChangedEventHandler? PropertyChanged;
        private void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
        public void RefreshName()
        {
            NotifyPropertyChanged("Name");
        }
    }
}
