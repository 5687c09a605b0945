using TMPro;

namespace GalnoVo
{
    /// <summary>
    /// The fonts offered by the "Font" property; newfonts[i] is the font named newfontsNames[i],
    /// and entry 0 is the default.
    /// </summary>
    public class FontManager : LocalSingletonBehaviour<FontManager>
    {
        public string[] newfontsNames = new string[] { "Default" };

        private TMP_FontAsset[] fonts;

        public TMP_FontAsset[] newfonts
        {
            get
            {
                if (fonts == null)
                {
                    fonts = new TMP_FontAsset[newfontsNames.Length];
                    for (int i = 0; i < fonts.Length; i++)
                    {
                        fonts[i] = new TMP_FontAsset();
                        fonts[i].name = newfontsNames[i];
                    }
                }
                return fonts;
            }
        }
    }
}
