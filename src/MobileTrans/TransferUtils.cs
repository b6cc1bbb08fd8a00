using System;
using System.IO;
using System.Text.RegularExpressions;
using ZALRELIN.Device;

namespace MobileTrans
{
	/// <summary>
	/// Small helpers of the transfer: text comparison, file names and paths on the phones, folders.
	/// </summary>
	public static class TransferUtils
	{
		public static bool SameText(string a, string b)
		{
			return string.Compare(a ?? string.Empty, b ?? string.Empty, true) == 0;
		}

		/// <summary>
		/// True when one text begins with the other, ignoring case (a street cut short on one phone).
		/// </summary>
		public static bool SameTextStart(string a, string b)
		{
			a = a ?? string.Empty;
			b = b ?? string.Empty;
			return a.StartsWith(b, StringComparison.OrdinalIgnoreCase) || b.StartsWith(a, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// On the Mac this held or released the system's sleep assertion while a transfer ran. This
		/// host has no such assertion, so there is nothing to hold.
		/// </summary>
		public static void EnabledPowersave(bool enabled)
		{
		}

		/// <summary>
		/// The computer's serial number; on this host, the machine id.
		/// </summary>
		public static string GetMacOSXSerialNumber()
		{
			const string machineId = "/etc/machine-id";
			return File.Exists(machineId) ? File.ReadAllText(machineId).Trim() : Environment.MachineName;
		}

		/// <summary>
		/// A fresh cache file for fileName in dir: the folder is created and a stale file removed.
		/// </summary>
		public static string GetCacheFile(string dir, string fileName)
		{
			Directory.CreateDirectory(dir);
			string path = Path.Combine(dir, fileName);
			if (File.Exists(path))
				File.Delete(path);
			return path;
		}

		public static bool IsSupportFile(string[] extensions, string fileName)
		{
			string ext = Path.GetExtension(fileName).TrimStart('.');
			if (extensions != null)
			{
				foreach (string supported in extensions)
				{
					if (SameText(supported.TrimStart('*', '.'), ext))
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Joins two parts of a path on the phone with a single '/'.
		/// </summary>
		public static string PathCombile(string path1, string path2)
		{
			return (path1 ?? string.Empty).TrimEnd('/') + "/" + (path2 ?? string.Empty).TrimStart('/');
		}

		public static string ReplaceFileNameInvliadChars(string fileName, char replacement)
		{
			foreach (char c in Path.GetInvalidFileNameChars())
				fileName = fileName.Replace(c, replacement);
			foreach (char c in ":*?\"<>|\\")
				fileName = fileName.Replace(c, replacement);
			return fileName;
		}

		/// <summary>
		/// "a.mp3" gives "a(1).mp3", "a(1).mp3" gives "a(2).mp3".
		/// </summary>
		public static string AutoIncreaceFileName(string fileName)
		{
			string ext = Path.GetExtension(fileName);
			string name = fileName.Substring(0, fileName.Length - ext.Length);
			Match m = Regex.Match(name, @"^(.*)\((\d+)\)$");
			if (m.Success)
				return String.Format("{0}({1}){2}", m.Groups[1].Value, int.Parse(m.Groups[2].Value) + 1, ext);
			return String.Format("{0}(1){1}", name, ext);
		}

		public static string CheckDestPhotoExistModifyFilename(IPhotoFolder folder, string fileName)
		{
			return CheckDestExistModifyFilename(folder == null ? null : folder.Items, fileName);
		}

		public static string CheckDestMovieExistModifyFilename(IVideoFolder folder, string fileName)
		{
			return CheckDestExistModifyFilename(folder == null ? null : folder.Items, fileName);
		}

		static string CheckDestExistModifyFilename(System.Collections.IEnumerable items, string fileName)
		{
			string ans = fileName;
			if (items != null)
			{
				foreach (IMedia media in items)
				{
					if (string.Compare(Path.GetFileName(media.Path), ans, true) == 0)
						ans = AutoIncreaceFileName(ans);
				}
			}
			return ans;
		}

		/// <summary>
		/// The destination's photo folder at folderPath (or, for a bare title, of that title), or null.
		/// </summary>
		public static IPhotoFolder IsPhotoFolderExist(IMobileDevice device, string folderTitle, string folderPath)
		{
			foreach (IPhotoFolder folder in device.PhotoManager.Folders)
			{
				if (SameText(folder.Path, folderPath) || (folderPath == folderTitle && SameText(folder.Title, folderTitle)))
					return folder;
			}
			return null;
		}

		public static IVideoFolder IsMovieFolderExist(IMobileDevice device, string folderTitle, string folderPath)
		{
			foreach (IVideoFolder folder in device.VideoManager.Folders)
			{
				if (SameText(folder.Path, folderPath) || (folderPath == folderTitle && SameText(folder.Title, folderTitle)))
					return folder;
			}
			return null;
		}
	}
}
