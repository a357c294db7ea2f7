/*
 * Platform for a viewer with no player hardware: it is always initialised, offers only the US
 * region, has no position tracking and no sign-in, and its lifecycle hooks are empty.
 */
namespace Assets.Scripts.Platform
{
    using System.Collections.Generic;
    using Assets.Scripts.Enums;

    public class SpectatorPlatform : Platform
    {
        public override PlatformType Type
        {
            get { return PlatformType.Spectator; }
        }

        public override LaunchType LaunchType
        {
            get { return LaunchType.Normal; }
        }

        public override CloudRegionCode[] AvailableRegions { get { return new[] { CloudRegionCode.us }; } }
        public override List<string> FriendNamesList { get; set; }
        public override bool HasInitialized { get { return true; } }
        public override string SignInErrorMessage => string.Empty;
        public override bool AllowsPositionTracking { get { return false; } }

        /// <summary>
        /// Always false: a spectator never supplies a logged-in account.
        /// </summary>
        public override bool CanGetLoggedInUser(bool forcePush = false)
        {
            return false;
        }

        /// <summary>
        /// Returns null, so callers must handle a spectator that has no input controller.
        /// </summary>
        public override Interfaces.IPlatformInput CreateInputController()
        {
            return null;
        }

        public override void InitializeCore() { }
        public override void OnSystemMenuPress(bool inWorkshop, bool applicationPaused) { }
        public override void UpdateRating(int newRating) { }
    }
}
