/*
 * Provides a coroutine wait that counts down by frame delta time, but only while the game is not
 * paused.
 */
using UnityEngine;

namespace Assets.Scripts.Utils
{
    /// <summary>
    /// Works like WaitForSeconds but pauses when the game is paused
    /// </summary>
    public class CustomWaitForSeconds : CustomYieldInstruction
    {
        private float _waitTime;

        public CustomWaitForSeconds(float waitTime)
        {
            _waitTime = waitTime;
        }

        public override bool keepWaiting
        {
            get
            {
                // While the game is paused the remaining time is held, so the wait grows by the
                // length of the pause.
                if (GameControl.Instance.IsGamePaused)
                {
                    return true;
                }

                if (_waitTime > 0)
                {
                    _waitTime -= Time.deltaTime;
                }
                return _waitTime > 0;
            }
        }
    }
}
