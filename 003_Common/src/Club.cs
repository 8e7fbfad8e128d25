namespace Common;

public class Club
{
    /// <summary>
    /// Default colours are ARGB hex strings, opaque grey with white text.
    /// </summary>
    public string TagColor { get; set; } = "#FF808080";
    public string TagTextColor { get; set; } = "#FFFFFFFF";
    /// <summary>
    /// New instances start with avatar ref "1".
    /// </summary>
    public string AvatarRef { get; set; } = "1";

    public List<ClubMember> Clanovi { get; set; } = new();

    public Club() { }

    public int ClubId { get; set; }
    /// <summary>
    /// null! only silences nullable warnings, so a parameterless construction leaves these fields
    /// null until they are filled.
    /// </summary>
    public string Name { get; set; } = null!;
    public string? Slug { get; set; }
    public string Tag { get; set; } = null!;
    public string? Description { get; set; }

    /// <summary>
    /// Same coding as ClubMember.AvatarKind: 1 preset, 2 upload, 3 club symbol.
    /// </summary>
    public int AvatarKind { get; set; }

    /// <summary>Način pridruživanja klubu.</summary>
    public ClubJoinPolicy JoinPolicy { get; set; }

    public int Level { get; set; }
    public int Treasury { get; set; }
    public int NameChangeCount { get; set; }
    public DateTime CreatedUtc { get; set; }

    /// <summary>Kapacitet po trenutnom nivou.</summary>
    public int Kapacitet { get; set; }

    /// <summary>Broj aktivnih članova.</summary>
    public int BrojClanova { get; set; }

    /// <summary>
    /// Uloga trenutnog korisnika u klubu, ili null ako nije član.
    /// </summary>
    public ClubRole? MojaUloga { get; set; }

    /// <summary>Koliko zahtjeva čeka odobrenje.</summary>
    public int ZahtjevaNaCekanju { get; set; }

    /// <summary>Ima li trenutni korisnik zahtjev na čekanju za ovaj klub.</summary>
    public bool ImamZahtjevNaCekanju { get; set; }

    /// <summary>Cijena sljedećeg nivoa u žetonima.</summary>
    public int CijenaSljedecegNivoa { get; set; }
}

public class ClubMember
{
    public string AvatarRef { get; set; } = "1";
    /// <summary>
    /// Defaults to "yamb" rather than a country code, so the flag path built from it is
    /// "flags/yamb.png".
    /// </summary>
    public string Country { get; set; } = "yamb";

    public ClubMember() { }

    public int ClubId { get; set; }
    public int PlayerId { get; set; }
    public string NickName { get; set; } = null!;
    public ClubRole Role { get; set; }
    public ClubStatus Status { get; set; }
    public int OrderNo { get; set; }
    public DateTime JoinedUtc { get; set; }

    /// <summary>Da li je član trenutno online.</summary>
    public bool IsOnline { get; set; }

    /// <summary>Vrijeme zadnje aktivnosti, ako je poznato.</summary>
    public DateTime? LastSeenUtc { get; set; }

    /// <summary>Tekući mjesečni rezultat.</summary>
    public int Score { get; set; }

    /// <summary>Broj završenih kvestova.</summary>
    public int QuestZavrseno { get; set; }

    /// <summary>
    /// 1 = preset, 2 = upload, 3 = grb kluba (AvatarRef je ime simbola).
    /// </summary>
    public int AvatarKind { get; set; }
    /// <summary>
    /// A value of zero or less means no frame, because Ram returns an empty path for it.
    /// </summary>
    public int AvatarFrame { get; set; }
}

/// <summary>Zahtjev za primanje u klub.</summary>
public class ClubRequest
{
    public ClubRequest() { }

    /// <summary>Klub na koji se korisnik prijavio.</summary>
    public int ClubId { get; set; }

    public string ClubName { get; set; } = null!;
    public string ClubTag { get; set; } = null!;

    /// <summary>Ko traži prijem.</summary>
    public int PlayerId { get; set; }

    public string NickName { get; set; } = null!;
    public string? Poruka { get; set; }
    public DateTime CreatedUtc { get; set; }
}

/// <summary>
/// Stavka klupske aktivnosti/istorije.
/// </summary>
public class ClubEvent
{
    public ClubEvent() { }

    /// <summary>
    /// The event kind decides how PlayerId, TargetId and Detalj are read.
    /// </summary>
    public ClubEventTyp Typ { get; set; }

    /// <summary>Ko je izvršio akciju.</summary>
    public int PlayerId { get; set; }
    public string NickName { get; set; } = null!;

    /// <summary>Igrač nad kojim je akcija izvršena.</summary>
    public int TargetId { get; set; }
    public string TargetNickName { get; set; } = null!;

    /// <summary>Dodatni detalj akcije.</summary>
    public string? Detalj { get; set; }

    public DateTime TimeStamp { get; set; }
}

/// <summary>Red klupske kase.</summary>
public class ClubKasaRed
{
    public ClubKasaRed() { }

    /// <summary>
    /// An entry kind kept as a plain int, not an enum.
    /// </summary>
    public int Typ { get; set; }

    public int PlayerId { get; set; }
    public string NickName { get; set; } = null!;

    /// <summary>Iznos.</summary>
    public int Amount { get; set; }

    public DateTime TimeStamp { get; set; }
}
