/*
 * Loads projectile prefabs by weapon ID and keeps one pool per ID in a depot. Loadout changes
 * queue the primary and secondary weapon IDs through LoadProjectile; those requests go to the
 * visual data service at once only while the Gameplay scene is current, and a later switch to
 * Gameplay requests every queued ID plus all special weapon projectiles. When a prefab arrives, a
 * callback adds a factory for it, with pools of 10 for regular projectiles and 4 for special
 * weapons. Spawn takes projectiles from the depot by the entity's visual ID, and Clear releases
 * loaded visual data and empties the depot and queue.
 */
using NorviRio.Core;
using Neon.Core.Entities;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Factories;
using SYBEVAN.Logging;
using Source.Core.ArmajetClientService;
using Source.Core.Scenes;
using Source.Core.WebServices.Data;
using Source.Game.Data;
using System;
using System.Collections.Generic;

namespace Source.Game.Objects.Projectiles
{
    /// <summary>
    /// Keeps track and pools all the projectiles in the game.
    /// </summary>
    public sealed class ProjectilePool : IDisposable
    {
        #region Fields
        private const int DefaultProjectilePoolSize = 10;
        /// <summary>
        /// Smaller pool size used for special weapon projectiles.
        /// </summary>
        private const int SpecialWeaponprojectilePoolSize = 4;

        private ISBMLog _logger;
        private IMonoDepot<ProjectileFacade, ProjectileFactory> _projectileDepot;
        private IVisualDataService _visualDataService;
        private LoadoutChangedSignal _loadoutChangedSignal;
        private ISceneLoader _sceneLoader;
        private ICoroutine _coroutineService;

        /// <summary>
        /// Weapon IDs that were requested but whose prefab has not yet been added to the depot;
        /// OnProjectileLoaded removes them.
        /// </summary>
        private List<int> _loadingProjectiles;
        /// <summary>
        /// Starts null, so LoadProjectile only queues IDs until a SceneChanged event reports
        /// Gameplay.
        /// </summary>
        private string _currentScene;

        private ProjectileLoadedHandler _projectileLoaded;
        private ProjectileLoadedHandler _specialProjectileLoaded;
        #endregion

        #region Properties
        public IMonoDepot<ProjectileFacade, ProjectileFactory> ProjectileDepot => _projectileDepot;
        #endregion

        #region Ctor
        public ProjectilePool(
            ISBMLog logger,
            IMonoDepot<ProjectileFacade, ProjectileFactory> projectileDepot,
            IVisualDataService visualDataService,
            LoadoutChangedSignal loadoutChangeSignal,
            ICoroutine coroutineService,
            ISceneLoader sceneLoader)
        {
            _logger = logger;
            _projectileDepot = projectileDepot;
            _visualDataService = visualDataService;
            _loadoutChangedSignal = loadoutChangeSignal;
            _loadingProjectiles = new List<int>();
            _sceneLoader = sceneLoader;
            _coroutineService = coroutineService;
            // Delegates are created once so repeated load requests reuse the same instances.
            _projectileLoaded = OnProjectileLoaded;
            _specialProjectileLoaded = OnSpecialWeaponProjectileLoaded;

            if (_projectileDepot == null)
            {
                _logger.LogError("Projectile depot reference not found!");
            }

            if (_visualDataService == null)
            {
                _logger.LogError("Visual data service reference not found!");
            }

            if (_loadoutChangedSignal != null)
            {
                // Every loadout change from now on queues weapon projectiles through
                // OnLoadoutsChanged.
                _loadoutChangedSignal.Register(OnLoadoutsChanged);
            }
            else
            {
                _logger.LogError("Loadout change signal not found!");
            }

            if (_sceneLoader != null)
            {
                _sceneLoader.SceneChanged += OnSceneChanged;
            }
            else
            {
                _logger.LogError($"{nameof(_sceneLoader)} not injected!");
            }

            if (_coroutineService == null)
            {
                _logger.LogError($"{nameof(_coroutineService)} not injected!");
            }
        }
        #endregion

        #region IDisposable Impl
        public void Dispose()
        {
            if (_projectileDepot != null)
            {
                _projectileDepot.Clear();
            }

            if (_loadoutChangedSignal != null)
            {
                _loadoutChangedSignal.UnRegister(OnLoadoutsChanged);
            }

            _loadingProjectiles.Clear();

            if (_sceneLoader != null)
            {
                _sceneLoader.SceneChanged -= OnSceneChanged;
            }

            // References are dropped after unsubscribing, so the pool is not meant to be used
            // after Dispose.
            _projectileDepot = null;
            _visualDataService = null;
            _loadingProjectiles = null;
            _sceneLoader = null;
            _coroutineService = null;
            _projectileLoaded = null;
            _specialProjectileLoaded = null;
        }
        #endregion

        #region API
        private void LoadProjectiles()
        {
            int size = _loadingProjectiles.Count;
            for (int i = 0; i < size; i++)
            {
                int id = _loadingProjectiles[i];
                // Requests every queued ID; each leaves the queue in OnProjectileLoaded when its
                // prefab arrives.
                _visualDataService.LoadProjectile(id, _projectileLoaded);
            }
        }

        private void LoadSpecialWeapons()
        {
            List<WeaponVisualData> weapons = _visualDataService.GetSpecialWeapons();
            int size = weapons.Count;
            for (int i = 0; i < size; i++)
            {
                WeaponVisualData data = weapons[i];
                int weaponID = data.ID;
                // Skips weapons with no projectile and IDs that already have a pool. These IDs are
                // never queued, so a repeated request before the first load finishes is not
                // filtered.
                if (data.Projectile != null && 
                    !_projectileDepot.Contains(weaponID))
                {
                    _visualDataService.LoadProjectile(weaponID, _specialProjectileLoaded);
                }
            }
        }

        /// <summary>
        /// Spawns a projectile via an entity.
        /// </summary>
        public ProjectileFacade Spawn(INetworkedEntity entity)
        {
            ProjectileFacade projectileFacade = null;

            if (entity is ProjectileEntity projectileEntity)
            {
                int id = projectileEntity.VisualID;
                // Returns null for an entity that is not a ProjectileEntity; otherwise the depot
                // picks the pool keyed by the entity's visual ID.
                projectileFacade = _projectileDepot.Spawn(id);
            }

            return projectileFacade;
        }

        public void AddProjectileEntity(INetworkedEntity entity)
        {
            if (entity is ProjectileEntity projectileEntity)
            {
                int weaponID = projectileEntity.VisualID;
                // On-demand load for a projectile seen on the network. IDs of 0 or below and IDs
                // that already have a pool are skipped, and the ID is not added to the loading
                // queue.
                if (weaponID > 0 && !_projectileDepot.Contains(weaponID))
                {
                    Weapon info = projectileEntity.WeaponInfo;
                    WeaponVisualData data = _visualDataService.GetWeapon(weaponID);
                    if (data != null)
                    {
                        _visualDataService.LoadProjectile(weaponID, OnProjectileLoaded);
                    }
                    else
                    {
                        _logger.LogError("No visual data found for weapon ID: {0}", weaponID);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the registry.
        /// </summary>
        internal void Clear()
        {
            // Releases the visual data for every ID that has a pool before the depot itself is
            // emptied.
            foreach (var entry in _projectileDepot.Depot)
            {
                _visualDataService.ReleaseProjectile(entry.Key);
            }

            _projectileDepot.Clear();
            _loadingProjectiles.Clear();
        }

        /// <summary>
        /// Loads a projectile for use in the projectile pool.
        /// </summary>
        public void LoadProjectile(int weaponID)
        {
            // An ID already pooled or already queued is ignored, so the same weapon is requested
            // at most once until its load completes or Clear runs.
            if (!_projectileDepot.Contains(weaponID) &&
                !_loadingProjectiles.Contains(weaponID))
            {
                _loadingProjectiles.Add(weaponID);

                // Outside Gameplay the ID only waits in the queue; OnSceneChanged requests it on
                // entering Gameplay.
                if (_currentScene == SceneNames.Gameplay)
                {
                    _visualDataService.LoadProjectile(weaponID, OnProjectileLoaded);
                }
            }
        }
        #endregion

        #region Helpers
        private void OnLoadoutsChanged(int playerID, LoadoutInfo[] loadouts)
        {
            // For each loadout, both weapons are queued; a loadout with a null primary or
            // secondary weapon only queues the one that is present.
            int size = loadouts.Length;
            for (int i = 0; i < size; i++)
            {
                LoadoutInfo info = loadouts[i];

                Weapon primaryWeapon = info.PrimaryWeapon;
                Weapon secondaryWeapon = info.SecondaryWeapon;
     
                if (primaryWeapon != null)
                {
                    LoadProjectile(primaryWeapon.ID);
                }

                if (secondaryWeapon != null)
                {
                    LoadProjectile(secondaryWeapon.ID);
                }
            }
        }

        private void OnProjectileLoaded(int id, ProjectileFacade projectilePrefab)
        {
            // Takes the ID out of the queue before its pool is added, so LoadProjectile no longer
            // sees it as pending.
            _loadingProjectiles.Remove(id);

            // Adds a pool of 10 projectiles for this ID from the loaded prefab.
            _projectileDepot.AddFactory(id, projectilePrefab, DefaultProjectilePoolSize);
        }

        private void OnSpecialWeaponProjectileLoaded(int weaponID, ProjectileFacade projectileFacade)
        {
            // Leaves the loading queue untouched because special weapon loads are never queued.
            _projectileDepot.AddFactory(weaponID, projectileFacade, SpecialWeaponprojectilePoolSize);
        }

        private void OnSceneChanged(string oldScene, string newScene)
        {
            // The scene name is stored on every change so LoadProjectile can tell whether Gameplay
            // is current.
            _currentScene = newScene;
            if (SceneNames.Gameplay == _currentScene)
            {
                // Queued IDs are requested first, then special weapons that have a projectile and
                // no pool yet.
                LoadProjectiles();
                LoadSpecialWeapons();
            }
        }
        #endregion
    }
}
