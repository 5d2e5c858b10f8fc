/*
 * Read-only view of platform sign-in: authenticated flag, user ID and platform type.
 */
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace Source.Core.Platform
{
    public interface IPlatformService
    {
        bool IsAuthenticated { get; }
        string UserID { get; }
        string PlatformType { get; }
    }
}
