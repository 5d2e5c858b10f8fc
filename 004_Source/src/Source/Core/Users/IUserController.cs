/*
 * Registry of users: local user, list, lookup and creation by ID, and removal.
 */
using System.Collections.Generic;

namespace Source.Core.Users
{
    public interface IUserController
    {
        IUser LocalUser { get; }
        List<IUser> Users { get; }

        IUser GetUser(int userID);
        IUser CreateUser(int userID);

        void RemoveUsers();
    }
}
