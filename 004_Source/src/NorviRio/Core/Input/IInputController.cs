namespace NorviRio.Core.Input
{
	/// <summary>
	/// The local source of player input that the game polls each tick.
	/// </summary>
	public interface IInputController
	{
		/// <summary>
		/// True while a gamepad is connected.
		/// </summary>
		bool IsGamepadConnected { get; }

		/// <summary>
		/// Returns the input state for the current tick.
		/// </summary>
		PlayerInputState GetInput();
	}
}
