/*
 * Keeps a static count of unlocked spells and returns the dust cost of the next unlock from a
 * fixed ten-entry table.
 */
using UnityEngine;

public class ProgressionController
{
    public static int sm_numberOfUnlockedSpells = 0;

    private static int[] sm_dustProgression = new int[] { 100, 100, 300, 300, 500, 500, 700, 700, 900, 900 }; //Number of dust needed for slots 0-9

    public static int GetCostOfNextSpell()
    {
        return sm_dustProgression[sm_numberOfUnlockedSpells];
    }

    public static void UnlockNewSpell()
    {
        ++sm_numberOfUnlockedSpells;

        if(sm_numberOfUnlockedSpells >= sm_dustProgression.Length)
        {
            // Clamps the count at index 9, so every later unlock costs 900.
            sm_numberOfUnlockedSpells = sm_dustProgression.Length - 1;
        }
    }
}
