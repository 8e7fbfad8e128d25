
/*
 * Maps a theme choice to colour strings looked up by name. The colour dictionary is built lazily
 * from the current theme on the first GetColor call. It is thrown away whenever the theme is set,
 * so the next lookup rebuilds it for the new theme. Keys are the ToString names of ColorObject
 * members, and values are hex codes or colour names.
 */
namespace AppRes
{
    public static class Color
    {
        /// <summary>
        /// Cache for the active theme; null means it must be rebuilt before the next lookup.
        /// </summary>
        private static Dictionary<string, string> themaDict = null;
        private static Thema _thema;

        public static Thema thema
        {
            get => _thema;
            set
            {
                _thema = value;
                // Clearing the cache is what makes a theme switch take effect; without it, lookups
                // would keep returning the previous theme's colours.
                themaDict = null;
            }
        }

        public static string GetColor(string key)
        {
            try
            {
                if (themaDict == null)
                {
                    FillThemaDict();
                }

                string result = string.Empty;
                // TryGetValue overwrites result with null on a miss, so an unknown key returns
                // null rather than the empty string; a null key throws and is caught below, giving
                // the empty string.
                themaDict.TryGetValue(key, out result);
                return result;
            }
            catch
            {
                return string.Empty;
            }
        }


        private static void FillThemaDict()
        {
            themaDict = new Dictionary<string, string>();

            // A theme value with no case here leaves the dictionary empty, so every lookup then
            // yields null.
            switch (thema)
            {
                case Thema.Default:
                    themaDict.Add(ColorObject.b_Page.ToString(), "#F9F9F9");
                    themaDict.Add(ColorObject.b_Button.ToString(), "#009900");
                    themaDict.Add(ColorObject.t_Button.ToString(), "White");

                    themaDict.Add(ColorObject.b_TopPage.ToString(), "#5DADE2");
                    themaDict.Add(ColorObject.b_ColumnGeometry.ToString(), "#5DADE2");
                    themaDict.Add(ColorObject.b_SelectPanel.ToString(), "#cccccc");
                    themaDict.Add(ColorObject.t_Message.ToString(), "#009900");
                    themaDict.Add(ColorObject.t_DarkLabel.ToString(), "Black");
                    themaDict.Add(ColorObject.t_LightLabel.ToString(), "#616A6B");
                    break;
                case Thema.Blue:
                    themaDict.Add(ColorObject.b_Page.ToString(), "#e7e7fe");
                    themaDict.Add(ColorObject.b_Button.ToString(), "#3498DB");
                    themaDict.Add(ColorObject.t_Button.ToString(), "White");

                    themaDict.Add(ColorObject.b_TopPage.ToString(), "#3498DB");
                    themaDict.Add(ColorObject.b_ColumnGeometry.ToString(), "#3498DB");
                    themaDict.Add(ColorObject.b_SelectPanel.ToString(), "#b6b6fc");
                    themaDict.Add(ColorObject.t_Message.ToString(), "#3498DB");
                    themaDict.Add(ColorObject.t_DarkLabel.ToString(), "Black");
                    themaDict.Add(ColorObject.t_LightLabel.ToString(), "#616A6B");
                    break;
            }
        }
    }
}
