/*
 * Moves the transform to m_endPos, starting from its current position. m_localSpace chooses local
 * or world coordinates for the tween, the reset to m_startPos and the skip to m_endPos alike, so
 * both positions must be given in that space.
 */
using DG.Tweening;
using UnityEngine;

namespace Assets.Scripts.Utils.Tweeners
{
	public class MoveTweener : WandsTweener
	{
		[SerializeField] private Vector3 m_startPos;
		[SerializeField] private Vector3 m_endPos;
		[SerializeField] private bool m_localSpace;

		protected override void StartTweener()
		{
			if (m_localSpace)
			{
				m_activeTweener = transform.DOLocalMove(m_endPos, m_tweenTime).SetDelay(m_tweenStartDelay).OnComplete(EndTweener).SetEase(m_ease);
			}
			else
			{
				m_activeTweener = transform.DOMove(m_endPos, m_tweenTime).SetDelay(m_tweenStartDelay).OnComplete(EndTweener).SetEase(m_ease);
			}
		}
		
		protected override void ResetTweener()
		{
			if (m_localSpace)
			{
				transform.localPosition = m_startPos;
			}
			else
			{
				transform.position = m_startPos;
			}
		}

		protected override void SetTweener()
		{
			if (m_localSpace)
			{
				transform.localPosition = m_endPos;
			}
			else
			{
				transform.position = m_endPos;
			}
		}
	}
}
