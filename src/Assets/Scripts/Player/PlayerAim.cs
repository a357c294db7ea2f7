/*
 * Keeps track of where the player is aiming, builds the camera rig and controllers that aiming
 * depends on, and places a reticle at the distance the aim ray reaches. TryUpdateAimPivot is the
 * entry point: it waits until assets have loaded, then UpdateAimPivot creates the camera, picks an
 * aim pivot on the head or a hand controller and finds the reticle parts under it. AimStart starts
 * a loop that raycasts every 0.1 s and stores AimDistance, and UpdateAim reads that distance to
 * move and scale the reticle. PlayerBase gives every player component cached access to its sibling
 * components.
 */
using System;
using System.Collections;
using Assets.Scripts.Enums;
using Assets.Scripts.Network;
using Assets.Scripts.Platform;
using Assets.Scripts.UI.HUD;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Assets.Scripts.Player
{
	public class PlayerAim : PlayerBase, Interfaces.IAimTracker
	{
		public const float WandGripAngle = -28f;

		public Transform AimPivotTransform { get; private set; }
		public Transform HeadSyncTransform { get; private set; }
		public Transform RightHandSyncTransform { get; private set; }
		public Transform LeftHandSyncTransform { get; private set; }

		/// <summary>
		/// In Head mode the origin is 0.75 + offset along the pivot's forward and 0.25 below it;
		/// with offset 0.1 that is 0.85 ahead. With no pivot it falls back to a fixed point. Other
		/// modes take the point 0.55 + offset along AimRay.
		/// </summary>
		public Vector3 GetWandOrigin(float offset)
		{
			if (AimInput == AimInput.Head)
			{
				var forward = 0.75f + offset;
				return AimPivotTransform != null ? AimPivotTransform.position + AimPivotTransform.forward * forward + Vector3.up * -0.25f : Vector3.up * 1.5f + Vector3.forward * forward;
			}

			return AimRay.GetPoint(0.55f + offset);
		}

		public float AimDistance { get; private set; }

		/// <summary>
		/// Y is zeroed so the ray stays level whatever the pitch. Sources are tried in order: aim
		/// pivot, then the main camera, then this transform.
		/// </summary>
		public Ray RotationRay
		{
			get
			{
				if (AimPivotTransform != null)
				{
					var forward = AimPivotTransform.forward;
					forward.y = 0f;
					return new Ray(AimPivotTransform.position, forward);
				}

				if (Camera.main != null)
				{
					var forward = Camera.main.transform.forward;
					forward.y = 0f;
					return new Ray(Camera.main.transform.position, forward);
				}

				{
					var forward = transform.forward;
					forward.y = 0f;
					return new Ray(transform.position, forward);
				}
			}
		}

		/// <summary>
		/// Unlike RotationRay this keeps the pitch. It prefers the rig's eye anchor, then the main
		/// camera, then this transform.
		/// </summary>
		public Ray CameraRay
		{
			get
			{
				if (m_cameraTransform != null)
					return new Ray(m_cameraTransform.position, m_cameraTransform.forward);
				if (Camera.main != null)
					return new Ray(Camera.main.transform.position, Camera.main.transform.forward);
				return new Ray(transform.position, transform.forward);
			}
		}

		/// <summary>
		/// Stays null until TryInstantiateCamera has set the eye anchor.
		/// </summary>
		public Camera Camera => m_cameraTransform != null ? m_cameraTransform.GetComponent<Camera>() : null;

		/// <summary>
		/// Uses the pivot's full forward, pitch included, and falls back to CameraRay before a
		/// pivot exists.
		/// </summary>
		public Ray AimRay =>
			AimPivotTransform != null
				? new Ray(AimPivotTransform.position, AimPivotTransform.forward)
				: CameraRay;

		public AimInput AimInput { get; set; }

		/// <summary>
		/// Every raycast and sphere cast in this class is filtered by this mask.
		/// </summary>
		public LayerMask m_aimHitMask;

		/// <summary>
		/// The reticle is hidden once the hit distance, minus 0.05, is no longer above this value.
		/// </summary>
		[SerializeField]
		[Range(0.05f, 1.5f)]
		private float m_minAimDistance = 0.8f;

		[SerializeField]
		[Range(3f, 50f)]
		private float m_maxAimDistance = 15f;

		/// <summary>
		/// Sets how fast the reticle grows with distance, so it stays readable when far away.
		/// </summary>
		[SerializeField][Range(0.001f, 0.1f)]
		private float m_aimDistanceMultiplier = 0.005f;

		/// <summary>
		/// Indexed by the integer value of ReticleType, clamped to the array bounds.
		/// </summary>
		[SerializeField]
		private Texture[] m_aimReticles;

		/// <summary>
		/// These events are static, so they are shared by every PlayerAim instance.
		/// </summary>
		public static Action<AimInput, WandInput> OnInputChanged;
		public static Action<WandGrip> OnWandGripChanged;
		public static Action<AimInput> OnPrimaryHandChanged;

		private Transform m_controllerObject;
		private Transform m_aimTransform;
		private Transform m_cameraTransform;
		private Transform m_rightHandTransform;
		private Transform m_leftHandTransform;
		/// <summary>
		/// Holds the running fade coroutine and is null when none runs, so only one fade can exist
		/// at a time.
		/// </summary>
		private Coroutine m_flashRed;
		private Renderer m_aimHitRenderer;
		private Renderer m_aimRenderer;
		private Image m_recenterImage;
		private PlayerControl m_playerControl;
		/// <summary>
		/// Holds the dynamicAim flag from the last SetAimActive call. UpdateAim reads it to decide
		/// whether it should show the reticle again.
		/// </summary>
		private bool m_showAim = true;
		/// <summary>
		/// A single wait object is shared by both polling loops.
		/// </summary>
		private WaitForSeconds m_rayUpdateWait = new WaitForSeconds(0.1f);

		private void OnEnable()
		{
			// Does nothing until UpdateAimPivot has found the aim transform, because SetAimActive
			// returns early without it.
			SetAimActive(true, true);
		}

		private void OnDisable()
		{
			StopAllCoroutines();
		}

		/// <summary>
		/// Must be called for AimDistance to update at all.
		/// </summary>
		public void AimStart()
		{
			StartCoroutine(UpdateAimRay());
		}

		/// <summary>
		/// The reticle sits 0.05 in front of the hit. For example, AimDistance 10 gives z = 9.95
		/// and scale 0.1 + 10 × 0.005 = 0.15. With the default minimum of 0.8, any distance of 0.85
		/// or less hides it.
		/// </summary>
		public void UpdateAim()
		{
			if (AimDistance - 0.05f > m_minAimDistance)
			{
				if (!m_showAim)
					SetAimActive(true, true);

				if (m_aimTransform == null) return;

				var position = m_aimTransform.localPosition;
				position.z = AimDistance - 0.05f;
				m_aimTransform.localPosition = position;
				m_aimTransform.localScale = Vector3.one * (0.1f + AimDistance * m_aimDistanceMultiplier);
			}
			else if (m_showAim)
				SetAimActive(false, false);
		}

		public void SetAimReticle(ReticleType reticleType)
		{
			if (m_aimReticles.IsEmpty() || m_aimRenderer == null) return;
			// With 3 textures, any reticle value of 3 or more uses index 2.
			var index = Mathf.Clamp((int) reticleType, 0, m_aimReticles.Length - 1);
			m_aimRenderer.material.mainTexture = m_aimReticles[index];
		}

		/// <summary>
		/// Each hit sets alpha back to full. A fade that is already running keeps going from there,
		/// so rapid hits make the flash last longer instead of stacking coroutines.
		/// </summary>
		public void HitResponse()
		{
			if (m_aimHitRenderer == null) return;

			ResetHitAlpha();

			if (m_flashRed == null)
				m_flashRed = StartCoroutine(FadeAimHit());
		}

		/// <summary>
		/// Alpha drops by 2 per second, so a full flash takes about 0.5 s. Then the object is
		/// hidden and the slot is freed.
		/// </summary>
		private IEnumerator FadeAimHit()
		{
			while (m_aimHitRenderer.material.color.a > 0f)
			{
				Color col = m_aimHitRenderer.material.color;
				col.a -= Time.deltaTime * 2f;
				m_aimHitRenderer.material.color = col;
				yield return null;
			}

			m_aimHitRenderer.gameObject.SetActive(false);
			m_flashRed = null;
		}

		private void ResetHitAlpha()
		{
			Color col = m_aimHitRenderer.material.color;
			col.a = 1f;
			m_aimHitRenderer.material.color = col;
			m_aimHitRenderer.gameObject.SetActive(true);
		}

		public void FillRecenterReticle(float percentage)
		{
			if (m_recenterImage == null) return;
			m_recenterImage.fillAmount = percentage;
		}

		/// <summary>
		/// When a menu is open the reticle is forced hidden and m_showAim becomes false. UpdateAim
		/// then calls this again on later frames, which shows the reticle once the menu closes.
		/// </summary>
		private void SetAimActive(bool value, bool dynamicAim)
		{
			if (m_aimTransform == null) return;
			if (HUD.Instance?.GetAnyMenuOpen() == true)
			{
				value = false;
				dynamicAim = false;
			}
			
			m_showAim = dynamicAim;
			m_aimTransform.gameObject.SetActive(value);
		}

		/// <summary>
		/// A bound of zero or less becomes 1.2, so with the defaults the point is always 1.2 along
		/// the ray. For min 1, max 5 and AimDistance 10 the point is 5 along the ray. unlockHorizon
		/// uses the pitched camera ray instead of the level one.
		/// </summary>
		public Vector3 GetForwardPoint(float minLength = 0.0f, float maxLength = 0.0f, bool unlockHorizon = false)
		{
			if (minLength <= 0.0f)
				minLength = 1.2f;
			if (maxLength <= 0.0f)
				maxLength = 1.2f;
			return unlockHorizon ? CameraRay.GetPoint(Mathf.Clamp(AimDistance, minLength, maxLength)) : RotationRay.GetPoint(Mathf.Clamp(AimDistance, minLength, maxLength));
		}

		/// <summary>
		/// Runs every 0.1 s from UpdateAimPivot, after the pivot has been found. An inactive pivot
		/// clears the interact target; otherwise targets are tracked only when one of the listed
		/// scene, menu, wand or pickup conditions holds.
		/// </summary>
		private IEnumerator UpdateInteractRaycast()
		{
			while (true)
			{
				if (!AimPivotTransform.gameObject.activeSelf)
				{
					Player.NullInteractObject();
				}
				else if (SceneControl.Instance == null || GameControl.InBasement || LobbyManager.Instance != null || Player.Wand != null && Player.Wand.UI.IsActive || Movement.GetCurrentTile().HasPickup || HUD.Instance?.GetAnyMenuOpen() == true)
				{
					Player.TrackInteractObjects();
				}

				yield return m_rayUpdateWait;
			}
		}

		/// <summary>
		/// Waits while a EULA controller exists and is not yet taking input, then refreshes the
		/// distance every 0.1 s.
		/// </summary>
		private IEnumerator UpdateAimRay()
		{
			while (EulaController.Instance != null && !EulaController.Instance.AcceptInput)
				yield return null;
			
			while (true)
			{
				UpdateAimRaycast(m_maxAimDistance);
				yield return m_rayUpdateWait;
			}
		}

		public void SetAimDistance(Vector3 endPoint)
		{
			// Measured from the current AimRay origin, so the result depends on which pivot is
			// active.
			AimDistance = (endPoint - AimRay.origin).magnitude;
		}

		/// <summary>
		/// A miss records maxDistance itself; with the default of 15, AimDistance becomes 15.
		/// </summary>
		private void UpdateAimRaycast(float maxDistance)
		{
			if (Physics.Raycast(AimRay, out RaycastHit hitInfo, maxDistance, m_aimHitMask))
				SetAimDistance(hitInfo.point);
			else
				SetAimDistance(AimRay.GetPoint(maxDistance));
		}

		/// <summary>
		/// A radius of exactly zero uses a thin raycast, any other radius a sphere cast. On a miss
		/// it returns the point at maxDistance along AimRay.
		/// </summary>
		public Vector3 GetHitPointOrClosest(float maxDistance, float collisionRadius = 0f)
		{
			if (collisionRadius.Equals(0f))
			{
				if (Physics.Raycast(AimRay, out var hitInfo, maxDistance, m_aimHitMask))
					return hitInfo.point;
			}
			else
			{
				if (Physics.SphereCast(AimRay, collisionRadius, out var hitInfo, maxDistance, m_aimHitMask))
					return hitInfo.point;
			}

			return AimRay.GetPoint(maxDistance);
		}

		/// <summary>
		/// Wand settings change right away, while the pivot rebuild may be deferred. Deferring
		/// stops every coroutine on this component first, including the loops started by AimStart
		/// and UpdateAimPivot.
		/// </summary>
		public void TryUpdateAimPivot(AimInput aimInput, WandInput wandInput)
		{
			if (Player.Wand != null)
			{
				Player.Wand.WandInput = wandInput;
				Player.Wand.ResetActiveSpell();
				Player.Wand.UI.FetchRadialRoot(wandInput);
			}
			
			if (AssetHandler.Instance.HasLoaded)
			{
				UpdateAimPivot(aimInput, wandInput);
			}
			else
			{
				StopAllCoroutines();
				StartCoroutine(LatentUpdateAimPivot(aimInput, wandInput));
			}

			if (SceneManager.GetActiveScene().name != "MainMenu")
				ToggleOcclussionCulling();
		}

		/// <summary>
		/// Occlusion culling is on only in the Lobby scene. The caller skips this call in MainMenu.
		/// </summary>
		private void ToggleOcclussionCulling()
		{
			if (SceneManager.GetActiveScene().name == "Lobby")
				Camera.main.useOcclusionCulling = true;
			else
				Camera.main.useOcclusionCulling = false;
		}

		private IEnumerator LatentUpdateAimPivot(AimInput aimInput, WandInput wandInput)
		{
			while (!AssetHandler.Instance.HasLoaded)
				yield return null;

			UpdateAimPivot(aimInput, wandInput);
		}

		/// <summary>
		/// Order matters here. The camera must exist before TryFindAimPivot reads the eye anchor.
		/// The old pivot is hidden before a new one is chosen. The reticle transform must be found
		/// before the hit renderer and recenter image, which live under it. With hand input in the
		/// workshop the new pivot stays hidden.
		/// </summary>
		private void UpdateAimPivot(AimInput aimInput, WandInput wandInput)
		{
			AimInput = aimInput;
			PlayerProperty.SetPlayerProperty("P0", aimInput);
			Player.Wielder?.ShouldSyncHands(aimInput.ContainsFlag(AimInput.Hand));
			Player.SetInputListener();
			TryInstantiateCamera();
			TryToggleAimPivotTransform(false);
			TryFindAimPivot(aimInput);
			TryToggleControllerObject(aimInput);
			TryToggleAimPivotTransform(!GameControl.InWorkshop || !aimInput.ContainsFlag(AimInput.Hand));
			TryFindAimTransformAndRenderer();
			TryFindHitRenderer();
			TryFindPlayerControl();
			SetAimTransformPosition(Vector3.zero);
			StartCoroutine(UpdateInteractRaycast());

			OnInputChanged?.Invoke(aimInput, wandInput);

			if (!GameControl.Instance.Platform.AllowsPositionTracking) return;
			TryFindRecenterImage();
		}

		/// <summary>
		/// Returns at once if the camera already exists. Otherwise it spawns the platform-named rig
		/// and throws if the prefab or eye anchor is missing.
		/// </summary>
		public void TryInstantiateCamera()
		{
			if (m_cameraTransform != null) return;
			var prefab = AssetHandler.Instance.LoadAsset<GameObject>(AssetBundleType.Platform, GameControl.Instance.Platform.Type + "CameraRig");
			if (prefab == null) throw new Exception("Platform camera prefab is null");
			var cameraRig = transform.RetrieveChild("CameraRig");
			Instantiate(prefab, cameraRig);
			m_cameraTransform = transform.RetrieveChild("CenterEyeAnchor", true);

			if (m_cameraTransform == null) throw new UnityException("Crib Controller | Couldn't find Camera Pivot transform on camera controller!");

			SpawnHeadSyncTransform();
			FadeHandler.Instance.SetSphereParent(m_cameraTransform);

			if (GameControl.Instance.Platform.Type.ContainsFlag(PlatformTarget.PC))
				AdjustCameraRigPlacement(cameraRig);
			
			Player.WandsInputManager.ToString();
		}

		/// <summary>
		/// On Rift with no headset present the rig is left untouched. Otherwise the tracking origin
		/// is set to floor level and the rig's local height is zeroed. Post-processing is turned
		/// off only when a EULA controller exists.
		/// </summary>
		private void AdjustCameraRigPlacement(Transform cameraRig)
		{
			if (GameControl.Instance.Platform.Type == PlatformType.Rift)
			{
				if (!OVRManager.isHmdPresent)
					return;
				OVRManager.instance.trackingOriginType = OVRManager.TrackingOrigin.FloorLevel;
			}

			var localPos = cameraRig.localPosition;
			localPos.y = 0f;
			cameraRig.localPosition = localPos;

			if (EulaController.Instance == null)
				return;
			
			foreach (var behaviour in FindObjectsOfType<PostProcessingBehaviour>())
				behaviour.enabled = false;
		}

		/// <summary>
		/// Creates the head sync point at the eye anchor's origin, turned 270° about Y.
		/// </summary>
		private void SpawnHeadSyncTransform()
		{
			HeadSyncTransform = new GameObject("HeadIK").transform;
			HeadSyncTransform.SetParent(m_cameraTransform);
			HeadSyncTransform.localPosition = Vector3.zero;
			HeadSyncTransform.localRotation = Quaternion.Euler(0, 270, 0);
		}

		/// <summary>
		/// Head aim takes the pivot from the camera. Hand aim creates the controller only once and
		/// then reparents it through UpdateHandedness.
		/// </summary>
		private void TryFindAimPivot(AimInput aimInput)
		{
			Player.UpdateStatsInput(aimInput);

			if (aimInput == AimInput.Head)
			{
				AimPivotTransform = m_cameraTransform.RetrieveChild("AimPivot", true);
				Player.ChangeWandLoadout();
				return;
			}

			if (m_controllerObject == null)
				InstantiateController(aimInput);

			UpdateHandedness(aimInput);
		}

		private void InstantiateController(AimInput aimInput)
		{
			// The prefab name is the platform type plus "Controller", with "Workshop" added in the
			// workshop or lobby.
			var prefabString = GameControl.Instance.Platform.Type + "Controller" +
				((GameControl.InWorkshop || LobbyManager.Instance != null) ? "Workshop" : string.Empty);

			var prefab = AssetHandler.Instance.LoadAsset<GameObject>(AssetBundleType.Platform, prefabString);
			if (prefab == null)
				return;

			// For hand input the controller is spawned without a parent, and UpdateHandedness
			// later attaches it to a hand. Otherwise it goes under the camera pivot.
			if (aimInput.ContainsFlag(AimInput.Hand))
			{
				m_rightHandTransform = GetCameraPivot().RetrieveChild("RightHand", true, true);
				RightHandSyncTransform = m_rightHandTransform.RetrieveChild("RHandIK");

				m_leftHandTransform = GetCameraPivot().RetrieveChild("LeftHand", true, true);
				LeftHandSyncTransform = m_leftHandTransform.RetrieveChild("LHandIK");

				m_controllerObject = Instantiate(prefab).transform;

				InstantiateHands();
			}
			else
			{
				m_controllerObject = Instantiate(prefab, GetCameraPivot()).transform;
				ResetControllerObject();
			}

			// A wand mesh is spawned only outside the workshop and lobby.
			if (GameControl.InWorkshop || LobbyManager.Instance != null)
				return;

			var equipTransform = m_controllerObject.RetrieveChild("Wand");
			if (equipTransform == null)
				return;

			if (Player.Wielder == null)
				return;
			
			Player.Wielder.SpawnWandMesh(equipTransform);
		}

		public void UpdateHandedness(AimInput aimInput)
		{
			if (m_controllerObject == null)
				return;

			// LHand uses the left hand's equip point, and any other hand flag uses the right.
			// Non-hand input goes back under the camera pivot.
			if (aimInput.ContainsFlag(AimInput.Hand))
			{
				m_controllerObject.SetParent(aimInput == AimInput.LHand
					? m_leftHandTransform.RetrieveChild("equip")
					: m_rightHandTransform.RetrieveChild("equip"));
			}
			else
			{
				m_controllerObject.SetParent(GetCameraPivot());
			}

			// The pivot is found again because the controller's parent has changed. The saved grip
			// is then applied again through the event.
			AimPivotTransform = m_controllerObject.RetrieveChild("AimPivot", true);
			ResetControllerObject();
			OnPrimaryHandChanged?.Invoke(aimInput);

			SetWandGrip(GameControl.Instance.GetWandGrip());
		}

		/// <summary>
		/// Throws if the reticle transform is missing, since UpdateAim and the finders that follow
		/// depend on it.
		/// </summary>
		private void TryFindAimTransformAndRenderer()
		{
			m_aimTransform = AimPivotTransform.RetrieveChild("Aim");
			m_aimRenderer = AimPivotTransform.RetrieveChild("Aim").GetComponent<Renderer>();
			if (m_aimTransform == null)
				throw new UnityException("Player Aim | Couldn't find Aim transform on Aim pivot");
		}

		/// <summary>
		/// Only runs on platforms with position tracking. The fill starts empty, and its parent is
		/// shown so FillRecenterReticle has something visible to fill.
		/// </summary>
		private void TryFindRecenterImage()
		{
			var recenterTransform = m_aimTransform.RetrieveChild("Recenter", true);
			m_recenterImage = recenterTransform?.GetComponent<Image>();
			if (m_recenterImage == null)
				return;
			
			m_recenterImage.fillAmount = 0f;
			m_recenterImage.transform.parent.gameObject.SetActive(true);
		}

		private void TryFindHitRenderer()
		{
			var hitTransform = m_aimTransform.RetrieveChild("Hit", true);
			m_aimHitRenderer = hitTransform?.GetComponent<Renderer>();
		}

		private void TryFindPlayerControl()
		{
			m_playerControl = GetComponent<PlayerControl>();
			if (m_playerControl == null)
				throw new UnityException("Player Aim | Couldn't find Player Control");
		}

		private void TryToggleAimPivotTransform(bool active)
		{
			if (AimPivotTransform == null)
				return;

			AimPivotTransform.gameObject.SetActive(active);
		}

		/// <summary>
		/// Each custom hand is moved onto its tracked hand anchor with zero offset. The spawned
		/// root stays under the camera pivot.
		/// </summary>
		private void InstantiateHands()
		{
			var platformHandsAsset = AssetHandler.Instance.LoadAsset<GameObject>(AssetBundleType.Platform, GameControl.Instance.Platform.Type + "Hands");
			if (platformHandsAsset != null)
			{
				var handsObj = Instantiate(platformHandsAsset, GetCameraPivot());
				var leftHand = handsObj.transform.RetrieveChild("CustomHandLeft");
				leftHand.SetParent(m_leftHandTransform);
				leftHand.localPosition = Vector3.zero;
				leftHand.localRotation = Quaternion.identity;

				var rightHand = handsObj.transform.RetrieveChild("CustomHandRight");
				rightHand.SetParent(m_rightHandTransform);
				rightHand.localPosition = Vector3.zero;
				rightHand.localRotation = Quaternion.identity;
			}
		}

		private void SetAimTransformPosition(Vector3 position)
		{
			m_aimTransform.localPosition = position;
		}

		private void TryToggleControllerObject(AimInput aimInput)
		{
			if (m_controllerObject == null)
				return;

			m_controllerObject.gameObject.SetActive(!(aimInput == AimInput.Head));
		}

		private void ResetControllerObject()
		{
			if (m_controllerObject == null)
				return;

			m_controllerObject.localPosition = Vector3.zero;
			m_controllerObject.localRotation = Quaternion.identity;
		}

		public void SetWandGrip(WandGrip wandGrip)
		{
			OnWandGripChanged?.Invoke(wandGrip);
		}

		public void TryToggleHandAim(bool active)
		{
			TryToggleAimPivotTransform(active);
		}

		/// <summary>
		/// Valid only after TryInstantiateCamera has set the eye anchor.
		/// </summary>
		public Transform GetCameraPivot()
		{
			return m_cameraTransform.parent;
		}
	}

	/// <summary>
	/// Each sibling lookup is cached after the first non-null result; while a component is missing,
	/// each access runs GetComponent again.
	/// </summary>
	public abstract class PlayerBase : MonoBehaviour
	{
		private PlayerControl m_controller;

		private PlayerMovement m_movement;

		private PlayerAim m_aim;

		/// <summary>
		/// Combines the three player layers by name into a single mask.
		/// </summary>
		public static LayerMask PlayerMask => 1 << LayerMask.NameToLayer("Player")
											  | 1 << LayerMask.NameToLayer("Player1")
											  | 1 << LayerMask.NameToLayer("Player2");
											  
		public PlayerControl Player
		{
			get => m_controller != null ? m_controller : m_controller = GetComponent<PlayerControl>();
		}

		public PlayerMovement Movement
		{
			get => m_movement != null ? m_movement : m_movement = GetComponent<PlayerMovement>();
		}

		public PlayerAim Aim
		{
			get => m_aim != null ? m_aim : m_aim = GetComponent<PlayerAim>();
		}
	}
}
