namespace ExitGames.Client.Photon.Chat
{
    /// <summary>
    /// Options for authentication modes. Affects how Custom Authentication finds out a user's identity (and if it uses a token for it).
    /// </summary>
    public enum CustomAuthenticationType : byte
    {
        /// <summary>Use a custom authentification service.</summary>
        Custom = 0,

        /// <summary>Authenticates users by their Steam Account. Set auth values accordingly!</summary>
        Steam = 1,

        /// <summary>Authenticates users by their Facebook Account. Set auth values accordingly!</summary>
        Facebook = 2,

        /// <summary>Disables custom authentication. Same as not providing any AuthenticationValues for connect (more precisely for OpAuthenticate).</summary>
        None = byte.MaxValue
    }
}
