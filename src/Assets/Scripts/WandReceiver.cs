/*
 * Sends and receives drain effects through Photon RPCs. The coroutines repeatedly tell other
 * clients to drain mana or health, and the RPC handlers apply the drain to the local player's
 * wielder.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Second controller that receives action calls to and from a wand from another device
/// </summary>
public class WandReceiver : WandBase {

    private PlayerControl Player
    {
        get
        {
            return Wielder.Player;
        }
    }

    #region Networked Battle Functions
    /// <summary>
    /// Sends a tenth of drainAmount every 0.1 seconds, which adds up to about drainAmount per
    /// second; for example, 50 sends 5 per tick. Because of integer division, any amount below 10
    /// sends 0. The loop ends only when the coroutine is stopped.
    /// </summary>
    public IEnumerator DrainManaContinuous(int drainAmount)
    {
        while (true)
        {
            photonView.RPC("DrainMana", PhotonTargets.Others, drainAmount / 10);
            yield return new WaitForSeconds(0.1f);
        }
    }

    [PunRPC]
    public void DrainMana(int drainAmount)
    {
        // Does nothing when no player is attached to the wielder.
        if (Player == null) return;
        Player.Wielder.ChangeMana(-drainAmount, false);
        FadeHandler.Instance.ScreenFlash(Color.blue);
    }


    public IEnumerator DrainHPContinuous(int drainAmount)
    {
        while (true)
        {
            photonView.RPC("DrainHP", PhotonTargets.Others, drainAmount / 10);
            yield return new WaitForSeconds(0.1f);
        }
    }

    [PunRPC]
    public void DrainHP(int dmg)
    {
        if (Player == null) return;
        Player.Wielder.TakeDamage(DamageTypes.Continuous, dmg, Vector3.forward);
    }


    /// <summary>
    /// Turns teleporting off for timeframe seconds, then turns it back on.
    /// </summary>
    IEnumerator ActivateTeleportBlock(float timeframe)
    {
        Player.Wielder.SetTeleportActive(false);        
        yield return new WaitForSeconds(timeframe);
        Player.Wielder.SetTeleportActive(true);        
    }
    #endregion
}
