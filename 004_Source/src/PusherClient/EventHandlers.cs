/*
 * Delegate types for connection, state-change, member and subscription events; only state-change
 * passes extra data.
 */
namespace PusherClient
{
    public delegate void ConnectedEventHandler(object sender);

    public delegate void ConnectionStateChangedEventHandler(object sender, ConnectionState state);

    public delegate void MemberEventHandler(object sender);

    public delegate void SubscriptionEventHandler(object sender);
}
