// Stand-in for Steam (the Steamworks API): cloud files, kept in SteamStandIn.RemoteStorageFolder.
using System;
using System.IO;

namespace Steamworks {
	public static class SteamRemoteStorage {
		const int Quota = 100 << 20;

		/// <summary>The file's path, or null before the owner signed in. A leading "./" is dropped.</summary>
		static string PathOf(string name) {
			if (!SteamStandIn.owner) return null;
			if (name.StartsWith("./")) name = name.Substring(2);
			return Path.Combine(SteamStandIn.RemoteStorageFolder, name.Replace('\\', '/'));
		}

		/// <summary>Every file, sorted, as a name relative to the folder.</summary>
		static string[] Files() {
			string folder = SteamStandIn.RemoteStorageFolder;
			if (!SteamStandIn.owner || !Directory.Exists(folder)) return new string[0];
			string[] files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
			for (int i = 0; i < files.Length; i++) files[i] = Path.GetRelativePath(folder, files[i]).Replace('\\', '/');
			Array.Sort(files, StringComparer.Ordinal);
			return files;
		}

		public static bool FileWrite(string pchFile, byte[] pvData, int cubData) {
			string path = PathOf(pchFile);
			int total, available;
			GetQuota(out total, out available);
			if (path == null || cubData < 0 || cubData > pvData.Length || cubData > available + GetFileSize(pchFile)) return false;
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			byte[] data = new byte[cubData];
			Array.Copy(pvData, data, cubData);
			File.WriteAllBytes(path, data);
			return true;
		}

		public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead) {
			if (!FileExists(pchFile)) return 0;
			byte[] data = File.ReadAllBytes(PathOf(pchFile));
			int count = Math.Min(data.Length, Math.Min(cubDataToRead, pvData.Length));
			Array.Copy(data, pvData, count);
			return count;
		}

		public static bool FileExists(string pchFile) {
			string path = PathOf(pchFile);
			return path != null && File.Exists(path);
		}

		public static bool FileDelete(string pchFile) {
			if (!FileExists(pchFile)) return false;
			File.Delete(PathOf(pchFile));
			return true;
		}

		public static int GetFileSize(string pchFile) {
			return FileExists(pchFile) ? (int)new FileInfo(PathOf(pchFile)).Length : 0;
		}

		public static int GetFileCount() {
			return Files().Length;
		}

		public static string GetFileNameAndSize(int iFile, out int pnFileSizeInBytes) {
			string[] files = Files();
			if (iFile < 0 || iFile >= files.Length) {
				pnFileSizeInBytes = 0;
				return "";
			}
			pnFileSizeInBytes = GetFileSize(files[iFile]);
			return files[iFile];
		}

		public static bool GetQuota(out int pnTotalBytes, out int puAvailableBytes) {
			pnTotalBytes = SteamStandIn.owner ? Quota : 0;
			puAvailableBytes = pnTotalBytes;
			foreach (string file in Files()) puAvailableBytes -= GetFileSize(file);
			return SteamStandIn.owner;
		}
	}
}
