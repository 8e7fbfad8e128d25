/*
 * Payment, referral and refresh enums, all with explicit values. In TokenTransType the values fall
 * into bands: 1, then 10 to 18, then 101 to 108.
 */
namespace Common;

public enum TokenTransType
{
    Buying = 1,
    GameReward = 10,
    GiftFromOwner = 11,
    GiftFromAdmin = 12,
    GiftFromPlayer = 13,
    RangListaReward = 14,
    PromoReward = 15,
    QuestReward = 16,
    ReferralReward = 17,
    BadgeLevelReward = 18,
    PramiumBuying = 101,
    GiftToPlayer = 102,
    AvatarUpload = 103,
    CosmeticBuy = 104,
    ClubDonation = 105,
    PremiumGiftToPlayer = 106,
    NickChange = 107,
    AdminOduzimanje = 108
}

public enum TokenBayStatus
{
    Reyuest = 1,
    OnHold = 2,
    Approved = 3,
    Reject = 4,
    Scam = 5,
    /// <summary>
    /// LastStatus is 10, set apart from the 1 to 5 run that this enum shares with PremiumStatus.
    /// </summary>
    LastStatus = 10
}

public enum PremiumStatus
{
    /// <summary>
    /// Same names and numbers 1 to 5 as TokenBayStatus, but without LastStatus.
    /// </summary>
    Reyuest = 1,
    OnHold = 2,
    Approved = 3,
    Reject = 4,
    Scam = 5
}

public enum ReferralStatus
{
    Pending = 0,
    Awaiting = 1,
    Active = 2,
    Expired = 3
}

public enum RefreshEventTyp
{
    /// <summary>
    /// Numbered from 0 with no gaps up to MessageHidden at 38. Names overlap InternalEventTyp but
    /// the numbers differ; for example, AddOnePlayer is 0 here and 12 there.
    /// </summary>
    AddOnePlayer = 0,
    AllPlayers = 1,
    RemoveOnePlayer = 2,
    PramionToChanged = 3,
    TokenNumberChanged = 4,
    NewGameAdded = 5,
    ProtivnikInOneGameAdded = 6,
    GameStatusChenged = 7,
    GameLocalStatusChenged = 8,
    RemovePlayerFromGame = 9,
    PlayersPoReduChanged = 10,
    MoveIsPlayed = 11,
    MessageAdded = 12,
    AbsenceDeadline = 13,
    DiceRolled = 14,
    MoveDeadlineChanged = 15,
    StanjeStolaChanged = 16,
    RewardNotice = 17,
    BotCheckRequired = 18,
    GameInvite = 19,
    AvatarChanged = 20,
    NickChanged = 21,
    CountryChanged = 22,
    SkinChanged = 23,
    PlayingChanged = 24,
    PartijaZaostala = 25,
    ClubInvite = 26,
    ClubChanged = 27,
    ClubRequestResolved = 28,
    ClubPendingChanged = 29,
    ClubMemberRemoved = 30,
    ClubRoleChanged = 31,
    ClubMembershipChanged = 32,
    ClubDeleted = 33,
    ClubTagChanged = 34,
    SystemNotice = 35,
    ClubQuestReward = 36,
    PredajaPonuda = 37,
    MessageHidden = 38,
}
