/*
 * Drives a menu test scene from startup to its first screen. Initialize seeds the start-screen
 * context and the test menu system, then starts the API connection; the connect callback launches
 * a coroutine that initializes resources, visual data and asset bundles. Tick polls every frame
 * and, once visual data, the API connection and those services are all ready, fires the navigation
 * signals exactly once. The order matters because asset bundle setup needs the client manifest and
 * CDN location from the other services.
 */
using System.Collections;
using Source.Core.AssetBundleServices;
using Source.Core.ResourceServices;
using Source.Core.Util;
using SYBEVAN;
using SYBEVAN.DependencyInjection;
using SYBEVAN.Tickers;
using Source.Core.WebServices;
using Source.Core.WebServices.Responses;
using Source.Game.Data;
using Source.Game.UI.Menus;
using Source.Game.UI.OmniMenu;
using Source.Game.UI.Signals;
using UnityEngine;

namespace Source.Test.UI
{
    public sealed class TestMenuBootLoader : SYBEVANBehaviour, IInitialize, ITickable
    {
        [SerializeField] private bool _showOmniMenu;
        [SerializeField] private ScreenId _startScreen;
        
        private StartScreenContext _startScreenContext;
        private RequestActiveMenuSignal _requestActiveMenuSignal;
        private IAPIService _apiService;
        private IVisualDataService _visualDataService;
        private IResourceService _resourceService;
        private NavSelectedSignal _navSelectedSignal;
        private TestMenuSystem _testMenuSystem;
        private IAssetBundleService _assetBundleService;

        /// <summary>
        /// Readiness latches checked in Tick; each goes from false to true once and is never reset.
        /// </summary>
        private bool _visualDataLoaded;
        private bool _apiConnected;
        private bool _navigated;
        private bool _servicesLoaded;
        
        [Inject]
        private StartScreenContext StartScreenContext
        {
            set => _startScreenContext = value;
        }

        [Inject]
        private RequestActiveMenuSignal RequestActiveMenuSignal
        {
            set => _requestActiveMenuSignal = value;
        }

        [Inject]
        private IAPIService ApiService
        {
            set => _apiService = value;
        }
        
        [Inject]
        private IVisualDataService VisualDataService
        {
            set => _visualDataService = value;
        }
        
        [Inject]
        private IResourceService ResourceService
        {
            set => _resourceService = value;
        }
        
        [Inject]
        public NavSelectedSignal NavSelectedSignal
        {
            set => _navSelectedSignal = value;
        }
        
        [Inject]
        private TestMenuSystem TestMenuSystem
        {
            set => _testMenuSystem = value;
        }
        
        [Inject]
        private IAssetBundleService AssetBundleService
        {
            set => _assetBundleService = value;
        }

        public void Initialize()
        {
            // The shared context is set to Home whatever _startScreen is. The inspector-chosen
            // screen goes to the test menu system and to the later push signal.
            if (_startScreenContext != null)
            {
                _startScreenContext.Screen = ScreenId.Home;
            }

            if (_testMenuSystem != null)
            {
                _testMenuSystem.SetInitialScreen(_startScreen);
            }

            _apiService.Connect(OnConnected);
        }
        
        /// <summary>
        /// Sets _servicesLoaded only after the asset bundle initialization has finished and one
        /// more frame has passed.
        /// </summary>
        private IEnumerator LoadPostServices()
        {
            _resourceService.Initialize();
            _visualDataService.LoadVisualDatas();
            
            // Wait for anything that needs other services.
            yield return _assetBundleService.Initialize(PlatformUtility.GetCurrentPlatformName(), _apiService.GetCDNLocation(), _resourceService.ClientManifest);
            yield return null;
            
            _servicesLoaded = true;
        }
        
        public void Tick()
        {
            // Visual data is polled rather than awaited, and the result is latched so later ticks
            // need not query the service again.
            if (!_visualDataLoaded && _visualDataService.Loaded)
            {
                _visualDataLoaded = true;
            }
            
            // _navigated is set first so the signals fire only once, even though Tick keeps
            // running.
            if (!_navigated && _visualDataLoaded && _apiConnected && _servicesLoaded)
            {
                _navigated = true;

                if (_navSelectedSignal != null && _showOmniMenu)
                {
                    _navSelectedSignal.Fire(OmniNav.GuidedPlay);
                }
                
                if (_requestActiveMenuSignal != null)
                {       
                    _requestActiveMenuSignal.Fire(ScreenTransitionType.Push, _startScreen);
                }
            }
        }

        private void OnConnected(Response response)
        {
            // A failed connection still loads the services, but _apiConnected stays false, so Tick
            // never navigates.
            if (response.Success)
            {
                _apiConnected = true;
            }
            
            StartCoroutine(LoadPostServices());
        }
    }
}
