/*
 * Runs a computer-controlled Wielder that picks actions from a stack of IAction objects and aims
 * by raycasting from its head. Start places the bot on its start tile, loads its wand spells, then
 * sorts those spells into helper lookups shortly afterwards. Each frame, Update runs the top
 * action until it finishes, then resumes the one beneath it. TakeDamage feeds back into that stack
 * by pushing flee actions. SetTarget starts a coroutine whose raycast drives the visibility,
 * shield and aim-distance properties.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Battlerino_ProtoBuff;

public class BotAIController : Wielder
{
	public enum AILevel { Beginner, Intermediate, Advanced }

	private const string TAG_PLAYER 		= "Player";
	private const string TAG_SHIELD 		= "Shield";
	private const string TAG_DESTRUCTABLE	= "Destructable";

	[Header("AI")]
	public LayerMask m_aimMask;
	public AILevel m_level;
	public Transform m_head;
	public Tile m_highlightedTile;
	public float m_headRotationSpeed = 75f;

	private WandController m_wand;
	private RaycastHit m_raycastHit;

	/// <summary>
	/// Gates whether Update advances CurrentAction; PushAction clears it and SwitchAction sets it
	/// again.
	/// </summary>
	private bool m_think;
	private bool m_armorAcitve;
	private Tile m_targetTile;
	private Vector3 m_targetPosition;

	[Header("Helpers")]
	public List<Tile>									m_visibleTiles 	= new List<Tile>();
	public Dictionary<Spells, Tile_AreaEffect>			m_aoeSpells 	= new Dictionary<Spells, Tile_AreaEffect>();
	public Dictionary<Spells, SpellBase_Projectile> 	m_allProjectiles= new Dictionary<Spells, SpellBase_Projectile>();
	/// <summary>
	/// The top entry is the running action; when it finishes it is popped and the one below
	/// resumes.
	/// </summary>
	private Stack<IAction> 								m_actions 		= new Stack<IAction>();

	public IAction CurrentAction	{ get; private set; }
	public override WandController 
			Wand					{ get {return m_wand;} }
	public override Tile HighlightedTile	{ get {return m_highlightedTile;} }
	public override Tile CurrentTile		{ get {return Dummy.ConnectedTile;} }
	/// <summary>
	/// A demon's tile wins only while that tile is in the bot's visible tiles; otherwise this falls
	/// back to the target wielder's tile.
	/// </summary>
	public Tile TargetTile 
	{
		get 
		{ 
			if (TargetDemon != null && m_visibleTiles.Contains(TargetDemon.m_affectedTile))
				return TargetDemon.m_affectedTile;
			else
				return Target.CurrentTile;
		}
	}
	public StoneDemon TargetDemon	{ get; private set; }
	public Wielder Target			{ get; private set; }
	/// <summary>
	/// Aims 1.5 units above the chosen point. The wielder position is cached and recomputed only
	/// when the target's tile changes, while the demon position is recomputed on every read.
	/// </summary>
	public Vector3 TargetPosition	
	{
		get 
		{
			if (TargetDemon != null && m_visibleTiles.Contains(TargetDemon.m_affectedTile))
			{
				m_targetPosition = TargetDemon.transform.position + Vector3.up * 1.5f;
			}	
			else if (m_targetTile == null || Target.CurrentTile != m_targetTile)
			{
				m_targetTile 	 = Target.CurrentTile;
				m_targetPosition = m_targetTile.transform.position + Vector3.up * 1.5f;
			}
			
			return m_targetPosition;
		}
	}
	public SpellBase LastKnownSpell{ get; private set; }

	public Ray LookRay				{ get; private set; }
	public Vector3 CurrentHitPoint	{ get { return m_raycastHit.point; } }
	public bool HasArmor			{ get; private set; }
	public bool HasChaosPort		{ get; private set; }
	public float AimDistance		{ get; private set; }
	/// <summary>
	/// Reads the hit stored by the last UpdateRays pass, so the value can be up to 0.25 seconds
	/// old.
	/// </summary>
	public bool IsPlayerVisible
	{
		get
		{
			if (m_raycastHit.collider == null)
				return false;

			else return (m_raycastHit.collider.CompareTag(TAG_PLAYER)		||
					 	 m_raycastHit.collider.CompareTag(TAG_DESTRUCTABLE));
		}
	}

	public bool IsBlockedByShield
	{
		get
		{
			if (m_raycastHit.collider == null)
				return false;
			
			return m_raycastHit.collider.CompareTag(TAG_SHIELD);
		}
	}

	/// <summary>
	/// The setter only stores the flag; reading true also requires a wand whose ContainsArmor is
	/// true.
	/// </summary>
	public override bool IsArmorActive { 
		get { return Wand != null && Wand.ContainsArmor && m_armorAcitve; } 
		set {
			m_armorAcitve = value;
		}
	}

	protected override void OnEnable()
	{
		if (SceneControl.Instance != null)
		{
			SceneControl.Instance.AddWielder(this);
			SceneControl.onReset += ResetWielder;
		}
	}

	protected override void OnDisable()
	{
		if (SceneControl.Instance != null)
		{
			SceneControl.Instance.RemoveWielder(this);
			SceneControl.onReset -= ResetWielder;
		}

		// Also drops the delayed FillSpellList call if the bot is disabled within 0.1 seconds of
		// Start.
		CancelInvoke();
	}

	/// <summary>
	/// Copies the new tile's visible tiles, so TargetTile and TargetPosition judge demon visibility
	/// from the bot's own tile.
	/// </summary>
	public void SetCurrentTile(Tile newTile)
	{
		if (Dummy == null || newTile == null)
			return;

		m_visibleTiles.Clear();
		m_visibleTiles.AddRange(newTile.m_visibleTiles);

		Dummy.SetConnectedTile(newTile, true);
	}

	/// <summary>
	/// Dummy must be fetched before tiles are set, and SpawnWand must run before the delayed spell
	/// sorting reads Wand.
	/// </summary>
	protected override void Start()
	{
		Dummy 	= GetComponent<Dummy> ();
		Dummy.SetConnectedTile (SceneControl.Instance.GetStartTile(Index - 1), true);
		Dummy.m_wielder = this;
		SetCurrentTile (Dummy.ConnectedTile);
		Dummy.ResetPosition(Dummy.ConnectedTile.transform.position);
		Dummy.enabled 	= true;
		transform.position = Dummy.transform.position;

		ResetPlayerStats ();
		Teleport 		= GetComponent<TeleportHandler> ();
		Teleport.Wielder = this;
		SpawnWand ();

		// Invoke calls by method name, so renaming FillSpellList would silently stop the call.
		Invoke("FillSpellList", 0.1f);
	}

	private void FillSpellList()
	{
		for (int i = 0; i < Wand.m_availableSpells.Count; i++)
		{
			SpellBase spell = Wand.m_availableSpells[i];

			// The order of checks matters: each spell lands in only the first matching category.
			if (spell is Tile_AreaEffect && !m_aoeSpells.ContainsValue(spell as Tile_AreaEffect))
				m_aoeSpells.Add(spell.Type, spell as Tile_AreaEffect);
			
			else if (spell is SpellBase_Projectile && !m_allProjectiles.ContainsValue(spell as SpellBase_Projectile))
				m_allProjectiles.Add(spell.Type, spell as SpellBase_Projectile);
			
			else if (spell is Spell_ArmorOfTheSun)
				HasArmor = true;

			else if (spell is Tile_TeleportRandom)
				HasChaosPort = true;
		}
	}

	protected override void Update()
	{
		if (SceneControl.Instance.GameOver)
			return;

		if (!SceneControl.Instance.MatchStarted)
			return;

		// Only Intermediate and Advanced bots think on their own; a Beginner gets a Think action
		// only from TakeDamage.
		if (m_level != AILevel.Beginner && m_actions.Count == 0)
			PushAction (new AI_Actions.Action_Think (this));
		
		if (m_manaRegActive && m_regenerateMana)
			UpdateMana (ManaRegenSpeed * Time.deltaTime);

		if (LastKnownSpell != Target.Wand.ActiveSpell && Target.Wand.ActiveSpell.IsActive)
			LastKnownSpell = Target.Wand.ActiveSpell;
		
		if (!m_think)
			return;
		
		// When the stack empties here, a non-Beginner bot pushes a fresh Think on the next frame.
		if (m_actions.Count > 0)
		{
			CurrentAction.During ();
			if (CurrentAction.IsFinished)
			{
				m_think = false;
				m_actions.Pop();
				
				if (m_actions.Count > 0)
					SwitchAction();
			}
		}
	}

	public void PushAction(IAction action)
	{
		m_think = false;
		// Pushing the instance already on top adds nothing, but SwitchAction still runs and
		// restarts it if it is unfinished.
		if (m_actions.Count == 0 || m_actions.Peek() != action)
			m_actions.Push(action);

		SwitchAction ();
	}

	/// <summary>
	/// OnStart is skipped for finished actions, so a finished top action is popped in the next
	/// Update without restarting.
	/// </summary>
	private void SwitchAction()
	{
		CurrentAction = m_actions.Peek();
		if (!CurrentAction.IsFinished)
			CurrentAction.OnStart ();
		
		m_think = true;
	}

	protected override void SpawnWand ()
	{
		if (Wand == null)
		{
			m_wand = GetComponentInChildren<WandController> ();

			// Without a child wand, no loadout is applied.
			if (m_wand == null)
				return;
		}

		SetLoadout ();
	}

	private void SetLoadout ()
	{
		Wand.m_availableSpells.Clear ();
		
		foreach (Spells spell in m_currentSpells)
		{
			if (spell == Spells.None)
				continue;

			// Each spell is found as a child of the wand named after its enum value, then
			// activated.
			SpellBase currentSpell = UnityExtensions.RetrieveChild (Wand.transform, spell.ToString (), true, false).GetComponent<SpellBase>();
			Wand.m_availableSpells.Add (currentSpell);
			currentSpell.gameObject.SetActive(true);
		}
	}

	public void SetTarget(Wielder target)
	{
		Target = target;

		// UpdateRays exits at once while Target is null, so a demon target set before a wielder
		// target starts no raycasting.
		StartCoroutine("UpdateRays");
	}

	public void SetTarget(StoneDemon target)
	{
		TargetDemon = target;

		StartCoroutine("UpdateRays");
	}

	public override bool TakeDamage(DamageTypes dmgType, float dmg, Vector3 hitNormal, out string noDmgReceivedMessage)
	{
		noDmgReceivedMessage = string.Empty;
		
		if (!CanTakeDamage(dmgType, out noDmgReceivedMessage))
		{
			WriteDebug ("Can't take dmg due to: " + noDmgReceivedMessage);
			return false;
		}

		// HP changes only in single player or once the match has started, but the AI reactions
		// below still run.
		if ((GameControl.IsSinglePlayer) || SceneControl.Instance.MatchStarted)
		{
			UpdateHP (-dmg);
			DamageReceivedTotal += dmg;
		}

		if (m_level == AILevel.Beginner && m_actions.Count == 0)
			PushAction(new AI_Actions.Action_Think(this));
		else if (m_actions.Count > 0 && !(m_actions.Peek() is AI_Actions.Action_Flee))
		{
			// Both conditions can push in one hit, for example 40 damage from a projectile, and
			// the Any flee then sits on top.
			if (dmg > 30f || HP < 30f)
				PushAction(new AI_Actions.Action_Flee(AI_Actions.AIStance.Defense));

			if (LastKnownSpell is SpellBase_Projectile)
				PushAction(new AI_Actions.Action_Flee(AI_Actions.AIStance.Any));
		}

		m_currentDamageType = dmgType;
		if (HP < 1f)
		{
			// Here HP is restored to the full 100 instead of ending the match.
			if (GameControl.InBasement)
			{
				m_tempInvincible = false;
				UpdateHP (100f);
			}
			else
			{
				if (Dummy != null)
				{
					// The sign of the dot product between facing and hit normal selects the death
					// animation direction.
					PlayerDeath(Vector3.Dot(Dummy.transform.forward, hitNormal));
					SetAnimationState(m_animationCommands[2], Vector3.Dot(Dummy.transform.forward, hitNormal) > 0f, true);
				}
			}
		}
		else
		{
			if (!m_tempInvincible)
			{
				m_tempInvincible = true;
				SetAnimationState(m_animationCommands[0], true);

				// Continuous damage clears invincibility at once, so every tick of it can land.
				if (m_currentDamageType != DamageTypes.Continuous)
				{
					StopCoroutine("OnHit");
					StartCoroutine ("OnHit");
				}
				else
					m_tempInvincible = false;
			}
		}

		return true;
	}

	public override void UpdateHP (float changeValue)
	{
		// For example, HP 20 with a change of -35 gives 0, and HP 90 with +25 gives 100.
		HP = Mathf.Clamp(HP + changeValue, 0f, 100f);
	}

	protected override void PlayerDeath (float dot)
	{
		// The match ends with the target's ViewID; the dot argument is ignored.
		SceneControl.Instance.EndMatch(Target.ViewID);
	}

	protected override void ResetWielder ()
	{
		// Releases the tile the bot currently occupies, by passing -1, before moving it back to
		// its start tile.
		SceneControl.Instance.OccupyTile(CurrentTile.photonView.viewID, -1);

		Tile newTile = SceneControl.Instance.GetStartTile(Index - 1);
		SetCurrentTile(newTile);
		
		ResetDummyPos(newTile.transform.position, false);
		ResetPlayerStats();

		m_regenerateMana 	= false;
		m_actions.Clear();

		// Falls back to the target's first spell, since the stack and the tracked spell otherwise
		// keep stale values across a reset.
		LastKnownSpell		= Target.Wand.m_availableSpells[0];
	}

	private void SendRaycast()
	{
		if (Physics.Raycast (LookRay, out m_raycastHit, 50f, m_aimMask))
		{
			// A miss leaves AimDistance at its previous value.
			AimDistance = (m_raycastHit.point - LookRay.origin).magnitude;
		}
	}

	private IEnumerator UpdateRays()
	{
		if (Target == null)
			yield break;

		// The wait object is created once and reused on every loop pass.
		WaitForSeconds raycastInterval = new WaitForSeconds (0.25f);
		while (true)
		{
			LookRay = new Ray(m_head.position, m_head.forward);
			SendRaycast ();

			yield return raycastInterval;
		}
	}
}
