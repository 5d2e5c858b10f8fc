/*
 * Checks that the static FrameLoop drives tickables registered with a container's ITicker. Each
 * frame must run fixed, variable, tick and late callbacks in that order. The variable callback is
 * skipped when ConditionalRate is false. Removing a tickable during its own callback must not skip
 * the next one. A disposed ticker that is garbage-collected later must not stop a newer one.
 * Tickables a container builds are registered automatically and removed when the container is
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SYBEVAN.DependencyInjection.Containers;
using SYBEVAN.Tickers;
using UnityEngine;
using Xunit;

namespace Game.Tests.Foundation
{
    /// <summary>
    /// Every class in the "Engine" collection runs one after another. This matters because
    /// FrameLoop is static and shared by all of them.
    /// </summary>
    [Collection("Engine")]
    public sealed class TickerTests : IDisposable
    {
        /// <summary>
        /// A new one is created for each test and disposed in Dispose.
        /// </summary>
        private readonly EngineState _engine = new EngineState();

        public void Dispose() => _engine.Dispose();

        private sealed class Everything : ITickable, IFixedTickable, ILateTickable, IVariableTickable
        {
            public readonly List<string> Calls = new List<string>();
            /// <summary>
            /// Settable so the order test can switch variable ticks off between frames.
            /// </summary>
            public bool ConditionalRate { get; set; } = true;
            public void Tick() => Calls.Add("tick");
            public void FixedTick() => Calls.Add("fixed");
            public void LateTick() => Calls.Add("late");
            public void VariableTick() => Calls.Add("variable");
        }

        private sealed class Variable : IVariableTickable
        {
            public Action Ticked;
            public bool ConditionalRate => true;
            public void VariableTick() => Ticked();
        }

        [Fact]
        public void AVariableTickableThatRemovesItselfDoesNotSkipTheNext()
        {
            var container = new Container();
            ITicker ticker = container.Get<ITicker>();
            var calls = new List<string>();
            var first = new Variable();
            var second = new Variable { Ticked = () => calls.Add("second") };
            // The first tickable removes itself during its own callback. The expected list still
            // holds "second".
            first.Ticked = () => { calls.Add("first"); ticker.Remove(first); };
            ticker.Add(first);
            ticker.Add(second);

            FrameLoop.RunFrame(0.02f);

            Assert.Equal(new[] { "first", "second" }, calls);
        }

        /// <summary>
        /// NoInlining keeps the temporary Container inside this method's frame, so no reference to
        /// it stays in the test method when GC.Collect runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void BuildAndDisposeTickers() => new Container().DisposeTickers();

        [Fact]
        public void ADisposedTickerCollectedLaterLeavesTheNextTickerRunning()
        {
            BuildAndDisposeTickers();
            ITicker ticker = new Container().Get<ITicker>();
            // Forces collection and finalizers before the new ticker is used. This makes any
            // cleanup of the disposed ticker happen during this test.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            var everything = new Everything();
            ticker.Add(everything);

            FrameLoop.RunFrame(0.02f);

            Assert.Contains("tick", everything.Calls);
        }

        [Fact]
        public void TheFrameLoopDrivesEveryKindOfTick()
        {
            var container = new Container();
            ITicker ticker = container.Get<ITicker>();
            var everything = new Everything();
            ticker.Add(everything);

            FrameLoop.RunFrame(0.02f);
            // With a 0.02 step, one call is expected per kind, in this order.
            Assert.Equal(new[] { "fixed", "variable", "tick", "late" }, everything.Calls);

            everything.Calls.Clear();
            everything.ConditionalRate = false;
            FrameLoop.RunFrame(0.02f);
            // Setting ConditionalRate to false drops only the "variable" entry.
            Assert.Equal(new[] { "fixed", "tick", "late" }, everything.Calls);

            everything.Calls.Clear();
            ticker.Remove(everything);
            FrameLoop.RunFrame(0.02f);
            Assert.Empty(everything.Calls);
        }

        [Fact]
        public void ContainerRegistersTheTickablesItBuildsAndRemovesThemOnDispose()
        {
            var container = new Container();
            // There is no explicit ticker.Add. The tick seen after RunFrame comes from the
            // container registering the singleton it built.
            container.Bind<Everything>().AsSingle<Everything>();
            var everything = container.Get<Everything>();

            FrameLoop.RunFrame(0.01f);
            Assert.Contains("tick", everything.Calls);

            everything.Calls.Clear();
            container.Dispose();
            FrameLoop.RunFrame(0.01f);
            Assert.Empty(everything.Calls);
        }
    }
}
