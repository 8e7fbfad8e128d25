// Part of the YambServer stand-in (see Program.cs): accounts, passwords, sign-in and the mails the
// real server would send. No mail leaves this server: each one is written to the console and kept
// in Posta, and its link, opened in a browser (or by a test), does what the mail's link would.
// - Register with an e-mail: the account is unverified, and a verification link
//   (/verify?nick=..&code=..) is "mailed"; without an e-mail, or for a system account (the
//   setting "Botovi": a bot registers itself with an address no one reads), there is nothing to verify.
// - Resend verification: a new link for an unverified account with an e-mail.
// - Password reset: a link (/reset?nick=..&code=..) that sets a new random password and shows it.
using System.Security.Cryptography;
using Common;

namespace YambServer;

public partial class Store
{
    public enum Prijava { Ok, Pogresno, NijeVerifikovan, VecPrijavljen, Blokiran }

    public record Mail(string To, string Text);

    readonly List<Mail> posta = new();
    // nick -> code of the last verification or reset link
    readonly Dictionary<string, string> verifikacije = new(StringComparer.OrdinalIgnoreCase), resetovanja = new(StringComparer.OrdinalIgnoreCase);

    public List<Mail> Posta(string to)
    {
        lock (gate) return posta.Where(m => m.To == to).ToList();
    }

    void Posalji(string to, string text)
    {
        lock (gate) posta.Add(new Mail(to, text));
        Console.WriteLine($"[mail to {to}] {text}");
    }

    static byte[] HashOf(string pass, byte[] salt) => Rfc2898DeriveBytes.Pbkdf2(pass ?? "", salt, 10000, HashAlgorithmName.SHA256, 32);

    static void SetPassword(Account a, string pass)
    {
        a.Salt = RandomNumberGenerator.GetBytes(16);
        a.Hash = HashOf(pass, a.Salt);
    }

    public static bool PasswordOk(Account a, string pass) => CryptographicOperations.FixedTimeEquals(a.Hash, HashOf(pass, a.Salt));

    public void ChangePassword(Account a, string pass)
    {
        lock (gate) SetPassword(a, pass);
    }

    public Account FindByNickOrEmail(string loginOrEmail)
    {
        lock (gate) return FindAccount(loginOrEmail) ?? accounts.Values.FirstOrDefault(a => !string.IsNullOrEmpty(a.Email) && string.Equals(a.Email, loginOrEmail?.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>"" when the account is made, else the client's error code (nick, email, email-zauzet, nick-duzina, greska).</summary>
    public string Register(string nick, string email, string pass, string kod, string jezik, string baseUrl)
    {
        nick = nick?.Trim();
        email = string.IsNullOrWhiteSpace(email) ? null : email.Trim();
        Account a;
        lock (gate)
        {
            if (string.IsNullOrEmpty(nick) || string.IsNullOrEmpty(pass)) return "greska";
            if (nick.Length > config.GetValue("Config:Klubovi:MaxDuzinaNadimka", 16)) return "nick-duzina";
            if (FindAccount(nick) != null) return "nick";
            if (email != null && !System.Net.Mail.MailAddress.TryCreate(email, out _)) return "email";
            if (email != null && FindByNickOrEmail(email) != null) return "email-zauzet";
            // An unknown referral code is dropped; the registration screen has already said so.
            var inviter = FindByRefCode(kod);
            a = new Account { Player = new Player(++lastId, nick) { IsEmailVerified = email == null || IsBotNick(nick) }, Email = email, RefCode = Code(8), InvitedBy = inviter?.Player.PlayerId ?? 0 };
            SetPassword(a, pass);
            accounts[a.Player.PlayerId] = a;
        }
        if (!string.IsNullOrWhiteSpace(jezik)) SaveSetting(a.Player.PlayerId, (int)SettingsEnum.Language, jezik);
        PosaljiVerifikaciju(a, baseUrl);
        return "";
    }

    /// <summary>Mails a new verification link to an unverified account with an e-mail.</summary>
    public void PosaljiVerifikaciju(Account a, string baseUrl)
    {
        if (a == null || a.Player.IsEmailVerified || a.Email == null) return;
        string code = Code(12);
        lock (gate) verifikacije[a.Player.NickName] = code;
        Posalji(a.Email, $"Confirm your e-mail for {a.Player.NickName}: {baseUrl}/verify?nick={Uri.EscapeDataString(a.Player.NickName)}&code={code}");
    }

    public bool Verify(string nick, string code)
    {
        lock (gate)
        {
            var a = FindAccount(nick);
            if (a == null || code == null || !verifikacije.TryGetValue(a.Player.NickName, out var c) || c != code) return false;
            verifikacije.Remove(a.Player.NickName);
            a.Player.IsEmailVerified = true;
            return true;
        }
    }

    /// <summary>Mails a reset link to the account's e-mail; false when there is no such account or no e-mail.</summary>
    public bool PosaljiReset(string loginOrEmail, string baseUrl)
    {
        var a = FindByNickOrEmail(loginOrEmail);
        if (a?.Email == null) return false;
        string code = Code(12);
        lock (gate) resetovanja[a.Player.NickName] = code;
        Posalji(a.Email, $"Reset the password of {a.Player.NickName}: {baseUrl}/reset?nick={Uri.EscapeDataString(a.Player.NickName)}&code={code}");
        return true;
    }

    /// <summary>The reset link: a new random password, or null for a wrong or used link.</summary>
    public string Reset(string nick, string code)
    {
        lock (gate)
        {
            var a = FindAccount(nick);
            if (a == null || code == null || !resetovanja.TryGetValue(a.Player.NickName, out var c) || c != code) return null;
            resetovanja.Remove(a.Player.NickName);
            string nova = Code(10);
            SetPassword(a, nova);
            return nova;
        }
    }

    /// <summary>A sign-in replaces the player's earlier tokens and cancels a deletion of the account; it is refused while another one still holds a live hub connection.</summary>
    public (Prijava, string Token, Player Player) Login(string nick, string pass)
    {
        lock (gate)
        {
            var a = FindAccount(nick);
            if (a == null || !PasswordOk(a, pass)) return (Prijava.Pogresno, null, null);
            if (IsBanned(a)) return (Prijava.Blokiran, null, null);
            if (!a.Player.IsEmailVerified) return (Prijava.NijeVerifikovan, null, null);
            if (a.Player.IsOnline) return (Prijava.VecPrijavljen, null, null);
            ProfilOd(a.Player.PlayerId).BrisanjeOd = null;
            foreach (var t in tokens.Where(t => t.Value == a.Player.PlayerId).ToList()) tokens.Remove(t.Key);
            string token = Code(32);
            tokens[token] = a.Player.PlayerId;
            return (Prijava.Ok, token, a.Player);
        }
    }

    /// <summary>Resuming with a held token; Pogresno for an unknown one.</summary>
    public Prijava Session(string token, out Player player)
    {
        lock (gate)
        {
            player = null;
            if (token == null || !tokens.TryGetValue(token, out int id)) return Prijava.Pogresno;
            if (IsBanned(accounts[id])) return Prijava.Blokiran;
            if (connections.Values.Any(c => c.PlayerId == id && c.Token != token)) return Prijava.VecPrijavljen;
            player = accounts[id].Player;
            return Prijava.Ok;
        }
    }

    /// <summary>Only this server's own setting "Banned" (a list of nicks) bans an account.</summary>
    bool IsBanned(Account a) => config.GetSection("Banned").Get<string[]>()?.Contains(a.Player.NickName, StringComparer.OrdinalIgnoreCase) == true;
}
