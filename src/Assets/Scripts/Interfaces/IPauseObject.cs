namespace Assets.Scripts.Interfaces
{
    /// <summary>
    /// Implemented by objects that react when the game pauses or resumes.
    /// </summary>
    public interface IPauseObject
    {
        bool IsPaused { get; }

        /// <summary>
        /// pause is true when pausing and false when resuming.
        /// </summary>
        void OnPause(bool pause);
    }
}
