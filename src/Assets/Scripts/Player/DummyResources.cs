/*
 * Manages a dummy's looks and animation state: the mask renderers under a "Masks" child, the body
 * material, and Animator parameters. Masks are chosen by comparing a MaskMeshType's lowercased
 * name with renderer names. CanGetMask and ToggleActiveMaskMesh accept a substring match, while
 * SwitchMask needs an exact match after removing "mask_". SetMask chains these steps: it finds the
 * renderer, shows only the matching meshes, then loads a material from the Vanity asset bundle.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Enums;
using Assets.Scripts.Platform;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.Player
{
	public class DummyResources : MonoBehaviour
	{
		[SerializeField]
		private Renderer[] m_masks;
		[SerializeField]
		private List<Renderer> m_wands = new List<Renderer>();

		private Animator m_animator;
		private Renderer m_renderer;

		public Animator Animator
		{
			get
			{
				if (m_animator == null)
				{
					// Caches the first Animator under this object. Unlike DummyMovement, this
					// lookup and the Renderer one below skip inactive children.
					m_animator = GetComponentInChildren<Animator>();
				}
				return m_animator;
			}
		}

		public Renderer Renderer
		{
			get
			{
				if (m_renderer == null)
				{
					m_renderer = GetComponentInChildren<Renderer>();
				}
				return m_renderer;
			}
		}

		private void OnDisable()
		{
			// Stops any Animate coroutine that is still waiting for the Animator to initialise.
			StopAllCoroutines();
		}

		private Renderer[] GetMasks()
		{
			// Masks assigned in the inspector are used as they are. A null or empty array is
			// filled from the renderers under "Masks", including inactive ones, if that child
			// exists.
			if (m_masks == null || m_masks.Length == 0)
			{
				FetchMasks();
			}
			return m_masks;
		}

		public bool CanGetMask(out Renderer maskRenderer, MaskMeshType type)
		{
			var masks = GetMasks();
			// Returns the first mask whose name contains the type name, ignoring case. When none
			// matches, maskRenderer is null and the result is false.
			maskRenderer = masks.ToList().Find(mask => { return mask.name.ToLower().Contains(type.ToString().ToLower()); });
			return maskRenderer != null;
		}

		public void ToggleActiveMaskMesh(MaskMeshType type)
		{
			for (var i = 0; i < GetMasks().Length; i++)
			{
				var mask = GetMasks()[i];
				if(mask == null)
				{
					continue;
				}

				// Every mask whose name contains the type name is shown and every other one is
				// hidden, so several can stay active at once.
				mask.gameObject.SetActive(mask.name.ToLower().Contains(type.ToString().ToLower()));
			}
		}

		public void DisableAllMasks()
		{
			foreach (var mask in GetMasks())
			{
				mask.gameObject.SetActive(false);
			}
		}

		private void FetchMasks()
		{
			var parent = transform.RetrieveChild("Masks", true);
			if (parent != null)
			{
				m_masks = parent.GetComponentsInChildren<Renderer>(true);
			}
		}

		public void SetOutfit(PhotonPlayer owner, string materialName)
		{
			Renderer.material = AssetHandler.Instance.LoadAsset<Material>(AssetBundleType.Vanity, materialName);
		}

		public void SetOutfit(OutfitType outfit)
		{
			var materialName = GameControl.Instance.Platform.GetOutfitObjects()[outfit].DefaultMaterialName;
			var material = AssetHandler.Instance.LoadAsset<Material>(AssetBundleType.Vanity, materialName);
			Renderer.material = material;
		}

		public void SwitchMask(MaskMeshType type)
		{
			var masks = GetMasks();
			// The type is first clamped to a valid index; for example, with 4 masks a value of 6
			// becomes 3.
			type = (MaskMeshType) Mathf.Clamp((int)type, 0, masks.Length - 1);

			for (var i = 0; i < masks.Length; i++)
			{
				// A mask is shown only when its name, with "mask_" removed, equals the type name,
				// ignoring case.
				masks[i].gameObject.SetActive(masks[i].name.Replace("mask_", string.Empty).ToLower() == type.ToString().ToLower());
			}
		}

		public void SetMask(out Renderer maskRenderer, MaskMeshType type, string materialName)
		{
			// When no mask matches, the meshes and materials are left as they were and
			// maskRenderer comes back null.
			if (CanGetMask(out maskRenderer, type))
			{
				ToggleActiveMaskMesh(type);
				maskRenderer.material = AssetHandler.Instance.LoadAsset<Material>(AssetBundleType.Vanity, materialName);
			}
		}

		public void SetMask(MaskType mask, MaskMeshType type)
		{
			Renderer maskRenderer;

			// The platform's mask table maps the MaskType to its default material name.
			SetMask(out maskRenderer, type, GameControl.Instance.Platform.GetMaskObjects()[mask].DefaultMaterialName);

		}

		public void TriggerAnimation(DummyAnimationType dummyAnimationType, bool enable = false)
		{
			if(Animator == null)
			{
				return;
			}
			PlayAnimation(dummyAnimationType, enable);
		}

		private IEnumerator Animate(DummyAnimationType dummyAnimationType, bool enable = false)
		{
			while(!Animator.isInitialized)
			{
				yield return null;
			}

			PlayAnimation(dummyAnimationType, enable);
		}

		private void PlayAnimation(DummyAnimationType dummyAnimationType, bool enable = false)
		{
			if (Animator == null)
			{
				return;
			}

			var trigger = string.Empty;

			switch (dummyAnimationType)
			{
				// The bool cases set their parameter and return, skipping the set when it already
				// has the requested value. Only the select-loop and select-start cases go on to
				// fire a trigger.
				case DummyAnimationType.VanityMirusPose:
					if (Animator.GetBool("mirrorPose") == enable)
					{
						return;
					}
					Animator.SetBool("mirrorPose", enable);
					return;
				case DummyAnimationType.VanitySelectWand:
					if (Animator.GetBool("selectWand") == enable)
					{
						return;
					}
					Animator.SetBool("selectWand", enable);
					return;
				case DummyAnimationType.VanitySelectLoop:
					trigger = "selectIdle";
					break;
				case DummyAnimationType.VanitySelectStart:
					trigger = "selectStart";
					break;

			}
			
			Animator.SetTrigger(trigger);
		}
	}
}
