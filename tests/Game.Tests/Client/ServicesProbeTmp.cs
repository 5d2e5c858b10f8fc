using System;
using Game.Tests.Foundation;
using Host;
using Source.Core.Connectivity;
using Source.Core.Caches;
using Source.Core.FTUE;
using SYBEVAN.DependencyInjection.Context;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests.Client
{
    [Collection("Engine")]
    public sealed class ServicesProbeTmp : IDisposable
    {
        private readonly EngineState _engine = new EngineState();
        private readonly GameHost _host;
        private readonly ITestOutputHelper _out;

        public ServicesProbeTmp(ITestOutputHelper output)
        {
            _out = output;
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _host = new GameHost(new HostOptions { Guest = true, MaxFrames = 3000, DataFolder = _engine.DataFolder, Port = port });
            Assert.True(_host.Run(() => _host.LoadedScenes.Contains("Menus")), "the Menus scene was not reached: " + _host.BootDescription);
        }

        public void Dispose()
        {
            _host.Dispose();
            _engine.Dispose();
        }

        [Fact]
        public void Probe()
        {
            var errors = new System.Collections.Generic.List<string>();
            Application.logMessageReceived += (c, s, t) => { if (t == LogType.Exception || t == LogType.Error) errors.Add(c + "\n" + s); };
            var ftue = ProjectContext.ProjectContainer.Get<FTUEService>();
            Assert.True(ProjectContext.ProjectContainer.Get<ServerTime>().TryGetServerTime(out long now));
            PlayerPrefs.SetString("FTUECheckpointSaveTime", now.ToString());
            PlayerPrefs.SetInt("FTUECheckpointStep", (int)FTUEStepIndex.GoToArmoryStep);
            ftue.Start();
            var loader = ProjectContext.ProjectContainer.Get<Source.Core.Scenes.ISceneLoader>(); _host.Run(() => !loader.IsLoading); _out.WriteLine("menus loads " + _host.LoadedScenes.FindAll(s => s == "Menus").Count);
            _out.WriteLine("step " + ftue.CurrentStepIndex);
            try { ftue.CompleteStep(); } catch (Exception e) { _out.WriteLine(e.ToString()); }
            int f = _host.Frame;
            _host.Run(() => _host.Frame > f + 120);
            _out.WriteLine("step " + ftue.CurrentStepIndex + " timer " + ftue.StepTimer + " udt " + Time.unscaledDeltaTime);
            foreach (var e in errors) _out.WriteLine(e);
        }
    }
}
