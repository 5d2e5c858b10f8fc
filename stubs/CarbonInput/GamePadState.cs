// Stand-in for the CarbonInput gamepad library (not served by any registry): the buttons of a gamepad as this frame reads them.
using UnityEngine;

public sealed class GamePadState
{
	/// <summary>
	/// Held this frame.
	/// </summary>
	public bool Button(CButton button) => Input.GetKey(GamePad.ToKey(button));

	/// <summary>
	/// Went down this frame.
	/// </summary>
	public bool Pressed(CButton button) => Input.GetKeyDown(GamePad.ToKey(button));

	/// <summary>
	/// Went up this frame.
	/// </summary>
	public bool Released(CButton button) => Input.GetKeyUp(GamePad.ToKey(button));
}
