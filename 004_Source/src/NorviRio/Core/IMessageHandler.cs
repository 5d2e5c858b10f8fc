namespace NorviRio.Core
{
	/// <summary>
	/// Implemented by entities that accept a message of type T through SendMessage. Entities
	/// without a matching handler drop the message.
	/// </summary>
	public interface IMessageHandler<T>
	{
		void ReceiveMessage(T message);
	}
}
