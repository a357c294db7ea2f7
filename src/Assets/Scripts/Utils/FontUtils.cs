/*
 * Picks the standard font from Resources by language. Chinese, Japanese, Korean and Hindi each
 * have their own font under "Fonts/", and any other language falls back to the western one.
 * Returns null when nothing loads at the chosen path.
 */
using Assets.Scripts.Enums;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    public class FontUtils
    {
        private static string sm_path = "Fonts/";
        private static string sm_westernStandard = "Brawler";
        private static string sm_chineseStandard = "ch_SourceHanSans-Bold";
        private static string sm_japaneseStandard = "jp_AozoraMinchoMedium";
        private static string sm_koreanStandard = "ko_batang";
        private static string sm_hindiStandard = "hi_adobe-devanagari_844";

        public static Font GetStandardFont(Language language)
        {
            var path = sm_path + sm_westernStandard;
            switch (language)
            {
                case Language.Chinese:
                    path = sm_path + sm_chineseStandard;
                    break;
                case Language.Japanese:
                    path = sm_path + sm_japaneseStandard;
                    break;
                case Language.Korean:
                    path = sm_path + sm_koreanStandard;
                    break;
                case Language.Hindi:
                    path = sm_path + sm_hindiStandard;
                    break;
            }

            // Resources.Load is called twice: once as the existence check and once for the result.
            // The as-cast also yields null if the asset there is not a Font.
            if (Resources.Load(path))
            {
                return Resources.Load(path) as Font;
            }
            return null;
        }
    }
}
