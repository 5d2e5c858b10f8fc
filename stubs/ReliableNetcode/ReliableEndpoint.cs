// Small working replacement for ReliableNetcode's ReliableEndpoint (the library is not served by NuGet): message channels over an unreliable packet transport.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ReliableNetcode
{
    /// <summary>
    /// Packets are [channel][kind][sequence, 2 bytes][message]. Reliable channels keep each message
    /// until the other end acknowledges it and resend it from Update; the ordered one delivers in
    /// sequence. The caller moves packets: TransmitCallback sends one, ReceivePacket takes one in,
    /// ReceiveCallback gets each delivered message. Callbacks run outside the endpoint's lock.
    /// </summary>
    public sealed class ReliableEndpoint
    {
        private const byte KIND_MESSAGE = 0;
        private const byte KIND_ACK = 1;
        private const int HEADER_BYTES = 4;
        private const double RESEND_SECONDS = 0.1;
        private const int RECEIVED_WINDOW = 1024;
        private const int LOSS_WINDOW = 256;

        private struct Outgoing
        {
            public byte[] Packet;
            public double LastSendTime;
        }

        private sealed class Channel
        {
            public ushort NextSendSequence;
            public Dictionary<ushort, Outgoing> Unacked = new Dictionary<ushort, Outgoing>();
            public HashSet<ushort> Received = new HashSet<ushort>();
            public Queue<ushort> ReceivedOrder = new Queue<ushort>();
            public ushort NextDeliverSequence;
            public Dictionary<ushort, byte[]> Held = new Dictionary<ushort, byte[]>();
            public bool AnyDelivered;
            public ushort LastDelivered;
        }

        private Channel[] _channels;
        private object _lock = new object();
        private Stopwatch _clock = Stopwatch.StartNew();
        private Queue<bool> _sendHistory = new Queue<bool>();
        private int _resendsInHistory;

        public Action<byte[], int> TransmitCallback;
        public Action<byte[], int> ReceiveCallback;

        public ReliableEndpoint()
        {
            _channels = new Channel[Enum.GetValues(typeof(QosType)).Length];
            for (int i = 0; i < _channels.Length; i++)
                _channels[i] = new Channel();
        }

        /// <summary>
        /// Share of recent reliable packets that had to be sent again, 0 to 1.
        /// </summary>
        public float PacketLoss
        {
            get
            {
                lock (_lock)
                {
                    if (_sendHistory.Count == 0) { return 0f; }
                    return (float)_resendsInHistory / _sendHistory.Count;
                }
            }
        }

        public void SendMessage(byte[] buffer, int length, QosType qos)
        {
            if (buffer == null) { throw new ArgumentNullException("buffer"); }
            if (length < 0 || length > buffer.Length) { throw new ArgumentOutOfRangeException("length"); }

            byte[] packet;
            lock (_lock)
            {
                Channel channel = _channels[(int)qos];
                ushort sequence = channel.NextSendSequence++;
                packet = new byte[HEADER_BYTES + length];
                packet[0] = (byte)qos;
                packet[1] = KIND_MESSAGE;
                packet[2] = (byte)(sequence & 0xff);
                packet[3] = (byte)(sequence >> 8);
                Buffer.BlockCopy(buffer, 0, packet, HEADER_BYTES, length);

                if (IsReliable(qos))
                {
                    channel.Unacked[sequence] = new Outgoing { Packet = packet, LastSendTime = _clock.Elapsed.TotalSeconds };
                    RecordSend(false);
                }
            }

            Transmit(packet);
            if (qos == QosType.SemiReliable)
                Transmit(packet);
        }

        public void ReceivePacket(byte[] buffer, int length)
        {
            if (buffer == null || length < HEADER_BYTES) { return; }

            int channelIndex = buffer[0];
            if (channelIndex >= _channels.Length) { return; }
            QosType qos = (QosType)channelIndex;
            ushort sequence = (ushort)(buffer[2] | (buffer[3] << 8));

            List<byte[]> deliver = null;
            byte[] ack = null;
            lock (_lock)
            {
                Channel channel = _channels[channelIndex];
                if (buffer[1] == KIND_ACK)
                {
                    channel.Unacked.Remove(sequence);
                    return;
                }
                if (buffer[1] != KIND_MESSAGE) { return; }

                byte[] message = new byte[length - HEADER_BYTES];
                Buffer.BlockCopy(buffer, HEADER_BYTES, message, 0, message.Length);

                // Each reliable message is acknowledged here with a packet of its own;
                // ReliableNetcode instead carries acknowledgements in the headers of the packets
                // it sends.
                if (IsReliable(qos))
                {
                    // Acknowledged every time, since an earlier ack may have been lost.
                    ack = new byte[] { (byte)qos, KIND_ACK, buffer[2], buffer[3] };
                }

                switch (qos)
                {
                    case QosType.Reliable:
                    case QosType.SemiReliable:
                        if (MarkReceived(channel, sequence))
                            deliver = new List<byte[]> { message };
                        break;

                    case QosType.ReliableOrdered:
                        if (IsNewerOrEqual(sequence, channel.NextDeliverSequence) && !channel.Held.ContainsKey(sequence))
                        {
                            channel.Held[sequence] = message;
                            deliver = new List<byte[]>();
                            byte[] next;
                            while (channel.Held.TryGetValue(channel.NextDeliverSequence, out next))
                            {
                                channel.Held.Remove(channel.NextDeliverSequence);
                                deliver.Add(next);
                                channel.NextDeliverSequence++;
                            }
                        }
                        break;

                    case QosType.SequencedOverOrdered:
                        if (!channel.AnyDelivered || IsNewer(sequence, channel.LastDelivered))
                        {
                            channel.AnyDelivered = true;
                            channel.LastDelivered = sequence;
                            deliver = new List<byte[]> { message };
                        }
                        break;

                    default:
                        deliver = new List<byte[]> { message };
                        break;
                }
            }

            if (ack != null)
                Transmit(ack);

            if (deliver != null && ReceiveCallback != null)
            {
                for (int i = 0; i < deliver.Count; i++)
                    ReceiveCallback(deliver[i], deliver[i].Length);
            }
        }

        /// <summary>
        /// Resends reliable messages not acknowledged within the resend interval.
        /// </summary>
        public void Update()
        {
            List<byte[]> resend = null;
            lock (_lock)
            {
                double now = _clock.Elapsed.TotalSeconds;
                for (int c = 0; c < _channels.Length; c++)
                {
                    Channel channel = _channels[c];
                    if (channel.Unacked.Count == 0) { continue; }

                    List<ushort> due = null;
                    foreach (KeyValuePair<ushort, Outgoing> pair in channel.Unacked)
                    {
                        if (now - pair.Value.LastSendTime >= RESEND_SECONDS)
                        {
                            if (due == null) { due = new List<ushort>(); }
                            due.Add(pair.Key);
                        }
                    }
                    if (due == null) { continue; }

                    for (int i = 0; i < due.Count; i++)
                    {
                        Outgoing outgoing = channel.Unacked[due[i]];
                        outgoing.LastSendTime = now;
                        channel.Unacked[due[i]] = outgoing;
                        if (resend == null) { resend = new List<byte[]>(); }
                        resend.Add(outgoing.Packet);
                        RecordSend(true);
                    }
                }
            }

            if (resend != null)
            {
                for (int i = 0; i < resend.Count; i++)
                    Transmit(resend[i]);
            }
        }

        private void Transmit(byte[] packet)
        {
            TransmitCallback?.Invoke(packet, packet.Length);
        }

        private void RecordSend(bool resend)
        {
            _sendHistory.Enqueue(resend);
            if (resend) { _resendsInHistory++; }
            while (_sendHistory.Count > LOSS_WINDOW)
            {
                if (_sendHistory.Dequeue()) { _resendsInHistory--; }
            }
        }

        private static bool IsReliable(QosType qos)
        {
            return qos == QosType.Reliable || qos == QosType.ReliableOrdered;
        }

        /// <summary>
        /// True the first time a sequence arrives; remembers the last RECEIVED_WINDOW sequences.
        /// </summary>
        private static bool MarkReceived(Channel channel, ushort sequence)
        {
            if (!channel.Received.Add(sequence)) { return false; }
            channel.ReceivedOrder.Enqueue(sequence);
            if (channel.ReceivedOrder.Count > RECEIVED_WINDOW)
                channel.Received.Remove(channel.ReceivedOrder.Dequeue());
            return true;
        }

        private static bool IsNewer(ushort lhs, ushort rhs)
        {
            return ((lhs > rhs) && (lhs - rhs <= 32768)) || ((lhs < rhs) && (rhs - lhs > 32768));
        }

        private static bool IsNewerOrEqual(ushort lhs, ushort rhs)
        {
            return lhs == rhs || IsNewer(lhs, rhs);
        }
    }
}
