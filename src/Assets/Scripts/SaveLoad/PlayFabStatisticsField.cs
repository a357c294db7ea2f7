/*
 * Selects which statistic the cloud and save managers read or write: the rating or the highest
 * rating.
 */
namespace Assets.Scripts.SaveLoad
{
    public enum PlayFabStatisticsField
    {
        Rating,
        HighestRating
    }
}
