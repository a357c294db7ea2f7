/*
 * Tweens this RectTransform's anchored position to m_endPos; reset snaps it to m_startPos and skip
 * snaps it to m_endPos. The tween starts from wherever the rect currently sits, so reset first for
 * a full move.
 */
using DG.Tweening;
using UnityEngine;

namespace Assets.Scripts.Utils.Tweeners
{
	[RequireComponent (typeof(RectTransform))]
	public class AnchorMoveTweener : WandsTweener
	{
		[SerializeField] private Vector2 m_startPos;
		[SerializeField] private Vector2 m_endPos;

		protected override void StartTweener()
		{
			m_activeTweener = (transform as RectTransform).DOAnchorPos(m_endPos, m_tweenTime).SetDelay(m_tweenStartDelay).OnComplete(EndTweener).SetEase(m_ease);
		}
		
		protected override void ResetTweener()
		{
			(transform as RectTransform).anchoredPosition = m_startPos;
		}
        
		protected override void SetTweener()
		{
			(transform as RectTransform).anchoredPosition = m_endPos;
		}
	}
}
