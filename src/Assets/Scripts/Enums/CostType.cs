/*
 * Says whether a cost is paid from mana or from health.
 */
namespace Assets.Scripts.Enums
{
    public enum CostType
    {
        Mana = 0,
        Health = 1
    }
}
