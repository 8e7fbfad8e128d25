/*
 * Holds one player's profile, cosmetic choices and live status as a bindable object: most setters
 * store the value and then raise PropertyChanged, so views bound to a Player refresh on their own.
 * System.Text.Json attributes keep the session-only and private members, such as email, local
 * status, tokens and premium date, out of serialized output. Tokens and the premium end date have
 * no public setters; callers change them through the two Refresh methods, which report whether
 * anything changed. Each constructor seeds the personal-results list with four zero counters,
 * which LicniRezultatText reads by position.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace Common
{
    public class Player : INotifyPropertyChanged
    {
        public int PlayerId { get; set; }
        private string avatarRef = "1";
        private bool isOnline;
        private bool isFavorite;
        private bool isPlaying;
        private int avatarKind;
        private int avatarFrame;
        private string skinKockice = "Kockice-0";
        private string skinTabela = "tabela-0";
        private string skinEfekti = "efekat-0";
        private string country = "yamb";
        private GameLocalStatuses localStatus;
        private string score = "0 pobjeda, 0 poraza, 0 nezavsenih, 0 prekida";
        private bool isAdmin;
        private int tokenCount;
        private bool isFriend;
        private string nickName;

        public string NickName
        {
            get { return nickName; }
            set
            {
                nickName = value;
                NotifyPropertyChanged(nameof(NickName));
            }
        }
        [JsonIgnore]
        public string EMail { get; set; }
        /// <summary>
        /// Four counters read by index 0 to 3 in LicniRezultatText; the field initializer runs
        /// before every constructor body, so each constructor adds its zeros to a fresh empty list.
        /// </summary>
        private List<int> licniRezultati = new List<int>();

        public Player()
        {
            licniRezultati.Add(0);
            licniRezultati.Add(0);
            licniRezultati.Add(0);
            licniRezultati.Add(0);
        }

        public Player(int id, string nick)
        {
            PlayerId = id;
            // Goes through the property, so the change event fires, though nothing can be
            // subscribed during construction.
            NickName = nick;
            licniRezultati.Add(0);
            licniRezultati.Add(0);
            licniRezultati.Add(0);
            licniRezultati.Add(0);
        }

        public Player(int id, string nick, string email)
        {
            PlayerId = id;
            NickName = nick;
            EMail = email;
            licniRezultati.Add(0);
            licniRezultati.Add(0);
            licniRezultati.Add(0);
            licniRezultati.Add(0);
        }

        [JsonIgnore]
        private DateTime? premionTo { get; set; }
        public bool IsEmailVerified { get; set; } = true;

        public bool IsOnline
        {
            get { return isOnline; }
            set
            {
                isOnline = value;
                NotifyPropertyChanged(nameof(IsOnline));
            }
        }
        public bool IsFavorite
        {
            get { return isFavorite; }
            set
            {
                isFavorite = value;
                NotifyPropertyChanged(nameof(IsFavorite));
            }
        }
        public bool IsPlaying
        {
            get { return isPlaying; }
            set
            {
                isPlaying = value;
                NotifyPropertyChanged(nameof(IsPlaying));
            }
        }
        public int AvatarKind
        {
            get { return avatarKind; }
            set
            {
                avatarKind = value;
                NotifyPropertyChanged(nameof(AvatarKind));
            }
        }
        public string AvatarRef
        {
            get { return avatarRef; }
            set
            {
                avatarRef = value;
                NotifyPropertyChanged(nameof(AvatarRef));
            }
        }
        public int ClubId { get; set; }
        public int AvatarFrame
        {
            get { return avatarFrame; }
            set
            {
                avatarFrame = value;
                NotifyPropertyChanged(nameof(AvatarFrame));
            }
        }
        public string SkinKockice
        {
            get { return skinKockice; }
            set
            {
                skinKockice = value;
                NotifyPropertyChanged(nameof(SkinKockice));
            }
        }
        public string SkinTabela
        {
            get { return skinTabela; }
            set
            {
                skinTabela = value;
                NotifyPropertyChanged(nameof(SkinTabela));
            }
        }
        public string SkinEfekti
        {
            get { return skinEfekti; }
            set
            {
                skinEfekti = value;
                NotifyPropertyChanged(nameof(SkinEfekti));
            }
        }
        public string Country
        {
            get { return country; }
            set
            {
                // Null, empty or whitespace input falls back to the same default as the field, so
                // Country is never blank: setting "  " stores "yamb".
                country = string.IsNullOrWhiteSpace(value) ? "yamb" : value;
                NotifyPropertyChanged(nameof(Country));
            }
        }
        [JsonIgnore]
        public GameLocalStatuses LocalStatus
        {
            get { return localStatus; }
            set
            {
                localStatus = value;
                // Raises the change for DisplayLocalStatus, the text derived from this value, so
                // views bound to that label re-read it.
                NotifyPropertyChanged(nameof(DisplayLocalStatus));
            }
        }

        [JsonIgnore]
        public string DisplayLocalStatus
        {
            get
            {
                // Any status not matched below keeps this fallback label.
                string retVal = "nesto";
                switch (LocalStatus)
                {
                    case GameLocalStatuses.Igra:
                        retVal = "Igra";
                        break;
                    case GameLocalStatuses.Pauzira:
                        retVal = "Pauzira";
                        break;
                    case GameLocalStatuses.Napustio:
                        retVal = "Napustio";
                        break;
                    case GameLocalStatuses.Offline:
                        retVal = "Off line";
                        break;
                    case GameLocalStatuses.Waiting:
                        retVal = "Ceka";
                        break;
                }

                return retVal;
            }
        }
        [JsonIgnore]
        public bool IsAdmin { get { return isAdmin; } }
        [JsonIgnore]
        public int TokenCount { get { return tokenCount; } }
        [JsonIgnore]
        public DateTime? PremionTo { get { return premionTo; } }
        [JsonIgnore]
        public bool IsPramion { get { return premionTo != null ? premionTo > DateTime.Now : false; } }
        [JsonIgnore]
        public bool IsFriend { get { return isFriend; } }
        [JsonIgnore]
        public List<int> LicniRezultati { get { return licniRezultati; } set { licniRezultati = value; } }
        public string LicniRezultatText
        {
            get
            {
                // The localized template receives the four counters in list order as format
                // arguments 0 to 3.
                return string.Format(Lokalizacija.GetString("LicniRezulatTemplate"), licniRezultati[0], licniRezultati[1], licniRezultati[2], licniRezultati[3]);
            }
        }

        [JsonIgnore]
        public string Score
        {
            get { return score; }
            set
            {
                score = value;
                NotifyPropertyChanged(nameof(Score));
            }
        }
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling member's name when no argument is passed. The null
        /// check skips raising when there are no subscribers.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string? property = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Stores the new end date and returns true only when it differs from the current one, null
        /// included. It raises no change event, so IsPramion and PremionTo bindings are not told to
        /// refresh.
        /// </summary>
        public bool RefreshPramionTo(DateTime? pramionTo)
        {
            if (this.premionTo != pramionTo)
            {
                this.premionTo = pramionTo;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true and raises TokenCount only on a real change: with 5 stored, passing 5
        /// returns false; passing 7 stores 7, notifies and returns true.
        /// </summary>
        public bool RefreshTokens(int tokens)
        {
            if (tokens != this.tokenCount)
            {
                this.tokenCount = tokens;
                NotifyPropertyChanged(nameof(TokenCount));
                return true;
            }

            return false;
        }
    }
}
