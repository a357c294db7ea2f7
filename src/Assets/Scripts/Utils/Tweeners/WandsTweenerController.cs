/*
 * Drives a group of WandsTweener components together. Awake resets them, and optionally starts
 * them, according to m_startOption. StartTweeners hands OnTweenComplete to each tweener, and that
 * method counts completions and raises m_onComplete once all have reported. SkipTweeners, which
 * also runs when LobbyUI raises OnSkipPostUiFlow while this component is enabled, snaps each
 * tweener to its end.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.UI.Lobby;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Scripts.Utils.Tweeners
{
	public class WandsTweenerController : MonoBehaviour
	{
		[SerializeField] private TweenerControlOption m_startOption = TweenerControlOption.ResetOnAwake;
		[SerializeField] private WandsTweener[] m_tweeners;
		[SerializeField] private UnityEvent m_onStart;
		[SerializeField] private UnityEvent m_onComplete;
		[SerializeField] private UnityEvent m_onSkip;

		private WandsTweener[] Tweeners
		{
			get
			{
				// An empty inspector array falls back to every WandsTweener on this object and its
				// children, cached in the field.
				if (m_tweeners.IsNullOrEmpty())
				{
					m_tweeners = gameObject.GetComponentsInChildren<WandsTweener>();
				}
				return m_tweeners;
			}
		}

		private int m_tweenersCompleted;
		private bool m_tweenControllerCompleted;

		private void OnEnable()
		{
			LobbyUI.OnSkipPostUiFlow += SkipTweeners;
		}
		
		private void OnDisable()
		{
			LobbyUI.OnSkipPostUiFlow -= SkipTweeners;
		}
        
		private void Awake()
		{
			// Any other option leaves the tweeners untouched in Awake.
			switch (m_startOption)
			{
				case TweenerControlOption.ResetOnAwake:
					ResetTweeners();
					break;
				
				case TweenerControlOption.PlayOnAwake:
					ResetTweeners();
					StartTweeners();
					break;
			}
		}

		public void ResetTweeners()
		{
			if (Tweeners.IsNullOrEmpty())
			{
				return;
			}
			
			foreach (WandsTweener m_tweener in Tweeners)
			{
				m_tweener.ResetTween();
			}
		}
		
		public void StartTweeners()
		{
			// m_tweenControllerCompleted is never cleared in this class, so the group plays
			// through once.
			if (m_tweenControllerCompleted || Tweeners.IsNullOrEmpty())
			{
				return;
			}

			m_onStart?.Invoke();
			foreach (WandsTweener m_tweener in Tweeners)
			{
				m_tweener.Initiate(OnTweenComplete);
			}
		}

		public void SkipTweeners()
		{
			if (Tweeners.IsNullOrEmpty())
			{
				return;
			}

			m_onSkip?.Invoke();

			foreach (WandsTweener m_tweener in Tweeners)
			{
				m_tweener.SkipTweener();
			}
		}

		private void OnTweenComplete()
		{
			m_tweenersCompleted++;
			// With three tweeners, m_onComplete fires on the third callback. Skipping calls no
			// callbacks, so it never advances this count.
			if (m_tweenersCompleted == Tweeners.Length)
			{
				m_onComplete?.Invoke();
				m_tweenControllerCompleted = true;
			}
		}
	}
}
