/*
 * Tweens one float property on this object's Renderer material between m_startValue and
 * m_endValue. Renderer.material hands this renderer its own instance. When the shader lacks the
 * property, start creates no tween, so EndTweener, and with it the completion callback, never
 * runs.
 */
using DG.Tweening;
using UnityEngine;

namespace Assets.Scripts.Utils.Tweeners
{
	public class MaterialPropertyTweener : WandsTweener
	{
		[SerializeField] private string m_materialPropertyName;
		[SerializeField] private float m_startValue;
		[SerializeField] private float m_endValue;

		private Material m_material;
		private Material Material
		{
			get
			{
				if (m_material == null)
				{
					m_material = GetComponent<Renderer>().material;
				}
				return m_material;
			}
		}

		protected override void StartTweener()
		{
			if (CanGetMaterialProperty())
			{
				m_activeTweener = Material.DOFloat(m_endValue, m_materialPropertyName, m_tweenTime).SetDelay(m_tweenStartDelay).OnComplete(EndTweener).SetEase(m_ease);
			}
		}

		protected override void ResetTweener()
		{
			if (CanGetMaterialProperty())
			{
				Material.SetFloat(m_materialPropertyName, m_startValue);
			}
		}

		protected override void SetTweener()
		{
			if (CanGetMaterialProperty())
			{
				Material.SetFloat(m_materialPropertyName, m_endValue);
			}
		}

		private bool CanGetMaterialProperty()
		{
			if (Material?.HasProperty(m_materialPropertyName) == true)
			{
				return true;
			}
			return false;
		}
	}
}
