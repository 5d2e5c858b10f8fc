/*
 * Keeps three per-message-type counters: bytes in the current frame, bytes since Start and
 * messages since Start, plus optional display names for the types. Start must run first. Until
 * then, and after Stop, BeginFrame and CaptureMessage return at once, though the getters still
 * report the last counts. All three counter dictionaries share the lock taken on _totalBytes,
 * while the name map has its own lock, so naming and counting never wait on each other.
 */
using System.Collections.Generic;

namespace Neon.Core
{
    /// <summary>
    /// Counts the messages and bytes of each message type, for the current frame and since Start.
    /// </summary>
    public sealed class NetworkMonitor
    {
        private string _name;
        private bool _running;
        private Dictionary<ushort, string> _names = new Dictionary<ushort, string>();
        /// <summary>
        /// This dictionary and the two below are guarded by the lock taken on _totalBytes.
        /// </summary>
        private Dictionary<ushort, long> _frameBytes = new Dictionary<ushort, long>();
        private Dictionary<ushort, long> _totalBytes = new Dictionary<ushort, long>();
        private Dictionary<ushort, long> _totalMessages = new Dictionary<ushort, long>();

        public NetworkMonitor(string name)
        {
            _name = name;
        }

        public string Name { get { return _name; } }

        public bool IsRunning { get { return _running; } }

        public int FrameCount { get; private set; }

        public void DefineName(ushort messageType, string name)
        {
            lock (_names)
                _names[messageType] = name;
        }

        public string GetName(ushort messageType)
        {
            string name;
            lock (_names)
            {
                if (_names.TryGetValue(messageType, out name)) { return name; }
            }
            // A type with no DefineName entry reports its number, so type 3 reads as "3".
            return messageType.ToString();
        }

        /// <summary>
        /// Clears the counts and starts counting.
        /// </summary>
        public void Start()
        {
            lock (_totalBytes)
            {
                _frameBytes.Clear();
                _totalBytes.Clear();
                _totalMessages.Clear();
                FrameCount = 0;
                _running = true;
            }
        }

        public void Stop()
        {
            _running = false;
        }

        /// <summary>
        /// Starts a new frame; the per-frame counts begin again at zero.
        /// </summary>
        public void BeginFrame()
        {
            if (!_running) { return; }
            lock (_totalBytes)
            {
                _frameBytes.Clear();
                // FrameCount counts the BeginFrame calls since Start, so the first frame is 1.
                FrameCount++;
            }
        }

        public void CaptureMessage(ushort messageType, int bytes)
        {
            if (!_running) { return; }
            lock (_totalBytes)
            {
                long count;
                // TryGetValue leaves count at 0 for an unseen type, so each counter starts from
                // zero. Two 100-byte messages of one type in a frame give 200 frame bytes, 200
                // total bytes and 2 messages; after the next BeginFrame the frame bytes read 0
                // while the totals stay.
                _frameBytes.TryGetValue(messageType, out count);
                _frameBytes[messageType] = count + bytes;
                _totalBytes.TryGetValue(messageType, out count);
                _totalBytes[messageType] = count + bytes;
                _totalMessages.TryGetValue(messageType, out count);
                _totalMessages[messageType] = count + 1;
            }
        }

        public long GetFrameBytes(ushort messageType)
        {
            long count;
            lock (_totalBytes)
                _frameBytes.TryGetValue(messageType, out count);
            // A type with no captured messages returns 0.
            return count;
        }

        public long GetTotalBytes(ushort messageType)
        {
            long count;
            lock (_totalBytes)
                _totalBytes.TryGetValue(messageType, out count);
            return count;
        }

        public long GetTotalMessages(ushort messageType)
        {
            long count;
            lock (_totalBytes)
                _totalMessages.TryGetValue(messageType, out count);
            return count;
        }
    }
}
