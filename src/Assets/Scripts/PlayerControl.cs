/*
 * Turns input events into wand spell calls and menu toggles for the local player, and tracks what
 * the aim ray points at. Teleport tiles are checked in Update when the camera turns, and
 * interactable objects every 0.1 s in a coroutine. m_blockInput is set through SetControlsActive
 * and gates casting and movement. m_iObj, HighlightedTile and ResetInput are shared between the
 * input handlers and the raycast trackers. A Passive player subscribes to nothing, skips Update
 * and destroys its camera in Start.
 */
using System;
using System.Collections;
using UnityEngine;
using ControllerHandler;
using HighlightingSystem;
using Photon;
using Google.ProtocolBuffers;

public class PlayerControl : PlayerBase
{
	/// <summary>
	/// Passive makes OnEnable, OnDisable, Update and SetControlsActive return at once, and makes
	/// Start take its non-player branch.
	/// </summary>
	[HideInInspector]					public Wielder.WielderModes m_controlMode;

	/// <summary>
	/// Enabled in Awake only when the platform type is Daydream, otherwise disabled.
	/// </summary>
	[SerializeField] private GameObject[] m_gvrContent;

	[SerializeField] private PlayerWand m_wandHolder;
	[SerializeField] private StatsHandler m_statsHandler;

	/// <summary>
	/// True while controls are off. Taps and holds then cast nothing, and a swipe releases an
	/// active spell instead of toggling the wand UI.
	/// </summary>
	bool m_blockInput;

	Vector3 m_teleportStartPosition, m_teleportEndPosition;
	Quaternion m_lastCameraRotation;

	float m_teleportDistance, m_teleportAcceleration;

	PickupBase m_currentPickup;
	InteractObject m_iObj;
	HurtSfxHandler m_sfxHandler;
	Highlighter m_highlighter;


	public Wielder Wielder { get; set; }
	public StatsHandler StatsHandler { get { return m_statsHandler; } }
	public HurtSfxHandler SfxHandler {
		get {
			if (m_sfxHandler == null) {
				m_sfxHandler = GetComponentInChildren<HurtSfxHandler>();
			}
			return m_sfxHandler;
		}
	}
	public Highlighter Highlighter {
		get {
			if (m_highlighter == null) {
				m_highlighter = GetComponentInChildren<Highlighter>();
			}
			return m_highlighter;
		}
	}
	public Tile HighlightedTile { get; protected set; }
	public InteractObject HighlightedInteractObj { get { return m_iObj; } }
	/// <summary>
	/// When true, TapRelease spends the next tap or release of either action button on clearing
	/// this flag and does nothing else.
	/// </summary>
	public bool ResetInput { get; set; }



	void OnEnable()
	{
		if (m_controlMode == Wielder.WielderModes.Passive) { return; }

		SceneControl.onReset += OnReset;
		InputManager.InputHandler += InputHandler;

		// Only non-Passive players reach this, so the shared audio listener is switched off only
		// while an active player is enabled.
		GameControl.AudioListener.enabled = false;
	}


	void OnDisable()
	{
		if (m_controlMode == Wielder.WielderModes.Passive) { return; }

		SceneControl.onReset -= OnReset;
		InputManager.InputHandler -= InputHandler;

		// Cancels only Invoke calls scheduled on this component; the ResetMatch invoke from Start
		// is scheduled on SceneControl and keeps running.
		CancelInvoke();
	}


	void OnReset()
	{
		SetControlsActive(false);

		// Controls are re-enabled straight away only with fewer than two wielders or in a test
		// build. Otherwise they stay blocked until SetControlsActive(true) is called.
		if (SceneControl.sm_allWielders.Count < 2 || NetworkMain.IsTestBuild)
		{
			SetControlsActive(true);
		}
	}

	public void OnPlayerDisconnect()
	{
		Wielder.OnPlayerDisconnect();
		ResetObjectLayer();
		// Marks the current tile as occupied by this wielder's view ID again.
		SceneControl.Instance.OccupyTile(Movement.GetCurrentTile().photonView.viewID, Wielder.ViewID);
	}

	void Awake()
	{
		if (m_gvrContent != null) {
			for (int i = 0; i < m_gvrContent.Length; i++) {
				m_gvrContent[i].SetActive(GameControl.Platform.Type == PlatformTypes.Daydream ? true : false);
			}
		}
	}

	protected virtual void Start()
	{
		// The Active branch resets the camera's event mask to 0 and fades in from black over 0.75
		// s. In single player it also asks SceneControl to run ResetMatch after 1 s. Every other
		// mode returns before the interact coroutine starts.
		switch (m_controlMode) {
			case Wielder.WielderModes.Active:
				Aim.AimStart();
				ChangeVisibleWand();

				Cam.eventMask = 0;
				Movement.MovementStart();

				FadeHandler.Instance.FadeIn(0.75f, true, Color.black);

				if (GameControl.IsSinglePlayer) { SceneControl.Instance.Invoke("ResetMatch", 1f); }
				break;
			default:
				Aim.UpdateAim();
				// Passing null makes SetCurrentTile look for the closest tile within 3 units.
				Movement.SetCurrentTile(null);
				Destroy(Cam.gameObject);
				return;
		}

		StartCoroutine(UpdateInteractRaycast());
		if (SfxHandler != null) {
			SfxHandler.m_wielder = Wielder;
		}
	}

	public void ResetObjectLayer()
	{
		// For example, Wielder.Index 2 gives the layer named "Player2".
		UpdateObjectLayer(LayerMask.NameToLayer(string.Format("Player{0}", Wielder.Index)));
	}

	/// <summary>
	/// Hides the new layer from this player's aim ray and camera. If the old layer's bit is missing
	/// from the aim mask, it is put back in both masks. For example, moving from layer 8 to layer 9
	/// adds 256 to both masks and then subtracts 512.
	/// </summary>
	void UpdateObjectLayer(int layer)
	{
		// mask == mask | bit holds only when the bit is already set, so this branch runs only when
		// the old layer is missing from the aim mask.
		if (Aim.m_aimHitMask != (Aim.m_aimHitMask | (1 << gameObject.layer))) {
			Aim.m_aimHitMask += 1 << (gameObject.layer & 31);
			Cam.cullingMask += 1 << (gameObject.layer & 31);
		}
		Aim.m_aimHitMask -= 1 << (layer & 31);
		Cam.cullingMask -= 1 << (layer & 31);

		gameObject.layer = layer;
	}

	void Update()
	{
		if (m_controlMode == Wielder.WielderModes.Passive || Wand == null) { return; }

		// hasChanged is cleared below so that the next frame only sees new pivot movement. Tiles
		// are re-checked only after CameraRig turns more than 0.5° from the last stored AimPivot
		// rotation, and only while the wand UI and all menus are closed.
		if (Aim.AimPivot.hasChanged) {
			if (Quaternion.Angle(m_lastCameraRotation, CameraRig.rotation) > 0.5f) {
				if (Wand.UI != null && !Wand.UI.IsActive &&
					!SceneControl.Instance.HUD.IsEndMenuActive && !SceneControl.Instance.HUD.IsMenuActive) {
					if (Wand.ActiveSpell is SpellBase_Tile && !Wielder.Teleport.IsTeleporting) {
						TrackTileHit();
					}
					else if (HighlightedTile != null) {
						ResetHighlightedTile();
					}
				}
				m_lastCameraRotation = Aim.AimPivot.rotation;
			}
			OnUpdatedPivot();
			Aim.AimPivot.hasChanged = false;
		}
		else if (Wand.ActiveSpell is SpellBase_Projectile) {
			OnUpdatedPivot();
		}
		Aim.UpdateAim();

		if (!m_blockInput && Wand.UI != null) {
			Wand.UI.SetTrackPosition();
		}
	}

	void InputHandler(object sender, EventArgs e)
	{
		// The cast throws if any other EventArgs type is raised, so InputHandler events must carry
		// TouchArgs.
		InputManager.TouchArgs args = (InputManager.TouchArgs)e;

		switch (args.Type) {
			case InputManager.InputEvents.Tap:
			case InputManager.InputEvents.Release:
				TapRelease(args.Button);
				break;
			case InputManager.InputEvents.Press:
				Press(args.Button);
				break;
			case InputManager.InputEvents.Hold:
				Hold(args.Button);
				break;
			case InputManager.InputEvents.SwipeUp:
			case InputManager.InputEvents.SwipeDown:
			case InputManager.InputEvents.SwipeLeft:
			case InputManager.InputEvents.SwipeRight:
				if (Wand == null || Wand.UI == null) { return; }

				// A swipe always closes open menus first. It then toggles the wand UI, or releases
				// a spell that is still running while input is blocked.
				CloseMenus();

				if (!m_blockInput) {
					Wand.UI.ToggleUI(!Wand.UI.IsActive);
				}
				else {
					if (Wand.ActiveSpell.IsActive) {
						Wand.ActiveSpell.SpellRelease();
					}
				}
				break;
		}
	}

	void TapRelease(InputButtons btn)
	{
		switch (btn) {
			case InputButtons.ActionMain:
				// A looked-at interact object takes priority over casting and gets the tap once,
				// after which it is forgotten.
				if (m_iObj != null) {
					m_iObj.OnInteract(btn);
					m_iObj = null;
				}
				else if (!m_blockInput) {
					if (ResetInput) {
						ResetInput = false;
						break;
					}

					// A tap that closed a menu is consumed and casts nothing.
					if (CloseMenus()) { break; }
					if (Wand == null) { break; }
					
					if (!Wand.UI.IsActive) {
						ResetInput = false;

						// Whatever state the spell is in, a tap ends with SpellRelease. An idle
						// spell gets press, hold and release. An active spell that is not TapHold
						// gets hold and release. An active TapHold spell only gets release.
						if (!Wand.ActiveSpell.IsActive) {
							Wand.ActiveSpell.SpellPress();
							Wand.ActiveSpell.SpellHold();
						}
						else if (!Wand.ActiveSpell.TapHold) {
							Wand.ActiveSpell.SpellHold();
						}
						Player.Wand.ActiveSpell.SpellRelease();
					}
					else {
						Wand.UI.ToggleUI(false);
					}
				}
				break;
			case InputButtons.ActionSecond:
				if (m_blockInput) { break; }

				if (ResetInput) {
					ResetInput = false;
				}
				else {
					// With no interact object, closing the main menu or the loadout selection
					// consumes the button.
					if (m_iObj == null) {
						if (SceneControl.Instance.HUD.IsMenuActive) {
							SceneControl.Instance.HUD.Menu.ToggleMenu(false);
							break;
						}
						else if (LoadoutHandler.Instance != null && LoadoutHandler.Instance.IsActive) {
							LoadoutHandler.Instance.SetWandSelectionActive(false, this);
							break;
						}
					}
					// If the options control is interactable, the button closes the menu and locks
					// the options control. Otherwise it closes the wand UI, but only when no spell
					// is casting.
					if (SceneControl.Instance.HUD.Menu.OptControl.IsInteractable) {
						SceneControl.Instance.HUD.Menu.ToggleMenu(false);
						SceneControl.Instance.HUD.Menu.OptControl.SetInteractable(false);
					}
					else if (Wand != null && !Wand.Casting) {
						ResetInput = false;
						Wand.UI.ToggleUI(false);
					}
				}
				break;
		}
	}

	void Press(InputButtons btn)
	{
		// Under VRControls presses are ignored entirely, so casting starts from Hold or
		// TapRelease.
		if (InputManager.Instance.m_inputMethod == InputManager.EInputMethod.VRControls) { return; }
		if (Wand == null) { return; }
		switch (btn) {
			case InputButtons.ActionMain:
				if (SceneControl.Instance.HUD.GetAnyMenuOpen()) { break; }

				if (Wand.UI.IsActive) { return; }

				// SpellPress is called only when the player is not looking at an interact object,
				// input is not blocked and the wand reports it can cast.
				if (m_iObj == null && !m_blockInput && Wand.CanCastSpell()) {
					Wand.ActiveSpell.SpellPress();
				}
				break;
			case InputButtons.ActionSecond:
				if (m_blockInput) { break; }

				if (m_iObj == null) {
					if (SceneControl.Instance.HUD.IsMenuActive) {
						SceneControl.Instance.HUD.Menu.ToggleMenu(false);
						break;
					}
					else if (LoadoutHandler.Instance != null && LoadoutHandler.Instance.IsActive) {
						LoadoutHandler.Instance.SetWandSelectionActive(false, this);
						break;
					}
				}
				if (SceneControl.Instance.HUD.Menu.OptControl.IsInteractable) {
					SceneControl.Instance.HUD.Menu.ToggleMenu(false);
					SceneControl.Instance.HUD.Menu.OptControl.SetInteractable(false);
				}
				else if (!Wand.Casting && !Wand.UI.IsActive) {
					ResetInput = false;
					Wand.UI.ToggleUI(true);
				}
				break;
		}
	}

	void Hold(InputButtons btn)
	{
		if (m_blockInput || Wand == null) { return; }

		switch (btn) {
			case InputButtons.ActionMain:
				if (SceneControl.Instance.HUD.GetAnyMenuOpen() || SceneControl.Instance.HUD.Menu.OptControl.IsInteractable) { break; }

				// A hold on an idle spell presses it first, so SpellHold always follows a press.
				if (!m_blockInput && !Wand.UI.IsActive) {
					if (!Wand.ActiveSpell.IsActive) {
						Wand.ActiveSpell.SpellPress();
					}
					Player.Wand.ActiveSpell.SpellHold();
				}
				break;
			case InputButtons.ActionSecond:
				break;
		}
	}

	/// <summary>
	/// Returns true if any of the three menu kinds was open, so callers treat the input as used up.
	/// </summary>
	bool CloseMenus()
	{
		bool wasOpen = false;
		if (SceneControl.Instance.HUD.IsMenuActive) {
			SceneControl.Instance.HUD.Menu.ToggleMenu(false);
			wasOpen = true;
		}
		if (SceneControl.Instance.HUD.Menu.OptControl.IsInteractable) {
			SceneControl.Instance.HUD.Menu.ToggleMenu(false);
			SceneControl.Instance.HUD.Menu.OptControl.SetInteractable(false);
			wasOpen = true;
		}
		if (LoadoutHandler.Instance != null && LoadoutHandler.Instance.IsActive) {
			LoadoutHandler.Instance.SetWandSelectionActive(false, this);
			wasOpen = true;
		}
		return wasOpen;
	}

	public void ChangeVisibleWand()
	{
		if (m_wandHolder == null) {
			m_wandHolder = transform.GetComponentInChildren<PlayerWand>();
			if (m_wandHolder == null) { return; }
		}

		// The loop stops before the last child, so that child is never toggled. Matching "wand" is
		// case-sensitive. The sibling index is compared with ActiveWandIndex, so with children
		// wand0, wand1 and other and index 1, only wand1 is shown.
		for (int i = 0; i < m_wandHolder.transform.childCount - 1; i++) {
			if (!m_wandHolder.transform.GetChild(i).name.Contains("wand")) { continue; }

			m_wandHolder.transform.GetChild(i).gameObject.SetActive(i == WandManager.ActiveWandIndex);
		}

		m_wandHolder.UpdateLoadout();
	}

	void OnUpdatedPivot()
	{
		if (Wand.UI.IsActive) { return; }

		// The hit point is refreshed with no distance limit, but only while the wand UI is closed.
		Aim.GetCurrentHitPoint(Mathf.Infinity);
	}

	public void ResetHighlightedTile()
	{
		if (HighlightedTile == null) { return; }

		if (Wand.ActiveSpell is SpellBase_Tile) {
			((SpellBase_Tile)Wand.ActiveSpell).HighlightTile(null);
		}

		// Passing null to FadeSound fades the teleport sound out.
		SceneControl.Instance.TeleportSfx.FadeSound(null);
		HighlightedTile.SetHighlighted(false);
		HighlightedTile = null;
	}

	/// <summary>
	/// A parameterless overload, which is the form Unity's Invoke can call.
	/// </summary>
	public void SetControlsActive()
	{
		SetControlsActive(true);
	}

	public void SetControlsActive(bool active)
	{
		if (m_controlMode == Wielder.WielderModes.Passive) { return; }

		if (!active) {
			// Aim visibility is set only when disabling: it follows ActiveSpell.ShowAim, or is
			// shown when there is no wand.
			Aim.SetActive(Wand != null ? Wand.ActiveSpell.ShowAim : true);
		}
		Movement.m_blockMovement = !active;
		m_blockInput = !active;

		Wielder.SetTeleportActive(active);
	}

	/// <summary>
	/// HighlightedTile must be non-null here. The teleport sound is attached to the tile's
	/// transform.
	/// </summary>
	void SetTileHighlighted()
	{
		if (Wand.ActiveSpell is SpellBase_Tile) {
			((SpellBase_Tile)Wand.ActiveSpell).HighlightTile(HighlightedTile);
		}
		HighlightedTile.SetHighlighted(true);

		SceneControl.Instance.TeleportSfx.FadeSound(HighlightedTile.transform);
	}

	IEnumerator UpdateInteractRaycast()
	{
		WaitForSeconds wait = new WaitForSeconds(0.1f);
		while (true) {
			// Interact objects are tracked only while the wand UI is open, the current tile holds
			// a pickup, or an end, main or loadout menu is open. Otherwise m_iObj keeps its last
			// value.
			if (Wand != null && Wand.UI != null && Wand.UI.IsActive) {
				TrackInteractObjects();
			}
			else if (Movement.GetCurrentTile().HasPickup || SceneControl.Instance.HUD.IsEndMenuActive ||
				SceneControl.Instance.HUD.IsMenuActive || (LoadoutHandler.Instance != null && LoadoutHandler.Instance.IsActive)) {
				TrackInteractObjects();
			}

			yield return wait;
		}
	}

	public void TrackTileHit()
	{
		RaycastHit hit;
		// Only the teleport layer within 50 units counts.
		if (Physics.Raycast(Aim.AimRay, out hit, 50f, (int)Tile_Teleport.TeleportMask)) {
			if (HighlightedTile != null) {
				// When the ray moves to a different collider, the old highlight is cleared, and
				// the new tile is picked up on a later call.
				if (HighlightedTile.m_teleportCol.transform != hit.transform) {
					ResetHighlightedTile();
				}
				else if (!HighlightedTile.IsHighlighted) {
					SetTileHighlighted();
				}
			}
			else if (!hit.collider.CompareTag("Environment")) {
				HighlightedTile = hit.collider.GetComponentInParent<Tile>();

				if (HighlightedTile != null && !HighlightedTile.IsHighlighted) {
					SetTileHighlighted();
				}
			}
		}
		else if (HighlightedTile != null) {
			ResetHighlightedTile();
		}
	}

	public Transform TrackInteractObjects()
	{
		// While a spell is casting, interaction is suspended and any looked-at object gets
		// OnLookExit.
		if (Wand != null && Wand.ActiveSpell != null && Wand.Casting) {
			if (m_iObj != null) {
				NullInteractObject();
			}

			return null;
		}

		RaycastHit hit;
		Ray ray = Aim.AimRay;

		if (Physics.Raycast(ray, out hit, 8f, (int)InteractObject.Mask)) {
			InteractObject io = hit.collider.GetComponent<InteractObject>();
			// A hit collider with no InteractObject still ends the look on the previous object,
			// because null differs from it.
			if (io != m_iObj && m_iObj != null) { m_iObj.OnLookExit(); }

			m_iObj = io;
			if (m_iObj != null) {
				Aim.SetAimDistance(hit.point);
				// OnLookEnter fires on every hit, including repeat hits on the same object each
				// 0.1 s tick.
				m_iObj.OnLookEnter();
			}
		}
		else if (m_iObj != null) {
			NullInteractObject();
		}

		return (m_iObj != null) ? m_iObj.transform : null;
	}

	void NullInteractObject()
	{
		if (m_iObj == null) { return; }

		m_iObj.OnLookExit();
		m_iObj = null;
	}
}
