/*
 * Holds a fixed list of offered languages as culture-name and display-name pairs and ties it to
 * Resource.culture. SelectedLanguage finds the entry matching the current culture.
 * IsLanguageChanged replaces that culture when a different entry is picked and reports whether
 * anything changed.
 */
using System.Resources;

namespace AppRes
{
    public class Language
    {
        /// <summary>
        /// Built on the first access of LanguageList and then reused for the life of the process.
        /// </summary>
        private static List<KeyValuePair<string, string>> languageList = null;
        public static List<KeyValuePair<string, string>> LanguageList
        {
            get
            {
                if (languageList == null)
                {
                    languageList = GetLanguageList();
                }
                return languageList;
            }
        }
        public static KeyValuePair<string, string> SelectedLanguage
        {
            get
            {
                foreach (KeyValuePair<string, string> item in LanguageList)
                {
                    if (item.Key == Resource.culture?.Name)
                    {
                        return item;
                    }
                }
                // Reached when Resource.culture is null or its name matches no key; the field is
                // already filled because the loop went through LanguageList, so this returns the
                // first entry, en-US.
                return languageList[0];
            }
        }

        public static bool IsLanguageChanged(KeyValuePair<string, string> newValue)
        {
            if (Resource.culture?.Name != newValue.Key)
            {
                // A null current culture also counts as a change. Example: with culture
                // sr-Latn-RS, picking hr-HR sets a culture built from "hr-HR" and returns true;
                // picking sr-Latn-RS again returns false and leaves it untouched.
                Resource.culture = new(newValue.Key);
                return true;
            }
            return false;
        }

        private static List<KeyValuePair<string, string>> GetLanguageList()
        {
            // Order matters because the first pair is the fallback of SelectedLanguage; every key
            // must be a valid culture name, since IsLanguageChanged builds a culture from it.
            return [
                           new KeyValuePair<string, string>("en-US", "English")
                         , new KeyValuePair<string, string>("de-DE", "Deutsch")
                         , new KeyValuePair<string, string>("sr-Cyrl-RS", "Српски (ћирилица)")
                         , new KeyValuePair<string, string>("sr-Latn-RS", "Srpski (latinica)")
                         , new KeyValuePair<string, string>("hr-HR", "Hrvatski")
                         , new KeyValuePair<string, string>("fr-FR", "Français")
                         , new KeyValuePair<string, string>("bs-Latn-BA", "Bosanski")
                         , new KeyValuePair<string, string>("sr-Latn-ME", "Crnogorski") // u biti Latn jezik
                         , new KeyValuePair<string, string>("sv-SE", "Svenska")
                         , new KeyValuePair<string, string>("nb-NO", "Norsk")
                         , new KeyValuePair<string, string>("da-DK", "Dansk")
                         , new KeyValuePair<string, string>("es-ES", "Español")
                         , new KeyValuePair<string, string>("sl-SI", "Slovenščina")
                         , new KeyValuePair<string, string>("mk-MK", "Македонски") // čirilica
            ];
        }
    }
}
