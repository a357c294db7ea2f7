/*
 * Drives input in the workshop scene: a reticle that follows the aim ray, look-based interaction
 * with InteractObject components, and dragging spell slots onto wand slots. A coroutine raycasts
 * every 0.1 seconds to track the looked-at object and place the reticle. Input events from
 * InputManager start and end drags or call OnInteract. While a drag is on, Update casts a second
 * ray at the drag plane each frame and moves the slot or snaps it to the nearest free wand slot.
 * The looked-at object, the dragged slot and the closest slot are shared between these paths.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Controlling class for the Workshop (formally referenced to as "Crib"). Used to communicate with
/// InputManager and InteractObject
/// </summary>
public class CribController : MonoSingleton<CribController>
{
    // Used to toggle on and off standard UI interaction (as opposed to photon)
    public bool IsInputActive { get; set; }

    /// <summary>
    /// Aim pivot for non-Daydream input; its first child is the reticle unless none is assigned.
    /// </summary>
    [SerializeField]
    private Transform m_aimPivot;
    [SerializeField]
    private Transform m_dayDreamAimPivot;
    [SerializeField]
    private GameObject m_daydreamControlObj;

    /// <summary>
    /// These bound how far along the aim ray the reticle is placed, so it never comes nearer than
    /// the min or goes past the max.
    /// </summary>
    [SerializeField]
    [Range(0.3f, 1f)]
    public float m_minReticleDistance = 0.9f;
    [SerializeField]
    [Range(1f, 5f)]
    public float m_maxReticleDistance = 1.25f;
    /// <summary>
    /// Distance from the aim ray origin to the last surface hit, set by SetAimDistance.
    /// </summary>
    public float AimDistance { get; private set; }

    /// <summary>
    /// The object currently under the aim ray, kept up to date by MouseOverInteractObject.
    /// </summary>
    private InteractObject m_interactObj;

    /// <summary>
    /// Drag state: the plane under the drag ray, the hit point on it, the aim rotation at drag
    /// start, the slot being dragged and the nearest wand slot to drop into.
    /// </summary>
    private Transform m_dragPlane;
    private Vector3 m_dragPoint;
    private Quaternion m_dragObjectstartRot;
    private SS_SpellSlot m_dragObject;
    private SS_WandSlot m_closestSlot;
    private bool m_dragEnabled;

    private RaycastHit m_iObjRayHit;
    private RaycastHit m_dragRayHit;
    private Ray m_dragMaskRay;
    private Vector3 hitnormal;

    /// <summary>
    /// Objects that are shown only on the Daydream platform, switched in Awake.
    /// </summary>
    [SerializeField]
    private GameObject[] m_gvrContent;

    private Transform m_aimTf;
    public Transform AimTf
    {
        get
        {
            // Resolved once and cached, so a later change of input mode does not change which
            // reticle is moved.
            if (m_aimTf == null)
            {
                if (InputManager.Instance.IsDaydreamInput)
                {
                    // Uses the first child of the pivot for the current input mode, or a child
                    // named "Aim" when that pivot is not assigned.
                    m_aimTf = m_dayDreamAimPivot != null ? m_dayDreamAimPivot.GetChild(0) : transform.RetrieveChild("Aim");
                }
                else
                {
                    m_aimTf = m_aimPivot != null ? m_aimPivot.GetChild(0) : transform.RetrieveChild("Aim");
                }
            }

            return m_aimTf;
        }
    }

    private AudioListener m_audioListener;
    public AudioListener AudioListener
    {
        get
        {
            if (m_audioListener == null)
            {
                // Found once on the main camera and cached.
                m_audioListener = Camera.main.GetComponent<AudioListener>();
            }

            return m_audioListener;
        }
    }

    private void OnEnable()
    {
        // Each subscription here has a matching removal in OnDisable, so a disabled controller
        // gets no input or match-start calls.
        InputManager.InputHandler += InputHandler;
        Mirror.onStartMatch += OnMatchStart;
    }

    private void OnDisable()
    {
        InputManager.InputHandler -= InputHandler;
        Mirror.onStartMatch -= OnMatchStart;
    }

    private TextMesh m_text;
    /// <summary>
    /// Finds a child TextMesh on first use; with none, reading gives an empty string and writing
    /// does nothing.
    /// </summary>
    private string CDebug
    {
        get
        {
            if (m_text == null)
            {
                m_text = GetComponentInChildren<TextMesh>();
                if (m_text == null) { return string.Empty; }
            }

            return m_text.text;
        }
        set
        {
            if (m_text == null)
            {
                m_text = GetComponentInChildren<TextMesh>();
                if (m_text == null) { return; }
            }

            m_text.text = value;
        }
    }

    public void WriteDebug(string debugMsg)
    {
        // Messages are shown only in test builds; otherwise an existing debug text object is
        // hidden.
        if (NetworkMain.Instance != null
            && NetworkMain.IsTestBuild)
        {
            CDebug = debugMsg;
        }
        else if (m_text != null)
        {
            if (m_text.gameObject.activeInHierarchy)
            {
                m_text.gameObject.SetActive(false);
            }
        }
        else
        {
            // With no text cached yet, this goes through the setter, which looks for the TextMesh
            // and clears it if found.
            CDebug = string.Empty;
        }
    }
    
    #region Callbacks
    private void OnMatchStart(JoinStates joinState, Levels level)
    {
        // Standard input stays on only when not connected to Photon.
        IsInputActive = !PhotonNetwork.connected;
    }
    #endregion

    #region Initialization
    private void Awake()
    {
        if (m_gvrContent != null)
        {
            // For controlling certain objects that'll only show up for the Google Daydream platform
            for (int i = 0; i < m_gvrContent.Length; i++)
            {
                // Each listed object is active only when the platform is Daydream.
                m_gvrContent[i].SetActive(GameControl.Platform.Type == PlatformTypes.Daydream);
            }
        }
    }

    private void Start()
    {
        IsInputActive = true;
        // An event mask of zero keeps the camera from sending mouse events to any layer.
        Camera.main.eventMask = 0;
        FadeHandler.Instance.FadeIn(2f, true, Color.black);
        // Music starts only when the scene was reached from the menu, and the flag is cleared so a
        // reload does not start it again.
        if (GameControl.Instance.StartedFromMenu) { SoundManager.Instance.PlayMusic(0.1f); GameControl.Instance.StartedFromMenu = false; }

        // Update the aim pivot to the current viewer; allows for pitch awareness
        if (InputManager.Instance.IsDaydreamInput)
        {
            // The Daydream pivot becomes the aim source and the other pivot is hidden; in the
            // other branch the Daydream pivot and control object are hidden instead.
            InputManager.Instance.UpdateAimPivot(m_dayDreamAimPivot);
            if (m_aimPivot != null)
            {
                m_aimPivot.gameObject.SetActive(false);
            }
        }
        else if (m_aimPivot != null)
        {
            InputManager.Instance.UpdateAimPivot(m_aimPivot);
            if (m_dayDreamAimPivot != null)
            {
                m_dayDreamAimPivot.gameObject.SetActive(false);
            }
            if (m_daydreamControlObj != null) { m_daydreamControlObj.SetActive(false); }
        }

        // Begin moving raycast for interactive objects
        StartCoroutine(UpdateInteractRaycast());
        // Outside test builds the debug text is cleared at start.
        if (!NetworkMain.IsTestBuild)
        {
            CDebug = string.Empty; // CDebug is only used for server info, so it stays hidden outside test builds
        }
    }
    #endregion

    private void Update()
    {
        // No dragging while input is off, for example during an online match.
        if (!IsInputActive) { return; }

        if (m_dragEnabled && m_dragObject != null && m_dragObject.m_behaviourState != SlotStates.Locked)
        {
            // A slot in the Free state stays put until the aim pivot has turned from its rotation
            // at drag start.
            if (m_dragObject.m_behaviourState == SlotStates.Free && m_dragObjectstartRot == InputManager.Instance.AimPivot.rotation) { return; }
            // The drag ray is refreshed before the plane test so the point matches this frame's
            // aim.
            InputManager.Instance.UpdateCustomRay(ref m_dragMaskRay);

            if (MouseOverDragPlane())
            {
                // Near a free wand slot the dragged slot snaps to it; otherwise it follows the hit
                // point on the plane.
                if (m_closestSlot != null)
                {
                    m_dragObject.SnapToSlot(m_closestSlot);
                }
                else
                {
                    // The slot faces the plane's forward direction, turned by an extra 270 degrees
                    // about x.
                    m_dragObject.Drag(m_dragPoint, Quaternion.Euler(Quaternion.LookRotation(m_dragPlane.forward).eulerAngles + new Vector3(270f, 0f, 0f)));
                }
            }
        }
    }

    /// <summary>
    /// Starting a drag needs the drag ray to hit a drag plane, or the drag is cancelled at once;
    /// ending one drops the slot on the closest wand slot, which may be null, and clears the drag
    /// state.
    /// </summary>
    private void SetDragActive(bool enable)
    {
        m_dragEnabled = enable;
        InputManager.Instance.UpdateCustomRay(ref m_dragMaskRay);
        if (enable)
        {
            if (!MouseOverDragPlane()) { m_dragEnabled = false; return; }
            m_dragObject.BeginDrag(m_dragPoint, Quaternion.Euler(Quaternion.LookRotation(m_dragPlane.forward).eulerAngles + new Vector3(270f, 0f, 0f)));
            m_dragObjectstartRot = InputManager.Instance.AimPivot.rotation;
        }
        else
        {
            // Called again to refresh the closest slot at the release point before EndDrag uses
            // it.
            MouseOverDragPlane();
            if (m_dragObject != null)
            {
                m_dragObject.EndDrag(m_closestSlot);
            }
            m_dragObject = null;
            m_closestSlot = null;
            InputManager.Instance.UpdateCustomRay(ref m_dragMaskRay);
        }
    }

    private void InputHandler(object sender, System.EventArgs e)
    {
        InputManager.TouchArgs touchArgs = (InputManager.TouchArgs)e;
        // The secondary button is ignored here; swipes use it below to send a secondary
        // interaction.
        if (touchArgs.Button == InputButtons.ActionSecond) { return; }
        switch (touchArgs.Type)
        {
            case InputManager.InputEvents.Tap:
                // A tap while not dragging interacts with the looked-at object, or closes the info
                // panel when nothing is looked at; a tap while dragging drops the slot.
                if (!m_dragEnabled)
                {
                    if (m_interactObj != null)
                    {
                        m_interactObj.OnInteract(touchArgs.Button);
                    }
                    else if (MonoSingleton<UI_ProjectorScreen>.Instance.m_infoObj.activeSelf)
                    {
                        SpellSelectUI.ShowInfo(null, null);
                    }
                }
                else if (m_dragObject != null)
                {
                    SetDragActive(false);
                }
                break;
            case InputManager.InputEvents.Press:
                // A press starts a drag only when the looked-at object is a spell slot, since only
                // that sets m_dragObject.
                if (!m_dragEnabled && m_dragObject != null)
                {
                    SetDragActive(true);
                }
                break;
            case InputManager.InputEvents.Release:
                // Release ends a drag first; otherwise it behaves like a tap.
                if (m_dragEnabled)
                {
                    SetDragActive(false);
                }
                else if (m_interactObj != null)
                {
                    m_interactObj.OnInteract(touchArgs.Button);
                }
                else if (MonoSingleton<UI_ProjectorScreen>.Instance.m_infoObj.activeSelf)
                {
                    SpellSelectUI.ShowInfo(null, null);
                }
                break;
            case InputManager.InputEvents.Hold:
                break;
            case InputManager.InputEvents.SwipeUp:
            case InputManager.InputEvents.SwipeDown:
            case InputManager.InputEvents.SwipeLeft:
            case InputManager.InputEvents.SwipeRight:
                // A swipe drops a dragged slot, or else sends the secondary button to the
                // looked-at object.
                if (m_dragEnabled && m_dragObject != null)
                {
                    SetDragActive(false);
                }
                else if (m_interactObj != null)
                {
                    m_interactObj.OnInteract(InputButtons.ActionSecond);
                }
                break;
        }
    }

    public void SetAimDistance(Vector3 endPoint)
    {
        // Measured from the aim ray origin, so it is the reticle's distance along that ray.
        AimDistance = (endPoint - InputManager.Instance.AimRay.origin).magnitude;
    }

    /// <summary>
    /// Checks if there's an InteractObject that was raycasted
    /// </summary>
    /// <returns> Whether or not it's raycasting to an object with an InteractObject component</returns>
    private bool MouseOverInteractObject()
    {
        // Casts up to 10 units against the interact mask, using the aim ray.
        if (Physics.Raycast(InputManager.Instance.AimRay, out m_iObjRayHit, 10f, InteractObject.Mask))
        {
            // While dragging, a hit changes no look state and returns false.
            if (m_dragEnabled) { return false; } // Dragging movements take priority over other movements

            InteractObject hitObj = m_iObjRayHit.collider.GetComponent<InteractObject>();

            // Reset behaviour if the object hit isn't what the current object is (look-wise)
            if (hitObj != m_interactObj && m_interactObj != null)
            {
                m_interactObj.OnLookExit();
                m_dragObject = null;
            }

            m_interactObj = hitObj;
            if (m_interactObj != null)
            {
                // OnLookEnter runs on every tick that hits an object, not only when the object
                // changes.
                m_interactObj.OnLookEnter();
            }

            // A spell slot under the aim becomes the object a Press will start dragging.
            if (m_interactObj is SS_SpellSlot)
            {
                m_dragObject = m_interactObj as SS_SpellSlot;
            }
        }
        else if (m_interactObj != null)
        {
            m_interactObj.OnLookExit();
            m_interactObj = null;
            // During a drag the dragged slot is kept even after the aim leaves it.
            if (!m_dragEnabled)
            {
                m_dragObject = null;
            }
        }

        return m_interactObj != null;
    }

    public bool MouseOverDragPlane()
    {
        // Casts up to 10 units against the drag mask, using the separate drag ray.
        if (Physics.Raycast(m_dragMaskRay, out m_dragRayHit, 10f, InteractObject.DragMask))
        {
            // The hit point is lowered by 0.025 units before it is used for dragging and slot
            // distance.
            m_dragPoint = m_dragRayHit.point + Vector3.up * -0.025f;
            m_dragPlane = m_dragRayHit.transform;
            m_closestSlot = CloseToWandSlot(m_dragPoint);
        }
        else if (m_dragPlane != null)
        {
            m_dragPlane = null;
        }

        return m_dragPlane != null;
    }

    /// <summary>
    /// Returns the nearest unlocked wand slot within 0.15 units of the point; for slots at 0.10 and
    /// 0.12 it returns the first, and for a single slot at 0.20 it returns null.
    /// </summary>
    private SS_WandSlot CloseToWandSlot(Vector3 point)
    {
        SS_WandSlot closestSlot = null;
        // Starts at 1, above the 0.15 limit, so the first slot within range always becomes the
        // current best.
        float compareSmall = 1f;
        foreach (KeyValuePair<SS_WandSlot, Spells> wandSlot in SpellSelectUI.Instance.WandSlots)
        {
            SS_WandSlot testSlot = wandSlot.Key;
            float newDist = Vector3.Distance(testSlot.m_dragPlanePoint, point);
            if (testSlot.m_behaviourState != SlotStates.Locked && newDist < 0.15f && newDist < compareSmall)
            {
                closestSlot = testSlot;
                compareSmall = newDist;
            }
        }

        return closestSlot;
    }

    #region Reticle Raycasting
    private IEnumerator UpdateInteractRaycast()
    {
        // One wait object is reused, so the loop runs about ten times per second.
        WaitForSeconds wait = new WaitForSeconds(0.1f);

        while (true)
        {
            // Get interactable objects
            if (!m_dragEnabled) { MouseOverInteractObject(); }
            else
            {
                WriteDebug("drag enabled");
            }

            RaycastHit hit;
            // Any surface within 5 units stops the reticle; with no hit it stays where it was.
            if(AimTf != null && Physics.Raycast(InputManager.Instance.AimRay, out hit, 5))
            {
                SetAimDistance(hit.point);
                // The reticle sits 0.01 short of the hit, clamped to the range; with defaults a
                // hit at 3 gives 2.99, clamped to 1.25, and a hit at 0.5 gives 0.49, raised to
                // 0.9.
                AimTf.position = InputManager.Instance.AimRay.GetPoint(Mathf.Clamp(AimDistance - 0.01f, m_minReticleDistance, m_maxReticleDistance));
            }

            yield return wait;
        }
    }
    #endregion
}
