/*
 * Receives real-time game events from the server over the shared HubCache.connection and sends
 * player actions back on it. Incoming handlers mostly forward their arguments to
 * GlobalCache.Instance.SomethingRefresh, packing several values into an object[], List<int> or
 * KeyValuePair that listeners read by position. Table-state and status handlers call
 * ProvjeriVerziju first, and table state goes through StoStanje before its refresh is raised.
 * SetHuBMethods must run on a freshly built connection before it starts. Outgoing calls proceed
 * only while the connection is Connected.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Common;
using Common.Exceptions;
using Businnes.Service;
using Businnes.Sto;
using System.Threading.Tasks;

namespace Businnes.HubService
{
    public static class GameHub
    {
        /// <summary>
        /// Remembers the last player-list subscription choice so ObnoviPretplate can repeat it on a
        /// new connection.
        /// </summary>
        private static bool gledamSpisakIgraca;

        internal static void SetHuBMethods()
        {
            // With nameof, the server event name is the C# method name, so renaming any of these
            // handlers also changes the event they listen to.
            HubCache.connection!.On<Game>(nameof(NewGameAdded), NewGameAdded);
            HubCache.connection!.On<int, int>(nameof(RemovePlayerFromGame), RemovePlayerFromGame);
            HubCache.connection!.On<int, int, int, GameHasPlayer>(nameof(ProtivnikInOneGameAdded), ProtivnikInOneGameAdded);
            // These registrations use literal event names that differ from the handler names, so
            // renaming those handlers does not change the subscription.
            HubCache.connection!.On<int, int>("GameStatusChanged", GameStatusChenged);
            HubCache.connection!.On<int, int, int, int>("LocalStatusChenged", GameLocalStatusChenged);
            HubCache.connection!.On<int, List<GameHasPlayer>>("PlayersPoReduChanged", EditGamePlayersPoReduChanged);
            HubCache.connection!.On<Move, StanjeStola, int>(nameof(MoveIsPlayed), MoveIsPlayed);
            HubCache.connection!.On<StanjeStola, int>(nameof(StanjeStolaChanged), StanjeStolaChanged);
            HubCache.connection!.On<int, int, DateTime?>(nameof(AbsenceDeadline), AbsenceDeadline);
            HubCache.connection!.On<int>(nameof(KockiceZakljucane), KockiceZakljucane);
            // The type arguments must follow the order and types of the arguments the server
            // sends, here game id, player id, values, locked flags and roll count.
            HubCache.connection!.On<int, int, int[], bool[], int>(nameof(DiceRolled), DiceRolled);
            HubCache.connection!.On<int, string>(nameof(RewardNotice), RewardNotice);
            HubCache.connection!.On<int>(nameof(BotCheckRequired), BotCheckRequired);
            HubCache.connection!.On<int>(nameof(PredajaPonuda), PredajaPonuda);
            HubCache.connection!.On<int>(nameof(MessageHidden), MessageHidden);
            HubCache.connection!.On<List<GameNapredak>>(nameof(LobiNapredak), LobiNapredak);
        }

        //Zbirno stanje partija koje stoje u lobiju.
        public static void LobiNapredak(List<GameNapredak> napredak)
        {
            // A null or empty list returns early, so neither the UI delegate nor the internal
            // refresh runs.
            if (napredak == null || napredak.Count == 0) return;

            // The per-game progress updates are passed as a delegate to UiSync.Invoke, while the
            // refresh below runs after that call returns.
            UiSync.Invoke.Invoke(() =>
            {
                // Entries whose GameId matches no game in the snapshot are skipped by the
                // null-conditional call.
                foreach (var n in napredak)
                    GlobalCache.Instance.SnimakPartija()
                        .FirstOrDefault(g => g.GameId == n.GameId)?.PostaviNapredak(n.Odigrano, n.Ukupno);
            });

            GlobalCache.Instance.InternalgRefresh(InternalEventTyp.LobiNapredak, napredak);
        }

        #region Connect
        public static async Task LobiPrisustvo(bool uLobiju)
        {
            // For example, true sends "UdjiULobi" and false sends "IzadjiIzLobija", with no
            // arguments.
            await PozoviHub(uLobiju ? "UdjiULobi" : "IzadjiIzLobija");
        }

        public static async Task SpisakIgracaPrisustvo(bool gledam)
        {
            // The flag is stored before the call, so even when PozoviHub skips the send while
            // disconnected, ObnoviPretplate still resends the subscription later.
            gledamSpisakIgraca = gledam;
            await PozoviHub(gledam ? "UdjiUSpisakIgraca" : "IzadjiIzSpiskaIgraca");
        }

        //Nova veza sa serverom nema pretplate koje su živjele na staroj, pa se obnavljaju.
        internal static async Task ObnoviPretplate()
        {
            // Of the presence calls here, only the player-list subscription is replayed; lobby and
            // club presence are not.
            if (gledamSpisakIgraca) await PozoviHub("UdjiUSpisakIgraca");
        }

        public static async Task KlubPrisustvo(int clubId, bool gledam)
        {
            await PozoviHub(gledam ? "GledamKlub" : "NeGledamKlub", clubId);
        }

        static async Task PozoviHub(string metoda, params object[] args)
        {
            // While there is no connection or it is not Connected, the call is dropped silently
            // and no error reaches the caller.
            if (HubCache.connection == null || HubCache.connection.State != HubConnectionState.Connected)
                return;
            // The params array is sent as the argument list; for KlubPrisustvo it holds just
            // clubId.
            await HubCache.connection.InvokeCoreAsync(metoda, args);
        }
        #endregion

        #region Player events, zove server
        public static void MessageHidden(int messageId)
        {
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.MessageHidden, messageId);
        }

        public static void BotCheckRequired(int gameId)
        {
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.BotCheckRequired, gameId);
        }

        public static void PredajaPonuda(int gameId)
        {
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.PredajaPonuda, gameId);
        }

        public static void RewardNotice(int gameId, string text)
        {
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.RewardNotice,
                new KeyValuePair<int, string>(gameId, text));
        }

        public static void KockiceZakljucane(int gameId)
        {
            // The lock is recorded in StoStanje before the refresh, so listeners already see the
            // locked state.
            StoStanje.ZakljucajKockice(gameId);
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.StanjeStolaChanged, gameId);
        }

        public static void StanjeStolaChanged(StanjeStola stanje, int verzija)
        {
            if (stanje == null) return;
            // The version is checked before the state is applied and the refresh is raised.
            GlobalCache.Instance.ProvjeriVerziju(stanje.GameId, verzija);
            PrimijeniStanje(stanje);
        }

        static void PrimijeniStanje(StanjeStola stanje)
        {
            StoStanje.Primijeni(stanje);
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.StanjeStolaChanged, stanje.GameId);

            // With no deadlines, only the table refresh is raised.
            if (stanje.Rokovi == null) return;
            // Each deadline entry raises its own MoveDeadlineChanged event with the payload game
            // id, player id and deadline.
            foreach (var rok in stanje.Rokovi)
                GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.MoveDeadlineChanged,
                    new object[] { stanje.GameId, rok.PlayerId, rok.Rok });
        }

        public static async Task Baci(int gameId, bool[] zadrzane)
        {
            // Unlike Najavi and the Send methods, which return quietly, a roll without a
            // connection throws an ExceptionJamb carrying the localized message or the built-in
            // fallback.
            if (HubCache.connection == null || HubCache.connection.State != HubConnectionState.Connected)
                throw new ExceptionJamb(Lokalizacija.GetString("MsgNemaVeze") ?? "Nema veze sa serverom.");
            await HubCache.connection.InvokeAsync("Baci", gameId, zadrzane);
        }

        public static async Task Najavi(int gameId, RowTyps red)
        {
            if (HubCache.connection == null || HubCache.connection.State != HubConnectionState.Connected)
                return;
            // The row is sent as its integer enum value.
            await HubCache.connection.InvokeAsync("Najavi", gameId, (int)red);
        }


        public static async Task SendOdabranPotez(int gameId, int playerId, bool odabran)
        {
            if (HubCache.connection != null && HubCache.connection.State == HubConnectionState.Connected)
                await HubCache.connection.InvokeAsync("OdabranPotez", gameId, playerId, odabran);
        }

        public static async Task SendIstekaoRok(int gameId)
        {
            if (HubCache.connection != null && HubCache.connection.State == HubConnectionState.Connected)
                await HubCache.connection.InvokeAsync("IstekaoRok", gameId);
        }


        public static void DiceRolled(int gameId, int playerId, int[] values, bool[] locked, int brojBacanja)
        {
            // The roll is recorded in StoStanje only when it belongs to the logged-in player; the
            // refresh is raised for every roll.
            if (GlobalCache.Instance.LoggedUser != null && GlobalCache.Instance.LoggedUser.PlayerId == playerId)
                StoStanje.ZabiljeziMojeBacanje();
            GlobalCache.Instance.SomethingRefresh(
                RefreshEventTyp.DiceRolled, new object[] { gameId, playerId, values, locked, brojBacanja });
        }

        public static void AbsenceDeadline(int gameId, int playerId, DateTime? deadlineUtc)
        {
            GlobalCache.Instance.SomethingRefresh(
                RefreshEventTyp.AbsenceDeadline, new object[] { gameId, playerId, deadlineUtc });
        }


        public static void NewGameAdded(Game newGame)
        {
            if (newGame == null) return;
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.NewGameAdded, newGame);
        }

        public static void ProtivnikInOneGameAdded(int gameId, int playerId, int poRedu, GameHasPlayer ucesnik)
        {
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.ProtivnikInOneGameAdded, new object[] { gameId, playerId, poRedu, ucesnik });
        }


        public static void RemovePlayerFromGame(int gameId, int playerId)
        {
            // Listeners read this list by position: index 0 is the game id and index 1 is the
            // player id.
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.RemovePlayerFromGame, new List<int>() { gameId, playerId });
        }

        public static void GameStatusChenged(int gameId, int newStatus)
        {
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.GameStatusChenged, new List<int>() { gameId, newStatus });
        }

        public static void GameLocalStatusChenged(int gameId, int playerId, int newStatus, int verzija)
        {
            // The version check precedes the refresh; the list order is game id, player id, new
            // status.
            GlobalCache.Instance.ProvjeriVerziju(gameId, verzija);
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.GameLocalStatusChenged, new List<int>() { gameId, playerId, newStatus }); 
        }

        public static void EditGamePlayersPoReduChanged(int gameId, List<GameHasPlayer> playersInGame)
        {
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.PlayersPoReduChanged, new KeyValuePair<int, List<GameHasPlayer>>(gameId, playersInGame));
        }
        public static void MoveIsPlayed(Move newMove, StanjeStola stanje, int verzija)
        {
            // A null move also discards any accompanying table state.
            if (newMove == null) return;
            GlobalCache.Instance.ProvjeriVerziju(newMove.GameId, verzija);

            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.MoveIsPlayed, newMove);
            // The state is applied after the move refresh, so listeners get MoveIsPlayed before
            // StanjeStolaChanged.
            if (stanje != null)
                PrimijeniStanje(stanje);
        }
        #endregion

    }
}
