/*
 * Forwards look enter and look exit to two UnityEvents set in the inspector, so highlight
 * behaviour can be wired up without code. Either event may be left unassigned.
 */
using UnityEngine;
using UnityEngine.Events;
namespace Assets.Scripts.UI.Button
{
    public class ButtonHighlightHandler : WandsButtonHighlighter
    {
        [SerializeField] private UnityEvent _onLookEnter;
        [SerializeField] private UnityEvent _onLookExit;

        public override void LookEnter()
        {
            if (_onLookEnter != null)
            {
                _onLookEnter.Invoke();
            }
        }

        public override void LookExit()
        {
            if (_onLookExit != null)
            {
                _onLookExit.Invoke();
            }
        }
    }
}
