/*
 * Holds one player's data within a game. NapraviIgraca builds a Player from it, copying id,
 * nickname, avatar, country, club, skins and local status, but not Score or PoReduIgrac.
 */
namespace Common
{
    public class GameHasPlayer
    {
        public int PlayerId { get; set; }
        public int Score { get; set; }
        public GameLocalStatuses LocalStatus { get; set; }
        public int PoReduIgrac { get; set; }
        public string NickName { get; set; }
        public int AvatarKind { get; set; }
        public string AvatarRef { get; set; }
        public int AvatarFrame { get; set; }
        public string Country { get; set; }
        public int ClubId { get; set; }
        public string SkinKockice { get; set; }
        public string SkinTabela { get; set; }
        public string SkinEfekti { get; set; }

        public Player NapraviIgraca()
        {
            // Without a nickname no Player is built, so callers must handle a null result.
            if (string.IsNullOrEmpty(NickName))
            {
                return null;
            }

            return new Player(PlayerId, NickName)
            {
                AvatarKind = AvatarKind,
                AvatarRef = AvatarRef,
                AvatarFrame = AvatarFrame,
                Country = string.IsNullOrEmpty(Country) ? "yamb" : Country,
                ClubId = ClubId,
                SkinKockice = SkinKockice,
                SkinTabela = SkinTabela,
                SkinEfekti = SkinEfekti,
                LocalStatus = LocalStatus
            };
        }
    }
}
