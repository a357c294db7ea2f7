/*
 * Awards end-of-match experience. A static table maps each ExperienceType to its XP amount and
 * localized label. CheckBadgesEarned reports each type earned by the local player or the opponent
 * through two callbacks and finishes with Stop. Daily bonuses come from the local player's date
 * checks. First blood and highest damage come from room properties that hold a view ID.
 */
using System.Collections.Generic;

using Assets.Scripts.Enums;
using Assets.Scripts.Misc;
using Assets.Scripts.Network;

namespace Assets.Scripts.Utils
{
    public class BadgeUtils
    {
        /// <summary>
        /// The labels are fetched once, on first use of the class, so they keep the language active
        /// at that time. Win, Lost and Draw have empty labels.
        /// </summary>
        public static Dictionary<ExperienceType, ExperienceObject> ExperienceObjects =
            new Dictionary<ExperienceType, ExperienceObject>()
            {
                {ExperienceType.Win, new ExperienceObject(250, string.Empty)},
                {ExperienceType.Lost, new ExperienceObject(125, string.Empty)},
                {ExperienceType.Draw, new ExperienceObject(125, string.Empty)},
                {ExperienceType.DayFirstMatch, new ExperienceObject(500, I2.Loc.ScriptLocalization.Get("XP/FirstMatch"))},
                {ExperienceType.DayFirstWin, new ExperienceObject(500, I2.Loc.ScriptLocalization.Get("XP/FirstWin"))},
                {ExperienceType.WinFlawless, new ExperienceObject(50, I2.Loc.ScriptLocalization.Get("XP/WinFlawless"))},
                {ExperienceType.WinWithoutPickup, new ExperienceObject(50, I2.Loc.ScriptLocalization.Get("XP/WinWithoutPickup"))},
                {ExperienceType.FirstBlood, new ExperienceObject(20, I2.Loc.ScriptLocalization.Get("XP/FirstBlood"))},
                {ExperienceType.HighestDamage, new ExperienceObject(20, I2.Loc.ScriptLocalization.Get("XP/HighestDamage"))}
            };

        public static void CheckBadgesEarned(EndState state, Wielder player, Wielder opponent, System.Action<ExperienceType> playerAddOn, System.Action<ExperienceType> opponentAddOn)
        {
            // Both callbacks are required. If either is null, nothing is reported, not even Stop.
            if (playerAddOn == null || opponentAddOn == null)
            {
                return;
            }

            switch (state)
            {
                case EndState.Draw:
                    playerAddOn(ExperienceType.Draw);
                    break;
                case EndState.Won:
                    playerAddOn(ExperienceType.Win);
                    // TryUpdateLastWinDate is called only on a win. A true result adds the daily
                    // first-win bonus to the win entry.
                    if (GameControl.Instance.Player.TryUpdateLastWinDate())
                    {
                        playerAddOn(ExperienceType.DayFirstWin);
                    }
                    if (player.DamageReceivedTotal == 0f)
                    {
                        playerAddOn(ExperienceType.WinFlawless);
                    }
                    if (((int)PlayerProperty.GetPlayerProperty("PU")) == 0)
                    {
                        playerAddOn(ExperienceType.WinWithoutPickup);
                    }
                    break;
                case EndState.Lost:
                    playerAddOn(ExperienceType.Lost);
                    if (opponent == null) { break; }
                    // On a loss, the opponent's flawless bonus depends on the local player's "DD"
                    // property being 0. The pickup bonus reads the opponent's own "PU" property.
                    if (((int)PlayerProperty.GetPlayerProperty("DD", player.Owner)) == 0)
                    {
                        opponentAddOn(ExperienceType.WinFlawless);
                    }
                    if (((int)PlayerProperty.GetPlayerProperty("PU", opponent.Owner)) == 0)
                    {
                        opponentAddOn(ExperienceType.WinWithoutPickup);
                    }
                    break;
            }
            // This check runs for every end state.
            if (GameControl.Instance.Player.TryUpdateLastMatchDate())
            {
                playerAddOn(ExperienceType.DayFirstMatch);
            }

            var firstBlood = (int)RoomProperty.GetRoomProperty("G0");
            if (firstBlood > 0)
            {
                // A G0 value equal to the local player's view ID credits the opponent, which is
                // the reverse of the G1 check below. Any other positive value credits the player.
                // A value of 0 or less awards nothing.
                if (firstBlood == player.ViewID)
                {
                    opponentAddOn(ExperienceType.FirstBlood);
                }
                else
                {
                    playerAddOn(ExperienceType.FirstBlood);
                }
            }
            var highestDamage = (int)RoomProperty.GetRoomProperty("G1");
            if (highestDamage > 0)
            {
                if (highestDamage == player.ViewID)
                {
                    playerAddOn(ExperienceType.HighestDamage);
                }
                else
                {
                    opponentAddOn(ExperienceType.HighestDamage);
                }
            }
            // Stop is sent last, and only to the player callback.
            playerAddOn(ExperienceType.Stop);
        }
    }
}
