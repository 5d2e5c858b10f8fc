/*
 * Tests for the signal types with zero to four arguments. Listeners added by Register, or by Event
 * for the four-argument signal, are each called once per Fire and stop being called after
 * UnRegister or -=. A listener that unregisters itself while the signal is firing must not make
 * the next listener get skipped. Listeners run in the order they were registered. After Dispose,
 * Fire calls nothing, even for listeners registered later.
 */
using System.Collections.Generic;
using SYBEVAN.DependencyInjection.Signals;
using Xunit;

namespace Game.Tests.Foundation
{
    public sealed class SignalTests
    {
        /// <summary>
        /// Each arity needs a concrete subclass before it can be constructed; these private sealed
        /// ones exist only for the tests.
        /// </summary>
        private sealed class Ping : Signal { }
        private sealed class Hit : Signal<int> { }
        private sealed class Move : Signal<int, int> { }
        private sealed class Chat : Signal<int, string, bool> { }
        private sealed class Score : Signal<int, int, string, float> { }

        [Fact]
        public void SignalsWithZeroToFourArgumentsCallRegisteredListenersUntilUnregistered()
        {
            var calls = new List<string>();
            System.Action ping = () => calls.Add("ping");
            System.Action<int> hit = a => calls.Add("hit " + a);
            System.Action<int, int> move = (a, b) => calls.Add("move " + a + b);
            System.Action<int, string, bool> chat = (a, b, c) => calls.Add("chat " + a + b + c);
            System.Action<int, int, string, float> score = (a, b, c, d) => calls.Add("score " + a + b + c + d);
            var s0 = new Ping(); var s1 = new Hit(); var s2 = new Move(); var s3 = new Chat(); var s4 = new Score();
            // The four-argument signal subscribes through its Event with +=, so both subscription
            // routes are checked by one Fire sequence.
            s0.Register(ping); s1.Register(hit); s2.Register(move); s3.Register(chat); s4.Event += score;

            s0.Fire(); s1.Fire(1); s2.Fire(1, 2); s3.Fire(1, "a", true); s4.Fire(1, 2, "b", 3f);

            // String concatenation runs left to right, so "move " + 1 + 2 gives "move 12", not a
            // sum. The bool true prints as "True".
            Assert.Equal(new[] { "ping", "hit 1", "move 12", "chat 1aTrue", "score 12b3" }, calls);

            calls.Clear();
            s0.UnRegister(ping); s1.UnRegister(hit); s2.UnRegister(move); s3.UnRegister(chat); s4.Event -= score;
            s0.Fire(); s1.Fire(1); s2.Fire(1, 2); s3.Fire(1, "a", true); s4.Fire(1, 2, "b", 3f);

            Assert.Empty(calls);
        }

        [Fact]
        public void AListenerThatUnregistersItselfDuringFireDoesNotSkipTheNext()
        {
            var calls = new List<int>();
            var signal = new Hit();
            // The variable is declared null first so the lambda can refer to itself when it calls
            // UnRegister.
            System.Action<int> once = null;
            once = a => { calls.Add(1); signal.UnRegister(once); };
            signal.Register(once);
            signal.Register(a => calls.Add(2));

            signal.Fire(0);
            signal.Fire(0);

            // On the first Fire both listeners run (1, 2). On the second, only the remaining one
            // runs (2).
            Assert.Equal(new[] { 1, 2, 2 }, calls);
        }

        [Fact]
        public void ListenersRunInOrderAndDisposeSilencesTheSignal()
        {
            var calls = new List<int>();
            var signal = new Hit();
            signal.Register(a => calls.Add(1));
            signal.Register(a => calls.Add(2));

            signal.Fire(0);
            signal.Dispose();
            signal.Fire(0);
            // The listener is registered after Dispose, and the expected list holds no 3, so it is
            // never called.
            signal.Register(a => calls.Add(3));
            signal.Fire(0);

            Assert.Equal(new[] { 1, 2 }, calls);
        }
    }
}
