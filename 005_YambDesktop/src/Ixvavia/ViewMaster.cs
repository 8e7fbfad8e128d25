/*
 * View-model flags for the main screen that bindings read. One settable button flag notifies on
 * change, while two computed properties derive game state from GlobalCache each time they are
 * read. Because the computed properties have no setter, RefreshBtn must be called after the cache
 * changes so bound controls re-query them.
 */
using Businnes;
using Common;
using System.ComponentModel;
using System.Linq;

namespace Ixvavia
{
    public class ViewMaster : INotifyPropertyChanged
    {
        //Glavna
        public bool isEnabledBtnGameCreate = false;
        
       
        //Ostalo
        public event PropertyChangedEventHandler? PropertyChanged;
        private void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        //Glavna
        public bool IsEnabledBtnGameCreate
        {
            get
            {
                return isEnabledBtnGameCreate;
            }
            set
            {
                isEnabledBtnGameCreate = value;
                NotifyPropertyChanged("IsEnabledBtnGameCreate");
            }
        }
     
        public bool IgramJednuPartiju
        {
            get
            {
                return GlobalCache.Instance.MyGame != null;
            }
        }

        public bool ImamOtvorenuIgru
        {
            get
            {
                // LoggedUser must be non-null here, because its PlayerId is compared against each
                // game's owner and opponent list.
                int me = GlobalCache.Instance.LoggedUser.PlayerId;
                bool pramim = GlobalCache.Instance.LoggedUser.IsPramion;
                int postojeceKorespondentne = 0;
                bool imaOnlineIgru = false;

                foreach (Game g in GlobalCache.Instance.Games)
                {
                    // Only Waiting or UToku games count as running.
                    bool uToku = g.Status == GameStatuses.Waiting ||
                                 g.Status == GameStatuses.UToku;

                    bool jesamTu = (g.Owner != null && g.Owner.PlayerId == me) ||
                                   (g.MetaDateListaProtivnika != null && g.MetaDateListaProtivnika.Any(p => p.PlayerId == me));

                    if (uToku && jesamTu)
                    {
                        if (g.JeKorespondentna) postojeceKorespondentne++;
                        else imaOnlineIgru = true;
                    }
                }

                // The current MyGame counts as online even when it is missing from Games or is not
                // in a running status.
                if (GlobalCache.Instance.MyGame != null && !GlobalCache.Instance.MyGame.JeKorespondentna) imaOnlineIgru = true;

                // Worked example: a user with IsPramion true, two running correspondence games and
                // an online game gets false, because 2 is less than 3. A user without it, with one
                // correspondence game and an online game, gets true.
                int limit = pramim ? 3 : 1;
                return imaOnlineIgru && postojeceKorespondentne >= limit;
            }
        }
        public void RefreshBtn()
        {
            NotifyPropertyChanged("ImamOtvorenuIgru");
            NotifyPropertyChanged("IgramJednuPartiju");
        }
    }
}
