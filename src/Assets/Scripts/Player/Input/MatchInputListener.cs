/*
 * Routes controller input during a match to the wand, the spell selection UI, teleport and
 * recentering. Without a wielder, a primary press can only try an object interaction. With stick
 * wand input, a primary press made while a teleport runs or the teleport spell is selected is
 * remembered in m_queuedInputState. It is replayed on a later primary event once neither condition
 * holds.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.UI;
using Assets.Scripts.Utils;

namespace Assets.Scripts.Player.Input
{
	public class MatchInputListener : InputListener
	{
		/// <summary>
		/// Holds Down while a press waits for replay and None otherwise; a release clears it.
		/// </summary>
		private InputState m_queuedInputState;

		public MatchInputListener(PlayerControl playerControl) : base(playerControl)
		{

		}

		public override void OnPrimaryInput(InputState inputState)
		{
			if (m_playerControl.Wielder == null)
			{
				if (inputState == InputState.Down)
				{
					m_playerControl.TryInteractWithObject(true);
				}
				return;
			}

			if (m_playerControl.Wand.WandInput == WandInput.Stick)
			{
				// While teleporting, the event is only recorded and then swallowed. With the
				// teleport spell selected but no teleport running, it is recorded and still
				// handled below.
				if (m_playerControl.Wielder.Teleport.IsTeleporting || m_playerControl.Wand.ActiveSpell.Type == Spell.Spell_Teleport)
				{
					if (inputState == InputState.Down)
					{
						m_queuedInputState = InputState.Down;
					}
					else if (inputState == InputState.Up)
					{
						m_queuedInputState = InputState.None;
					}

					if (m_playerControl.Wielder.Teleport.IsTeleporting)
					{
						return;
					}
				}
				else if (m_queuedInputState != InputState.None)
				{
					// The field is cleared before the recursive call, so the nested call cannot
					// replay it again. For example, a Down during a teleport followed by a Hold
					// after it ends runs the Down first, then the Hold.
					var state = m_queuedInputState;
					m_queuedInputState = InputState.None;
					OnPrimaryInput(state);
				}
			}

			switch (inputState)
			{
				case InputState.Down:
					// On a press, object interaction wins first, then closing menus; either one
					// drops any queued press.
					if (m_playerControl.TryInteractWithObject(true))
					{
						m_queuedInputState = InputState.None;	
						return;
					}
					if (m_playerControl.CloseMenus())
					{
						m_queuedInputState = InputState.None;
						return;
					}

					// The selection UI is closed when exactly one of IsActive and IsScaling is
					// true.
					if(m_playerControl.Wand.UI.IsActive ^ m_playerControl.Wand.UI.IsScaling)
					{
						m_playerControl.ToggleSpellSelectionUi(false,false);
					}

					m_playerControl.InteractWithWand(inputState);
					break;
				case InputState.Up:
				case InputState.Hold:
					m_playerControl.InteractWithWand(inputState);
					break;
			}
		}

		public override void OnSecondaryInput(InputState inputState)
		{
			switch (inputState)
			{
				case InputState.Down:
					m_playerControl.ToggleSpellSelectionUi(true, true);
					break;
				case InputState.Up:
					m_playerControl.ToggleSpellSelectionUi(false, true);
					break;
			}
		}

		public override void OnTeleportInput(InputState inputState)
		{
			// Also skipped when the player control or the wand is null, because the null check
			// falls back to true.
			if(m_playerControl?.Wand?.SpellCastingLocked ?? true)
			{
				return;
			}

			switch (inputState)
			{
				case InputState.Down:
					m_playerControl.SelectTeleport();
					break;
				case InputState.Up:
					m_playerControl.DeSelectTeleport();
					break;
			}
		}

		public override void OnSwipeInput(InputState inputState, float speed)
		{
			// Direction bits are stripped, so a swipe released in any direction counts as Up.
			inputState &= ~(InputState.AxisRight | InputState.AxisLeft | InputState.AxisUp | InputState.AxisDown);
			switch (inputState)
			{
				case InputState.Up:
					m_playerControl.ToggleSpellSelectionUi();
					break;
			}

		}

		public override void OnPrimaryAxisInput(InputState inputState)
		{
			var down = inputState.ContainsFlag(InputState.Down);

			// A plain Up clears the highlight with slot -1. Otherwise only the direction bits
			// select a slot: right 3, left 2, up 1, down 4. A mix of directions matches no case.
			switch (inputState == InputState.Up ? InputState.Up : inputState & (InputState.AxisRight | InputState.AxisLeft | InputState.AxisUp | InputState.AxisDown))
			{
				case InputState.Up:
					m_playerControl.HighlightSpellSlot(-1, true);
					break;
				case InputState.AxisRight:
					m_playerControl.HighlightSpellSlot(3, down);
					break;
				case InputState.AxisLeft:
					m_playerControl.HighlightSpellSlot(2, down);
					break;
				case InputState.AxisUp:
					m_playerControl.HighlightSpellSlot(1, down);
					break;
				case InputState.AxisDown:
					m_playerControl.HighlightSpellSlot(4, down);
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
