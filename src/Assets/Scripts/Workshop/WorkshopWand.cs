#region Information
/*
Module: Workshop / WorkshopWand.cs
Description: Handle the wand/workshop loadout creation functionality
Created: 08/22/16
*/
#endregion
using UnityEngine;
using System.Collections.Generic;

public class WorkshopWand : InteractObject {
	#region Variables
	// Serialized
	[Header("Wand")]
	public Renderer m_wandHandle = null;
	/// <summary>
	/// m_iconActive and m_iconInActive are the shared materials swapped onto relic icons by
	/// UpdateRelicIconSharedMaterial; m_iconMaterial only supplies the tint read in OnEnable.
	/// </summary>
	public Material m_iconMaterial = null, m_iconActive = null, m_iconInActive = null;
	/// <summary>
	/// Replaced by UpdateColliders on each wand change; Update enables elements 0 and 1, so each
	/// handle needs at least two BoxColliders.
	/// </summary>
	public BoxCollider[] m_handleCol = null;
	/// <summary>
	/// ChangeWand indexes this array with the active wand index, so its order must match the wand
	/// index values.
	/// </summary>
	public WandHandle[] m_wands = null; // Ordered as in Wands prefab

	// Public
	[HideInInspector]
	public Color m_iconColorProp;

	// Private
	private Vector3? m_originalPos = null; // Set on the first handle move
	private Vector3 m_startPos = Vector3.zero, m_endPos = Vector3.zero;
	private GameObject m_currentWand = null;
	private List<LoadoutWand> m_loadoutWands = null;
	private float m_currentTime = 0f;
	private bool m_moveHandle = false; // Used for animation
	// Properties
	private bool WandClosed { // Fully open or fully closed, not when in motion
		get {
			// True only when the handle sits exactly at the position recorded by the first
			// MoveWandHandle call; m_originalPos must be set before this is read.
			return m_wandHandle.transform.position == m_originalPos.Value;
		}
	}

	private bool AllSlotsFilled {
		get {
			return !MonoSingleton<SpellSelectUI>.Instance.WandSlots.ContainsValue(Spells.None);
		}
	}

	public bool IsMoving {
		get {
			return m_moveHandle;
		}
	}

	public List<LoadoutWand> LoadoutWands {
		get {
			if( m_loadoutWands == null ) {
				m_loadoutWands = new List<LoadoutWand>();
				m_loadoutWands.AddRange( FindObjectsOfType<LoadoutWand>() );
			}
			return m_loadoutWands;
		}
	}
	#endregion

	#region Unity Methods
	protected override void OnEnable() {
		SpellSelectUI.onSlotSelected += OnSlotSelected;
		SpellSelectUI.onSlotDeselected += OnSlotDeSelected;
		m_iconColorProp = m_iconMaterial.GetColor ("_TintColor");
	}

	protected override void OnDisable() {
		SpellSelectUI.onSlotSelected -= OnSlotSelected;
		SpellSelectUI.onSlotDeselected -= OnSlotDeSelected;
	}

	public override void Start() {
		base.Start ();
		ChangeWand (WandManager.ActiveWandIndex);
	}

	private void Update() {
		if (!m_moveHandle) {
			return;
		}
		m_currentTime += Time.deltaTime;
		// Moves take 0.75 seconds; for example, 0.375 s in gives a lerpValue of 0.5. Clamping lets
		// the value reach exactly 1 so the end branch runs.
		float lerpValue = Mathf.Clamp01 (m_currentTime / 0.75f);
		m_wandHandle.transform.position = Vector3.Lerp (m_startPos, m_endPos, lerpValue);
		if( Mathf.Approximately(lerpValue, 1f) ) {
			m_moveHandle = false;
			m_handleCol[0].enabled = true;
			m_handleCol[1].enabled = true;

			// Once the handle stops, interaction returns unless spell selection is locked; the
			// highlight shows only when the handle is back at its original spot and no level is
			// loading.
			SetInteractable(!MonoSingleton<SpellSelectUI>.Instance.m_lockSpellSelection);
			if( !MonoSingleton<SpellSelectUI>.Instance.m_lockSpellSelection && m_highlightEffect != null ) {
				m_highlightEffect.SetActive(!LevelLoader.Instance.IsLoadingLevel && WandClosed);
			}
		}
		UpdateRelicIconSharedMaterials (MonoSingleton<SpellSelectUI>.Instance.SpellSelectActive);
	}
	#endregion

	#region Base Overrides
	public override void SetInteractable(bool active) {
		m_interactable = active;
		m_highlightEffect.SetActive (active);
		// Loadout wands and wand handles are switched on and off together with this object.
		InteractObject.SetIObjsActive (typeof(LoadoutWand), active);
		InteractObject.SetIObjsActive (typeof(WandHandle), active);
		if (!active) {
			OnLookExit ();
		}
	}

	protected override void Interact( InputButtons inputBtn ) {
		if (!IsInteractable) {
			return;
		}
		switch (inputBtn) {
		case InputButtons.ActionMain :
			string str = string.Empty;
			MonoSingleton<SpellSelectUI>.Instance.SetSpellSelectionActive( out str, !MonoSingleton<SpellSelectUI>.Instance.SpellSelectActive, true, true );
			if( m_highlightEffect != null ) {
				m_highlightEffect.SetActive( false );
			}
			break;
		}
	}

	protected override void SetHighlighted (bool value)
	{
		base.SetHighlighted (value);
		if (m_wandHandle != null) {
			m_wandHandle.material = value ? m_highlightMat : m_originalMat;
		}
	}
	#endregion

	#region Custom Methods
	public void ChangeWand( int index ) {
		for (int i = 0; i < m_wands.Length; i++) {
			// Only the handle at index is activated; the others dissolve out.
			m_wands[i].SetActive(i == index);
		}
		for( int i = 0; i < LoadoutWands.Count; i++ ) {
			LoadoutWand wand = LoadoutWands[i];
			if( wand == null ) {
				continue;
			}
			// Each loadout is refreshed; the wand matching index is hidden, and the others are
			// switched to Active unless they are currently InActive.
			wand.UpdateLoadout ();
			if( wand.WandIndex == index ) {
				wand.SetState( LoadoutWand.WandStates.Invisible );
			} else if( wand.m_state != LoadoutWand.WandStates.InActive ) {
				wand.SetState( LoadoutWand.WandStates.Active );
			}
		}
		// Recorded after the handles switch so SetHighlighted(false) restores this material.
		m_originalMat = m_affectedMesh.material;
		UpdateColliders (m_wands [index]);
	}
	private void UpdateColliders( WandHandle wand ) {
		m_handleCol = wand.GetComponentsInChildren<BoxCollider> ();
	}

	// Used for animation when the new spell selection sys is activated/deactivated
	public void MoveWandHandle( bool open ) {
		if( !m_originalPos.HasValue ) {
			// The first call runs Start, refreshing the active wand, then records the resting
			// position that all later moves return to.
			Start ();
			m_originalPos = m_wandHandle.transform.position;
		}
		SetInteractable (false);
		m_currentTime = 0f;
		m_startPos = open ? m_originalPos.Value : m_wandHandle.transform.position;
		// Opening slides 0.3 units along the handle's forward axis from its current position;
		// closing returns to the recorded position from wherever the handle is.
		m_endPos = open ? m_wandHandle.transform.position + m_wandHandle.transform.forward * 0.3f : m_originalPos.Value;
		m_moveHandle = true;
	}

	public void UpdateRelicIconSharedMaterials(bool tryEnable) {
		if (MonoSingleton<SpellSelectUI>.Instance == null || MonoSingleton<SpellSelectUI>.Instance.AllSpellSlots == null) {
			return;
		}
		for (int i = 0; i < MonoSingleton<SpellSelectUI>.Instance.AllSpellSlots.Count; i++) {
			UpdateRelicIconSharedMaterial(MonoSingleton<SpellSelectUI>.Instance.AllSpellSlots[i], tryEnable);
		}
	}
	/// <summary>
	/// forceSet applies the material from tryEnable alone; otherwise a locked slot already showing
	/// the inactive material, or an occupied slot already showing the active one, is left
	/// unchanged.
	/// </summary>
	public void UpdateRelicIconSharedMaterial(SS_SpellSlot spellSlot, bool tryEnable, bool forceSet = false) {
		if (MonoSingleton<SpellSelectUI>.Instance == null || spellSlot == null) {
			return;
		}
		// Teletype specific
		if( spellSlot.m_spell == null ) {
			return;
		}
		if( spellSlot.m_spell.Type == Spells.Spell_Teleport ) {
			return;
		}

		if (forceSet) {
			spellSlot.Relic.SetRelicSharedMaterial (tryEnable ? m_iconActive : m_iconInActive);
			return;
		}

		if (spellSlot.m_behaviourState == SlotStates.Locked && spellSlot.Relic.IconRenderer.sharedMaterial == m_iconInActive) {
			return;
		}
		if (spellSlot.m_behaviourState == SlotStates.Occupied && spellSlot.Relic.IconRenderer.sharedMaterial == m_iconActive) {
			return;
		}
		
		// The active material is used only when the caller asks for it and spell selection is
		// open.
		spellSlot.Relic.SetRelicSharedMaterial(tryEnable && MonoSingleton<SpellSelectUI>.Instance.SpellSelectActive ? m_iconActive : m_iconInActive);
	}
	#endregion

	#region Event Handlers
	private void OnSlotSelected( SS_SpellSlot spellSlot, SS_WandSlot wandSlot ) {
		// The highlight appears on slot selection only if the handle is interactable and closed.
		m_highlightEffect.SetActive (IsInteractable && WandClosed);
	}

	private void OnSlotDeSelected( SS_SpellSlot spellSlot, SS_WandSlot wandSlot ) {
		m_highlightEffect.SetActive (false);
	}
	#endregion
}
