/*
 * A join button for a listed match. SetUserInfo fills it with a user id, region, level and room,
 * and hides it when the id is empty. On Confirm it runs a coroutine that reconnects to the stored
 * region and blocks the join and mirror-options buttons until the lobby is reached. It then
 * selects the level and joins the room.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BtnJoinMatch : InteractBtn
{
    [Header("Join match")]
    public TypogenicText m_status;

    private CloudRegionCode m_region;
    private string m_level;
    private string m_roomName;

    public void SetUserInfo(string oculusID, CloudRegionCode region, PlatformTypes platform, string level, string roomName)
    {
        // An empty id both disables interaction and deactivates the object.
        bool active = !string.IsNullOrEmpty(oculusID);
        m_text.Text = oculusID;
        m_region = region;
        m_level = level;
        m_roomName = roomName;

        if (m_status != null)
        {
            m_status.Text = string.Format("{0} / {1}", level, region);
        }

        SetInteractable(active);
        gameObject.SetActive(active);
    }

    protected override void Interact(InputButtons inputBtn)
    {
        if (inputBtn != InputButtons.Confirm) { return; }
        base.Interact(inputBtn);

        if (string.IsNullOrEmpty(m_text.Text)) { return; }

        // Stopping by name first keeps only one connection coroutine running if the button is
        // pressed again.
        StopCoroutine("HoldUntilConnected");
        StartCoroutine("HoldUntilConnected");
    }

    private IEnumerator HoldUntilConnected()
    {
        // Any existing connection is dropped before connecting to the stored region.
        if (PhotonNetwork.connected) { PhotonNetwork.Disconnect(); }
        InteractObject.SetIObjsActive(typeof(BtnJoinMatch), false);
        InteractObject.SetIObjsActive(typeof(BtnMirrorOptions), false);

        NetworkMain.Instance.ConnectToServer(m_region);

        WaitForSeconds wait = new WaitForSeconds(0.45f);
        // Each pass animates the dots over about 1.35 s (three 0.45 s waits plus a frame) before
        // rechecking; Disconnected or PeerCreated counts as failure and re-enables the buttons.
        while (PhotonNetwork.connectionStateDetailed.ToString() != "JoinedLobby")
        {
            MonoSingleton<UI_Mirus>.Instance.WriteMirrorMessage("Connecting.");
            yield return wait;
            MonoSingleton<UI_Mirus>.Instance.WriteMirrorMessage("Connecting..");
            yield return wait;
            MonoSingleton<UI_Mirus>.Instance.WriteMirrorMessage("Connecting...");
            yield return wait;
            yield return null;

            string state = PhotonNetwork.connectionStateDetailed.ToString();
            if (state == "Disconnected" || state == "PeerCreated")
            {
                InteractObject.SetIObjsActive(typeof(BtnJoinMatch), true);
                InteractObject.SetIObjsActive(typeof(BtnMirrorOptions), true);
                MonoSingleton<UI_Mirus>.Instance.WriteMirrorMessage("Connection failed.");
                yield break;
            }
        }

        InteractObject.SetIObjsActive(typeof(BtnJoinMatch), true);
        InteractObject.SetIObjsActive(typeof(BtnMirrorOptions), true);
        MonoSingleton<UI_Mirus>.Instance.WriteMirrorMessage(string.Empty);

        if (!string.IsNullOrEmpty(m_level))
        {
            // The stored level name must match a Levels member, since Enum.Parse throws otherwise.
            MonoSingleton<Mirror>.Instance.SetLevelSelection((int)System.Enum.Parse(typeof(Levels), m_level));
        }

        if (MonoSingleton<Mirror>.Instance.Interact(true))
        {
            MonoSingleton<UI_Mirus>.Instance.SetMirrorOptionsActive(-1);
            // An empty room name falls back to DefaultRoom.
            NetworkMain.Instance.JoinRoom(string.IsNullOrEmpty(m_roomName) ? "DefaultRoom" : m_roomName);
        }
    }
}
