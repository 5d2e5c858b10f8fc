/*
 * Builds folder paths under Unity's persistent data path; GetLogFolder appends "Log" to an
 * override root when one is given.
 */
using System.IO;
using UnityEngine;

namespace SYBEVAN.IO
{
	public static class FilePaths
	{
		private const string LogFolder = "Log";

		public static string GetGameRootFolder()
		{
			return Application.persistentDataPath;
		}

		public static string GetLogFolder(string overridePath = "")
		{
			return Path.Combine(!string.IsNullOrEmpty(overridePath) ? overridePath : GetGameRootFolder(), LogFolder);
		}
	}
}
