/*
 * Holds the colours shared by the UI and effects as static read-only fields. Each field is built
 * once, when the class is first used, by GetColor, which turns 0-255 channel values into Unity's
 * 0-1 range.
 */
using UnityEngine;

namespace Assets.Scripts
{
    /// <summary>
    /// The colours the UI and effects share.
    /// </summary>
    public static class Colors
    {
        public static readonly Color TextGold = GetColor(232f, 190f, 96f, 255f);
        public static readonly Color TextHighlight = GetColor(255f, 255f, 255f, 255f);
        public static readonly Color TextInactive = GetColor(110f, 110f, 110f, 255f);

        public static readonly Color RadialDefault = GetColor(200f, 200f, 200f, 255f);
        public static readonly Color RadialHighlight = GetColor(255f, 214f, 120f, 255f);

        public static readonly Color ArmorActive = GetColor(255f, 196f, 64f, 160f);

        // Indexed by ItemRarity: Common, Rare, Epic.
        public static readonly Color[] RarityColors =
        {
            GetColor(220f, 220f, 220f, 255f),
            GetColor(70f, 140f, 255f, 255f),
            GetColor(170f, 80f, 230f, 255f)
        };

        /// <summary>A colour from 0-255 components.</summary>
        public static Color GetColor(float r, float g, float b, float a)
        {
            // Each channel is divided by 255, so TextGold's red of 232 becomes about 0.91, and
            // ArmorActive's alpha of 160 becomes about 0.63, which leaves it partly transparent.
            return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
        }
    }
}
