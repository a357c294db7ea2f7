using UnityEngine;
using System.Collections;

/// <summary>
/// Manages the aim pointer, detecting collisions with more accuracy and positioning the aim dot at the point of impact.
/// With GearVR and Daydream enabled, will update the pointer's location to match the player's attention. Using the technique 
/// from the Cave of Conduits, detect where player is looking by finding delta between camera and wand forward vectors.
/// </summary>
public class PlayerAim : PlayerBase
{
	public LayerMask m_aimHitMask;

	[SerializeField]
	private Transform m_aimPivot = null; // For Mobile (GearVR and Daydream) instances

	[Range(0.5f, 1.5f)]
	public float m_minAimDistance = 0.8f;
	[Range(5f, 15f)]
	public float m_maxAimDistance = 15;

	private bool m_showAim = true;

	private Transform m_aimDotTf;
	private Transform m_aimHitTf;
	private Coroutine m_flashRed;
	private Renderer m_aimHitRenderer;

	public bool IsActive { get { return m_aimDotTf.gameObject.activeSelf; } }

	public float AimDistance { get; private set; }
	public Vector3 CurrentHitPoint { get; private set; }

	public Vector3 WandOrigin
	{
		get
		{
			// Mobile Daydream
			if (InputManager.Instance.IsDaydreamInput)
			{
				return AimRay.GetPoint(0.55f);
			}

			// Mobile GearVR
			return AimPivot != null ? (AimPivot.position + (AimPivot.forward * 0.75f) + (Vector3.up * -0.25f)) : (Vector3.up * 1.5f) + (Vector3.forward * 0.75f);
		}
	}

	public Ray AimRay
	{
		get
		{
			return InputManager.Instance.AimRay;
		}
	}

	public Ray LookRay { get { return new Ray(CameraRig.position, CameraRig.forward); } }
	public Transform AimPivot { get { return m_aimPivot; } }

	public void AimStart()
	{
		Transform aimPivot = null;
		Transform controller = transform.RetrieveChild("Controller", true, false);
		if (controller != null) { controller.gameObject.SetActive(InputManager.Instance.IsDaydreamInput); }

		// Daydream
		if (InputManager.Instance.IsDaydreamInput)
		{
			// The assigned pivot is hidden and replaced by the Wrist. Daydream's WandOrigin reads
			// AimRay, not AimPivot.
			m_aimPivot.gameObject.SetActive(false);
			m_aimPivot = transform.RetrieveChild("Wrist", true, false);
			aimPivot = transform.RetrieveChild("laserPointer", true, false);
		}
		// GearVR
		else
		{
			aimPivot = CameraRig.GetChild(0);
		}

		InputManager.Instance.UpdateAimPivot(aimPivot);
		UpdateAimTransforms(aimPivot);
	}

	private void UpdateAimTransforms(Transform parent)
	{
		// Hide the previous pointer so that switching pivots leaves only one pointer active.
		if (m_aimDotTf != null)
		{
			m_aimDotTf.gameObject.SetActive(false);
		}
		// The pointer is the first child...
		m_aimDotTf = parent.GetChild(0);
		m_aimDotTf.gameObject.SetActive(true);

		// ...and within the pointer is the hit transform
		m_aimHitTf = m_aimDotTf.GetChild(0);
		if (m_aimHitTf != null)
		{
			m_aimHitTf.gameObject.SetActive(false);
			m_aimHitRenderer = m_aimHitTf.GetComponent<Renderer>();
		}
	}

	public void UpdateAim()
	{
		// With m_showAim false the dot stays frozen until SetActive turns dynamic aim back on.
		if (!m_showAim || m_aimDotTf == null)
		{
			return;
		}

		// The dot shows only when the pulled-back distance is beyond the minimum. With min 0.8, a
		// hit at 0.9 gives 0.75 and hides the dot. A miss leaves AimDistance at 0, which always
		// hides it.
		if (AimDistance - 0.15f > m_minAimDistance)
		{
			SetActive(true);
			// Note that the aim distance is shorter by about 0.15 meters. This prevents the aim dot from sporadically
			// flickering through enemies who are right up against a wall.
			m_aimDotTf.position = AimRay.GetPoint(Mathf.Clamp(AimDistance - 0.15f, m_minAimDistance, m_maxAimDistance));
		}
		else if (m_aimDotTf != null)
		{
			// Passing dynamicAim true keeps UpdateAim running, so the dot can reappear once the
			// hit moves farther away.
			SetActive(false, true);
		}
	}

	public void HitResponse()
	{
		if (m_aimHitRenderer == null)
		{
			return;
		}

		ResetHitAlpha();
		// If a fade is already running, only the alpha is reset. That coroutine carries on from 1,
		// so repeated hits never stack fades.
		if (m_flashRed == null)
		{
			m_flashRed = StartCoroutine(FadeAimHit());
		}
	}

	private IEnumerator FadeAimHit()
	{
		while (m_aimHitRenderer.material.color.a > 0)
		{
			Color col = m_aimHitRenderer.material.color;
			// Alpha drops by 2 per second, so a full flash fades in about 0.5 s.
			col.a -= Time.deltaTime * 2;
			m_aimHitRenderer.material.color = col;
			yield return null;
		}
		m_aimHitRenderer.gameObject.SetActive(false);
		m_flashRed = null;
	}

	private void ResetHitAlpha()
	{
		Color col = m_aimHitRenderer.material.color;
		col.a = 1;
		m_aimHitRenderer.material.color = col;
		m_aimHitRenderer.gameObject.SetActive(true);
	}

	public void SpellChange(SpellBase spell)
	{

	}

	/// <summary>
	/// Overload, defines whether dynamic aim is used or not.
	/// </summary>
	public void SetActive(bool value)
	{
		SetActive(value, value);
	}

	public void SetActive(bool value, bool dynamicAim, bool force = false)
	{
		if (m_aimDotTf == null)
		{
			return;
		}

		if (!force)
		{
			// Open menus hide the aim unless force is set.
			if (SceneControl.Instance.HUD.IsMenuActive || SceneControl.Instance.HUD.IsEndMenuActive)
			{
				value = false;
				dynamicAim = false;
			}
			// An unchanged state returns early and skips the raycast.
			if (IsActive == value && m_showAim == dynamicAim)
			{
				return;
			}
		}

		// Refresh AimDistance before toggling. A miss within 50 m sets it to 0.
		GetCurrentHitPoint(50);
		m_showAim = dynamicAim;
		m_aimDotTf.gameObject.SetActive(value);
	}

	public Vector3 GetForwardPoint(float minLength = 0, float maxLength = 0, bool unlockHorizon = false)
	{
		// Non-positive limits default to 1.2. With both defaulted, the point is always exactly 1.2
		// m out.
		if (minLength <= 0)
		{
			minLength = 1.2f;
		}
		if (maxLength <= 0)
		{
			maxLength = 1.2f;
		}
		// RotationRay is flattened, so unless the horizon is unlocked the point stays at camera
		// height.
		return unlockHorizon ? LookRay.GetPoint(Mathf.Clamp(AimDistance, minLength, maxLength)) : RotationRay.GetPoint(Mathf.Clamp(AimDistance, minLength, maxLength));
	}

	public void SetAimRadius(float newRadius)
	{
	}

	public void SetAimDistance(Vector3 endPoint)
	{
		AimDistance = (endPoint - AimRay.origin).magnitude;
	}

	public Vector3 GetCurrentHitPoint(float maxDistance)
	{
		// Check what the aim is hitting
		RaycastHit data;
		bool didHit = Physics.Raycast(AimRay, out data, maxDistance, m_aimHitMask);
		if (didHit)
		{
			SetAimDistance(data.point);
			CurrentHitPoint = data.point;
		}
		else
		{
			// 0 means "no hit". UpdateAim treats it as too close and hides the dot.
			AimDistance = 0; // Reset aim distance
			return Vector3.zero;
		}
		return CurrentHitPoint;
	}
}
