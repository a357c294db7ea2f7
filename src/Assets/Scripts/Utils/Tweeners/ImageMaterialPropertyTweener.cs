/*
 * Tweens one float property on a UI Image's material between m_startValue and m_endValue. On first
 * use, Material gives this Image its own copy of its material, so changes affect only this Image.
 * Each action first checks that the shader has the property and does nothing otherwise.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Utils.Tweeners
{
	[RequireComponent (typeof(Image))]
	public class ImageMaterialPropertyTweener : WandsTweener
	{
		[SerializeField] private string m_materialPropertyName;
		[SerializeField] private float m_startValue;
		[SerializeField] private float m_endValue;

        private bool m_playBackWards;

		private Material m_material;
		private Material Material
		{
			get
			{
				if (m_material == null)
				{
					var image = GetComponent<Image>();
					// Copying the shader and properties and then assigning the copy leaves other
					// Images that share the original material untouched.
					m_material = new Material(image.material.shader);
					m_material.CopyPropertiesFromMaterial(image.material);
					image.material = m_material;
				}
				return m_material;
			}
		}

		protected override void StartTweener()
		{
			if (!CanGetMaterialProperty())
			{
				return;
			}

			// If the property already holds the end value, EndTweener runs at once so the caller's
			// callback still fires without starting a tween.
			if (Material.GetFloat(m_materialPropertyName) == m_endValue)
			{
				EndTweener();
				return;
			}
			m_activeTweener = Material.DOFloat(m_endValue, m_materialPropertyName, m_tweenTime).SetDelay(m_tweenStartDelay).OnComplete(EndTweener).SetEase(m_ease);
		}

		protected override void ResetTweener()
		{
			if (!CanGetMaterialProperty())
			{
				return;
			}

			// While the tween is playing, reset rewinds it toward where it began instead of
			// snapping to m_startValue.
			if (m_activeTweener?.IsPlaying() == true)
			{
				m_activeTweener.PlayBackwards();
			}
			else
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
			if(Material.HasProperty(m_materialPropertyName))
			{
				return true;
			}
			return false;
		}
	}
}
