/*
 * Declares touch down, up and drag events that carry InputEventData, plus an IsTouching flag.
 */
using System;

namespace Source.Game.InputDevices
{
    public interface ITouchInputService
    {
        event Action<InputEventData> TouchDown;
        event Action<InputEventData> TouchUp;
        event Action<InputEventData> TouchDrag;
        bool IsTouching { get; }
    }
}
