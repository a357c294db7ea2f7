/*
 * Drives a puppet body tied to a Wielder in one of two roles. The wielder's own body turns toward
 * its head tracker's yaw. A network-spawned copy (m_isDuplicate, set in OnPhotonInstantiate) turns
 * toward a target wielder and is destroyed when damaged. Hits go through the OnHit overloads,
 * which change materials and trigger the local player's aim hit response. While enabled it listens
 * to SceneControl.onReset: a reset destroys copies and returns the original body to its start
 * tile. Tile occupancy is recorded in SceneControl and cleared to -1 on destroy.
 */
using UnityEngine;
using System.Collections;
using RootMotion.FinalIK;

/// <summary>
/// Represents the puppet/sentry that is posessed by the wizard. Aiming at the puppet will aim the wand.
/// </summary>
public class Dummy : Photon.PunBehaviour, IDestructableObject
{
	/// <summary>
	/// Shader color properties written by SetMaterial for material indices 1 and 2.
	/// </summary>
	private const string RIM_COLOR_PROPERTY = "_RimColor";
	private const string OUTLINE_COLOR_PROPERTY = "_OutlineColor";

	public Transform m_headTracker;

	public Wielder m_wielder;
	public Wielder m_target;

	[Header("Materials")]
	public Material[] m_dummyMats;

	public Material[] m_wandOriginalMats;
	public Material[] m_wandHighlightMats;

	public Renderer m_wandRenderer;

	[HideInInspector]
	public bool m_isDuplicate;

	private Transform m_body;
	private bool m_dead;

	#region Private Properties
	private FullBodyBipedIK m_fbbik;
	private DummyAnimationHandler m_animHandler;
	private SkinnedMeshRenderer m_renderer;
	private SkinnedMeshRenderer Renderer
	{
		get
		{
			if (m_renderer == null)
			{
				m_renderer = GetComponentInChildren<SkinnedMeshRenderer>();
			}
			return m_renderer;
		}
	}

	public Vector3 HeadRotationVelocity { get; private set; }

	public Vector3 BodyRotationVelocity { get; private set; }
	#endregion

	public Transform Body
	{
		get
		{
			if (m_body == null)
			{
				m_body = transform.RetrieveChild("Body");
			}
			return m_body;
		}
	}

	public Transform Head
	{
		get
		{
			return FBBIK.references.head;
		}
	}

	public FullBodyBipedIK FBBIK
	{
		get
		{
			if (m_fbbik == null)
			{
				m_fbbik = GetComponentInChildren<FullBodyBipedIK>();
			}
			return m_fbbik;
		}
	}

	public WandController Wand
	{
		get; set;
	}

	public DummyAnimationHandler AnimHandler
	{
		get
		{
			if (m_animHandler == null)
			{
				m_animHandler = GetComponentInChildren<DummyAnimationHandler>();
			}
			return m_animHandler;
		}
	}

	public Tile ConnectedTile
	{
		get; 
		private set;
	}

	public override void OnPhotonInstantiate(PhotonMessageInfo info)
	{
		m_isDuplicate = true;
		// instantiationData holds the wielder's view ID at index 0, the tile's view ID at index 1
		// and the spell's view ID at index 2 (read in OnHit).
		m_wielder = PhotonView.Find((int)photonView.instantiationData[0]).GetComponent<Wielder>();

		ConnectedTile = PhotonView.Find((int)photonView.instantiationData[1]).GetComponent<Tile>();
		if (ConnectedTile != null)
		{
			SceneControl.Instance.OccupyTile(ConnectedTile.photonView.viewID, this.photonView.viewID);
			if (ConnectedTile.IsElevatorTile)
			{
				// Parenting to an elevator tile makes the copy ride with it, and a zero local
				// position puts it on the tile's origin.
				transform.SetParent(ConnectedTile.transform);
				transform.localPosition = Vector3.zero;
			}
		}

		SoundManager.Instance.PlayLocalSoundAtPoint("devils_twins_cast", 1, transform.position);
		if (photonView.owner.isLocal)
		{
			// The owner sees their own copy with a cyan rim (material index 1).
			SetMaterial(1, Color.cyan);
		}
		else if (SceneControl.Instance.LocalSpectator != null && SceneControl.Instance.LocalSpectator.m_cameraMode != CameraModes.FirstPerson)
		{
			SceneControl.Instance.HighlightAll();
		}

		UpdateTarget();
		
		// When no other wielder was found, target polling starts; it is started by name and
		// repeats every 3 seconds while the target equals the wielder.
		if (m_target == null || m_target == m_wielder)
		{
			StartCoroutine("ContinuousTargetUpdate");
		}
	}

	private void OnEnable()
	{
		SceneControl.onReset += ResetDummy;
	}

	private void OnDisable()
	{
		SceneControl.onReset -= ResetDummy;
	}

	void OnDestroy()
	{
		if (SceneControl.Instance != null && ConnectedTile != null)
		{
			SceneControl.Instance.OccupyTile(ConnectedTile.photonView.viewID, -1);
		}
	}

	// Use this for initialization
	void Start()
	{
		if (!m_isDuplicate)
		{
			// For example, wielder index 1 gives layer "Player1", one of the layers in
			// PlayerBase.PlayerMask.
			int playerMask = LayerMask.NameToLayer("Player" + m_wielder.Index);

			Renderer.gameObject.layer = playerMask;
			transform.RetrieveChild("Wand_Lowpoly").gameObject.layer = playerMask;
		}
		else
		{
			if (SceneControl.Instance.LocalSpectator != null)
			{
				// Spectators see copies with a red outline (material index 2).
				SetMaterial(2, Color.red);
			}
		}
	}

	// Update is called once per frame
	void Update()
	{
		if (m_wielder == null)
		{
			return;
		}

		if (m_isDuplicate)
		{
			if (m_target == null)
			{
				return;
			}

			// Flattening the target to this object's height limits the rotation to yaw. The Lerp
			// factor deltaTime*6 is about 0.1 at 60 fps, so each frame covers roughly a tenth of
			// the remaining turn.
			Vector3 dir = m_target.transform.position;
			dir.y = transform.position.y;
			Quaternion newRot = Quaternion.LookRotation(dir - transform.position);
			transform.rotation = Quaternion.Lerp(transform.rotation, newRot, Time.deltaTime * 6f);

			if (m_headTracker != null)
			{
				// The head tracker snaps to the final facing while the body eases toward it.
				m_headTracker.rotation = newRot;
			}
		}
		else if (SceneControl.Instance != null && !SceneControl.Instance.GameOver && Body != null && !m_dead)
		{
			UpdateBodyRotation();

			// Snaps the body back when it has sunk more than 0.1 below its local origin.
			if (Body.localPosition.y < -0.1f)
			{
				Body.localPosition = Vector3.zero;
			}
		}
	}

	private void UpdateTarget()
	{
		//no enemies left?
		if (SceneControl.sm_allWielders.Count == 1)
		{
			// With only one wielder left, the target is this wielder itself, which keeps
			// ContinuousTargetUpdate polling.
			m_target = m_wielder;
		}
		else if (SceneControl.sm_allWielders.Count > 1)
		{
			for (int i = 0; i < SceneControl.sm_allWielders.Count; i++)
			{
				var wielder = SceneControl.sm_allWielders[i];
				if (wielder == null)
				{
					continue;
				}

				// The loop does not stop at the first match, so the last non-null other wielder
				// wins. With wielders A, B and C and this one being B, the target becomes C.
				if (m_wielder != wielder)
				{
					m_target = wielder;
				}
			}
		}

		Debug.Log(name + ", update target " + m_target + ", wielder " + m_wielder);
	}

	//Resets target when target dies (invalid)
	private IEnumerator ContinuousTargetUpdate()
	{
		// One WaitForSeconds instance is reused for every wait.
		WaitForSeconds wait = new WaitForSeconds(3); //update target every 3 seconds
		while (m_target == m_wielder)
		{
			yield return wait;
			UpdateTarget();
			yield return null;
		}
	}

	private void UpdateBodyRotation()
	{
		if (Body == null)
		{
			return;
		}

		Vector3 viewDir = m_headTracker.forward;
		viewDir.y = 0;
		// Because the absolute value is used, the body turns only when the flattened view
		// direction is more than about 37 degrees (acos 0.8) away from both the body's forward and
		// its backward axis.
		if (Mathf.Abs(Vector3.Dot(viewDir, Body.forward)) < 0.8f)
		{
			// Turns at up to 130 degrees per second toward the head tracker's yaw.
			Body.rotation = Quaternion.RotateTowards(Body.rotation, Quaternion.Euler(0, m_headTracker.rotation.eulerAngles.y, 0), Time.deltaTime * 130);
		}
	}

	private void ResetDummy()
	{
		//remove duplicates when match ended
		if (m_isDuplicate)
		{
			// Passing -1 goes through OnHit(float). Since the damage is not positive, the copy is
			// destroyed without the death VFX or removal from the spell list.
			OnHit(-1);
		}
		else if (!SceneControl.Instance.RematchPending)
		{
			AnimHandler.SetAnimationState("dead", false);
			SetDead(false);
			// Start tiles are indexed from zero while wielder indices start at 1.
			ResetPosition(SceneControl.Instance.GetStartTile(m_wielder.Index - 1).transform.position);
		}
	}

	public void SetDead(bool dead)
	{
		m_dead = dead;
		if (m_headTracker != null)
		{
			m_headTracker.gameObject.SetActive(!dead);
		}
	}

	public void ResetPosition(Vector3 pos)
	{
		// On an elevator tile the pos argument is ignored and the body is re-parented to the tile
		// instead.
		if (ConnectedTile != null && ConnectedTile.IsElevatorTile)
		{
			transform.SetParent(ConnectedTile.transform);
			transform.localPosition = Vector3.zero;
		}
		else
		{
			transform.position = pos;
		}
		Body.localPosition = Vector3.zero;
	}

	public void OnHit(string animation)
	{
		if (m_isDuplicate)
		{
			LocalHitResponse();
			return;
		}

		// Once the animator's "dead" bool is set, hits get no reaction. Restarting FlashRed lets a
		// repeated hit start a fresh 0.5 s flash.
		if (!AnimHandler.Animator.GetBool("dead"))
		{
			LocalHitResponse();
			StopCoroutine("FlashRed");
			StartCoroutine("FlashRed");
			AnimHandler.SetAnimationState(animation);
		}
	}

	#region IDestructableObject interface 
	//duplicates have their own death sequence, so this is separate from the normal OnHit(DamageType dmgType, int dmg, Vector3 hitNormal)
	public void OnHit(float dmg)
	{
		// The this == null check uses Unity's overloaded equality to detect an object that has
		// already been destroyed.
		if (gameObject == null || this == null) return;
		OnHit(DamageTypes.Once, dmg, Vector3.zero);

		// After a copy is hit, the local demon's turret re-picks its target.
		if (m_isDuplicate && SceneControl.sm_localDemon != null && SceneControl.sm_localDemon.Turret != null)
		{
			SceneControl.sm_localDemon.Turret.UpdateTarget();
		}
	}

	public void OnHit(DamageTypes dmgType, float dmg, Vector3 hitNormal)
	{
		if (gameObject == null || this == null) return;
		if (!m_isDuplicate)
		{
			// For the original body, damage is forwarded only when the wielder is a
			// BotAIController; otherwise it is dropped here.
			if (m_wielder is BotAIController)
			{
				m_wielder.TakeDamage(dmgType, dmg, hitNormal);
				LocalHitResponse();
			}
			return;
		}

		//destroy this copy!
		if (dmg > 0)
		{
			LocalHitResponse();
			// The death VFX and list removal run only for positive damage, so the -1 from a reset
			// skips them.
			NetworkUtils.Instantiate("VFX/Death/DevilsTwinDead", this.transform.position, Quaternion.identity, 0);
			if (NetworkUtils.ConnectedToGame)
			{
				//remove this from the spell's duplicates list
				Spell_DevilsTwins spell = PhotonView.Find((int)photonView.instantiationData[2]).GetComponent<Spell_DevilsTwins>();
				// Online, the spell is found through instantiationData[2]; offline, the first
				// Spell_DevilsTwins in the scene is used.
				spell.m_duplicates.Remove(this);
			}
			else
			{
				if (FindObjectOfType<Spell_DevilsTwins>() != null)
				{
					FindObjectOfType<Spell_DevilsTwins>().m_duplicates.Remove(this);
				}
			}
		}
		//can be called multiple times
		NetworkUtils.DestroyObject(this.gameObject);
	}
	#endregion

	private IEnumerator FlashRed()
	{
		// The rim turns red, and 0.5 s later the body switches back to the base material in white.
		SetMaterial(1, Color.red);
		yield return new WaitForSeconds(0.5f);

		SetMaterial(0);
	}

	public void SetMaterial(int matIndex)
	{
		SetMaterial(matIndex, Color.white);
	}

	public void SetMaterial(int matIndex, Color color)
	{
		if (m_dummyMats == null || m_dummyMats.Length < matIndex)
		{
			return;
		}

		// A local spectator always gets material 2 and the highlighted wand materials, whatever
		// matIndex is, while the color switch below still follows matIndex.
		Renderer.material = SceneControl.Instance.LocalSpectator != null ? m_dummyMats[2] : m_dummyMats[matIndex];

		if (m_wandRenderer != null)
		{
			m_wandRenderer.materials = SceneControl.Instance.LocalSpectator != null ? m_wandHighlightMats : m_wandOriginalMats;
		}

		switch (matIndex)
		{
			case 0:
				Renderer.material.color = color;
				break;
			case 1:
				Renderer.material.SetColor(RIM_COLOR_PROPERTY, color);
				break;
			case 2:
				// The default white is replaced by red, so SetMaterial(2) gives a red outline.
				Renderer.material.SetColor(OUTLINE_COLOR_PROPERTY, color == Color.white ? Color.red : color);

				if (m_wandRenderer != null)
				{
					m_wandRenderer.material.SetColor(OUTLINE_COLOR_PROPERTY, color == Color.white ? Color.red : color);
				}
				break;
		}
	}

	public void SetConnectedTile(Tile newTile, bool occupyTile = false)
	{
		ConnectedTile = newTile;
		if (occupyTile && m_wielder != null)
		{
			// Occupies the tile with the wielder's view ID, whereas OnPhotonInstantiate uses the
			// copy's own view ID.
			SceneControl.Instance.OccupyTile(newTile.photonView.viewID, m_wielder.ViewID);
		}
	}

	private void LocalHitResponse()
	{
		if (SceneControl.Instance == null || SceneControl.Instance.LocalPlayer == null)
		{
			return;
		}
		// Triggers the local player's hit marker fade in PlayerAim.HitResponse.
		SceneControl.Instance.LocalPlayer.Aim.HitResponse();
	}
}
