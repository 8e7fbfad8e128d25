/*
 * Adds change notification to the checked and enabled state inherited from ColumnTyp, so a bound
 * view updates when either is set. Each setter stores the value and then raises PropertyChanged
 * with the property name, even when the value is unchanged.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace Common
{
    public class ColumnTypClass : ColumnTyp, INotifyPropertyChanged
    {
        [JsonIgnore]
        public override bool IsChecked { get
            {
                return isChecked;
            }
            set
            {
                this.isChecked = value;
                NotifyPropertyChanged("IsChecked");
            }
        }
        [JsonIgnore]
        public override bool IsEnabled { get
            {
                return isEnabled;
            }
            set
            {
                this.isEnabled = value;
                NotifyPropertyChanged("IsEnabled");
            } }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
    }
}
