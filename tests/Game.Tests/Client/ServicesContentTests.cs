using System;
using System.IO;
using Backend;
using Game.Tests.Foundation;
using Source.Core.AssetBundleServices;
using Source.Core.Settings;
using Source.Core.StorageServices;
using Source.Core.WebServices.Payloads.Authentication;
using Source.Game.Settings;
using SYBEVAN.DependencyInjection;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.Logging;
using UnityEngine;
using Xunit;

namespace Game.Tests.Client
{
    /// <summary>
    /// The content the boot loads: the platform's asset bundle and its content sizes from the
    /// CDN of the backend stand-in, as the shipped CDN folder and client manifest hold them.
    /// </summary>
    [Collection("Engine")]
    public sealed class ServicesContentTests : IDisposable
    {
        private readonly EngineState _engine = new EngineState();
        private readonly Container _container = new Container();
        private readonly BackendServer _backend = new BackendServer(0, null);

        public void Dispose()
        {
            _backend.Dispose();
            _engine.Dispose();
        }

        /// <summary>
        /// Walks up the parent folders from the test output until one holds Game.csproj, the root
        /// that the shipped CDN paths are joined to.
        /// </summary>
        private static string Root()
        {
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Game.csproj")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }

        /// <summary>
        /// Starts the backend stand-in on the given CDN folder and runs the service's Initialize for
        /// the Linux platform until it has loaded or failed.
        /// </summary>
        private IAssetBundleService InitializeBundles(string contentFolder)
        {
            _backend.ContentFolder = contentFolder;
            _backend.Start();
            string cdn = _backend.URL + "/cdn/";
            // The same CDN URL goes into both the API settings and the Initialize call below.
            var settings = new APISettings(cdn, "StaticData.dat", _backend.URL, _backend.URL, "v1", 1, AuthenticationType.Standard);
            // Storage uses the test's data folder for both of its paths, and this is where the
            // kept platform bundle is looked for afterwards.
            var storage = new StorageService(_engine.DataFolder, _engine.DataFolder);

            _container.Bind<ISBMLog>().AsSingle<ISBMLog>(new RecordingLog());
            _container.Bind<BuildSettings>().AsSingle(new BuildSettings(new RealTimeServerSettings(), null, settings, null, null, null, null));
            _container.Bind<ICoroutine>().AsSingle<ICoroutine>(new GameObject("Coroutines").AddComponent<CoroutineStarter>());
            _container.Bind<InternetReachabilityVerifier>().AsSingle(new GameObject("Reachability").AddComponent<InternetReachabilityVerifier>());
            _container.Bind<IStorageService>().AsSingle<IStorageService>(storage);
            // The resource settings are loaded from the project's Resources and passed to the
            // service as an extra constructor argument, alongside the services bound above.
            var resourceSettings = Resources.Load<ResourceSettings>("Settings/ResourceSettings");
            _container.Bind<IAssetBundleService>().AsSingle<AssetBundleService>().WithArguments(resourceSettings);
            IAssetBundleService bundles = _container.Get<IAssetBundleService>();
            ClientManifest manifest = Resources.Load<ClientManifest>(ClientManifest.ClientManifestLocation);
            Assert.NotNull(manifest);

            // Initialize is a coroutine, so it only advances as engine frames run in the loop
            // below.
            _container.Get<ICoroutine>().StartCoroutine(bundles.Initialize("Linux", cdn, manifest));

            var clock = System.Diagnostics.Stopwatch.StartNew();
            // Each pass runs one frame and sleeps 5 ms. The loop stops once the service has loaded
            // or failed, or after 10 seconds; a stuck load returns with both flags false, and the
            // test's asserts report it.
            while (!bundles.Loaded && !bundles.HasFailed && clock.ElapsedMilliseconds < 10000)
            {
                FrameLoop.RunFrame();
                System.Threading.Thread.Sleep(5);
            }
            return bundles;
        }

        [Fact]
        public void AssetBundleServiceLoadsThePlatformBundleFromTheCDN()
        {
            IAssetBundleService bundles = InitializeBundles(Path.Combine(Root(), "004_Source/src/Resources/CDN"));

            Assert.True(bundles.Loaded, "the bundles did not load");
            Assert.False(bundles.HasFailed);
            // Both the platform bundle and its content sizes file must have been fetched from the
            // CDN.
            Assert.Contains("GET /cdn/Linux/Linux", _backend.Requests);
            Assert.Contains("GET /cdn/Linux/Contents.json", _backend.Requests);
            // The platform bundle is kept for offline starts.
            Assert.True(File.Exists(Path.Combine(_engine.DataFolder, "Linux")) || Directory.GetFiles(_engine.DataFolder, "Linux", SearchOption.AllDirectories).Length > 0);
        }

        [Fact]
        public void AssetBundleServiceFailsWhenTheCDNLacksThePlatformBundle()
        {
            // The CDN serves the content sizes but not the platform bundle, whose manifest the
            // service needs to know what else to load.
            string content = Path.Combine(_engine.DataFolder, "cdn");
            // Only Contents.json is copied into the Linux folder, and no platform bundle file is
            // placed there.
            Directory.CreateDirectory(Path.Combine(content, "Linux"));
            File.Copy(Path.Combine(Root(), "004_Source/src/Resources/CDN/Linux/Contents.json"), Path.Combine(content, "Linux", "Contents.json"));

            IAssetBundleService bundles = InitializeBundles(content);

            // The platform bundle is still requested, and its absence from the CDN is what makes
            // the service report a failure.
            Assert.True(bundles.HasFailed, "a missing platform bundle was not reported as a failure");
            Assert.Contains("GET /cdn/Linux/Linux", _backend.Requests);
        }
    }
}
