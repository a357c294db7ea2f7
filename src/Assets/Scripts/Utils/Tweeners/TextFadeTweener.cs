/*
 * Tweens only the alpha of the MaskableGraphic's colour, to m_endAlpha, which defaults to 1
 * (opaque). Reset and skip copy the current colour and replace just its alpha, so RGB stays as set
 * elsewhere: (1, 0, 0, 0.3) reset with m_startAlpha 0 becomes (1, 0, 0, 0).
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Utils.Tweeners
{
	public class TextFadeTweener : WandsTweener
	{
		[SerializeField] private float m_startAlpha;
		[SerializeField] private float m_endAlpha = 1.0f;

		private MaskableGraphic m_textComponent;
		private MaskableGraphic TextComponent
		{
			get
			{
				if (m_textComponent == null)
				{
					m_textComponent = GetComponent<MaskableGraphic>();
				}
				return m_textComponent;
			}
		}

		protected override void StartTweener()
		{
			m_activeTweener = TextComponent.DOFade(m_endAlpha, m_tweenTime).SetDelay(m_tweenStartDelay).OnComplete(EndTweener).SetEase(m_ease);
		}
		
		protected override void ResetTweener()
		{
			Color color = TextComponent.color;
			color.a = m_startAlpha;
			TextComponent.color = color;
		}
		
		protected override void SetTweener()
		{
			Color color = TextComponent.color;
			color.a = m_endAlpha;
			TextComponent.color = color;
		}
	}
}
