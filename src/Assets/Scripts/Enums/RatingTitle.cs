/*
 * The rating titles; Constants.RatingTitles sets 2100 as Inquisitor's lowest rating.
 */
namespace Assets.Scripts.Enums
{
    public enum RatingTitle
    {
        Unranked = 0,
        Inquisitor = 1
    }
}
