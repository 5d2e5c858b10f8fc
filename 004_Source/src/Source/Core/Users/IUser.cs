/*
 * Poolable user with a settable ID and an action permission check.
 */
using SYBEVAN.DependencyInjection.Factories;

namespace Source.Core.Users
{
    public interface IUser : IPoolable
    {
        int UserID { get; set; }

        bool CanPerform(UserActions actions);
    }
}
