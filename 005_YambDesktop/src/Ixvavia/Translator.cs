/*
 * Serves localized text to bindings through a singleton indexer keyed by resource name. Invalidate
 * raises PropertyChanged with a null name, which makes WPF re-read every binding on the object,
 * including the indexer ones.
 */
using System.ComponentModel;

namespace Ixvavia
{
    public class Translator : INotifyPropertyChanged
    {
        public static Translator Instance { get; } = new Translator();

        public string this[string text]
        {
            get
            {
                return AppRes.Resource.GetString(text);
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        // Ovo da pritiskom na dugme osvježiš jezik (opciono)
        public void Invalidate()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }
    }
}
