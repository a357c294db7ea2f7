/*
 * Button that runs a serialized UnityEvent on interact and forwards look enter and exit to every
 * WandsButtonHighlighter below it.
 */
using UnityEngine;
using UnityEngine.Events;
using Assets.Scripts.UI.Button;

namespace Assets.Scripts.InteractObjects
{
	public class InteractableButton : Interactable 
	{
		[SerializeField] 
		private UnityEvent _onClick;

		private WandsButtonHighlighter[] m_buttonHighlighters;

		public void Awake()
		{
			// Passing true includes inactive children, so highlighters that are hidden at Awake
			// still receive look calls later.
			m_buttonHighlighters = GetComponentsInChildren<WandsButtonHighlighter>(true);
		}

		/// <summary>
		/// Does not call base, so OnInteract subscribers are not notified; only _onClick runs.
		/// </summary>
		public override void Interact()
		{
			if (InteractionLocked)
			{
				return;
			}

			if (_onClick != null)
			{
				_onClick.Invoke();
			}
		}

		/// <summary>
		/// Neither look override calls base, so OnLookEnter and OnLookExit are not raised for
		/// buttons.
		/// </summary>
		public override void LookEnter()
		{
			if (LookLocked)
			{
				return;
			}

			foreach (WandsButtonHighlighter highlighter in m_buttonHighlighters)
			{
				highlighter.LookEnter();
			}
		}

		public override void LookExit()
		{
			if (LookLocked)
			{
				return;
			}

			foreach (WandsButtonHighlighter highlighter in m_buttonHighlighters)
			{
				highlighter.LookExit();
			}
		}
	}
}
