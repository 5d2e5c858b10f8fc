// Stand-in for the CarbonInput gamepad library (not served by any registry): reads the engine stand-in's input state: a pad is connected while Input names a joystick, buttons are the joystick buttons and axes the input axes of the same names ("LX", "RT", ...).
using System;
using UnityEngine;

public static class GamePad
{
	private static readonly GamePadState _state = new GamePadState();

	public static bool AnyConnected() => Array.Exists(Input.GetJoystickNames(), name => !string.IsNullOrEmpty(name));

	public static float GetAxis(CAxis axis, PlayerIndex id) => Input.GetAxis(axis.ToString());

	public static bool GetButton(CButton button, PlayerIndex id) => Input.GetKey(ToKey(button));

	public static Vector2 GetRightStick(PlayerIndex id) => new Vector2(GetAxis(CAxis.RX, id), GetAxis(CAxis.RY, id));

	public static GamePadState GetState(PlayerIndex id) => _state;

	internal static KeyCode ToKey(CButton button) => KeyCode.JoystickButton0 + (int)button;
}
