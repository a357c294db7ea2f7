/// <summary>
/// The stat bars on the wand's display.
/// </summary>
public static class WandDisplay
{
    public enum BarIndex
    {
        Health = 0,
        Mana = 1
    }
}
