using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using ReliableNetcode;

namespace Neon.Core
{
    /// <summary>
    /// Two jobs: a timer (Start/Stop) that raises OnTick on its own thread, which drives the
    /// server's endpoint updates; and, while Enabled, a queue that holds received packets back
    /// until PumpMessageQueue, on the pumping thread, with simulated latency, jitter, loss and
    /// duplication.
    /// </summary>
    public sealed class EndpointSimulator
    {
        private struct QueuedPacket
        {
            public ReliableEndpoint Endpoint;
            public byte[] Payload;
            public int Size;
            public double DeliverTime;
        }

        /// <summary>
        /// Milliseconds between two OnTick calls of the timer.
        /// </summary>
        public const int TICK_INTERVAL_MS = 10;

        private List<QueuedPacket> _queue = new List<QueuedPacket>();
        private List<QueuedPacket> _dueTemp = new List<QueuedPacket>();
        private Stopwatch _clock = Stopwatch.StartNew();
        private Random _random = new Random();
        private Thread _tickThread;
        private volatile bool _running;

        /// <summary>
        /// Raised by the timer every TICK_INTERVAL_MS while started.
        /// </summary>
        public event Action OnTick;

        /// <summary>
        /// When false, ReceivePacket callers hand packets straight on instead of queueing them.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>Delay added to every packet, in milliseconds.</summary>
        public int BaseLatency { get; set; }

        /// <summary>Random extra delay of up to this many milliseconds.</summary>
        public int PingJitter { get; set; }

        /// <summary>Percentage (0-100) of packets dropped.</summary>
        public int PacketLoss { get; set; }

        /// <summary>Percentage (0-100) of packets delivered twice.</summary>
        public int PacketDuplication { get; set; }

        public bool IsRunning { get { return _running; } }

        public void Start()
        {
            if (_running) { return; }

            _running = true;
            _tickThread = new Thread(TickLoop);
            _tickThread.IsBackground = true;
            _tickThread.Name = "EndpointSimulator";
            _tickThread.Start();
        }

        /// <summary>
        /// Stops the timer and waits for its thread, unless called from OnTick itself.
        /// </summary>
        public void Stop()
        {
            if (!_running) { return; }

            _running = false;
            if (_tickThread != null && _tickThread != Thread.CurrentThread)
                _tickThread.Join();
            _tickThread = null;
        }

        /// <summary>
        /// Queues a copy of the packet for endpoint; it is lost, delayed or doubled as set.
        /// </summary>
        public void EnqueueMessage(ReliableEndpoint endpoint, byte[] payload, int size)
        {
            lock (_queue)
            {
                if (PacketLoss > 0 && _random.Next(100) < PacketLoss) { return; }

                int copies = (PacketDuplication > 0 && _random.Next(100) < PacketDuplication) ? 2 : 1;
                for (int i = 0; i < copies; i++)
                {
                    byte[] copy = new byte[size];
                    Buffer.BlockCopy(payload, 0, copy, 0, size);

                    double delay = BaseLatency + (PingJitter > 0 ? _random.Next(PingJitter + 1) : 0);
                    _queue.Add(new QueuedPacket
                    {
                        Endpoint = endpoint,
                        Payload = copy,
                        Size = size,
                        DeliverTime = _clock.Elapsed.TotalMilliseconds + delay
                    });
                }
            }
        }

        /// <summary>
        /// Hands every packet whose time has come to its endpoint, oldest first.
        /// </summary>
        public void PumpMessageQueue()
        {
            double now = _clock.Elapsed.TotalMilliseconds;
            lock (_queue)
            {
                for (int i = 0; i < _queue.Count; i++)
                {
                    if (_queue[i].DeliverTime <= now)
                    {
                        _dueTemp.Add(_queue[i]);
                        _queue.RemoveAt(i);
                        i--;
                    }
                }
            }

            for (int i = 0; i < _dueTemp.Count; i++)
            {
                _dueTemp[i].Endpoint.ReceivePacket(_dueTemp[i].Payload, _dueTemp[i].Size);
            }
            _dueTemp.Clear();
        }

        private void TickLoop()
        {
            while (_running)
            {
                OnTick?.Invoke();
                Thread.Sleep(TICK_INTERVAL_MS);
            }
        }
    }
}
