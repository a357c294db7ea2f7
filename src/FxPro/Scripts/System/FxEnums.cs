namespace FxProNS
{
    /// <summary>
    /// Ordered from best to cheapest, so High is 0 and Fastest is 3; reordering changes saved
    /// values.
    /// </summary>
    public enum EffectsQuality
    {
        /// <summary>
        /// Full supported by assets quality
        /// </summary>
        High,

        /// <summary>
        /// Normal quality (for modern PCs)
        /// </summary>
        Normal,

        /// <summary>
        /// Fast mode
        /// </summary>
        Fast,

        /// <summary>
        /// Fastest mode
        /// </summary>
        Fastest,
    }
}
