using UnityEngine;
using System.Collections.Generic;
public class LoadoutWand : InteractObject {
	#region Variables: Public
	[Header("Wand")]
	public WandTypes m_wandType;
	public GameObject[] m_holderObjs;			// Gameobjects that contain the wand and its associated particles
	public Material[] m_wandMaterials; 			// Dissolve material for the wand and its icon
	public Material[] m_relicMaterials; 		// Dissolve material for the relics
	public List<Spells> m_loadout;
	[HideInInspector]
	public WandStates m_state;
	#endregion

	#region Variables: Private
	[SerializeField]
	private Relic[] m_relics = null;
	private Transform m_iconParent = null;
	private UI_ProjectorScreen m_projectorUI = null;
	private List<Renderer> m_wandRenderers = new List<Renderer>();	// Mesh renderers of the wand and its associated UI elements
	private List<Transform> m_icons = new List<Transform>(); // The "Relic_Icons" transform and all of its children
	#endregion

	#region Properties
	/// <summary>
	/// Falls back to the child relics whenever the serialized array is empty.
	/// </summary>
	private Relic[] Relics {
		get {
			if (m_relics == null || m_relics.Length == 0) {
				m_relics = GetComponentsInChildren<Relic> ();
			}
			return m_relics;
		}
	}

	/// <summary>
	/// Built once and includes inactive children. Renderers whose names contain "icon" are
	/// excluded.
	/// </summary>
	private List<Renderer> WandRenderers { // Fill the mesh renderer list with all child renderers, including the relic icon planes
		get {
			if (m_wandRenderers == null || m_wandRenderers.Count == 0) {
				Renderer[] rendArray = transform.GetComponentsInChildren<Renderer> (true);
				foreach (Renderer rend in rendArray) {
					if (rend.name.Contains ("icon") || m_wandRenderers.Contains (rend)) {
						continue;
					}
					m_wandRenderers.Add (rend);
				}
			}
			return m_wandRenderers;
		}
	}

	private bool IsVisible { // If the wand is in the dissolve set to none state, then the relic icons are currently displayed/visible
		get {
			// Reads only the first renderer's slice value, so at least one renderer must exist.
			return WandRenderers [0].material.GetFloat ("_SliceAmount") == 0f;
		}
	}

	public LoadoutHandler Handler {
		get;
		private set;
	}

	public int WandIndex {
		get {
			return ( int )m_wandType;
		}
	}

	public bool IsSelected {
		get {
			return WandManager.ActiveWandIndex == WandIndex;
		}
	}

	public bool ShouldToggle { // See if the local player has unlocked the wand
		get {
			return GameControl.UnlockedWands.Contains (m_wandType);
		}
	}


	public Transform IconParent { // Get the transform holding the icon prefabs
		get {
			if (m_iconParent == null) {
				m_iconParent = transform.RetrieveChild ("Relic_Icons");
			}
			return m_iconParent;
		}
	}
	#endregion

	#region Unity Methods
	public override void Start () {
		base.Start ();
		if( !GameControl.InWorkshop ) {
			Handler = GetComponentInParent<LoadoutHandler> ();
		}
		// Requires a "Relic_Icons" child.
		m_icons.AddRange (transform.RetrieveChild ("Relic_Icons", true).GetComponentsInChildren<Transform>()); // Add the icon container and its children
		if ( GameControl.InWorkshop ) { 
			if( !ShouldToggle ) {
				SetState( WandStates.InActive ); // Only update the highlight material; the wand model will remain in place
			}
		} else {
			gameObject.SetActive( ShouldToggle );
			// Only wands with a stored loadout get their relic icons filled.
			if( !string.IsNullOrEmpty( WandManager.GetLoadout( WandIndex ) ) ) {
				UpdateLoadout( true );
			}
		}
	}
	#endregion

	#region Wand Functions
	/// <summary>
	/// Builds five slots. Slot 0 has no relic, and slots 1 to 4 map to Relics[i - 1].
	/// </summary>
	public void UpdateLoadout( bool enable = false ) {
		m_loadout = new List<Spells>();
		for (int i = 0; i < 5; i++) {
			// If fewer wands are unlocked than this index needs, every slot becomes None.
			Spells spell = (GameControl.UnlockedWands.Count > WandIndex) ? WandManager.GetSpell(WandIndex, i) : Spells.None;
			m_loadout.Add (spell);
			if ( i > 0 && Relics.Length >= i ) {
				Relic relic = Relics[i - 1];
				if (relic == null) {
					continue;
				}
				if (spell != Spells.None) {
					// Drops the first six characters and lowercases the rest, for example
					// Spell_Teleport becomes "teleport".
					Transform icon = IconParent.RetrieveChild(spell.ToString().Substring(6).ToLower(), true, true);
					// Passes the current visibility so a new icon matches the dissolve state.
					relic.AssignIcon(icon, IconParent, IsVisible);
				} else if ( relic.IconRenderer != null ) {
					relic.NullIcon();
				}
			}
		}
	}

	/// <summary>
	/// Outside the workshop the state is recorded before the switch. In the workshop it is recorded
	/// after, so the switch can still read the previous state to decide whether to fade.
	/// </summary>
	public void SetState( WandStates newState ) { // Set either in-game state or the workshop state
		if (m_holderObjs == null || m_state == newState) {
			return;
		}
		if (!GameControl.InWorkshop) {
			m_state = newState;
		}
		switch (newState) {
			case WandStates.Active :
				if (!ShouldToggle) {
					// Safe recursion: the InActive case never recurses again.
					SetState (WandStates.InActive);
					break;
				}
				for (int i = 0; i < m_holderObjs.Length; i++) {
					m_holderObjs [i].SetActive (true);
				}
				// Fades in only when coming from Invisible. Otherwise it swaps straight to the
				// Active material.
				if (GameControl.InWorkshop && m_state == WandStates.Invisible) {
					Fade (true);
				} else {
					SetMaterial ((int)newState);
				}
				break;
			case WandStates.InActive :	// Only update the highlight material; the wand model will remain in place
			case WandStates.Highlighted:
				for (int i = 0; i < m_holderObjs.Length; i++) {
					m_holderObjs [i].SetActive (true);
				}
				SetMaterial ((int)newState);
				break;
			case WandStates.Invisible :	// Create a dissolve effect with the wand; then toggle the wand holder off
				// In the workshop the first Invisible request dissolves, and Dissolve turns the
				// holders off when it finishes.
				if (GameControl.InWorkshop && m_state != WandStates.Invisible) {
					Fade (false);
				} else {
					for (int i = 0; i < m_holderObjs.Length; i++) { // Hide the wand & set interactable off
						m_holderObjs [i].SetActive (false);
					}
					SetInteractable (false);
				}
				break;
		}
		if (GameControl.InWorkshop) {
			m_state = newState;
		}
	}

	public void Fade( bool enable ) { // Fade the wand "in" or "out". Enable = true equals fade "in" equals *make visible*
		StartCoroutine (Dissolve (enable));
	}

	private System.Collections.IEnumerator Dissolve( bool enable ) { // Set dissolve values to the wand and icon materials
		if (enable) {
			for (int i = 0; i < m_holderObjs.Length; i++) {
				m_holderObjs[i].SetActive(true);
			}
		}
		else {
			SetInteractable(false);
			for (int i = 0; i < Relics.Length; i++) {
				Relics[i].SetHighlightEffectActive(false);
			}
		}
		// Index 0 is the Active material, which the slice values are applied to.
		SetMaterial (0);
		float startValue = enable ? 1f : 0f; // Set/create dissolve effect values that will be lerped to
		float endValue = enable ? 0f : 1f;
		float t = 0f;
		// Runs for about one second.
		while (t < 1f) {
			t += Time.deltaTime;
			for (int i = 0; i < WandRenderers.Count; i++) {
				Renderer rend = WandRenderers[i];
				if (rend == null) {
					continue;
				}
				rend.material.SetFloat("_SliceAmount", Mathf.Lerp(startValue, endValue, t));
			}
			yield return null;
		}
		for (int i = 0; i < WandRenderers.Count; i++) { // In the event the lerp end values aren't exact
			Renderer rend = WandRenderers[i];
			if (rend == null) {
				continue;
			}
			rend.material.SetFloat("_SliceAmount", endValue);
		}
		if (enable) {
			for (int i = 0; i < Relics.Length; i++) {
				Relics[i].SetHighlightEffectActive(true);
			}
		}
		else { // Disable the gameobject housing the wand on dissolve complete
			for (int i = 0; i < m_holderObjs.Length; i++) {
				m_holderObjs[i].SetActive(false);
			}
		}
	}

	private void SetMaterial( int index ) { // Swap material on wand
		// Only the wand array is bounds-checked, so m_relicMaterials must be at least as long.
		if (index >= m_wandMaterials.Length) {
			return;
		}
		for (int i = 0; i < WandRenderers.Count; i++) {
			Renderer rend = WandRenderers[i];
			if (rend == null) {
				continue;
			}
			rend.material = rend.name.Contains("Relic") ? m_relicMaterials[index] : m_wandMaterials[index];
			
		}
	}

	protected override void SetHighlighted( bool value, bool force, bool reset = false ) { // Workshop = SetState(Highlighted or (ShouldToggle ? Active : InActive)
		if (m_highlighted == value) {
			// Repeated calls with the same value change nothing.
			return;
		}
		m_highlighted = value;
		if( GameControl.InWorkshop ) {
			SetState( value ? WandStates.Highlighted : (ShouldToggle ? WandStates.Active : WandStates.InActive) );
		} else {
			if (value) {
				SetState( WandStates.Highlighted );
			} else {
				SetState((ShouldToggle ? WandStates.Active : WandStates.InActive));
				SetState((ShouldToggle ? WandStates.Active : WandStates.InActive));
			}
		}
	}

	protected override void Interact( InputButtons inputBtn ) {
		if (GameControl.InWorkshop) { // Wand Selection UI Loadout situation
			if (m_projectorUI == null) {
				m_projectorUI = FindObjectOfType<UI_ProjectorScreen>();
			}
			if( ShouldToggle ) {
				MonoSingleton<SpellSelectUI>.Instance.ChangeWand( WandIndex );
			}
			// The info array is the wand name, its index, two empty entries, and 2000.
			m_projectorUI.ShowWandInfo( m_wandType, new string[]{ m_wandType.ToString(), WandIndex.ToString(), string.Empty, string.Empty, 2000.ToString() } );
		} else { // Actual Loadout situation
			if( Handler != null && ShouldToggle ) { // Update the handler and the data
				Handler.SelectWand( WandIndex, IsSelected );
			}
		}
	}
	#endregion

	#region Base Overrides
	public override void SetInteractable(bool active) {
		// Nothing is interactable while a level is loading.
		if( LevelLoader.Instance.IsLoadingLevel ) {
			active = false;
		}
		if( !GameControl.InWorkshop ) {
			// Outside the workshop, an incomplete loadout forces the wand off, and its state
			// follows.
			if( !WandManager.LoadoutIsComplete( WandIndex ) ) {
				active = false;
			}
			SetState( active ? WandStates.Active : WandStates.Invisible );
		}
		m_interactable = active;
		if( Col != null ) {
			// In the workshop, the selected wand's collider stays off even when the wand is
			// interactable.
			Col.enabled = GameControl.InWorkshop ? active && !IsSelected : active;
		}
		if (!active) {
			OnLookExit ();
		}
	}
	#endregion

	/// <summary>
	/// The values double as material indices through SetMaterial((int)state).
	/// </summary>
	public enum WandStates {
		Active = 0,
		InActive = 1,
		Highlighted = 2,
		Invisible = 3
	}
}
