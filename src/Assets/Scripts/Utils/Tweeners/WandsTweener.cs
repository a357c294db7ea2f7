/*
 * Base for a single animation. Initiate stores the completion callback, replacing any earlier one,
 * and calls the subclass's StartTweener, which must chain EndTweener as the tween's OnComplete for
 * that callback to run. SkipTweener kills m_activeTweener, which in DOTween does not fire
 * OnComplete, then snaps to the end state through SetTweener.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace Assets.Scripts.Utils.Tweeners
{
	public abstract class WandsTweener : MonoBehaviour
	{
		[SerializeField] protected Ease m_ease = Ease.Linear;
		[SerializeField] protected float m_tweenTime;
		[SerializeField] protected float m_tweenStartDelay;

		protected Tweener m_activeTweener;

		protected Action OnComplete;

		protected abstract void ResetTweener();
		protected abstract void StartTweener();
		protected abstract void SetTweener();

		public void ResetTween()
		{
			ResetTweener();
		}
		
		public void Initiate(Action onComplete = null)
		{
			OnComplete = onComplete;
			StartTweener();
		}
		
		protected void EndTweener()
		{
			OnComplete?.Invoke();
		}

		public virtual void SkipTweener()
		{
			m_activeTweener?.Kill();
			SetTweener();
		}
	}
}
