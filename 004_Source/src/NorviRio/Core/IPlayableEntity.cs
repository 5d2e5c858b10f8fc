using Neon.Core.IO;

namespace NorviRio.Core
{
	/// <summary>
	/// An entity a player controls through input: the local client predicts it and the server runs
	/// the inputs it receives.
	/// </summary>
	public interface IPlayableEntity : IMoveableEntity
	{
		float Angle { get; set; }

		bool DisableRewinding { get; set; }
		bool DisableInputs { get; set; }
		int InputQueueCount { get; }
		int RewindAverageInputQueue { get; }
		float RewindInterpolationBackTime { get; }

		void OnControlBegin(BasePlayerController controller);
		void OnControlEnd(BasePlayerController controller);

		/// <summary>
		/// Runs one input on the controlling client.
		/// </summary>
		void ProcessInput(PlayerInputState input, float dt);

		/// <summary>
		/// Queues the inputs of a client input message on the server.
		/// </summary>
		void ServerHandleInput(DataReader reader);

		void SendMessage<MsgType>(MsgType message);
	}
}
