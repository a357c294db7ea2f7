/*
 * Tweens the colour of the MaskableGraphic on this object, such as a UI Text or Image, to
 * m_endColor. Reset and skip set m_startColor and m_endColor directly. The component lookup is
 * cached on first use.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Utils.Tweeners
{
	public class TextColorTweener : WandsTweener
	{
		[SerializeField] private Color m_startColor;
		[SerializeField] private Color m_endColor;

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
			m_activeTweener = TextComponent.DOColor(m_endColor, m_tweenTime).SetDelay(m_tweenStartDelay).OnComplete(EndTweener).SetEase(m_ease);
		}
		
		protected override void ResetTweener()
		{
			TextComponent.color = m_startColor;
		}
		
		protected override void SetTweener()
		{
			TextComponent.color = m_endColor;
		}
	}
}
