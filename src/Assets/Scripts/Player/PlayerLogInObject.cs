/*
 * Carries a user's name, identifier and online flag, all fixed at construction because the setters
 * are private.
 */
namespace Assets.Scripts.Player
{
    public class PlayerLogInObject
    {
        public PlayerLogInObject(string userName, string userId, bool isOnline)
        {
            UserName = userName;
            UserId = userId;
            IsOnline = isOnline;
        }

        public string UserName { get; private set; }
        public string UserId { get; private set; }

        public bool IsOnline { get; private set; }
    }
}
