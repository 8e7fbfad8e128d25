/*
 * Keeps the application's chat tabs in one static observable collection that all methods share, so
 * UI bound to Tabs sees every add and remove. The constructor replaces that collection with one
 * holding a single Global tab at index 0, which AddPlayerChat and AddGameChat rely on. Other
 * methods find or lazily create tabs by message type and context id, so repeated calls reuse one
 * tab per player, club or game, and remove tabs by the same key.
 */
using AppRes;
using Businnes;
using Businnes.Facade;
using Common;
using SkinRender;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace YambDesktop
{
    public sealed class ViewModel
    {
        /// <summary>
        /// Static and null until the first ViewModel is constructed; each construction replaces it,
        /// dropping any tabs that existed.
        /// </summary>
        public static ObservableCollection<MyTabItem> Tabs { get; set; }

        public ViewModel()
        {
            Tabs = new ObservableCollection<MyTabItem>();
            Tabs.Add(new MyTabItem() { Typ = MessageTyp.Global });
        }

        public static void AddSystemNotice(string text)
        {
            // The System tab is created on the first notice, and later notices go to that same
            // tab.
            var tab = Tabs.FirstOrDefault(t => t.Typ == MessageTyp.System);
            if (tab == null)
            {
                tab = new MyTabItem() { Typ = MessageTyp.System };
                Tabs.Add(tab);
            }
            tab.AddSystemText(text);
            // Marks the tab as holding a new message, whether it was just created or already
            // existed.
            tab.SetIsNewMessage(true);
        }

        public static void DeteleTab(MessageTyp typ, int contextId)
        {
            foreach (MyTabItem tabItem in Tabs)
            {
                if (tabItem.Typ == typ && tabItem.ContextId == contextId)
                {
                    // Returning right after Remove ends the loop before the enumerator would see
                    // the changed collection, so only the first matching tab is removed.
                    Tabs.Remove(tabItem);
                    return;
                }
            }
        }
        public static void RemoveMessage(int messageId)
        {
            // Guards calls made before any ViewModel has created the collection.
            if (Tabs == null) return;
            foreach (MyTabItem item in Tabs)
            {
                item.RemoveMessage(messageId);
            }
        }
        public static void DeteleMyGameTab()
        {
            foreach (MyTabItem tabItem in Tabs)
            {
                if (tabItem.Typ == MessageTyp.MyGame)
                {
                    Tabs.Remove(tabItem);
                    return;
                }
            }
        }

        public static void DeteleGameTab(int gameId)
        {
            DeteleTab(MessageTyp.MyGame, gameId);
        }

        public static void OsvjeziZatvaranjePartija()
        {
            foreach (var tabItem in Tabs)
            {
                if (tabItem.Typ == MessageTyp.MyGame)
                {
                    tabItem.OsvjeziZatvaranje();
                }
            }
        }
      
        public static MyTabItem AddPlayerChat(Player player)
        {
            MyTabItem mt;
            // The logged-in player's own chat goes to the tab at index 0, the Global tab from the
            // constructor, instead of a OnePlayer tab.
            if (GlobalCache.Instance.LoggedUser.PlayerId == player.PlayerId)
            {
                // moj chat se uvijek nalazi na prvom mjestu
                mt = Tabs[0];
            }
            else if (Tabs.Any(t => t.Typ == MessageTyp.OnePlayer && t.ContextId == player.PlayerId))
            {
                // Single throws on duplicates; this method adds a OnePlayer tab only when none
                // with that player id exists.
                mt = Tabs.Single(t => t.Typ == MessageTyp.OnePlayer && t.ContextId == player.PlayerId);
            }
            else
            {
                mt = new MyTabItem() { Typ = MessageTyp.OnePlayer, ContextId = player.PlayerId };
                mt.Sagovornik = player;
                Tabs.Add(mt);
            }
            return mt;
        }
        public static MyTabItem AddGameChat(Common.Game game)
        {
            MyTabItem tabItem;
            //mogu imati samo jednu GAME tabu, tako da brišem sve ostale
            foreach (MyTabItem tb in Tabs.Where(t => t.Typ == MessageTyp.MyGame && t.ContextId != game.GameId).ToList())
            {
                // The matching tabs were copied with ToList first, since removing from Tabs while
                // enumerating it directly would throw.
                Tabs.Remove(tb);
            }

            if (Tabs.Any(t => t.Typ == MessageTyp.MyGame && t.ContextId == game.GameId))
            {
                tabItem = Tabs.Single(t => t.Typ == MessageTyp.MyGame && t.ContextId == game.GameId);
            }
            else
            {
                tabItem = new MyTabItem() { Typ = MessageTyp.MyGame, ContextId = game.GameId };
                // Index 1 places the game tab right after the Global tab and needs at least one
                // tab present; e.g., [Global, System] becomes [Global, Game, System].
                Tabs.Insert(1, tabItem);
            }
            return tabItem;
        }
        public static MyTabItem AddClubChat(int clubId, string tag, string ime)
        {
            var tab = Tabs.FirstOrDefault(t => t.Typ == MessageTyp.Club && t.ContextId == clubId);
            if (tab == null)
            {
                tab = new MyTabItem() { Typ = MessageTyp.Club, ContextId = clubId };
                Tabs.Add(tab);
            }
            // Tag and header are overwritten on every call, so an existing tab picks up a renamed
            // club.
            tab.Tag = tag;
            tab.HeaderTip = ime;
            return tab;
        }
        public static void LokalizujTabove()
        {
            if (Tabs == null) return;
            foreach (var tabItem in Tabs)
            {
                tabItem.OsvjeziNaslov();
            }
        }

        public static void SyncKlubTabove(List<Club> moji)
        {
            foreach (var club in moji)
            {
                AddClubChat(club.ClubId, club.Tag, club.Name);
            }

            // Drops club tabs whose id is not in moji, so an empty list removes every club tab;
            // ToList snapshots the matches before removal.
            foreach (var tab in Tabs.Where(t => t.Typ == MessageTyp.Club && !moji.Any(c => c.ClubId == t.ContextId)).ToList())
            {
                Tabs.Remove(tab);
            }
        }
    }
    /// <summary>
    /// Pairs the text shown for a chat line with the Message it came from.
    /// </summary>
    public sealed class ChatLine
    {
        public string Text { get; set; }
        public Message Message { get; set; }
        /// <summary>panelGame's chat template shows the line itself.</summary>
        public override string ToString() => Text;
    }
}
