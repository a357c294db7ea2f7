/*
 * A platform's input source: it reports aim and wand input, binds IInputListener callbacks, and is
 * driven by calls to Update.
 */
using Assets.Scripts.Enums;

namespace Assets.Scripts.Interfaces
{
    public interface IPlatformInput
    {
        bool IsCorrectInputSystem { get; }

        AimInput Aim { get; }

        WandInput WandInput { get; }

        void BindActions(IInputListener listener);

        void UnbindActions(IInputListener listener);

        void Update();
    }
}
