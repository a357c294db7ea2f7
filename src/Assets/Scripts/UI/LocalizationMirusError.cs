/*
 * Replaces the {NETWORK_VERSION} placeholder in I2 Localization's callback term with the game's
 * network version; empty or other terms pass unchanged.
 */
using I2.Loc;

public class LocalizationMirusError : UnityEngine.MonoBehaviour
{
    public void OnModifyLocalization()
    {
        if(string.IsNullOrEmpty(Localize.CallBackTerm))
        {
            return;
        }

        if (Localize.CallBackTerm.Contains("{NETWORK_VERSION}"))
        {
            Localize.CallBackTerm = Localize.CallBackTerm.Replace("{NETWORK_VERSION}", Assets.Scripts.GameControl.Instance.NetworkVersion);
            return;
        }
    }
}
