/*
 * Drives the workshop screen where the player assigns spell relics to the slots of a wand. The
 * component keeps a map from each child wand slot to its chosen spell; index 0 is the teleport
 * slot and indices 1 to 4 hold selectable spells. Static methods raise drag, info, select and
 * deselect events, and the select and deselect calls also write the map. Opening and closing
 * tweens the relics between the spell slots and the wand's relic sockets, and closing can save the
 * map as the active loadout through WandManager. Switching wands runs a timed coroutine that
 * clears the old relics, swaps the wand model and selects the new loadout's spells.
 */
using Assets.Scripts;
using Assets.Scripts.Enums;
using Assets.Scripts.InteractObjects;
using Assets.Scripts.Player;
using Assets.Scripts.Relics;
using Assets.Scripts.UI.SpellSelection;
using Assets.Scripts.UI.Workshop;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SpellSelectUI : MonoSingleton<SpellSelectUI> {
	public delegate void SpellSlotEvent(SpellSlot spellSlot, WandSlot wandSlot);

	public bool m_activeAtStart;

	public bool m_lockSpellSelection;

	private Transform m_iconParent;

	private bool m_spellSelectActive;

	private RelicSlotWand[] m_wandRelicSlots;

	private WorkshopWand m_workshopWand;

	private Dictionary<WandSlot, Spell> m_wandSlots = new Dictionary<WandSlot, Spell>();

	private List<SpellSlot> m_allSpellSlots;

	/// <summary>
	/// Cached after the first lookup of the "Relic_Icons" child.
	/// </summary>
	public Transform IconParent {
		get {
			if (m_iconParent == null) {
				m_iconParent = transform.RetrieveChild("Relic_Icons", false, false);
			}
			return m_iconParent;
		}
	}

	public bool SpellSelectActive {
		get {
			return m_spellSelectActive;
		}
	}

	/// <summary>
	/// Searched for in the scene only while the cached reference is null.
	/// </summary>
	public WorkshopWand WorkshopWand {
		get
		{
			if (m_workshopWand == null) {
				m_workshopWand = FindObjectOfType<WorkshopWand>();
			}
			return m_workshopWand;
		}
	}

	/// <summary>
	/// Built on demand from child WandSlots in hierarchy order whenever the map is empty. The first
	/// slot found starts as Spell_Teleport and the rest start as Spell.None, so element order
	/// decides which slot is the teleport slot. Code that indexes up to 4 needs at least five
	/// children.
	/// </summary>
	public Dictionary<WandSlot, Spell> WandSlots {
		get
		{
			if (m_wandSlots.Count == 0) {
				bool firstSlot = true;
				foreach (WandSlot wandSlot in GetComponentsInChildren<WandSlot>()) {
					if (!m_wandSlots.ContainsKey(wandSlot)) {
						m_wandSlots.Add(wandSlot, firstSlot ? Spell.Spell_Teleport : Spell.None);
						firstSlot = false;
					}
				}
			}
			return m_wandSlots;
		}
	}

	/// <summary>
	/// Refilled from a scene-wide search whenever the cached list is null or empty.
	/// </summary>
	public List<SpellSlot> AllSpellSlots {
		get
		{
			if (m_allSpellSlots == null || m_allSpellSlots.Count == 0) {
				m_allSpellSlots = new List<SpellSlot>();
				m_allSpellSlots.AddRange(FindObjectsOfType<SpellSlot>());
			}
			return m_allSpellSlots;
		}
	}

	public static event SpellSlotEvent onDragBegin;

	public static event SpellSlotEvent onDragEnd;

	public static event SpellSlotEvent onShowInfo;

	public static event SpellSlotEvent onSlotSelected;

	public static event SpellSlotEvent onSlotDeselected;

	public static event SpellSlotEvent onSpellUnlock;

	public static void BeginDrag(SpellSlot spellSlot, WandSlot wandSlot) {
		if (SpellSelectUI.onDragBegin != null) {
			SpellSelectUI.onDragBegin(spellSlot, wandSlot);
		}
	}

	public static void EndDrag(SpellSlot spellSlot, WandSlot wandSlot = null) {
		if (SpellSelectUI.onDragEnd != null) {
			SpellSelectUI.onDragEnd(spellSlot, wandSlot);
		}
	}

	public static void ShowInfo(SpellSlot spellSlot, WandSlot wandSlot = null) {
		if (SpellSelectUI.onShowInfo != null) {
			SpellSelectUI.onShowInfo(spellSlot, wandSlot);
		}
	}

	/// <summary>
	/// The map is written only when at least one listener is subscribed; a null spellSlot stores
	/// Spell.None for that wand slot.
	/// </summary>
	public static void SelectSlot(SpellSlot spellSlot, WandSlot wandSlot) {
		if (SpellSelectUI.onSlotSelected != null) {
            if (wandSlot != null) Instance.WandSlots[wandSlot] = spellSlot != null ? spellSlot.m_spell.Type : Spell.None;
			SpellSelectUI.onSlotSelected(spellSlot, wandSlot);
		}
	}

	public static void DeSelectSlot(SpellSlot spellSlot, WandSlot wandSlot) {
		if (SpellSelectUI.onSlotDeselected != null) {
			if (wandSlot != null) Instance.WandSlots[wandSlot] = Spell.None;
			SpellSelectUI.onSlotDeselected(spellSlot, wandSlot);
		}
	}

	/// <summary>
	/// Only the first locked slot whose spell matches gets the unlock effect. That effect is
	/// parented to the slot and destroyed after 5 seconds. Listeners receive a null wand slot.
	/// </summary>
	public void UnlockSpell(Spell spell) {
		if (SpellSelectUI.onSpellUnlock == null) {
			return;
		}
		SpellSlot spellSlot = null;
		foreach (SpellSlot allSpellSlot in AllSpellSlots) {
			if (allSpellSlot.m_behaviourState == SlotState.Locked) {
				if (allSpellSlot.m_spell.Type == spell) {
					spellSlot = allSpellSlot;
					break;
				}
			}
		}
		if (spellSlot == null) {
			return;
		}
		GameObject gameObject = Instantiate(UI_ProjectorScreen.Instance.UnlockRelicEffect, spellSlot.transform);
		Destroy(gameObject, 5f);
		SpellSelectUI.onSpellUnlock(spellSlot, null);
	}

	public void UnlockWand(WandType wand) {
	}

	private void OnEnable() {
		SceneManager.sceneLoaded += SceneLoaded;
		Assets.Scripts.Player.PlayerAim.OnInputChanged += OnInputChanged;
	}

	private void OnDisable() {
		SceneManager.sceneLoaded -= SceneLoaded;
		Assets.Scripts.Player.PlayerAim.OnInputChanged -= OnInputChanged;
	}

	/// <summary>
	/// The active state and wand sockets are set up first, then the saved loadout is applied to the
	/// freshly rebuilt map.
	/// </summary>
	private void SceneLoaded(Scene scene, LoadSceneMode loadMode) {
		AwaitLoad();
		LoadSpellSelection();
	}

	/// <summary>
	/// Repositions every wand slot to match the new wand input mode.
	/// </summary>
	private void OnInputChanged(AimInput aimInput, WandInput wandInput) {
		foreach (KeyValuePair<WandSlot, Spell> wandSlot in WandSlots) {
			wandSlot.Key.SetPosition(wandInput);
		}
	}

	public void EnableSpellSlots(bool enable) {
		foreach (SpellSlot allSpellSlot in AllSpellSlots) {
			allSpellSlot.Enable(enable, true);
		}
	}

	public bool SetSpellSelectionActive(bool enable, bool playSound, bool saveSelection) {
		string errorMsg = string.Empty;
		return SetSpellSelectionActive(out errorMsg, enable, playSound, saveSelection);
	}

	/// <summary>
	/// Returns false with a message when there is no "Relics" child; nothing moves in that case.
	/// Otherwise the state change is applied in full, and the result is false only when the warning
	/// key is set.
	/// </summary>
	public bool SetSpellSelectionActive(out string errorMsg, bool enable, bool playSound, bool saveSelection) {
		errorMsg = string.Empty;
		if (m_wandRelicSlots == null || m_wandRelicSlots.Length == 0) {
			// The wand's relic sockets are cached once, sorted by name in descending order;
			// CanGetWandSlot and MoveSpellSlots index into this order.
			m_wandRelicSlots = WorkshopWand.CurrentWand.GetComponentsInChildren<RelicSlotWand>();
			m_wandRelicSlots = m_wandRelicSlots.OrderByDescending((RelicSlotWand go) => go.name).ToArray();
		}
		Transform relicsRoot = base.transform.RetrieveChild("Relics", false, false);
		if (relicsRoot == null) {
			errorMsg = "No relics root found!";
			return false;
		}
		ShowInfo(null, null);
		MoveSpellSlots(enable);
		for (int i = 0; i < WandSlots.Count; i++) {
			if (WandSlots.Count < i) {
				break;
			}
			var wandSlot = WandSlots.ElementAt(i).Key;
			// Slots are clickable only while opening and only if they are in the Enabled state.
			wandSlot.SetInteractable(enable && wandSlot.m_behaviourState == SlotState.Enabled);
			if (wandSlot.m_behaviourState == SlotState.Disabled) {
				continue;
			}
			// The teleport relic goes back to its own slot when the screen opens and into the
			// wand's teleport socket when it closes.
			if (i == 0) {
				if (enable) {
					wandSlot.m_spellSlot.Relic.ResetPosition(false);
				}
				else {
					MoveTeleportRelic(wandSlot.m_spellSlot.Relic);
				}
			}
			else if (!wandSlot.IsAvailable && !enable) {
				wandSlot.m_spellSlot.Relic.TweakTransform(Vector3.zero, Quaternion.identity, Vector3.one, 0.75f, true, true);
			}
		}
		// Only a close can save, so the stored loadout reflects the state after editing.
		if (saveSelection && !enable) {
			SaveSpellSelection();
		}
		Loadout[] loadouts = GameControl.Instance.Player.Data.Loadouts;
		foreach (Loadout loadout in loadouts) {
			// Any unlocked loadout with an empty spell yields the "SelectionWarning2" key, which
			// makes the method return false even though the state change has already been applied.
			if (!loadout.Locked && loadout.Spells.Any((Spell x) => x == Spell.None)) {
				errorMsg = "SelectionWarning2";
				break;
			}
		}
		if (playSound) {
			SoundManager.Instance.PlayLocalSoundAtPoint(string.Format("wand_{0}", enable ? "open" : "close"), 0.75f, base.transform.position, 2);
		}
		m_spellSelectActive = enable;
        UI_ProjectorScreen.Instance.ClearInformation();
		return string.IsNullOrEmpty(errorMsg);
	}

	/// <summary>
	/// A null relic falls back to the relic of slot 0. Without a "relic_teleport" anchor on the
	/// current wand, a fixed world position and the handle's rotation are used instead, at 0.45
	/// scale.
	/// </summary>
	private void MoveTeleportRelic(Relic relic) {
		if (relic == null) {
			relic = WandSlots.ElementAt(0).Key.m_spellSlot.Relic;
		}
		Transform teleportRelicSlot = WorkshopWand.CurrentWand.transform.RetrieveChild("relic_teleport", false, true);
		if (teleportRelicSlot != null) {
			relic.TweakTransform(teleportRelicSlot.position, teleportRelicSlot.rotation, teleportRelicSlot.localScale * 2f, 0.75f, false, false);
		} else {
			relic.TweakTransform(new Vector3(-0.625f, 0.924f, -1.3f), WorkshopWand.m_wandHandle.transform.rotation, Vector3.one * 0.45f, 0.75f, false, false);
		}
	}

	/// <summary>
	/// Wand slot index i maps to socket i - 1 because the teleport slot has no socket in the cached
	/// array. For example, the slot at index 2 resolves to m_wandRelicSlots[1]. The socket array
	/// must first be filled by SetSpellSelectionActive.
	/// </summary>
	public bool CanGetWandSlot(WandSlot slot, out Transform wandSlotTf) {
		wandSlotTf = null;
		for (int i = 0; i < WandSlots.Count; i++) {
			if (WandSlots.ElementAt(i).Key == slot) {
				wandSlotTf = m_wandRelicSlots[i - 1].transform;
				break;
			}
		}
		return wandSlotTf != null;
	}

	public void ChangeWand(int wandIndex) {
		if (WandManager.ActiveWandIndex == wandIndex) {
			return;
		}
		bool spellSelectActive = SpellSelectActive;
		if (spellSelectActive) {
			// The selection is closed and saved before the index changes, so the choices are
			// stored under the old wand.
			SetSpellSelectionActive(false, true, true);
		}
		WandManager.ActiveWandIndex = wandIndex;
		StartCoroutine(SwitchWand(spellSelectActive));
	}

	/// <summary>
	/// Global interaction and look are locked for the whole sequence and released at the end. The
	/// handle is closed first, and the code waits until it stops moving.
	/// </summary>
	private IEnumerator SwitchWand(bool activateWhenFinished) {
		Interactable.LockAllInteraction = true;
		Interactable.LockAllLook = true;
		bool shouldOpenAtEnd = m_workshopWand.IsOpen;
		if (shouldOpenAtEnd) {
			m_workshopWand.MoveWandHandle(false);
		}
		while (m_workshopWand.IsMoving) {
			yield return null;
		}
		WaitForSeconds microWait = new WaitForSeconds(0.05f);
		WaitForSeconds shortWait = new WaitForSeconds(0.1f);
		WaitForSeconds wait = new WaitForSeconds(0.5f);
		WaitForSeconds longWait = new WaitForSeconds(1f);
		// One flag per non-teleport slot; a false entry means a spell is assigned, which triggers
		// the turn sound.
		List<bool> selectedSpells = WandSlots.Skip(1).Select(x => x.Value.Equals(Spell.None)).ToList();
		if (selectedSpells.Contains(false)) {
			SoundManager.Instance.PlayLocalSoundAtPoint("loadout_relic_turn", 1f, WorkshopWand.transform.position);
		}
		for (int i = 1; i < WandSlots.Count; i++) {
			var wandSlot = WandSlots.ElementAt(i).Key;
			if (wandSlot.m_behaviourState != SlotState.Occupied || wandSlot.m_spellSlot == null) {
				continue;
			}
			wandSlot.m_spellSlot.TurnRelic(35f);
			yield return shortWait;
		}
		bool hold = false;
		// WandManager.ActiveWandIndex already points at the new wand, so spells missing from its
		// loadout are deselected and their icons updated. Every slot is then marked unoccupied.
		for (int i = 1; i < WandSlots.Count; i++) {
			var wandSlot = WandSlots.ElementAt(i).Key;
			Spell spell = wandSlot.m_spellSlot != null ? wandSlot.m_spellSlot.m_spell.Type : Spell.None;
			if (!WandManager.CurrentLoadout.Contains(spell)) {
				WorkshopWand.UpdateRelicIconSharedMaterial(wandSlot.m_spellSlot, false, true);
				DeSelectSlot(wandSlot.m_spellSlot, wandSlot);
				hold = true;
			}
			wandSlot.SetOccupied(false, null);
			yield return microWait;
		}
		if (hold) {
			yield return wait;
			hold = false;
		}
		SoundManager.Instance.PlayLocalSoundAtPoint("loadout_wand_change", 0.75f, WorkshopWand.transform.position);
		WorkshopWand.ChangeWand(true);
		yield return longWait;
		// Slots 0 to 4 are refilled. Slot 0 only moves its relic to the new wand's teleport
		// socket; the others read their spell from WandManager and are staggered by 0.1 seconds.
		for (int i = 0; i < 5; i++) {
			var wandSlot = WandSlots.ElementAt(i).Key;
			if (wandSlot.m_behaviourState == SlotState.Disabled) {
				continue;
			}
			if (i == 0) {
				MoveTeleportRelic(wandSlot.m_spellSlot.Relic);
			}
			else {
				if (i > 1) {
					yield return shortWait;
				}
				Spell spell = WandManager.GetSpell(i);
				// A spell that is no longer unlocked is cleared in WandManager and skipped, so the
				// map keeps the value written while clearing.
				if (spell != Spell.None && !GameControl.Instance.Player.Data.UnlockedData.UnlockedSpells.Contains(spell)) {
					WandManager.SetSpell(i, Spell.None);
					continue;
				}
				WandSlots[wandSlot] = spell;
				SpellSlot spellSlot = null;
				if (spell != Spell.None && SpellSlot.CanGetRelicSlot(spell, out spellSlot)) {
					SelectSlot(spellSlot, wandSlot);
					if (spellSlot != null) {
						// The relic starts turned 35 degrees so that the later -35 turn brings it
						// back level.
						spellSlot.Relic.transform.localRotation = Quaternion.Euler(0f, 0f, 35f);
						WorkshopWand.UpdateRelicIconSharedMaterial(spellSlot, true, true);
						hold = true;
					}
				}
			}
		}
		if (hold) {
			yield return wait;
			SoundManager.Instance.PlayLocalSoundAtPoint("loadout_relic_turn", 1f, WorkshopWand.transform.position);
			hold = false;
		}
		for (int i = 1; i < WandSlots.Count; i++) {
			var wandSlot = WandSlots.ElementAt(i).Key;
			if (wandSlot.m_behaviourState != SlotState.Occupied || wandSlot.m_spellSlot == null) {
				continue;
			}
			wandSlot.m_spellSlot.TurnRelic(-35f);
			yield return shortWait;
		}
		yield return wait;
		if (shouldOpenAtEnd) {
			m_workshopWand.MoveWandHandle(true);
		}
		// If the screen was open before the switch, it is reopened without saving. Locks stay on
		// until the handle stops moving.
		if (activateWhenFinished) {
			SetSpellSelectionActive(true, true, false);
			while (WorkshopWand.IsMoving) {
				yield return null;
			}
		}
        Interactable.LockAllInteraction = false;
        Interactable.LockAllLook = false;
    }

	/// <summary>
	/// When opening, relics move to the wand slots' current transforms at 1.5 scale. When closing,
	/// they move to the sorted wand sockets with a local rotation of 0 degrees X, 90 degrees Y and
	/// 0 degrees Z at unit scale. The repeated arrays hold four entries and are matched to slots by
	/// index.
	/// </summary>
	private void MoveSpellSlots(bool open) {
		var transformsToMove = open ? WandSlots.Keys.Skip(1).Select(x => x.transform).ToArray() : m_wandRelicSlots.Select(x => x.transform).ToArray();
		var endPositions = transformsToMove.Select(x => x.position).ToArray();
		var endRotations = open ? transformsToMove.Select(x => x.rotation).ToArray() : Enumerable.Repeat(Quaternion.Euler(0f, 90f, 0f), 4).ToArray();
		var endScales = open ? Enumerable.Repeat(Vector3.one * 1.5f, 4).ToArray() : Enumerable.Repeat(Vector3.one, 4).ToArray();
		var spellSlotsToMove = WandSlots.Keys.Skip(1).Select(x => x.m_spellSlot).ToArray();
		StartCoroutine(ControlledSpellSlotMovement(spellSlotsToMove, endPositions, endRotations, endScales, !open));
	}

	/// <summary>
	/// Start values are captured once, as local rotations when localRot is set, and the tween runs
	/// until t reaches 1, about 0.75 seconds. For example, at 0.375 seconds the easing input is
	/// 0.5. Null slots and slots in the Enabled state are skipped. StopMovement is called every
	/// frame so each slot's own motion does not fight the tween.
	/// </summary>
	private IEnumerator ControlledSpellSlotMovement(SpellSlot[] slots, Vector3[] endPositions, Quaternion[] endRotations, Vector3[] endScales, bool localRot = false) {
		Vector3[] startPositions = new Vector3[slots.Length];
		Quaternion[] startRotations = new Quaternion[slots.Length];
		Vector3[] startScales = new Vector3[slots.Length];
		for (int slotIndex = 0; slotIndex < slots.Length; slotIndex++) {
			if (slots[slotIndex] == null) {
				continue;
			}
			var relic = slots[slotIndex].transform;
			startPositions[slotIndex] = relic.position;
			startRotations[slotIndex] = localRot ? relic.localRotation : relic.rotation;
			startScales[slotIndex] = relic.localScale;
		}
		float currentMoveTime = 0f;
		float t = 0f;
		while (!Mathf.Approximately(t, 1f)) {
			currentMoveTime += Time.deltaTime;
			t = Mathf.Clamp01(MathUtils.SmootherStep(currentMoveTime / 0.75f));
			for (int slotIndex = 0; slotIndex < slots.Length; slotIndex++) {
				if (slots[slotIndex] == null || slots[slotIndex].m_behaviourState == SlotState.Enabled) {
					continue;
				}
				slots[slotIndex].StopMovement();
				var relic = slots[slotIndex].transform;
				relic.position = Vector3.Lerp(startPositions[slotIndex], endPositions[slotIndex], t);
				relic.localScale = Vector3.Lerp(startScales[slotIndex], endScales[slotIndex], t);
				if (localRot) {
					relic.localRotation = Quaternion.Lerp(startRotations[slotIndex], endRotations[slotIndex], t);
				}
				else {
					relic.rotation = Quaternion.Lerp(startRotations[slotIndex], endRotations[slotIndex], t);
				}
			}
			yield return null;
		}
	}

	/// <summary>
	/// Five entries in map order. A wand slot without a spell slot leaves its entry at the array's
	/// default value.
	/// </summary>
	private void SaveSpellSelection() {
		if (WandSlots == null || WandSlots.Count == 0) {
			return;
		}
		Spell[] loadout = new Spell[5];
		for (int i = 0; i < 5; i++) {
			var kvPair = WandSlots.ElementAt(i);
			if (kvPair.Key.m_spellSlot == null) {
				continue;
			}
			loadout[i] = kvPair.Value;
		}
		WandManager.SaveLoadout(loadout, true);
	}

	/// <summary>
	/// Sets the start-up open state without sound or saving and unlocks the wand's interaction and
	/// look.
	/// </summary>
	public void AwaitLoad() {
		string errorMsg = string.Empty;
        SetSpellSelectionActive(out errorMsg, m_activeAtStart, false, false);
        WorkshopWand.LockInteraction(false);
        WorkshopWand.LockLook(false);
	}

	/// <summary>
	/// Clearing the map makes the next WandSlots access rebuild it from the children with default
	/// spells. Slots 1 to 4 then take WandManager's spells, and locked spells are cleared in
	/// WandManager.
	/// </summary>
	public void LoadSpellSelection() {
		ResetSelectedSpells();
		for (int i = 1; i < 5; i++) {
			Spell spell = WandManager.GetSpell(i);
			if (spell != Spell.None && !GameControl.Instance.Player.Data.UnlockedData.UnlockedSpells.Contains(spell)) {
				WandManager.SetSpell(i, Spell.None);
				continue;
			}
			var wandSlot = WandSlots.ElementAt(i).Key;
			SpellSlot spellSlot = null;
			WandSlots[wandSlot] = spell;
			if (spell != Spell.None && SpellSlot.CanGetRelicSlot(spell, out spellSlot)) {
				SelectSlot(spellSlot, wandSlot);
				WorkshopWand.UpdateRelicIconSharedMaterial(spellSlot, true, true);
			}
		}
	}

	public void ResetSelectedSpells() {
		WandSlots.Clear();
		WandSlots.ToString();
	}
}
