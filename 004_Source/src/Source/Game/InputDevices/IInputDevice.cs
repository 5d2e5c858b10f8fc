/*
 * Declares an input device that fills a PlayerInputState passed by ref, returns a local player
 * angle, handles non-pawn input and toggles its UI.
 */
using NorviRio.Core;

namespace Source.Game.InputDevices
{
    public interface IInputDevice
    {
        void ProcessPawnInput(bool canControlPawn, ref PlayerInputState state);
        float ProcessLocalPlayerAngle(bool canControlPawn);
        void ProcessNonPawnInput();
        void ShowDeviceUI(bool visible);
    }
}
