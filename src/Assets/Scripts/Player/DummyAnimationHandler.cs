/*
 * Sets the "dead" bool on an Animator on the same GameObject, but only when its controller
 * declares a bool parameter with that name.
 */
#region

using UnityEngine;
using Assets.Scripts.Utils;

#endregion

public class DummyAnimationHandler : MonoBehaviour {

    Animator m_animator;

    /// <summary>
    /// Disables the handler and returns null when no Animator is found, and looks again on each
    /// access.
    /// </summary>
    public Animator Animator {
        get {
            if (m_animator == null) {
                m_animator = GetComponent<Animator>();
                if (m_animator == null) {
                    this.enabled = false;
                }
            }
            return m_animator;
        }
    }

    public void SetDeadState(bool value) {
        if (Animator != null && Animator.HasParameterOfType("dead", AnimatorControllerParameterType.Bool))
            Animator.SetBool("dead", value);
    }

}
