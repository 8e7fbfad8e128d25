/*
 * Fetches dice, table and effect skins from the server as JSON, deserializes them into their skin
 * types and keeps them in one dictionary. The getters never fetch and only read the cache, so
 * Ucitaj or UcitajZaIgrace must have run for a player's ids before that player's real skin is
 * returned. Promijenjen fires once after a load that added at least one skin, so views can redraw.
 */
using System.Text.Json;
using Businnes;
using Businnes.Facade;
using Common;
using Common.Skinovi;

namespace YambDesktop
{
    // Keš skinova, ključ (tip|id), puni se lijeno. Krajnji fallback je Default.
    public static class SkinCache
    {
        /// <summary>
        /// Values are typed object because three skin types share it; the kind prefix keeps equal
        /// ids of different kinds apart, e.g. "kockice|5" and "tabela|5".
        /// </summary>
        private static readonly Dictionary<string, object> keš = new();

        public static event EventHandler Promijenjen;

        // pogodnosti za tekućeg igrača
        public static DiceSkin Kockice => KockiceZa(GlobalCache.Instance.LoggedUser);
        public static TableSkin Tabela => TabelaZa(GlobalCache.Instance.LoggedUser);
        public static EffectSkin Efekti => EfektiZa(GlobalCache.Instance.LoggedUser);

        // skin po igraču — svaki igrač ima svoj skin
        public static DiceSkin KockiceZa(Player p) => Uzmi("kockice", p?.SkinKockice) as DiceSkin ?? DiceSkin.Default();
        public static TableSkin TabelaZa(Player p) => Uzmi("tabela", p?.SkinTabela) as TableSkin ?? TableSkin.Default();
        public static EffectSkin EfektiZa(Player p) => Uzmi("efekti", p?.SkinEfekti) as EffectSkin ?? EffectSkin.Default();

        // izbacuje skin iz keša — idućim učitavanjem ponovo stiže sa servera
        public static void Zaboravi(string tip, string id)
        {
            // An empty id was never cached, so there is nothing to remove.
            if (string.IsNullOrWhiteSpace(id)) return;
            keš.Remove(tip + "|" + id);
        }

        private static object Uzmi(string tip, string id)
        {
            if (string.IsNullOrWhiteSpace(id)) return null;
            keš.TryGetValue(tip + "|" + id, out var s);
            return s;
        }

        // skinovi tekućeg igrača
        public static async Task Ucitaj()
        {
            await UcitajZaIgrace(new[] { GlobalCache.Instance.LoggedUser });
        }

        // skinovi svih igrača u listi — i kockice i tabela i efekti, jer svako ima svoj skin
        public static async Task UcitajZaIgrace(IEnumerable<Player> igraci)
        {
            if (igraci == null) return;
            bool izmjena = false;
            // Skips nulls and keeps only the first player per PlayerId, so shared ids are not
            // fetched twice for one player.
            foreach (var p in igraci.Where(x => x != null).GroupBy(x => x.PlayerId).Select(g => g.First()))
            {
                // Loads run one after another; the |= keeps izmjena true once any load succeeds.
                izmjena |= await UcitajJedan<DiceSkin>("kockice", p.SkinKockice);
                izmjena |= await UcitajJedan<TableSkin>("tabela", p.SkinTabela);
                izmjena |= await UcitajJedan<EffectSkin>("efekti", p.SkinEfekti);
            }
            // The sender is null because the class is static.
            if (izmjena) Promijenjen?.Invoke(null, EventArgs.Empty);
        }

        private static async Task<bool> UcitajJedan<T>(string tip, string id) where T : class
        {
            // Cached keys are not fetched again; Zaboravi removes a key to force a new fetch.
            if (string.IsNullOrWhiteSpace(id) || keš.ContainsKey(tip + "|" + id)) return false;
            try
            {
                string json = await Facade.Instance.GetSkinJson(tip, id);
                // An empty response, a null deserialization result or an exception returns false
                // and caches nothing, so a later load tries the same id again.
                if (string.IsNullOrWhiteSpace(json)) return false;
                var s = JsonSerializer.Deserialize<T>(json);
                if (s == null) return false;
                keš[tip + "|" + id] = s;
                return true;
            }
            catch (Exception ex)
            {
                Dnevnik.Greska(ex);
                return false;
            }
        }
    }
}
