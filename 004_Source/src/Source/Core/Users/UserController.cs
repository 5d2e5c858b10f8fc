/*
 * Keeps a registry of users built from a pooled factory. The installer binds users, permissions,
 * the factory and the controller into the container. When the API service raises
 * UserAuthenticated, the controller spawns a user, stamps it with the ID, adds it to its list and
 * keeps it as the local user. Lookups scan that list by ID. After Dispose unhooks the event and
 * drops the factory and list, CreateUser and GetUser both return null.
 */
using Source.Core.WebServices;
using Source.Core.WebServices.Payloads.User;
using Source.Core.WebServices.Responses.User;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.DependencyInjection.Factories;
using SYBEVAN.DependencyInjection.Installers;
using SYBEVAN.Logging;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Source.Core.Users
{
    public sealed class UserControllerInstaller : MonoInstaller
    {
        [SerializeField]
        private int _userFactoryInitialSize = 8;

        public override void InstallBindings(IContainer container)
        {
            // Built here so the serialized initial size reaches the pool; this one instance is
            // handed to the singleton binding below.
            UserFactory userFactory = new UserFactory(container, _userFactoryInitialSize);

            container.Bind<IUser>().AsTransient<User>();
            container.Bind<IUserPermissions>().AsTransient<UserPermissions>();
            container.Bind<IFactory<IUser>>().AsSingle<UserFactory>(userFactory);

            container.Bind<IUserController>().AsSingle<UserController>();
        }
    }

    public sealed class UserFactory : ObjectFactory<IUser>
    {
        public UserFactory(IContainer container, int initialSize = 10) : base(container, initialSize)
        {
        }
    }

    public sealed class User : Poolable, IUser
    {
        private IUserPermissions    _permissions;
        private int                 _userID;

        public User(IUserPermissions userPermissions)
        {
            _permissions = userPermissions;
        }

        public int UserID
        {
            get { return _userID; }
            set { _userID = value; }
        }

        /// <summary>
        /// Resets the ID to -1 and drops permissions, so CanPerform returns false afterwards.
        /// </summary>
        public void Dispose()
        {
            _userID = -1;
            _permissions = null;
        }

        /// <summary>
        /// The requested actions are not inspected; the result depends only on whether permissions
        /// are still held.
        /// </summary>
        public bool CanPerform(UserActions actions)
        {
            return _permissions != null;
        }
    }

    public class UserPermissions : IUserPermissions
    {
    }

    public sealed class UserController : IUserController, IDisposable
    {
        private List<IUser>     _users;
        private IFactory<IUser> _userFactory;
        private ISBMLog         _logger;
        private IUser           _localUser;

        private IClientAPIService   _apiService;

        public UserController(IFactory<IUser> userFactory, ISBMLog logger, IClientAPIService apiService)
        {
            _userFactory = userFactory;
            _logger = logger;

            // The list exists only when a factory was injected, and CreateUser checks both, so
            // without a factory no user is ever created.
            if (_userFactory != null)
            {
                _users = new List<IUser>();
            }
            else 
            {
                _logger.LogError("User factory not found!");
            }

            _apiService = apiService;

            if (_apiService != null)
            {
                // The subscription keeps this controller reachable from the service until Dispose
                // removes it.
                _apiService.UserAuthenticated += OnUserAuthenticated;
            }
            else 
            {
                _logger.LogError("User authenticated signal not injected!");
            }
        }

        public IUser LocalUser { get { return _localUser; } }
        public List<IUser> Users { get { return _users; } }

        public void Dispose()
        {
            if (_apiService != null)
            {
                _apiService.UserAuthenticated -= OnUserAuthenticated;
            }

            if (_userFactory != null)
            {
                _userFactory.Clear();
            }

            if (_users != null && _users.Count > 0)
            {
                _users.Clear();
            }

            _users = null;
            _userFactory = null;
            _apiService = null;
        }

        /// <summary>
        /// Returns the first non-null user whose ID matches, or null when none match or the list is
        /// empty or gone; with duplicate IDs the earliest added wins.
        /// </summary>
        public IUser GetUser(int userID)
        {
            IUser user = null;

            if (_users != null && _users.Count > 0)
            {
                for (int i = 0; i < _users.Count; i++)
                {
                    IUser _user = _users[i];

                    if (_user != null && _user.UserID == userID)
                    {
                        user = _user;
                        break;
                    }
                }
            }

            return user;
        }

        /// <summary>
        /// No check for an existing ID, so two calls with 7 add two users with ID 7; returns null
        /// if the factory or list is missing or Spawn yields null.
        /// </summary>
        public IUser CreateUser(int userID)
        {
            IUser user = null;

            if (_userFactory != null && _users != null)
            {
                user = _userFactory.Spawn();

                if (user != null)
                {
                    user.UserID = userID;

                    _users.Add(user);
                }
            }

            return user;
        }

        public void RemoveUsers()
        {
        }

        /// <summary>
        /// Each authentication replaces the local user reference, while the earlier user stays in
        /// Users.
        /// </summary>
        private void OnUserAuthenticated(int userID)
        {
            _localUser = CreateUser(userID);
        }

    }
}
