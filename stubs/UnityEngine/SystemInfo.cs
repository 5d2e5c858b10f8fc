// Stand-in for Unity's SystemInfo (the engine is not served by any registry): a device identifier made once and kept in the data folder.
using System;
using System.IO;

namespace UnityEngine
{
	public static class SystemInfo
	{
		private const string DeviceIDFileName = "DeviceID";

		/// <summary>Stays the same for one data folder, as Unity's stays the same for one device.</summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				string path = Path.Combine(Application.persistentDataPath, DeviceIDFileName);
				if (File.Exists(path))
				{
					string stored = File.ReadAllText(path).Trim();
					if (stored.Length > 0) return stored;
				}
				string created = Guid.NewGuid().ToString("N");
				File.WriteAllText(path, created);
				return created;
			}
		}
	}
}
