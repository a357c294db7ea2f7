/*
 * Lobby input. A primary press skips the lobby flow and then calls TryInteractWithObject(false);
 * holding enables drag and release disables it. Holding recenter tries to recenter the player, and
 * releasing it resets that.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.Interfaces;
using Assets.Scripts.UI.Lobby;

namespace Assets.Scripts.Player.Input
{
	public class LobbyInputListener : InputListener
	{
		public LobbyInputListener(PlayerControl playerControl) : base(playerControl)
		{
		}

		public override void OnPrimaryInput(InputState inputState)
		{
			switch (inputState)
			{
				case InputState.Down:
					// The skip runs on every press, before the interaction attempt.
					MonoSingleton<LobbyUI>.Instance.SkipLobbyFlow();
					m_playerControl.TryInteractWithObject(false);
					break;
				case InputState.Hold:
					m_playerControl.EnableDrag();
					break;
				case InputState.Up:
					m_playerControl.DisableDrag();
					break;
			}
		}

		public override void OnRecenterInput(InputState inputState)
		{
			switch (inputState)
			{
				case InputState.Hold:
					m_playerControl.TryRecenterPlayer();
					break;
				case InputState.Up:
					m_playerControl.ResetRecenterPlayer();
					break;
			}
		}
	}
}
