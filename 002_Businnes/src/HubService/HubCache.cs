/*
 * Owns the single static HubConnection that GameHub and PlayerHub register their handlers on.
 * Connect builds the connection, attaches both handler sets and the Closed/Reconnected hooks, then
 * starts it. HubLogin stores the token, which lets Reconnected and ProvjeriVezu log in again and
 * rerun PlayerService.AfterLogin. When the connection closes, a rebuild is attempted and the
 * player is logged out if it fails. Stop clears the token first, so the Closed handler that
 * follows goes straight to logout.
 */
using Common;
using Common.Exceptions;
using Businnes.Service;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;

namespace Businnes.HubService
{
    class HubCache
    {
        internal static HubConnection? connection;
        private static string? prijavljeniToken;

        internal static async Task Connect()
        {
            // Connect does nothing unless the connection is missing or Disconnected, so a
            // connecting or reconnecting connection is left alone.
            if (connection != null && connection.State != HubConnectionState.Disconnected)
                return;

            //Automatski reconnect za slučaj kratkih prekida: PC u sleep, promjena WiFi-ja,
            //nestanak veze na nekoliko sekundi.
            connection = new HubConnectionBuilder()
                .WithUrl(GlobalCache.ServerUrl + "/hubs/yamb")
                .AddJsonProtocol(options =>
                {
                    // A null naming policy sends property names exactly as declared, and incoming
                    // names are matched regardless of case.
                    options.PayloadSerializerOptions.PropertyNamingPolicy = null;
                    options.PayloadSerializerOptions.PropertyNameCaseInsensitive = true;
                })
                .WithAutomaticReconnect(new[] { TimeSpan.Zero, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(20) })
                .Build();

            // Handlers and hooks are attached before StartAsync, so no message arrives before its
            // handler exists.
            GameHub.SetHuBMethods();
            PlayerHub.PlayersHubMethods();
            connection.Closed += Connection_Closed;
            connection.Reconnected += Connection_Reconnected;
            try
            {
                await connection.StartAsync();
            }
            catch (Exception ex)
            {
                // Any start failure is rethrown as ExceptionJamb carrying only the original
                // message.
                throw new ExceptionJamb(ex.Message);
            }

            Console.WriteLine("HubCache.Connect: " + connection.ConnectionId);
        }

        internal static async Task HubLogin(string token)
        {
            // The token is stored before Login is invoked, so it is kept even if that call throws.
            prijavljeniToken = token;
            await connection!.InvokeAsync<int>("Login", token);
        }

        //Server je dao novi ConnectionId pa staru grupu igrača ne poznaje više, sve do
        //ponovne prijave.
        static async Task Connection_Reconnected(string? connectionId)
        {
            // Without a stored token there is no one to log in again, so nothing is done.
            if (string.IsNullOrEmpty(prijavljeniToken))
                return;

            try
            {
                await connection!.InvokeAsync<int>("Login", prijavljeniToken);
                await PlayerService.AfterLogin();
            }
            catch (Exception ex)
            {
                // Failures are only logged, and the connection stays up without a login.
                Console.WriteLine("HubCache.Reconnected: " + ex.Message);
            }
        }

        internal static async Task<bool> ProvjeriVezu()
        {
            if (connection != null && connection.State == HubConnectionState.Connected)
                return true;

            if (string.IsNullOrEmpty(prijavljeniToken))
                return false;

            try
            {
                await Connect();
                await connection!.InvokeAsync<int>("Login", prijavljeniToken);
                await PlayerService.AfterLogin();
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("HubCache.ProvjeriVezu: " + ex.Message);
                return false;
            }
        }

        internal static async Task Stop()
        {
            prijavljeniToken = null;
            if (connection != null)
                await connection.StopAsync();
        }

        static async Task Connection_Closed(Exception? exception)
        {
            Console.WriteLine("Hub disconnected" + (exception == null ? "" : ": " + exception.Message));

            // For example, with a stored token, a successful ProvjeriVezu returns early; without
            // one, or when rebuilding fails, LogoutNow runs.
            bool obnovljeno = !string.IsNullOrEmpty(prijavljeniToken);
            if (obnovljeno)
                obnovljeno = await ProvjeriVezu();
            if (obnovljeno)
                return;

            PlayerService.LogoutNow();
        }
    }
}
