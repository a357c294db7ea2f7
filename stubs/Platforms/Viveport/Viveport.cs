// Stand-in for the Viveport SDK: Api.Init/GetLicense, UserStats, User, Core.Logger. The licence check always refuses.
// Api is a class, as the SDK has it (LicenseChecker nested in it); a file that imports it needs `using static Viveport.Api;`.
using System;
using StandIns.Platforms;

namespace Viveport
{
    public delegate void StatusCallback(int nResult);

    public class Api
    {
        /// <summary>The error code GetLicense reports: this stand-in never grants a licence, whatever key or setting.</summary>
        public const int StandInLicenceRefused = 93;

        public abstract class LicenseChecker
        {
            public abstract void OnSuccess(long issueTime, long expirationTime, int latestVersion, bool updateRequired);

            public abstract void OnFailure(int errorCode, string errorMessage);
        }

        /// <summary>Starts the SDK; the callback gets 0 (success) on the next frame.</summary>
        public static int Init(StatusCallback callback, string appId)
        {
            PlatformLoop.NextFrame(() => callback(0));
            return 0;
        }

        /// <summary>Always refuses: OnFailure on the next frame, OnSuccess never.</summary>
        public static void GetLicense(LicenseChecker checker, string appId, string appKey)
        {
            PlatformLoop.NextFrame(() => checker.OnFailure(StandInLicenceRefused, "Licence refused: this copy is not licensed."));
        }
    }

    public class UserStats
    {
        /// <summary>The signed-in user's stats are ready: the callback gets 0 on the next frame.</summary>
        public static int IsReady(StatusCallback callback)
        {
            PlatformLoop.NextFrame(() => callback(0));
            return 0;
        }
    }

    public class User
    {
        /// <summary>The machine's user name.</summary>
        public static string GetUserName()
        {
            return StandInUser.Name;
        }

        /// <summary>A stable id hashed from machine + user name (16 hex digits).</summary>
        public static string GetUserId()
        {
            return StandInUser.Id.ToString("x16");
        }
    }
}

namespace Viveport.Core
{
    public class Logger
    {
        public static void Log(string message)
        {
            UnityEngine.Debug.Log("[Viveport] " + message);
        }
    }
}
