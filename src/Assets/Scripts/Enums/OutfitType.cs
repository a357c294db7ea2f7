/*
 * Outfits named character_number; Constants builds each outfit's asset path and lowercased key
 * from this name.
 */
namespace Assets.Scripts.Enums
{
    public enum OutfitType
    {
        Weyman_1 = 0,
        Blau_1 = 1,
        Inquisitor_1 = 2,
        Inquisitor_2 = 3,
        Fennec_1 = 4,
        Knot_1 = 5,
        Takeo_1 = 6
    }
}
