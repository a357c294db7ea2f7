/*
 * Rating brackets at 2100 and 2400 set the K-factor (32, 24, 16) and the rating gap treated as too
 * high (720, 669, 597). A rating of exactly 2100 falls in the middle bracket.
 */
namespace Assets.Scripts.Utils
{
    public class EloUtils
    {
        public static bool GetRatingDiffTooHigh(int rating, int diff)
        {
            if (rating >= 2400)
            {
                return diff >= 597;
            }
            if (rating >= 2100)
            {
                return diff >= 669;
            }
            return diff >= 720;
        }

        public static int GetKFactor(int rating)
        {
            if (rating >= 2400)
            {
                return 16;
            }
            if (rating >= 2100)
            {
                return 24;
            }
            return 32;
        }
    }
}
