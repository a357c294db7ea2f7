/*
 * Tweens a uniform scale, where each float is multiplied by Vector3.one; an m_endScale of 2 gives
 * (2, 2, 2). SetTweener kills the running tween itself before snapping, so the tween cannot
 * overwrite the snapped scale.
 */
using DG.Tweening;
using UnityEngine;

namespace Assets.Scripts.Utils.Tweeners
{
	public class ScaleTweener : WandsTweener
	{
		[SerializeField] private float m_startScale;
		[SerializeField] private float m_endScale;

		protected override void StartTweener()
		{
			m_activeTweener = transform.DOScale(m_endScale, m_tweenTime).SetDelay(m_tweenStartDelay).OnComplete(EndTweener).SetEase(m_ease);
		}
		
		protected override void ResetTweener()
		{
			transform.localScale = Vector3.one * m_startScale;
		}
        
		protected override void SetTweener()
		{
			m_activeTweener?.Kill();
			transform.localScale = Vector3.one * m_endScale;
		}
	}
}
