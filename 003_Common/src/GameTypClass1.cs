/*
 * Declares no members: a VrstaPoteza also marked as INotifyPropertyChanged.
 */
using System.ComponentModel;

namespace Common
{
    public class GameTypClass1 : VrstaPoteza, INotifyPropertyChanged
    {
    }
}
