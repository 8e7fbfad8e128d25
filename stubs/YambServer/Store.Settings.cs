// Part of the YambServer stand-in (see Program.cs): each player's settings (SettingsEnum number ->
// text), as the client stores them; registration keeps the chosen language here.
namespace YambServer;

public partial class Store
{
    readonly Dictionary<int, Dictionary<int, string>> podesavanja = new();

    public Dictionary<int, string> Settings(int playerId)
    {
        lock (gate) return podesavanja.TryGetValue(playerId, out var p) ? new(p) : new();
    }

    public void SaveSetting(int playerId, int key, string value)
    {
        lock (gate)
        {
            if (!podesavanja.TryGetValue(playerId, out var p)) podesavanja[playerId] = p = new();
            p[key] = value;
        }
    }
}
