/*
 * Plays a two-phase TextMeshPro effect. The first phase tweens the text colour to m_middleColor
 * and raises the material's _OutlineSoftness and _FaceDilate to m_endValue. When the _FaceDilate
 * tween finishes, Reverse runs a second phase that brings both floats back to 0 and the colour to
 * m_endColor. Only the second completion calls EndTweener. m_reverse selects the targets through
 * EndColor and EndValue.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.Utils.Tweeners
{
	[RequireComponent (typeof(TextMeshPro))]
	public class MonolithTextTweener : WandsTweener
	{
		[Header("Text Color")]
		[SerializeField] private Color m_startColor;
		[SerializeField] private Color m_middleColor;
		[SerializeField] private Color m_endColor;
		[Header("Text Property")]
		[SerializeField] private float m_endValue;

		private Color EndColor
		{
			get
			{
				return m_reverse ? m_endColor : m_middleColor;
			}
		}
		
		private float EndValue
		{
			get
			{
				return m_reverse ? 0f : m_endValue;
			}
		}

		private bool m_reverse;

		private TextMeshPro m_textComponent;
		private TextMeshPro TextComponent
		{
			get
			{
				if (m_textComponent == null)
				{
					m_textComponent = GetComponent<TextMeshPro>();
				}
				return m_textComponent;
			}
		}


		private Material m_material;
		private Material Material
		{
			get
			{
				if (m_material == null)
				{
					m_material = TextComponent.fontMaterial;
				}
				return m_material;
			}
		}

		/// <summary>
		/// Holds every tween started, three per phase, so SkipTweener can kill them; this class
		/// does not set the base m_activeTweener.
		/// </summary>
		private List<Tweener> m_activeTweeners = new List<Tweener>();
		
		public override void SkipTweener()
		{
			for(int i = 0; i < m_activeTweeners.Count; ++i) 
			{
				if (m_activeTweeners[i] == null)
				{
					continue;
				}
				m_activeTweeners[i].Kill();
			}

			// Clearing m_reverse makes the next start begin with the first phase again.
			m_reverse = false;
			SetTweener();
		}

		protected override void StartTweener()
		{ 
			m_activeTweeners.Add(TextComponent.DOColor(EndColor, m_tweenTime).SetDelay(m_tweenStartDelay).SetEase(m_ease));
			m_activeTweeners.Add(Material.DOFloat(EndValue, "_OutlineSoftness", m_tweenTime).SetDelay(m_tweenStartDelay).SetEase(m_ease));
			// Only this tween carries the callback, so a phase ends when _FaceDilate finishes; the
			// other two share its duration and delay.
			m_activeTweeners.Add(Material.DOFloat(EndValue, "_FaceDilate", m_tweenTime).SetDelay(m_tweenStartDelay).OnComplete(Reverse).SetEase(m_ease));
		}

		private void Reverse()
		{
			if (m_reverse)
			{
				m_reverse = false;
				EndTweener();
				return;
			}
			m_reverse = true;
			// The second phase starts without delay, and the field stays 0, so a later Initiate
			// also starts immediately.
			m_tweenStartDelay = 0f;
			StartTweener();
		}

		protected override void ResetTweener()
		{
			TextComponent.color = m_startColor;
			Material.SetFloat("_OutlineSoftness", 0);
			Material.SetFloat("_FaceDilate", 0);
		}
		
		protected override void SetTweener()
		{
			TextComponent.color = m_endColor;
			Material.SetFloat("_OutlineSoftness", 0);
			Material.SetFloat("_FaceDilate", 0);
		}
	}
}
