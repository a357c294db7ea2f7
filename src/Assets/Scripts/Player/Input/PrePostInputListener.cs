/*
 * Input before and after a match: only a primary press acts, calling TryInteractWithObject(false).
 * All other input uses the base defaults.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.Interfaces;

namespace Assets.Scripts.Player.Input
{
	public class PrePostInputListener : InputListener
	{
		public PrePostInputListener(PlayerControl playerControl) : base(playerControl)
		{
		}

		public override void OnPrimaryInput(InputState inputState)
		{
			if (inputState != InputState.Down)
			{
				return;
			}
			m_playerControl.TryInteractWithObject(false);
		}
	}
}
