/*
 * Receives input events from an IPlatformInput, which binds and unbinds listeners. Each action has
 * its own callback carrying an InputState flag set, and the swipe callback also passes a speed.
 */
using Assets.Scripts.Enums;

namespace Assets.Scripts.Interfaces
{
    public interface IInputListener
    {
        void OnPrimaryInput(InputState inputState);

        void OnSecondaryInput(InputState inputState);

        void OnMenuInput(InputState inputState);

        void OnTeleportInput(InputState inputState);

        void OnRecenterInput(InputState inputState);

        void OnPointTriggerInput(InputState inputState);

        void OnPrimaryAxisInput(InputState inputState);

        void OnSecondaryAxisInput(InputState inputState);

        void OnSwipeInput(InputState inputState, float speed);
    }
}
