/*
 * Wires server-pushed SignalR events about players, messages, game and club invites and club
 * changes into the client's shared GlobalCache. PlayersHubMethods registers one handler per event
 * name on HubCache.connection, and each handler forwards its arguments to
 * GlobalCache.Instance.SomethingRefresh tagged with a RefreshEventTyp value. Single values go
 * through as they are, and several arguments are packed into an object[] in parameter order, so
 * subscribers must unpack by position. Only ClubTagChanged writes cache state itself, and
 * PramionToChanged converts its time before forwarding.
 */
using Businnes.Service;
using Common;
using Microsoft.AspNetCore.SignalR.Client;
using System;

namespace Businnes.HubService
{
    public static class PlayerHub
    {
        /// <summary>
        /// Must run after HubCache.connection is created; events that arrive before their handler
        /// is registered are not delivered. Calling it twice adds a second handler per name, so
        /// each event would be forwarded twice.
        /// </summary>
        internal static void PlayersHubMethods()
        {
            // Each On<...> type list must match the count and types of arguments the server sends
            // under that name, or the call cannot be bound to the handler.
            HubCache.connection.On<Player>("UpdateOnline", AddOnlinePlayerInList);
            HubCache.connection.On<int>("UpdateIsOffLine", RemoveOfflinePlayerFromList);
            HubCache.connection.On<int, bool>("UpdatePlaying", PlayingChanged);
            HubCache.connection.On<int, int, string, int>("UpdateAvatar", AvatarChanged);
            HubCache.connection.On<int, string>("UpdateNick", NickChanged);
            HubCache.connection.On<int, string>("UpdateCountry", CountryChanged);
            HubCache.connection.On<int, string, string, string>("UpdateSkin", SkinChanged);
            HubCache.connection.On<DateTime?>("UpdatePramionTo", PramionToChanged);
            HubCache.connection.On<int>("UpdateTokens", TokenNumberChanged);
            HubCache.connection.On<Message>("MessageAdded", MessageToAdded);
            HubCache.connection.On<int, string, int>("GameInvite", GameInvite);
            HubCache.connection.On<int, string, string>("ClubInvite", ClubInvite);
            HubCache.connection.On<int>("ClubChanged", ClubChanged);
            HubCache.connection.On<int, bool>("ClubRequestResolved", ClubRequestResolved);
            HubCache.connection.On<int>("ClubPendingChanged", ClubPendingChanged);
            HubCache.connection.On<int>("ClubMemberRemoved", ClubMemberRemoved);
            HubCache.connection.On<int, int>("ClubRoleChanged", ClubRoleChanged);
            // The only event with no arguments, so ClubMembershipChanged raises its refresh with a
            // null payload.
            HubCache.connection.On("ClubMembershipChanged", ClubMembershipChanged);
            HubCache.connection.On<int>("ClubDeleted", ClubDeleted);
            HubCache.connection.On<int, string, string, string, int, string>("ClubTagChanged", ClubTagChanged);
            HubCache.connection.On<string>("SystemNotice", SystemNotice);
            HubCache.connection.On<int, int>("ClubQuestReward", ClubQuestReward);
        }

        public static void SystemNotice(string text)
        {
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.SystemNotice, text);
        }

        public static void ClubQuestReward(int clubId, int tokeni)
        {
            // Payload order is clubId then tokeni; subscribers read it by index.
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.ClubQuestReward, new object[] { clubId, tokeni });
        }

        public static void ClubInvite(int clubId, string clubName, string clubTag)
        {
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.ClubInvite, new object[] { clubId, clubName, clubTag });
        }
        public static void ClubChanged(int clubId)
        {
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.ClubChanged, clubId);
        }
        public static void ClubRequestResolved(int clubId, bool prihvacen)
        {
            // The object[] boxes the bool, so subscribers must cast element 1 back to bool.
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.ClubRequestResolved, new object[] { clubId, prihvacen });
        }
        public static void ClubPendingChanged(int clubId)
        {
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.ClubPendingChanged, clubId);
        }
        public static void ClubMemberRemoved(int clubId)
        {
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.ClubMemberRemoved, clubId);
        }
        public static void ClubRoleChanged(int clubId, int novaUloga)
        {
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.ClubRoleChanged, new object[] { clubId, novaUloga });
        }
        public static void ClubMembershipChanged()
        {
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.ClubMembershipChanged, null);
        }
        public static void ClubDeleted(int clubId)
        {
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.ClubDeleted, clubId);
        }
        /// <summary>
        /// Its argument order must match the UpdateClubTag-style registration above: tag, color,
        /// text color, avatar kind, avatar ref.
        /// </summary>
        public static void ClubTagChanged(int clubId, string tag, string tagColor, string tagTextColor, int avatarKind, string avatarRef)
        {
            // cache tagova je u memoriji — ažuriraj odmah, a event obavesti otvorene ekrane
            GlobalCache.Instance.ClubTagovi[clubId] = new ClubTagInfo
            {
                Tag = tag,
                Color = tagColor,
                TextColor = string.IsNullOrWhiteSpace(tagTextColor) ? "#FFFFFFFF" : tagTextColor,
                AvatarKind = avatarKind,
                AvatarRef = avatarRef
            };
            // The cache entry is written first so any screen reacting to this event already reads
            // the new tag for clubId.
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.ClubTagChanged, clubId);
        }

        public static void GameInvite(int inviterId, string inviterNick, int gameId)
        {
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.GameInvite, new object[] { inviterId, inviterNick, gameId });
        }

        public static void AddOnlinePlayerInList(Player player)
        {
            // A null player is dropped so subscribers never receive a null AddOnePlayer payload.
            if (player == null)
            {
                return;
            }

            // The flag is set here because receiving UpdateOnline is itself the sign that the
            // player is online, whatever the sent object held.
            player.IsOnline = true;
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.AddOnePlayer, player);
        }

        public static void RemoveOfflinePlayerFromList(int playerId)
        {
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.RemoveOnePlayer, playerId);
        }

        // U partiji / dostupan za igru
        public static void PlayingChanged(int playerId, bool uPartiji)
        {
            // Payload is { playerId, uPartiji }; true means the player is in a game.
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.PlayingChanged, new object[] { playerId, uPartiji });
        }

        // Igrač je promenio avatar/okvir
        public static void AvatarChanged(int playerId, int kind, string avatarRef, int frame)
        {
            // Payload order is playerId, kind, avatarRef, frame, matching the four UpdateAvatar
            // arguments.
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.AvatarChanged, new object[] { playerId, kind, avatarRef, frame });
        }

        // Igrač je promenio nick
        public static void NickChanged(int playerId, string nick)
        {
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.NickChanged, new object[] { playerId, nick });
        }

        // Igrač je promenio državu
        public static void CountryChanged(int playerId, string country)
        {
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.CountryChanged, new object[] { playerId, country });
        }

        // Igrač je promenio skinove (kockice/tabela/efekti)
        public static void SkinChanged(int playerId, string kockice, string tabela, string efekti)
        {
            // Payload keeps the three skin strings in order kockice, tabela, efekti after
            // playerId.
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.SkinChanged, new object[] { playerId, kockice, tabela, efekti });
        }

        public static void PramionToChanged(DateTime? newPramionTo)
        {
            // vreme se dalje obrađuje u lokalnom vremenu
            if (newPramionTo.HasValue)
            {
                // ToLocalTime converts a Utc value, treats an Unspecified kind as UTC, and leaves
                // a Local value unchanged.
                newPramionTo = newPramionTo.Value.ToLocalTime();
            }

            // A null value is forwarded as a null payload, so subscribers must handle the missing
            // date.
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.PramionToChanged, newPramionTo);
        }

        public static void TokenNumberChanged(int newTokens)
        {
            // The new total is forwarded as a single boxed int, not a difference.
            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.TokenNumberChanged, newTokens);
        }

        public static void MessageToAdded(Message message)
        {
            // A null message is ignored so the MessageAdded refresh always carries a message.
            if (message == null)
            {
                return;
            }

            GlobalCache.Instance.SomethingRefresh(RefreshEventTyp.MessageAdded, message);
        }


    }
}
