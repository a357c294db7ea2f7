/*
 * Base input handler that holds the PlayerControl each scene-specific listener drives. Most
 * callbacks are empty, so subclasses override only what their scene uses. The shared defaults open
 * the system menu when the menu button is released and turn the player right, left or around from
 * the secondary stick.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.Interfaces;

namespace Assets.Scripts.Player.Input
{
	public class InputListener : IInputListener
	{
		protected readonly PlayerControl m_playerControl;

		public InputListener(PlayerControl playerControl)
		{
			m_playerControl = playerControl;
		}

		public virtual void OnPrimaryInput(InputState inputState)
		{

		}

		public virtual void OnSecondaryInput(InputState inputState)
		{
		}

		public virtual void OnTeleportInput(InputState inputState)
		{
		}

		public virtual void OnPointTriggerInput(InputState inputState)
		{

		}

		public virtual void OnMenuInput(InputState inputState)
		{
			// Acts on release only; Down and Hold are ignored.
			if(inputState != InputState.Up)
			{
				return;
			}
			m_playerControl.OnSystemMenuPress();
		}

		public virtual void OnSwipeInput(InputState inputState, float speed)
		{
			
		}

		public virtual void OnPrimaryAxisInput(InputState inputState)
		{
		}

		public virtual void OnSecondaryAxisInput(InputState inputState)
		{
			// AxisUp and any other state leave the rotation alone.
			switch (inputState)
			{
				case InputState.AxisRight:
					m_playerControl.RotateTowards(RotationDirection.Right);
					break;
				case InputState.AxisLeft:
					m_playerControl.RotateTowards(RotationDirection.Left);
					break;
				case InputState.AxisDown:
					m_playerControl.RotateTowards(RotationDirection.Back);
					break;
			}
		}

		public virtual void OnRecenterInput(InputState inputState)
		{

		}
	}
}
