/*
 * Base class for networked wand scripts. It lazily finds and caches the wand's transforms, its
 * sibling components and its owning Wielder. Each property resolves its reference on first access.
 * Because Unity's == treats destroyed objects as null, a missing or destroyed reference is
 * searched for again on the next access. How the Wielder is found depends on whether a networked
 * game is connected.
 */
using UnityEngine;
using Photon;

public abstract class WandBase : PunBehaviour
{
    #region Variables: Non-Inspector

    /// <summary>
    /// Cached pivot that the wand model hangs from. It is filled by WandRotObject.
    /// </summary>
    private Transform m_wandRotObject;
    private Transform m_wandObject;

    WandController m_controller;
    WandMovement m_movement;
    WandUI m_ui;
    WandReceiver m_receiver;
    Wielder m_wielder;

    #endregion // Variables: Non-Inspector

    ////////////////////////////////////////
    // Properties                         //
    ////////////////////////////////////////

    #region Properties

    public Vector3 TipPos
    {
        // Picks the first origin that exists: the player's aim origin, then the bot's look ray
        // origin, then a point 1.5 units above this transform.
        get
        {
            if (Wielder != null)
            {
                if (Wielder.Player != null) { return Wielder.Player.Aim.WandOrigin; }
                else if (Wielder is BotAIController) { return (Wielder as BotAIController).LookRay.origin; }
            }

            return transform.position + Vector3.up * 1.5f;
        }
    }

    public Transform WandRotObject
    {
        get
        {
            if (m_wandRotObject == null)
            {
                // Looks under the wand first, then under the wielding player's camera rig. The
                // fallback dereferences Wielder.Player, so it needs a player wielder.
                m_wandRotObject = transform.RetrieveChild("WandRotObject", false, false);
                if (m_wandRotObject == null)
                {
                    m_wandRotObject = Wielder.Player.CameraRig.RetrieveChild("WandRotObject", false, false);
                }
            }
            return m_wandRotObject;
        }
    }

    public Transform WandObject
    {
        get
        {
            // The wand model is taken to be the first child of the rotation object.
            if (m_wandObject == null) { m_wandObject = WandRotObject.GetChild(0); }
            return m_wandObject;
        }
    }

    public WandController Controller
    {
        get
        {
            // Components are cached only when GetComponent finds one. A missing component is
            // searched for on every access.
            if (m_controller == null) { m_controller = GetComponent<WandController>(); }
            return m_controller;
        }
    }

    public WandMovement Movement
    {
        get
        {
            if (m_movement == null) { m_movement = GetComponent<WandMovement>(); }
            return m_movement;
        }
    }

    public WandUI UI
    {
        get
        {
            if (m_ui == null) { m_ui = GetComponent<WandUI>(); }
            return m_ui;
        }
    }

    public WandReceiver Receiver
    {
        get
        {
            if (m_receiver == null) { m_receiver = GetComponent<WandReceiver>(); }
            return m_receiver;
        }
    }

    public Wielder Wielder
    {
        get
        {
            if (m_wielder == null)
            {
                // PUN Version
                if (NetworkUtils.ConnectedToGame)
                {
                    // In a networked game, the first instantiation data element holds the view ID
                    // of the wielder that spawned this wand.
                    PhotonView wielderView = PhotonView.Find((int)photonView.instantiationData[0]);
                    if (wielderView != null)
                    {
                        m_wielder = wielderView.GetComponent<Wielder>();
                    }
                    else
                    {
                        // If that view is gone, the code falls back to the first registered
                        // wielder that has the same Photon owner as this wand.
                        foreach (Wielder wielder in SceneControl.sm_allWielders)
                        {
                            if (wielder.photonView.ownerId == photonView.ownerId)
                            {
                                m_wielder = wielder;
                                break;
                            }
                        }
                    }
                }
                // Beta Version
                else
                {
                    // Offline, the wielder is an ancestor Wielder, or else the Wielder held by an
                    // ancestor PlayerControl.
                    m_wielder = GetComponentInParent<Wielder>();
                    if (m_wielder == null)
                    {
                        PlayerControl pc = GetComponentInParent<PlayerControl>();
                        if (pc != null) { m_wielder = pc.Wielder; }
                    }
                }
            }

            // Can still return null, and then the search runs again on the next access.
            return m_wielder;
        }
    }
    #endregion // Properties

    ////////////////////////////////////////
    // MonoBehaviour Functions            //
    ////////////////////////////////////////
    #region MonoBehaviour Functions

    // On Start
    protected virtual void Start() { }

    #endregion // MonoBehaviour Functions
}
