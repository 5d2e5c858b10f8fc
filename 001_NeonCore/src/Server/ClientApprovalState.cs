namespace Neon.Core.Server
{
    public enum ClientApprovalState
    {
        /// <summary>No decision yet.</summary>
        Pending,
        /// <summary>The client is let in.</summary>
        Approved,
        /// <summary>The client is disconnected.</summary>
        Denied,
        /// <summary>The decision comes later; Approve or Deny settle it.</summary>
        Suspended
    }
}
