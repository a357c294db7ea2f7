/*
 * Builds the localized, numbered control-hint lines that the basement blackboard shows for the
 * handheld remotes of three mobile headset platforms. There is one array per platform and wand
 * input mode (swipe or point). Each line is put together from I2 Localization terms read through
 * the private properties. UI_Basement copies an array into its remote text rows by position, so
 * every array holds exactly five entries, padded with empty strings where needed.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
namespace Assets.Scripts.UI.Basement
{
    public class ControlsTextHandler
    {
        /// <summary>
        /// Each property looks its term up again on every read. Only Swipe and Point come from the
        /// HUD/Controls group; the rest come from Basement/Blackboard.
        /// </summary>
        private static string Swipe { get { return ScriptLocalization.Get("HUD/Controls/Swipe"); } }
        private static string Point { get { return ScriptLocalization.Get("HUD/Controls/Point"); } }
        private static string Press { get { return ScriptLocalization.Get("Basement/Blackboard/Press"); } }
        private static string Hold { get { return ScriptLocalization.Get("Basement/Blackboard/Hold"); } }
        private static string SelectSpell { get { return ScriptLocalization.Get("Basement/Blackboard/SelectSpell"); } }
        private static string ChangeSpell { get { return ScriptLocalization.Get("Basement/Blackboard/ChangeSpell"); } }
        private static string Teleport { get { return ScriptLocalization.Get("Basement/Blackboard/Teleport"); } }
        private static string UseSpell { get { return ScriptLocalization.Get("Basement/Blackboard/UseSpell"); } }
        private static string Recenter { get { return ScriptLocalization.Get("Basement/Blackboard/Recenter"); } }
        private static string Menu { get { return ScriptLocalization.Get("Basement/Blackboard/Menu"); } }

        /// <summary>
        /// Static readonly initializers run once, before these fields are first read. The lines
        /// therefore keep the language that was active at that moment and are not rebuilt after a
        /// language change. Each entry reads as a number, a tab, the action and then the input
        /// word, for example "2.", tab, UseSpell, a space, Press.
        /// </summary>
        public static readonly string[] GearVrRemoteSwipe = new string[]
        {
            $"1.\t{ChangeSpell} ({Swipe})",
            $"1.\t{Teleport} {Press}",
            $"2.\t{UseSpell} {Press}",
            $"3.\t{Menu} {Press}",
            $"4.\t{Recenter} {Hold}"
        };
        /// <summary>
        /// Point mode lists fewer actions, so the trailing string.Empty keeps the length at five
        /// and blanks the unused row.
        /// </summary>
        public static readonly string[] GearVrRemotePoint = new string[]
        {
            $"1.\t{SelectSpell} {Hold}",
            $"2.\t{UseSpell} {Press}",
            $"3.\t{Menu} {Press}",
            $"4.\t{Recenter} {Hold}",
            string.Empty
        };
        /// <summary>
        /// Holds the same five lines as PicoRemoteSwipe.
        /// </summary>
        public static readonly string[] DaydreamRemoteSwipe = new string[]
        {
            $"1.\t{ChangeSpell} ({Swipe})",
            $"1.\t{UseSpell} {Press}",
            $"2.\t{Teleport} {Hold}",
            $"1 & 2.\t{Menu} {Press}",
            $"3.\t{Recenter} {Hold}"
        };
        /// <summary>
        /// Differs from PicoRemotePoint only in the order of its first two lines, so the numbers 1
        /// and 2 map to different actions.
        /// </summary>
        public static readonly string[] DaydreamRemotePoint = new string[]
        {
            $"1.\t{UseSpell} {Press}",
            $"2.\t{SelectSpell} {Hold}",
            $"3.\t{Recenter} {Hold}",
            string.Empty,
            string.Empty
        };
        public static readonly string[] PicoRemoteSwipe = new string[]
        {
            $"1.\t{ChangeSpell} ({Swipe})",
            $"1.\t{UseSpell} {Press}",
            $"2.\t{Teleport} {Hold}",
            $"1 & 2.\t{Menu} {Press}",
            $"3.\t{Recenter} {Hold}"
        };
        public static readonly string[] PicoRemotePoint = new string[]
        {
            $"1.\t{SelectSpell} {Hold}",
            $"2.\t{UseSpell} {Press}",
            $"3.\t{Recenter} {Hold}",
            string.Empty,
            string.Empty
        };
    }
}
