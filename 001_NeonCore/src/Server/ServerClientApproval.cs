using Neon.Core.IO;
using NetcodeIO.NET.Utils.IO;
using System;

namespace Neon.Core.Server
{
    /// <summary>
    /// Records one connection's approval decision. Suspend defers the decision; Approve or Deny,
    /// from Pending or Suspended, settle it once. Any other change only prints a message.
    /// </summary>
    public class ServerClientApproval
    {
        private IServerClient _client;
        private ClientApprovalState _approvalState;
        /// <summary>
        /// The Netcode slot of the client, kept so the server can hand it on when it handles the
        /// approval.
        /// </summary>
        internal int _clientSlot;

        public IServerClient Client { get { return _client; } }

        public ClientApprovalState ApprovalState { get { return _approvalState; } }

        internal ServerClientApproval(IServerClient client, int slot)
        {
            _client = client;
            _approvalState = ClientApprovalState.Pending;
            _clientSlot = slot;
        }

        public void Approve()
        {
            if (_approvalState != ClientApprovalState.Pending && _approvalState != ClientApprovalState.Suspended)
            {
                Console.WriteLine($"Cannot change approval status from {_approvalState}");
                return;
            }

            _approvalState = ClientApprovalState.Approved;
        }

        public void Deny()
        {
            if (_approvalState != ClientApprovalState.Pending && _approvalState != ClientApprovalState.Suspended)
            {
                Console.WriteLine($"Cannot change approval status from {_approvalState}");
                return;
            }

            _approvalState = ClientApprovalState.Denied;
        }

        public void Suspend()
        {
            if (_approvalState != ClientApprovalState.Pending)
            {
                Console.WriteLine($"Cannot change approval status from {_approvalState}");
                return;
            }

            // A suspended approval stays parked in the server's pending list until Approve or Deny
            // settles it.
            _approvalState = ClientApprovalState.Suspended;
        }

        public DataReader GetUserDataReader()
        {
            // Reads the connect token's user data taken from the remote client; UserData throws if
            // the internal client is null.
            return DataReader.Get(_client.UserData, _client.UserData.Length);
        }

        public ByteArrayReaderWriter GetUserDataSimpleReader()
        {
            return ByteArrayReaderWriter.Get(_client.UserData);
        }
    }
}
