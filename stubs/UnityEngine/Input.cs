// Stand-in for Unity's Input (the engine is not served by any registry): reads a state that the host and tests set (keys, mouse buttons and position, axes, touches); a key or button counts as pressed down or released on the first frame that reads it after the change.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		private static readonly object _lock = new object();
		private static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
		private static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
		private static readonly List<Touch> _touches = new List<Touch>();
		private static HashSet<KeyCode> _current = new HashSet<KeyCode>();
		private static HashSet<KeyCode> _previous = new HashSet<KeyCode>();
		private static int _frame = -1;
		private static Vector3 _mousePosition;
		private static string[] _joystickNames = new string[0];

		public static Vector3 mousePosition
		{
			get { lock (_lock) { return _mousePosition; } }
		}

		public static int touchCount
		{
			get { lock (_lock) { return _touches.Count; } }
		}

		public static Touch[] touches
		{
			get { lock (_lock) { return _touches.ToArray(); } }
		}

		public static bool anyKeyDown
		{
			get
			{
				lock (_lock)
				{
					Roll();
					foreach (KeyCode key in _current)
					{
						if (!_previous.Contains(key))
						{
							return true;
						}
					}
					return false;
				}
			}
		}

		public static string[] GetJoystickNames()
		{
			lock (_lock) { return (string[])_joystickNames.Clone(); }
		}

		public static Touch GetTouch(int index)
		{
			lock (_lock) { return _touches[index]; }
		}

		public static bool GetKey(KeyCode key)
		{
			lock (_lock) { Roll(); return _current.Contains(key); }
		}

		public static bool GetKeyDown(KeyCode key)
		{
			lock (_lock) { Roll(); return _current.Contains(key) && !_previous.Contains(key); }
		}

		public static bool GetKeyUp(KeyCode key)
		{
			lock (_lock) { Roll(); return !_current.Contains(key) && _previous.Contains(key); }
		}

		public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);

		public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

		public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

		public static float GetAxis(string axisName)
		{
			lock (_lock) { return _axes.TryGetValue(axisName, out float value) ? value : 0f; }
		}

		// The state the host and the tests set
		// ------------------------------------
		public static void SetKey(KeyCode key, bool held)
		{
			lock (_lock)
			{
				if (held) _held.Add(key);
				else _held.Remove(key);
			}
		}

		public static void SetMouseButton(int button, bool held) => SetKey(KeyCode.Mouse0 + button, held);

		public static void SetMousePosition(Vector3 position)
		{
			lock (_lock) { _mousePosition = position; }
		}

		public static void SetAxis(string axisName, float value)
		{
			lock (_lock) { _axes[axisName] = value; }
		}

		public static void SetTouches(params Touch[] touches)
		{
			lock (_lock)
			{
				_touches.Clear();
				_touches.AddRange(touches);
			}
		}

		public static void SetJoystickNames(params string[] names)
		{
			lock (_lock) { _joystickNames = (string[])names.Clone(); }
		}

		/// <summary>
		/// Releases everything.
		/// </summary>
		public static void ResetState()
		{
			lock (_lock)
			{
				_held.Clear();
				_axes.Clear();
				_touches.Clear();
				_current.Clear();
				_previous.Clear();
				_mousePosition = Vector3.zero;
				_joystickNames = new string[0];
				_frame = -1;
			}
		}

		/// <summary>
		/// On the first read of a frame the held keys become this frame's, and the last ones the previous frame's.
		/// </summary>
		private static void Roll()
		{
			if (_frame != Time.frameCount)
			{
				_frame = Time.frameCount;
				HashSet<KeyCode> previous = _previous;
				_previous = _current;
				previous.Clear();
				previous.UnionWith(_held);
				_current = previous;
			}
		}
	}
}
