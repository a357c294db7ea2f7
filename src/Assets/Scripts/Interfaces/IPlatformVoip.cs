/*
 * Platform voice chat: enable or disable it, connect, disconnect, and mute the opponent.
 */
namespace Assets.Scripts.Interfaces
{
    public interface IPlatformVoip
    {
        bool IsVoipEnabled { get; }

        void SetVoipEnabled(bool enable);

        void TryConnectVoip();

        void DisconnectVoip();

        void MuteOpponent(bool mute);
    }
}
