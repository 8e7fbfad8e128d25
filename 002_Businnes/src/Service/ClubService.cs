/*
 * Client calls to the server's club endpoints, together with the data shapes for club limits, tag
 * display and action results. Every call identifies the user through MojId, which is taken from
 * the logged-in user in GlobalCache. Most changes go through Posalji, which turns an exception or
 * an empty body into a failed ClubActionResult and folds the HTTP status into Ok. Read calls use
 * Api.GetJson and let its ExceptionJamb reach the caller, except UcitajTagove and
 * UcitajMojeKlubove, which log it. Some calls also refresh GlobalCache, replacing ClubTagovi and
 * MojiKlubovi.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Common;

namespace Businnes.Service;

/// <summary>
/// Limits for clubs; the initializers are the values used when a property is not set.
/// </summary>
public class KluboviInfo
{
    public int PrikaziSedmicnuTabelu { get; set; }
    public int MaxDuzinaNadimka { get; set; } = 16;
    public int MaxDuzinaOpisa { get; set; } = 300;
    public int MinDonacija { get; set; } = 20;
    public int BazniKapacitet { get; set; } = 30;
    public List<KlubNivoInfo> Nivoi { get; set; } = new();
    public int MaxKlubovaObican { get; set; } = 1;
    public int MaxKlubovaPremium { get; set; } = 3;
    public int CijenaUploadAvatara { get; set; } = 1000;

    /// <summary>
    /// Levels are 1-based into Nivoi and clamp to the last entry. With capacities [40,50,60], level
    /// 0 gives BazniKapacitet 30, level 2 gives Nivoi[1]=50 and level 7 gives Nivoi[2]=60.
    /// </summary>
    public int Kapacitet(int nivo)
    {
        if(nivo <= 0 || Nivoi.Count == 0)
            return BazniKapacitet;
        return Nivoi[Math.Min(nivo, Nivoi.Count) - 1].Kapacitet;
    }

    /// <summary>
    /// The cost of moving from nivo to nivo+1 is Nivoi[nivo]. With 3 levels, nivo 3 or more gives
    /// 0, which means no further level. nivo must not be negative, or the index throws.
    /// </summary>
    public int CijenaSljedecegNivoa(int nivo)
    {
        return nivo < Nivoi.Count ? Nivoi[nivo].Cijena : 0;
    }
}

public class KlubNivoInfo
{
    public int Kapacitet { get; set; }
    public int Cijena { get; set; }
}

public class ClubTagInfo
{
    public string Tag { get; set; }
    public string Color { get; set; }
    /// <summary>
    /// Opaque white, the same fallback that UcitajTagove uses for a blank color from the server.
    /// </summary>
    public string TextColor { get; set; } = "#FFFFFFFF";
    public int AvatarKind { get; set; }
    public string AvatarRef { get; set; }
}

public static class ClubService
{
    public static async Task<ClubActionResult> Kreiraj(string ime, string tag, string boja, string bojaTeksta, string opis, ClubJoinPolicy ulazak)
    {
        // The enum is sent as its integer value.
        return await Posalji("api/clubs", new { PlayerId = MojId, Name = ime, Tag = tag, TagColor = boja, TagTextColor = bojaTeksta, Description = opis, Join = (int)ulazak });
    }

    public static async Task UcitajTagove()
    {
        try
        {
            // If the fetch throws, control jumps to the catch before Clear, so the old tags stay.
            // A null body becomes an empty list, which does empty the cache.
            var klubovi = await Api.GetJson<List<Club>>("api/clubs/tags") ?? new List<Club>();
            GlobalCache.Instance.ClubTagovi.Clear();
            foreach(var k in klubovi)
            {
                // Keyed by ClubId, so for a duplicate id the last entry wins.
                GlobalCache.Instance.ClubTagovi[k.ClubId] = new ClubTagInfo
                {
                    Tag = k.Tag,
                    Color = k.TagColor,
                    TextColor = string.IsNullOrWhiteSpace(k.TagTextColor) ? "#FFFFFFFF" : k.TagTextColor,
                    AvatarKind = k.AvatarKind,
                    AvatarRef = k.AvatarRef,
                };
            }
        }
        catch(Exception ex)
        {
            Dnevnik.Greska(ex, nameof(UcitajTagove));
        }
    }

    public static async Task<List<Club>> Spisak(string upit, int skip = 0, int take = 50)
    {
        // A null query is sent as an empty q. Escaping keeps spaces and '&' from breaking the
        // query string, and skip/take page through results 50 at a time by default.
        return await Api.GetJson<List<Club>>($"api/clubs?q={Uri.EscapeDataString(upit ?? "")}&skip={skip}&take={take}") ?? new List<Club>();
    }

    public static async Task<Club?> Detalji(int clubId)
    {
        // There is no fallback here, so a "null" body gives null and errors reach the caller.
        return await Api.GetJson<Club>($"api/clubs/{clubId}?playerId={MojId}");
    }

    public static async Task<List<Club>> MojiKlubovi()
    {
        var klubovi = await Api.GetJson<List<Club>>($"api/clubs/my?playerId={MojId}") ?? new List<Club>();
        // The cache gets the same list instance that is returned, so changes made by the caller
        // also show in the cache.
        GlobalCache.Instance.MojiKlubovi = klubovi;
        return klubovi;
    }

    public static async Task UcitajMojeKlubove()
    {
        // Failures are only logged, and the cache keeps its previous list.
        try { await MojiKlubovi(); } catch(Exception ex) { Dnevnik.Greska(ex, nameof(UcitajMojeKlubove)); }
    }

    public static async Task<List<ClubRequest>> MojePozivnice()
    {
        return await Api.GetJson<List<ClubRequest>>($"api/clubs/invites?playerId={MojId}") ?? new List<ClubRequest>();
    }

    public static async Task<List<ClubRequest>> Zahtjevi(int clubId)
    {
        return await Api.GetJson<List<ClubRequest>>($"api/clubs/{clubId}/requests?playerId={MojId}") ?? new List<ClubRequest>();
    }

    public static async Task<ClubActionResult> Udji(int clubId, string? poruka = null)
    {
        return await Posalji($"api/clubs/{clubId}/join", new { PlayerId = MojId, Message = poruka });
    }

    public static async Task<List<ClubEvent>> Dogadjaji(int clubId)
    {
        return await Api.GetJson<List<ClubEvent>>($"api/clubs/{clubId}/events?playerId={MojId}") ?? new List<ClubEvent>();
    }

    public static async Task PovuciZahtjev(int clubId)
    {
        // Api.Delete does not wrap errors, so a failing status reaches the caller as
        // HttpRequestException.
        await Api.Delete($"api/clubs/{clubId}/request?playerId={MojId}");
    }

    public static async Task<ClubActionResult> PrihvatiZahtjev(int clubId, int targetId)
    {
        return await Posalji($"api/clubs/{clubId}/requests/{targetId}/approve", new { PlayerId = MojId });
    }

    public static async Task<ClubActionResult> OdbijZahtjev(int clubId, int targetId)
    {
        return await Posalji($"api/clubs/{clubId}/requests/{targetId}/reject", new { PlayerId = MojId });
    }

    public static async Task<ClubActionResult> Pozovi(int clubId, int targetId)
    {
        return await Posalji($"api/clubs/{clubId}/invite", new { PlayerId = MojId, TargetId = targetId });
    }

    public static async Task<ClubActionResult> PrihvatiPoziv(int clubId)
    {
        return await Posalji($"api/clubs/{clubId}/invite/accept", new { PlayerId = MojId });
    }

    public static async Task OdbijPoziv(int clubId)
    {
        // The result is dropped, and errors are already absorbed by Posalji.
        await Posalji($"api/clubs/{clubId}/invite/decline", new { PlayerId = MojId });
    }

    public static async Task<ClubActionResult> Napusti(int clubId)
    {
        return await Posalji($"api/clubs/{clubId}/leave", new { PlayerId = MojId });
    }

    public static async Task<ClubActionResult> Izbaci(int clubId, int targetId)
    {
        return await Posalji($"api/clubs/{clubId}/kick", new { PlayerId = MojId, TargetId = targetId });
    }

    public static async Task<ClubActionResult> PromijeniUlogu(int clubId, int targetId, ClubRole uloga)
    {
        return await Posalji($"api/clubs/{clubId}/role", new { PlayerId = MojId, TargetId = targetId, Role = (int)uloga });
    }

    public static async Task<ClubActionResult> Uredi(int clubId, string tag, string boja, string bojaTeksta, string opis, ClubJoinPolicy ulazak)
    {
        try
        {
            // This is a PUT through PutJson, which throws on any non-success status. A 400, for
            // example, therefore ends in the generic "Greska" result and loses the server's own
            // message, unlike calls made through Posalji.
            var dto = await Api.PutJson<ClubActionResult>($"api/clubs/{clubId}", new { PlayerId = MojId, Tag = tag, TagColor = boja, TagTextColor = bojaTeksta, Description = opis, Join = (int)ulazak });
            return dto ?? new ClubActionResult { Ok = false, Greska = "Greska" };
        }
        catch(Exception ex)
        {
            Dnevnik.Greska(ex, nameof(Uredi));
            return new ClubActionResult { Ok = false, Greska = "Greska" };
        }
    }

    public static async Task<ClubActionResult> Doniraj(int clubId, int iznos)
    {
        return await Posalji($"api/clubs/{clubId}/donate", new { PlayerId = MojId, Amount = iznos });
    }

    public static async Task<ClubActionResult> PodigniNivo(int clubId)
    {
        return await Posalji($"api/clubs/{clubId}/levelup", new { PlayerId = MojId });
    }

    public static async Task<ClubActionResult> PromijeniIme(int clubId, string novoIme)
    {
        return await Posalji($"api/clubs/{clubId}/rename", new { PlayerId = MojId, Name = novoIme });
    }

    public static async Task<ClubKasaDto> Kasa(int clubId)
    {
        // There is no null fallback, and errors from GetJson reach the caller.
        return await Api.GetJson<ClubKasaDto>($"api/clubs/{clubId}/kasa?playerId={MojId}");
    }

    // Simboli koji se mogu upotrijebiti kao grb kluba
    public static async Task<List<string>> SimboliGrba()
    {
        return await Api.GetJson<List<string>>("api/avatars/club-symbols") ?? new List<string>();
    }

    public static async Task<ClubActionResult> PostaviAvatar(int clubId, int kind, string avatarRef)
    {
        try
        {
            var dto = await Api.PutJson<ClubActionResult>($"api/clubs/{clubId}/avatar", new { PlayerId = MojId, Kind = kind, AvatarRef = avatarRef });
            return dto ?? new ClubActionResult { Ok = false, Greska = "Greska" };
        }
        catch(Exception ex)
        {
            Dnevnik.Greska(ex, nameof(PostaviAvatar));
            return new ClubActionResult { Ok = false, Greska = "Greska" };
        }
    }

    public enum UploadResult { Ok, NedovoljnoTokena, NemaPrava, Greska }

    private class AvatarUploadDto
    {
        public string AvatarRef { get; set; }
    }

    /// <summary>
    /// Sends a multipart form with the bytes under "file" and the player id as a field. It posts
    /// directly on the shared client so that specific statuses can be told apart: 409 maps to
    /// NedovoljnoTokena, 403 to NemaPrava and any other failure to Greska. AvatarRef is null in
    /// every case except success.
    /// </summary>
    public static async Task<(UploadResult Ishod, string AvatarRef)> UploadAvatar(int clubId, byte[] data, string fileName)
    {
        try
        {
            // Disposing the multipart content also disposes the parts added to it, after the
            // request has finished.
            using var content = new MultipartFormDataContent();
            content.Add(new ByteArrayContent(data), "file", fileName);
            content.Add(new StringContent(MojId.ToString()), "playerId");
            var response = await GlobalCache.Instance.httpClient.PostAsync($"api/clubs/{clubId}/avatar/upload", content);
            if(response.StatusCode == HttpStatusCode.Conflict)
                return (UploadResult.NedovoljnoTokena, null);
            if(response.StatusCode == HttpStatusCode.Forbidden)
                return (UploadResult.NemaPrava, null);
            if(!response.IsSuccessStatusCode)
                return (UploadResult.Greska, null);
            var dto = await Api.ReadJson<AvatarUploadDto>(response);
            // Even on success AvatarRef can be null if the body lacks it.
            return (UploadResult.Ok, dto?.AvatarRef);
        }
        catch(Exception ex)
        {
            Dnevnik.Greska(ex, nameof(UploadAvatar));
            return (UploadResult.Greska, null);
        }
    }

    public static async Task<ClubActionResult> Obrisi(int clubId)
    {
        try
        {
            var response = await GlobalCache.Instance.httpClient.DeleteAsync($"api/clubs/{clubId}?playerId={MojId}");
            // The body is read even on an error status, so the server's Greska text is kept. Ok is
            // true only when both the status and the body agree; a 403 with a body saying ok:true
            // gives Ok false.
            var dto = await Api.ReadJson<ClubActionResult>(response);
            if(dto == null)
                return new ClubActionResult { Ok = false, Greska = "Greska" };
            dto.Ok = response.IsSuccessStatusCode && dto.Ok;
            return dto;
        }
        catch(Exception ex)
        {
            Dnevnik.Greska(ex, nameof(Obrisi));
            return new ClubActionResult { Ok = false, Greska = "Greska" };
        }
    }

    public static async Task PromijeniRedoslijed(List<int> clubIds)
    {
        // The result is dropped, so an ordering failure is only logged.
        await Posalji("api/clubs/order", new { PlayerId = MojId, ClubIds = clubIds });
    }


    /// <summary>
    /// Becomes 0 when nobody is logged in, and that 0 is sent to the server as is.
    /// </summary>
    private static int MojId => GlobalCache.Instance.LoggedUser?.PlayerId ?? 0;

    /// <summary>
    /// Same pattern as Obrisi, but the request goes through Api.PostJson. Transport errors arrive
    /// there as ExceptionJamb, and a body that fails to parse both end in the generic failed
    /// result.
    /// </summary>
    private static async Task<ClubActionResult> Posalji(string putanja, object tijelo)
    {
        try
        {
            var response = await Api.PostJson(putanja, tijelo);
            var dto = await Api.ReadJson<ClubActionResult>(response);
            if(dto == null)
                return new ClubActionResult { Ok = false, Greska = "Greska" };
            dto.Ok = response.IsSuccessStatusCode && dto.Ok;
            return dto;
        }
        catch(Exception ex)
        {
            Dnevnik.Greska(ex, nameof(Posalji));
            return new ClubActionResult { Ok = false, Greska = "Greska" };
        }
    }
}

/// <summary>
/// Greska holds either the server's text or the local "Greska" literal from the failure paths
/// above.
/// </summary>
public class ClubActionResult
{
    public bool Ok { get; set; }
    public int ClubId { get; set; }
    public bool PoslatZahtjev { get; set; }
    public string Greska { get; set; }
}
