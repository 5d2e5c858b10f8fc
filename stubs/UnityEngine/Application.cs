// Stand-in for Unity's Application (the engine is not served by any registry): paths in a folder of the working directory, the platform this runs on, quit and the log event.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		private static string _root;
		private static readonly List<string> _openedUrls = new List<string>();

		public static event LogCallback logMessageReceived;

		/// <summary>Folder holding the player's data; defaults to "AppData" under the working directory.</summary>
		private static string Root => _root ?? Path.Combine(Directory.GetCurrentDirectory(), "AppData");

		internal static void SetRoot(string path) => _root = path;

		public static string persistentDataPath => EnsureFolder(Path.Combine(Root, "Persistent"));

		public static string dataPath => Path.Combine(Root, "Assets");

		public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

		public static RuntimePlatform platform
		{
			get
			{
				if (System.OperatingSystem.IsWindows()) return RuntimePlatform.WindowsPlayer;
				if (System.OperatingSystem.IsMacOS()) return RuntimePlatform.OSXPlayer;
				return RuntimePlatform.LinuxPlayer;
			}
		}

		public static bool isEditor => false;

		public static bool isPlaying => true;

		public static string version { get; set; } = "1.0.0";

		public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

		public static int targetFrameRate { get; set; } = -1;

		/// <summary>URLs that OpenURL was asked to open (there is no browser here).</summary>
		public static IReadOnlyList<string> OpenedUrls => _openedUrls;

		public static void OpenURL(string url)
		{
			_openedUrls.Add(url);
			Debug.Log("Application.OpenURL: " + url);
		}

		/// <summary>Sends OnApplicationQuit to every behaviour and tells the frame loop's driver to stop (FrameLoop.QuitRequested).</summary>
		public static void Quit()
		{
			FrameLoop.SendToAll("OnApplicationQuit");
			FrameLoop.QuitRequested = true;
		}

		internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
		{
			logMessageReceived?.Invoke(condition, stackTrace, type);
		}

		internal static void Reset()
		{
			_root = null;
			_openedUrls.Clear();
			logMessageReceived = null;
			targetFrameRate = -1;
			version = "1.0.0";
		}

		private static string EnsureFolder(string path)
		{
			Directory.CreateDirectory(path);
			return path;
		}
	}
}
