/*
 * A mirror error button that reopens the mirror UI when pressed. It starts locked and locks itself
 * again after each press, so it answers one press only until other code unlocks it.
 */
using Assets.Scripts.InteractObjects;
using Assets.Scripts.Network;
using Assets.Scripts.UI.Workshop;
using Photon;
using UnityEngine;

namespace Assets.Scripts.UI
{
    public class BtnMirrorError : InteractableText
    {
        private void OnDisable()
        {
            // Cancels any Invoke calls still pending on this component.
            CancelInvoke();
        }

        private void Start ()
        {
            LockInteraction(true);
            LockLook(true);
        }

        public override void Interact()
        {
            base.Interact();
            MonoSingleton<UI_Mirus>.Instance.SetMirrorUIActive(true);
            LockInteraction(true);
            LockLook(true);
        }
    }
}
