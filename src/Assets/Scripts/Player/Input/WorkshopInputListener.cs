/*
 * Workshop input. A primary press calls TryInteractWithObject(false), holding enables drag and
 * release disables it. The point trigger asks for hand aiming on press and switches it off on
 * release. Other input falls back to the base defaults.
 */
using Assets.Scripts.Enums;

namespace Assets.Scripts.Player.Input
{
	public class WorkshopInputListener : InputListener
	{

		public WorkshopInputListener(PlayerControl playerControl) : base(playerControl)
		{
		}

		public override void OnPrimaryInput(InputState inputState)
		{
			switch (inputState)
			{
				case InputState.Down:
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

		public override void OnPointTriggerInput(InputState inputState)
		{
			switch (inputState)
			{
				case InputState.Down:
					m_playerControl.Aim.TryToggleHandAim(true);
					break;
				case InputState.Up:
					m_playerControl.Aim.TryToggleHandAim(false);
					break;
			}
		}
	}
}
