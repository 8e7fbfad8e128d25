/*
 * Keeps the player's settings in a static dictionary keyed by the integer value of SettingsEnum.
 * UcitajSva replaces the dictionary with the server's copy, GetSetting reads from it, and
 * SaveSetting writes it and then the server. SetPlayerSettings only assigns defaults to
 * GlobalCache fields, and SaveAllPlayerSettings pushes those fields to the server.
 */
using Common;

namespace Businnes.Service
{
    public class SettingService
    {
        private static readonly Dictionary<int, string> kes = new();

        public static async Task UcitajSva()
        {
            if (GlobalCache.Instance.LoggedUser == null) return;
            var postavke = await Api.GetJson<Dictionary<int, string>>(
                $"api/players/{GlobalCache.Instance.LoggedUser.PlayerId}/settings");
            // The cache is cleared before the null check, so a failed or empty load leaves every
            // GetSetting returning its default.
            kes.Clear();
            if (postavke == null) return;
            foreach (var p in postavke) kes[p.Key] = p.Value;
        }

        public static string GetSetting(SettingsEnum settingKey, string defaultValue = "")
        {
            // A missing key or a whitespace-only value both give the caller's default.
            if (!kes.TryGetValue((int)settingKey, out string? vrijednost) || string.IsNullOrWhiteSpace(vrijednost))
                return defaultValue;
            return vrijednost;
        }

        public static async Task SaveSetting(SettingsEnum settingKey, string value)
        {
            // The cache is updated before the PUT, so if the request throws, the local value stays
            // changed.
            kes[(int)settingKey] = value;
            await Api.PutJson<bool>($"api/players/{GlobalCache.Instance.LoggedUser!.PlayerId}/settings/{(int)settingKey}",
                new { value });
        }

        /// <summary>
        /// The four settings are saved one after another, and each PUT is awaited before the next
        /// starts.
        /// </summary>
        public static async Task SaveAllPlayerSettings()
        {
            string settValue;
            settValue = GlobalCache.Instance.OffPlayersDisplay.ToString();
            await SaveSetting(SettingsEnum.OffPlayersDisplay, settValue);
            settValue = GlobalCache.Instance.CanceledGamesDisplay.ToString();
            await SaveSetting(SettingsEnum.CanceledGamesDisplay, settValue);
            settValue = GlobalCache.Instance.EndedGamesDisplay.ToString();
            await SaveSetting(SettingsEnum.EndedGamesDisplay, settValue);
            settValue = GlobalCache.Instance.OldMessageDisplayInDays.ToString();
            await SaveSetting(SettingsEnum.OldMessageDisplayInDays, settValue);
        }

        public static void SetPlayerSettings()
        {
            // Without a logged-in user the GlobalCache display fields are left unchanged.
            if (GlobalCache.Instance.LoggedUser == null) return;
            GlobalCache.Instance.OffPlayersDisplay = true;
            GlobalCache.Instance.EndedGamesDisplay = false;
            GlobalCache.Instance.CanceledGamesDisplay = false;
            GlobalCache.Instance.OldMessageDisplayInDays = 0;
        }
    }
}
