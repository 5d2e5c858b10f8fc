using System;
using Game.Tests.Foundation;
using Host;
using SYBEVAN.DependencyInjection.Context;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests.Client
{
    [Collection("Engine")]
    public sealed class LooseScratch : IDisposable
    {
        private readonly EngineState _engine = new EngineState();
        private readonly ITestOutputHelper _out;
        public LooseScratch(ITestOutputHelper output) { _out = output; }
        public void Dispose() => _engine.Dispose();

        [Fact]
        public void Scratch()
        {
            using (var host = new GameHost(new HostOptions { Guest = false, MaxFrames = 10, DataFolder = _engine.DataFolder, Port = 45999 }))
            {
                try { var c = ProjectContext.ProjectContainer; }
                catch (Exception e) { _out.WriteLine(e.ToString()); throw; }
            }
        }
    }
}
