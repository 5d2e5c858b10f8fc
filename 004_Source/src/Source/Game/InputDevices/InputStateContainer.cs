/*
 * Shared holder for the input state that the active device writes through a ref in
 * InputController.GetInput.
 */
using NorviRio.Core;

namespace Source.Game.InputDevices
{
    public class InputStateContainer
    {
        public PlayerInputState State;
    }
}
