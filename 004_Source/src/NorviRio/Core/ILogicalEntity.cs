namespace NorviRio.Core
{
	/// <summary>
	/// An entity that belongs to a NorviRioCore game and takes messages.
	/// </summary>
	public interface ILogicalEntity
	{
		/// <summary>
		/// Binds the entity to its game and starts it.
		/// </summary>
		void InitEntity(NorviRioCore game);

		/// <summary>
		/// Delivers a message to the entity if it handles messages of that type.
		/// </summary>
		void SendMessage<MsgType>(MsgType message);
	}
}
