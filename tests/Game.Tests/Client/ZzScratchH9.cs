using System;
using Com.LuisPedroFonseca.ProCamera2D;
using Game.Tests.Foundation;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests.Client
{
    [Collection("Engine")]
    public sealed class ZzScratchH9 : IDisposable
    {
        private readonly EngineState _engine = new EngineState();
        private readonly ITestOutputHelper _out;
        public ZzScratchH9(ITestOutputHelper o) { _out = o; }
        public void Dispose() => _engine.Dispose();

        [Fact]
        public void Scratch()
        {
            var go = new GameObject("Cam");
            go.tag = "MainCamera";
            go.transform.position = new Vector3(0, 0, -20);
            var cam = go.AddComponent<Camera>();
            var pc = go.AddComponent<ProCamera2D>();
            var b = go.AddComponent<ProCamera2DNumericBoundaries>();
            var shake = go.AddComponent<ProCamera2DShake>();
            b.LeftBoundary = -30; b.RightBoundary = 30; b.TopBoundary = 20; b.BottomBoundary = -20;
            var target = new GameObject("T").transform;
            target.position = new Vector3(5, 3, 0);
            pc.AddCameraTarget(target);
            FrameLoop.RunFrames(120);
            _out.WriteLine($"pos {go.transform.position} size {pc.ScreenSizeInWorldCoordinates}");
            target.position = new Vector3(100, 3, 0);
            FrameLoop.RunFrames(120);
            _out.WriteLine($"clamped pos {go.transform.position}");
            shake.Shake(0.5f, new Vector2(1, 1), 10, 0f, 0f, Vector3.zero, 0.1f, false);
            FrameLoop.RunFrames(3);
            _out.WriteLine($"shaking pos {go.transform.position}");
            FrameLoop.RunFrames(60);
            _out.WriteLine($"after shake {go.transform.position}");
            pc.UpdateScreenSize(5, 0.5f, EaseType.EaseOutQuint);
            FrameLoop.RunFrames(60);
            _out.WriteLine($"sized {pc.ScreenSizeInWorldCoordinates} pos {go.transform.position} main {Camera.main == cam}");
            var v = cam.WorldToScreenPoint(go.transform.position + new Vector3(0,0,20));
            _out.WriteLine($"center on screen {v}");
        }
    }
}
