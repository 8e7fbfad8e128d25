using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Common;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;

namespace Tests.Server;

/// <summary>A second player for the tests: a plain HttpClient and hub connection beside the Facade's.</summary>
public sealed class RawClient : IAsyncDisposable
{
    public readonly HttpClient Http;
    public readonly HubConnection Hub;
    public string Token;

    public RawClient(string url)
    {
        Http = new HttpClient { BaseAddress = new Uri(url + "/") };
        Hub = new HubConnectionBuilder().WithUrl(url + "/hubs/yamb")
            .AddJsonProtocol(o => o.PayloadSerializerOptions.PropertyNameCaseInsensitive = true).Build();
    }

    /// <summary>POST api/auth/login; the token it answers goes on every later request.</summary>
    public async Task<HttpStatusCode> Login(string nick, string pass)
    {
        var odgovor = await Http.PostAsJsonAsync("api/auth/login", new { nick, pass });
        if (odgovor.Headers.TryGetValues("X-Yamb-Token", out var t))
        {
            Token = t.First();
            Http.DefaultRequestHeaders.Authorization = new("Bearer", Token);
        }
        return odgovor.StatusCode;
    }

    /// <summary>Starts the hub and ties it to the signed-in player; the player's id.</summary>
    public async Task<int> Connect()
    {
        await Hub.StartAsync();
        return await Hub.InvokeAsync<int>("Login", Token);
    }

    /// <summary>POST api/games: this player opens a game in turns (Kombinacija_1, five dice, the three basic columns); its id.</summary>
    public async Task<int> Kreiraj(int igraca, int rangiranost = 1, int sekundi = 60)
    {
        var odgovor = await Http.PostAsJsonAsync("api/games", new { vrstaPoteza = (int)GameTypes.StandardniPotez, playerCount = igraca, ownerId = 0, rangiranost,
            kombinacija = (int)KombinacijaName.Kombinacija_1, brojKockica = 5, vrijemePoPotezu = sekundi, rokZavrsetkaSati = 0, izabraneKolone = new[] { (int)ColumnTyps.OdozgoNaDole, (int)ColumnTyps.Slobodna, (int)ColumnTyps.OdozdoNaGore } });
        odgovor.EnsureSuccessStatusCode();
        return (await odgovor.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("gameId").GetInt32();
    }

    /// <summary>The argument of the next call of this hub method to this client.</summary>
    public Task<T> Next<T>(string method)
    {
        var dosao = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Hub.On<T>(method, x => dosao.TrySetResult(x));
        return dosao.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }

    /// <summary>The arguments of the next call of this hub method to this client, read as the given types.</summary>
    public Task<object[]> Next(string method, params Type[] types)
    {
        var dosao = new TaskCompletionSource<object[]>(TaskCreationOptions.RunContinuationsAsynchronously);
        Hub.On(method, types, (args, _) => { dosao.TrySetResult(args); return Task.CompletedTask; }, null);
        return dosao.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }

    public async ValueTask DisposeAsync()
    {
        await Hub.DisposeAsync();
        Http.Dispose();
    }
}
