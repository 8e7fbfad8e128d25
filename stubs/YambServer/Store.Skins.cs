// Part of the YambServer stand-in (see Program.cs): skins, frames and avatars. The
// catalogues are settings: Shop:Skinovi:{tip} (id, price in tokens, days; price 0 = free for all)
// with the skin's own file wwwroot/skins/{tip}/{id}.json, and Shop:Ramovi (frames). What a player
// bought is owned for the days bought (0 = for good); equipping or saving is told to every
// signed-in player.
namespace YambServer;

public partial class Store
{
    public record Ponuda(string Id, int Cijena = 0, int Trajanje = 0, int Debljina = 0);

    // (player, "tip/id" or "ram/n") -> owned until (null = for good); uploaded avatars
    readonly Dictionary<(int, string), DateTime?> posjed = new();
    readonly Dictionary<string, byte[]> uploadi = new();
    readonly Dictionary<int, List<string>> mojiAvatari = new();

    public List<Ponuda> Skinovi(string tip) => config.GetSection("Shop:Skinovi:" + tip).Get<List<Ponuda>>() ?? new();

    public List<Ponuda> Ramovi() => config.GetSection("Shop:Ramovi").Get<List<Ponuda>>() ?? new();

    /// <summary>Owned, and until when (null = for good).</summary>
    public bool Posjeduje(int playerId, string stvar, out DateTime? istice)
    {
        lock (gate) return posjed.TryGetValue((playerId, stvar), out istice) && !(istice <= DateTime.UtcNow);
    }

    /// <summary>200; 409 when it is already owned for good; 402 for too few tokens. Days bought add to days held.</summary>
    public async Task<int> Kupi(int playerId, string stvar, Ponuda p)
    {
        bool imam = Posjeduje(playerId, stvar, out var istice);
        if (imam && istice == null) return 409;
        if (!await Potrosi(playerId, p.Cijena)) return 402;
        lock (gate)
            posjed[(playerId, stvar)] = p.Trajanje == 0 ? null : (imam ? istice.Value : DateTime.UtcNow).AddDays(p.Trajanje);
        return 200;
    }

    /// <summary>The player now shows this skin, and every signed-in player hears it (UpdateSkin).</summary>
    public Task Opremi(int playerId, string tip, string id)
    {
        Common.Player p;
        lock (gate)
        {
            p = accounts[playerId].Player;
            if (tip == "kockice") p.SkinKockice = id;
            else if (tip == "tabela") p.SkinTabela = id;
            else p.SkinEfekti = id;
        }
        return NotifySignedIn("UpdateSkin", playerId, p.SkinKockice, p.SkinTabela, p.SkinEfekti);
    }

    /// <summary>Keeps the image and gives back its ref, after the price is paid; null for too few tokens.</summary>
    public async Task<string> UploadAvatar(int playerId, byte[] slika)
    {
        if (!await Potrosi(playerId, config.GetValue("Shop:CijenaUploadAvatara", 0))) return null;
        string avatarRef = playerId + "-" + NewId();
        lock (gate)
        {
            uploadi[avatarRef] = slika;
            if (!mojiAvatari.TryGetValue(playerId, out var moji)) mojiAvatari[playerId] = moji = new();
            moji.Add(avatarRef);
        }
        return avatarRef;
    }

    public List<string> MojiAvatari(int playerId)
    {
        lock (gate) return mojiAvatari.TryGetValue(playerId, out var moji) ? moji.ToList() : new();
    }

    public byte[] Upload(string avatarRef)
    {
        lock (gate) return uploadi.GetValueOrDefault(avatarRef);
    }

    /// <summary>The player now shows this avatar and frame, and every signed-in player hears it (UpdateAvatar).</summary>
    public Task SnimiAvatar(int playerId, int kind, string avatarRef, int frame)
    {
        lock (gate)
        {
            var p = accounts[playerId].Player;
            p.AvatarKind = kind;
            p.AvatarRef = avatarRef;
            p.AvatarFrame = frame;
        }
        return NotifySignedIn("UpdateAvatar", playerId, kind, avatarRef, frame);
    }
}
