using System;

namespace NorviRio.Core
{
    /// <summary>
    /// A source of player input that must be disposed when no longer used.
    /// </summary>
    public interface IInputDevice : IDisposable
    {
        /// <summary>
        /// Returns the input state of the current input device.
        /// </summary>
        PlayerInputState GetInput();
        /// <summary>
        /// Show or hide
        /// </summary>
        void ShowDevice(bool visible = true);
        bool IsFiring { get; }
        bool IsMoving { get; }
        /// <summary>
        /// Aim direction; its units are set by each device.
        /// </summary>
        float Angle { get; }
        /// <summary>
        /// Lets callers know whether a controller is connected to this device.
        /// </summary>
        bool IsControllerConnected { get; }
    }
}
