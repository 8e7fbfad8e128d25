using AppRes;
using Businnes;
using Businnes.Facade;
using Common;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace YambDesktop
{
    /// <summary>
    /// One chat tab (global, game, private, system or club) as the two TabControls show it:
    /// panelMaster binds Title and Chats, panelGame binds Header and Messages. Both lists are the
    /// same ChatLine collection, so a line and its report menu work in either panel.
    /// </summary>
    public sealed class MyTabItem : INotifyPropertyChanged
    {
        private bool isNewMessage;
        private string tag;
        private Player sagovornik;

        public MessageTyp Typ { get; set; }
        /// <summary>Game id, the other player's id or the club id; 0 for the global and system tabs.</summary>
        public int ContextId { get; set; }
        /// <summary>Club name, shown as the club tab's tooltip.</summary>
        public string HeaderTip { get; set; }

        public Player Sagovornik
        {
            get { return sagovornik; }
            set { sagovornik = value; OsvjeziNaslov(); }
        }

        /// <summary>Club tag; the club tab's title.</summary>
        public string Tag
        {
            get { return tag; }
            set { tag = value; OsvjeziNaslov(); }
        }

        public ObservableCollection<ChatLine> Chats { get; } = new ObservableCollection<ChatLine>();
        public ObservableCollection<ChatLine> Messages => Chats;

        /// <summary>A tab with unread lines is marked with a dot before its name.</summary>
        public string Title => (isNewMessage ? "● " : "") + Naziv();
        public string Header => Title;

        /// <summary>
        /// The global tab always stays; the game tab stays while its game is the own or the
        /// watched one.
        /// </summary>
        public bool MozeZatvoriti
        {
            get
            {
                if (Typ == MessageTyp.Global) return false;
                if (Typ != MessageTyp.MyGame) return true;
                GlobalCache gc = GlobalCache.Instance;
                return (gc.MyGame == null || gc.MyGame.GameId != ContextId)
                    && (gc.SpectatingGame == null || gc.SpectatingGame.GameId != ContextId);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Javi(string ime) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(ime));

        private string Naziv()
        {
            switch (Typ)
            {
                case MessageTyp.OnePlayer:
                    return string.IsNullOrEmpty(sagovornik?.NickName) ? ContextId.ToString() : sagovornik.NickName;
                case MessageTyp.Club:
                    return string.IsNullOrEmpty(tag) ? ContextId.ToString() : "[" + tag + "]";
                case MessageTyp.MyGame:
                    return (Resource.GetString("Tab" + Typ) ?? "Partija") + " " + ContextId;
                default:
                    return Resource.GetString("Tab" + Typ) ?? Typ.ToString();
            }
        }

        /// <summary>
        /// Adds a received or sent message; false when a message with the same server id is
        /// already in the tab. A message without a nick gets its sender's nick.
        /// </summary>
        public bool AddChatText(Message message)
        {
            if (message.MessageId != 0 && Chats.Any(c => c.Message != null && c.Message.MessageId == message.MessageId))
                return false;
            if (string.IsNullOrEmpty(message.Nick) && message.PlayerId > 0)
            {
                Player ja = GlobalCache.Instance.LoggedUser;
                message.Nick = ja != null && ja.PlayerId == message.PlayerId
                    ? ja.NickName
                    : Facade.Instance.GetPlayer(message.PlayerId)?.NickName;
            }
            Chats.Add(new ChatLine { Text = message.Nick + ": " + message.Msg, Message = message });
            return true;
        }

        /// <summary>A notice line with no sender; it cannot be reported.</summary>
        public void AddSystemText(string text)
        {
            string nick = Resource.GetString("Tab" + MessageTyp.System) ?? "Sistem";
            Chats.Add(new ChatLine { Text = nick + ": " + text, Message = new Message { Nick = nick, Msg = text } });
        }

        public void SetIsNewMessage(bool isNew)
        {
            if (isNewMessage == isNew) return;
            isNewMessage = isNew;
            OsvjeziNaslov();
        }

        public void RemoveMessage(int messageId)
        {
            foreach (ChatLine line in Chats.Where(c => c.Message != null && c.Message.MessageId == messageId).ToList())
                Chats.Remove(line);
        }

        public void ChatsDelete()
        {
            Chats.Clear();
        }

        public void OsvjeziZatvaranje()
        {
            Javi(nameof(MozeZatvoriti));
        }

        /// <summary>Rebuilds the title, e.g. after a language change.</summary>
        public void OsvjeziNaslov()
        {
            Javi(nameof(Title));
            Javi(nameof(Header));
        }
    }
}
