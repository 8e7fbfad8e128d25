using System.Collections.Concurrent;
using AppRes;
using Businnes;
using Businnes.Facade;
using Common;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using YambServer;

namespace Tests.Server;

/// <summary>
/// GlobalCache, the Facade and the hub connection are one per process, so every test that signs in
/// is in this collection and they run one at a time against one server.
/// </summary>
[CollectionDefinition("Server")]
public class ServerCollection : ICollectionFixture<ServerFixture> { }

/// <summary>
/// Starts the stand-in server in this process on a free loopback port, points the client at it and
/// sets what App.OnStartup sets; a thread of its own does the dispatcher's part, and the handlers
/// below do what MainWindow and panelMaster do on the login events.
/// </summary>
public class ServerFixture : IAsyncLifetime
{
    public WebApplication App;
    public Store Store;
    public string Url;
    readonly BlockingCollection<Action> red = new();
    Thread dispatcher;
    TaskCompletionSource prijavaGotova = new();
    /// <summary>The messages the last sign-in got as missed (panelMaster puts them in their tabs).</summary>
    public List<Message> Propustene;
    int odjave;

    public async Task InitializeAsync()
    {
        App = await YambServerApp.Start("http://127.0.0.1:0");
        Url = App.Urls.First();
        Store = App.Services.GetRequiredService<Store>();
        GlobalCache.PostaviServerUrl(Url);

        dispatcher = new Thread(() => { foreach (var a in red.GetConsumingEnumerable()) a(); }) { IsBackground = true };
        dispatcher.Start();
        Lokalizacija.GetString = Resource.GetString;
        Lokalizacija.GetGeometry = Resource.GetGeometryByName;
        UiSync.Invoke = akcija =>
        {
            if (Thread.CurrentThread == dispatcher) { akcija(); return; }
            var gotovo = new TaskCompletionSource();
            red.Add(() => { try { akcija(); gotovo.SetResult(); } catch (Exception ex) { gotovo.SetException(ex); } });
            gotovo.Task.GetAwaiter().GetResult();
        };
        UiSync.Post = akcija => red.Add(akcija);
        GlobalCache.Instance.InternalChanged += (s, e) =>
        {
            switch (e.InternalTyp)
            {
                case InternalEventTyp.LoginPlayerIsSeted: _ = PoslijePrijave(); break;
                case InternalEventTyp.LoginIsEnded: _ = PrijavaZavrsena(); break;
                case InternalEventTyp.LogOffIsEnded: Interlocked.Increment(ref odjave); break;
            }
        };
    }

    // panelMaster.LoginPlayerIsSeted
    async Task PoslijePrijave()
    {
        try { if (!await Facade.Instance.AfterLogin()) prijavaGotova.TrySetException(new Exception("AfterLogin false")); }
        catch (Exception ex) { prijavaGotova.TrySetException(ex); }
    }

    // MainWindow.LoginIsEnded → panelMaster.LoginKlubChatIPropusteno
    async Task PrijavaZavrsena()
    {
        try
        {
            await Facade.Instance.MojiKlubovi();
            Propustene = await Facade.Instance.GetPendingMessages();
            await Facade.Instance.GetPrivateHistory();
            prijavaGotova.TrySetResult();
        }
        catch (Exception ex) { prijavaGotova.TrySetException(ex); }
    }

    /// <summary>panelLogin.btnLogin_Click, then waits until the program would leave the login panel.</summary>
    public async Task SignIn(string nick, string pass)
    {
        prijavaGotova = new();
        await Facade.Instance.Login(nick, pass);
        await prijavaGotova.Task.WaitAsync(TimeSpan.FromSeconds(20));
    }

    /// <summary>
    /// MainWindow.LogOff_Click, then waits until the client has let the hub go: LogOffIsEnded comes
    /// once from Logout and once more when the stopped connection reports itself closed.
    /// </summary>
    public async Task SignOut()
    {
        int prije = odjave;
        Facade.Instance.Logout();
        for (int i = 0; i < 400 && odjave < prije + 2; i++) await Task.Delay(50);
        Assert.Equal(prije + 2, odjave);
    }

    /// <summary>A registered account; with an e-mail it is confirmed through the link the server mailed.</summary>
    public async Task<string> NewAccount(string nick, string pass, string email = null)
    {
        Assert.StartsWith("ok", await Facade.Instance.SavePlayer(new Player(0, nick, email), pass, null, "sr"));
        if (email != null) await OpenLink(email);
        return nick;
    }

    /// <summary>Waits until the condition holds, looking every 50 ms, at most puta times (200: ten seconds); then asserts it.</summary>
    public static async Task Cekaj(Func<bool> uslov, int puta = 200)
    {
        for (int i = 0; i < puta && !uslov(); i++) await Task.Delay(50);
        Assert.True(uslov());
    }

    /// <summary>The payload of the next hub event of this kind (that meets the condition) that GlobalCache hands on to MainWindow.</summary>
    public static Task<object> Dogadjaj(RefreshEventTyp typ, Func<object, bool> uslov = null)
    {
        var dosao = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
        GlobalCache.MyEventHandler h = null;
        h = (s, e) =>
        {
            if (e.EventTyp != typ || uslov != null && !uslov(s)) return;
            GlobalCache.Instance.SomethingChanged -= h;
            dosao.TrySetResult(s);
        };
        GlobalCache.Instance.SomethingChanged += h;
        return dosao.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }

    /// <summary>Another player (RawClient): a new account, signed in with its hub; his id.</summary>
    public async Task<(RawClient Klijent, int Id)> Igrac(string nick, string email = null)
    {
        await NewAccount(nick, "sifra1", email);
        var klijent = new RawClient(Url);
        await klijent.Login(nick, "sifra1");
        return (klijent, await klijent.Connect());
    }

    /// <summary>Opens the link of the last mail to the address, as its reader would.</summary>
    public async Task<string> OpenLink(string email)
    {
        string tekst = Store.Posta(email).Last().Text;
        using var http = new HttpClient();
        var odgovor = await http.GetAsync(tekst[tekst.IndexOf("http")..]);
        odgovor.EnsureSuccessStatusCode();
        return await odgovor.Content.ReadAsStringAsync();
    }

    public async Task DisposeAsync()
    {
        await App.StopAsync();
        red.CompleteAdding();
    }
}
