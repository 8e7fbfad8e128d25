/*
 * Carries a player's profile and game statistics as a plain data object with settable properties
 * and no behaviour; nullable members can stay unset, and three of its four lists start empty.
 */
namespace Common;

public class PlayerStatsResponse
{
    public int PlayerId { get; set; }
    /// <summary>
    /// Starts with a fixed default, so it holds a value even if never assigned.
    /// </summary>
    public string AvatarRef { get; set; } = "1";
    public string NickName { get; set; }
    /// <summary>
    /// Also defaulted, unlike NickName, which has no initializer.
    /// </summary>
    public string Country { get; set; } = "yamb";
    public int AvatarKind { get; set; }
    public int AvatarFrame { get; set; }
    public bool IsPremium { get; set; }
    public bool IsOnline { get; set; }

    public int Partije { get; set; }
    public int Pobjede { get; set; }
    public int Porazi { get; set; }
    public int WinRatePercent { get; set; }

    /// <summary>
    /// Nullable, so null here is distinct from a count of zero.
    /// </summary>
    public int? Tokeni { get; set; }

    public int? NapustioBroj { get; set; }
    public int? NapustioPercent { get; set; }

    public List<VrstaIgreStats> VrsteIgre { get; set; } = new();

    /// <summary>
    /// Has no initializer, so it is null until assigned; check before iterating.
    /// </summary>
    public List<RangiranoRedStats> Rangirano { get; set; }

    public SlobodnoStats? Slobodno { get; set; }

    public NavikeStats? Navike { get; set; }

    public MjereStats? Mjere { get; set; }

    public IstaknutaPartija? Istaknuta { get; set; }

    // ── Profil / online status ──
    public string? Slug { get; set; }
    public string? Opis { get; set; }
    public DateTime? ClanOdUtc { get; set; }
    public DateTime? PosljednjaPartijaUtc { get; set; }

    public List<ClubBrief> Klubovi { get; set; } = new();

    public int DanaIgranja { get; set; }

    public int MjestoGlavnaTabela { get; set; }

    public List<PlayerBadgeDto> Bedzevi { get; set; } = new();
}
