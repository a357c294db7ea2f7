/*
 * Abstract base for components reacting when the player's gaze enters or leaves.
 */
using UnityEngine;

namespace Assets.Scripts.UI.Button
{
    public abstract class WandsButtonHighlighter : MonoBehaviour
    {
        public abstract void LookEnter();

        public abstract void LookExit();
    }
}
