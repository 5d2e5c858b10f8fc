/*
 * Touch input raising down, up and drag events with InputEventData, plus current touching state.
 */
using System;

namespace Source.Game.InputDevices
{
    public interface IInputService
    {
        event Action<InputEventData> TouchDown;
        event Action<InputEventData> TouchUp;
        event Action<InputEventData> TouchDrag;

        bool IsTouching { get; }
    }
}
