/*
 * Drives the EULA gate. RequestEulaInformation stores the caller's callback and starts a coroutine
 * that asks the backend whether the logged-in user has already accepted. OnDatabaseCheckComplete
 * then either runs that callback or shows the EULA screen through EulaUiController. While the
 * screen is up, two checkboxes must both be ticked before the accept button unlocks. AcceptEula
 * posts the acceptance, and OnDatabaseUpdateComplete runs the same callback and hides the screen.
 * Both requests send the user name and id from GameControl's login object as form fields, and
 * scroll calls are passed straight to the UI controller.
 */
using Assets.Scripts;
using Assets.Scripts.InteractObjects;
using Assets.Scripts.Player;
using Assets.Scripts.UI;
using LitJson;
using System;
using System.Collections;
using UnityEngine;

public class EulaController : MonoSingleton<EulaController>
{
    [SerializeField]
    private InteractableButton m_acceptButton;
    [SerializeField]
    private EulaUiController m_eulaUiController;
    public bool AcceptInput { get { return m_eulaUiController.AcceptInput; } }
    /// <summary>
    /// Set by the first AcceptEula call; while it is set, further calls return at once, so only one
    /// update request is started.
    /// </summary>
    private bool m_isAcceptingEula;

    /// <summary>
    /// Running count of ticked checkboxes: each check adds one, each uncheck subtracts one, and the
    /// accept button unlocks only at exactly 2.
    /// </summary>
    private int m_checkboxesChecked;

    /// <summary>
    /// Callback from RequestEulaInformation, run once the user is known to have accepted or has
    /// just been recorded as accepting.
    /// </summary>
    private Action m_onEulaAccepted;

    private PlayerControl m_playerControl;
    /// <summary>
    /// Returns the instance handed to EulaStart, or on first use without one searches the scene for
    /// a PlayerControl and caches it.
    /// </summary>
    public PlayerControl PlayerControl
    {
        get
        {
            if (m_playerControl == null)
            {
                m_playerControl = FindObjectOfType<PlayerControl>();
            }
            return m_playerControl;
        }
    }

    public void EulaStart(PlayerControl playerControl)
    {
        m_playerControl = playerControl;

        if (playerControl.Aim != null && playerControl.Aim.Camera != null)
        {
            AudioListener a = playerControl.Aim.Camera.GetComponentInChildren<AudioListener>();
            if (a != null)
            {
                // The camera's listener takes the opposite of GameControl's listener state at this
                // moment, so only one of the two is enabled.
                a.enabled = !GameControl.Instance.AudioListener.enabled;
            }
        }
    }

    /// <summary>
    /// Result handler for the fetch: true runs the stored callback, and false shows the EULA screen
    /// and waits for AcceptEula.
    /// </summary>
    private void OnDatabaseCheckComplete(bool hasAcceptedEula)
    {
        if (hasAcceptedEula)
        {
            if (m_onEulaAccepted == null) // hack to fix mono singleton being destroyed..
            {
                return;
            }

            m_onEulaAccepted();
        }
        else
        {
            m_eulaUiController.EnableEula();
        }
    }

    private const string GetUrl = @"https://api.vr-backend.example/v1/get_has_accepted_eula_from_database.php";
    /// <summary>
    /// Posts the user's name and id, waits for the reply, and reports true through the callback
    /// when the flow should go on without the EULA screen. An empty or malformed body, any failure
    /// code other than 1000, and any parsing exception are all reported as true and then raise an
    /// exception. A success reply reports true, so only error 1000 leads to the EULA screen.
    /// </summary>
    private IEnumerator FetchAcceptedEulaFromDatabase(Action<bool> onDatabaseCheckComplete)
    {
        WWWForm form = new WWWForm();
        form.AddField("name", GameControl.Instance.Player.LogInObject.UserName);
        form.AddField("id", GameControl.Instance.Player.LogInObject.UserId);

        WWW www = new WWW(GetUrl, form);
        yield return www;

        // WWW returns 65279 at beginning of string
        string text = string.IsNullOrEmpty(www.text) || www.text[0] == '{' ? www.text : www.text.Substring(1);
        if (string.IsNullOrEmpty(text) || text[0] != '{')
        {
            if (onDatabaseCheckComplete != null) // hack to fix mono singleton being destroyed..
            {
                onDatabaseCheckComplete(true);
            }

            throw new UnityException(string.Format("EULA Controller | FetchAcceptedEulaFromDatabase : {0}", www.text));
        }

        try
        {
            JsonData jsonObject = JsonMapper.ToObject(text);
            // The casts need 'success' to be a JSON boolean and, on failure, 'error' an integer
            // and 'message' a string. A reply lacking these keys or types makes the casts throw,
            // and the catch below reports that as accepted.
            bool success = (bool)jsonObject["success"];
            if (!success)
            {
                int error = (int)jsonObject["error"];
                string message = (string)jsonObject["message"];
                // Error 1000 is the only failure that reports false, which is what makes
                // OnDatabaseCheckComplete show the EULA.
                if (error == 1000)
                {
                    if (onDatabaseCheckComplete != null) // hack to fix mono singleton being destroyed..
                    {
                        onDatabaseCheckComplete(false);
                    }
                }
                else
                {
                    if (onDatabaseCheckComplete != null) // hack to fix mono singleton being destroyed..
                    {
                        onDatabaseCheckComplete(true);
                    }

                    throw new UnityException(string.Format("EULA Controller | FetchAcceptedEulaFromDatabase {0} : {1}", error, message));
                }

                // Ends the coroutine after a reported failure so the success report below is not
                // also sent.
                yield break;
            }

            if (onDatabaseCheckComplete != null) // hack to fix mono singleton being destroyed..
            {
                onDatabaseCheckComplete(true);
            }
        }
        catch (Exception e)
        {
            if (onDatabaseCheckComplete != null) // hack to fix mono singleton being destroyed..
            {
                onDatabaseCheckComplete(true);
            }

            throw new UnityException(string.Format("EULA Controller | FetchAcceptedEulaFromDatabase Exception: {0}", e));
        }
    }

    /// <summary>
    /// Runs the stored callback if it is still set and starts hiding the EULA screen. It is invoked
    /// whether or not the update request succeeded.
    /// </summary>
    private void OnDatabaseUpdateComplete()
    {
        if (m_onEulaAccepted != null) // hack to fix mono singleton being destroyed..
        {
            m_onEulaAccepted();
        }

        m_eulaUiController.DisableEula();
    }
    
    private const string PostUrl = @"https://api.vr-backend.example/v1/post_name_and_time_to_database.php";
    /// <summary>
    /// Posts the same name and id fields to record acceptance, then calls onDatabaseUpdateComplete
    /// whatever the outcome. A malformed body, a reply with success false, or a parsing exception
    /// also raises an exception after that call.
    /// </summary>
    private IEnumerator UpdateAcceptedEulaInDatabase(Action onDatabaseUpdateComplete)
    {
        WWWForm form = new WWWForm();
        form.AddField("name", GameControl.Instance.Player.LogInObject.UserName);
        form.AddField("id", GameControl.Instance.Player.LogInObject.UserId);

        WWW www = new WWW(PostUrl, form);
        yield return www;

        // WWW returns 65279 at beginning of string
        string text = string.IsNullOrEmpty(www.text) || www.text[0] == '{' ? www.text : www.text.Substring(1);
        if (string.IsNullOrEmpty(text) || text[0] != '{')
        {
            if (onDatabaseUpdateComplete != null) // hack to fix mono singleton being destroyed..
            {
                onDatabaseUpdateComplete();
            }

            throw new UnityException(string.Format("EULA Controller | UpdateAcceptedEulaInDatabase : {0}", www.text));
        }

        try
        {
            JsonData jsonObject = JsonMapper.ToObject(text);
            bool success = (bool)jsonObject["success"];
            if (!success)
            {
                int error = (int)jsonObject["error"];
                string message = (string)jsonObject["message"];
                
                if (onDatabaseUpdateComplete != null) // hack to fix mono singleton being destroyed..
                {
                    onDatabaseUpdateComplete();
                }

                throw new UnityException(string.Format("EULA Controller | UpdateAcceptedEulaInDatabase {0} : {1}", error, message));
            }

            if (onDatabaseUpdateComplete != null) // hack to fix mono singleton being destroyed..
            {
                onDatabaseUpdateComplete();
            }
        }
        catch(Exception e)
        {
            if (onDatabaseUpdateComplete != null) // hack to fix mono singleton being destroyed..
            {
                onDatabaseUpdateComplete();
            }

            throw new UnityException(string.Format("EULA Controller | UpdateAcceptedEulaInDatabase Exception: {0}", e));
        }
    }

    public void AcceptEula()
    {
        if(m_isAcceptingEula)
        {
            return;
        }

        m_isAcceptingEula = true;
        StartCoroutine(UpdateAcceptedEulaInDatabase(OnDatabaseUpdateComplete));
    }

    /// <summary>
    /// Scroll calls are forwarded unchanged; the scale is the Lerp factor EulaUiController uses to
    /// pull the scroll speed toward its maximum.
    /// </summary>
    public void ScrollDown(float scale)
    {
        m_eulaUiController.ScrollDown(scale);
    }

    public void ScrollUp(float scale)
    {
        m_eulaUiController.ScrollUp(scale);
    }

    /// <summary>
    /// Adjusts the count by the checkbox's current state, then locks both interaction and look on
    /// the accept button unless exactly two boxes are ticked. For example, ticking two gives 2 and
    /// unlocks it, and unticking one drops it to 1 and locks it again. The count changes before the
    /// null check, so it is updated even when the exception is thrown.
    /// </summary>
    public void OnCheckboxChecked(Checkbox checkbox)
    {
        m_checkboxesChecked += checkbox.Checked ? 1 : -1;
        if(m_acceptButton == null)
        {
            throw new UnityException("EulaController | Accept button not set in inspector");
        }

        m_acceptButton.LockInteraction(!(m_checkboxesChecked == 2));
        m_acceptButton.LockLook(!(m_checkboxesChecked == 2));
    }

    /// <summary>
    /// Stores the callback that OnDatabaseCheckComplete and OnDatabaseUpdateComplete later run,
    /// then starts the check.
    /// </summary>
    public void RequestEulaInformation(Action onEulaAccepted)
    {
        m_onEulaAccepted = onEulaAccepted;
        StartCoroutine(FetchAcceptedEulaFromDatabase(OnDatabaseCheckComplete));
    }
}
