/*
 * Bindable description of one scoring row: what to display, its name and the columns that belong
 * to it. IsEnabled is the only property that raises PropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Common
{
    public class Kombinacija : INotifyPropertyChanged
    {

        public object DisplayContent { get; set; }
        public KombinacijaName Name { get; set; }
        public List<ColumnTypClass> ListKolona { get; set; } = new List<ColumnTypClass>();

        bool isEnabled = false;
        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                isEnabled = value;
                // Notifies even when the value is unchanged; changes to DisplayContent, Name or
                // ListKolona raise nothing, so bound views won't refresh for them.
                NotifyPropertyChanged("IsEnabled");
            }
        }
        public Kombinacija()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
    }
}
