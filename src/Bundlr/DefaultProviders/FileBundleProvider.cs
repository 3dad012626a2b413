using System.Collections;
using System.IO;
using UnityEngine;

namespace Bundlr.DefaultProviders
{
	/// <summary>
	/// Keeps bundle files fetched from the bundle server under persistentDataPath, with the
	/// dictionary they came from, the master bundles they make up and the dictionary schema.
	/// </summary>
	public class FileBundleProvider
	{
		/// <summary>
		/// Set by UpdateFile when the bundle server did not give the file.
		/// </summary>
		public class DownloadRequest
		{
			public bool Failed;
		}

		private const string kDictionaryFile = "dictionary";
		private const string kMasterBundlesFile = "masterbundles";
		private const string kSchemaFile = "schema";

		private readonly string _serverPath;
		private readonly string _extension;
		private readonly string _directory;
		private readonly string _filesDirectory;

		public FileBundleProvider(string serverPath, string extension)
		{
			_serverPath = serverPath;
			_extension = string.IsNullOrEmpty(extension) ? string.Empty : "." + extension;
			_directory = Path.Combine(Application.persistentDataPath, "Bundles");
			_filesDirectory = Path.Combine(_directory, "Files");
			Directory.CreateDirectory(_filesDirectory);
		}

		public string GetDictionnary()
		{
			return ReadState(kDictionaryFile);
		}

		public void UpdateDictionnary(string content)
		{
			WriteState(kDictionaryFile, content);
		}

		public bool IsSkemaVersion(string version)
		{
			return ReadState(kSchemaFile) == version;
		}

		public void SetSkemaVersion(string version)
		{
			WriteState(kSchemaFile, version);
		}

		/// <summary>
		/// Null when no master bundle is downloaded.
		/// </summary>
		public string[] GetDownloadedMasterBundle()
		{
			string storedBundles = ReadState(kMasterBundlesFile);
			return string.IsNullOrEmpty(storedBundles) ? null : storedBundles.Split('\n');
		}

		public void SetDownloadedMasterBundle(string[] bundles)
		{
			WriteState(kMasterBundlesFile, bundles == null ? null : string.Join("\n", bundles));
		}

		/// <summary>
		/// The names of the bundle files on the device.
		/// </summary>
		public string[] GetDownloadedFiles()
		{
			string[] paths = Directory.GetFiles(_filesDirectory, "*" + _extension);
			string[] names = new string[paths.Length];
			for (int i = 0; i < paths.Length; i++)
			{
				string fileName = Path.GetFileName(paths[i]);
				names[i] = fileName.Substring(0, fileName.Length - _extension.Length);
			}
			return names;
		}

		public void DeleteFiles(string[] names)
		{
			foreach (string name in names)
			{
				File.Delete(GetFilePath(name));
			}
		}

		/// <summary>
		/// Fetches the named bundle file from the bundle server into the device folder.
		/// </summary>
		public IEnumerator UpdateFile(string name, DownloadRequest request)
		{
			WWW download = new WWW(_serverPath + "/" + name + _extension);
			yield return download;

			if (string.IsNullOrEmpty(download.error))
			{
				File.WriteAllBytes(GetFilePath(name), download.bytes);
			}
			else
			{
				Debug.LogWarning("FileBundleProvider - cannot fetch " + name + ": " + download.error);
				request.Failed = true;
			}
			download.Dispose();
		}

		/// <summary>
		/// Opens a downloaded bundle file; null when it is not on the device. A file:// WWW finishes
		/// before its bundle is read, so this does not wait a frame.
		/// </summary>
		public AssetBundle GetBundleSync(string name)
		{
			string path = GetFilePath(name);
			if (!File.Exists(path))
			{
				return null;
			}
			using (WWW file = new WWW("file://" + path))
			{
				return file.assetBundle;
			}
		}

		private string GetFilePath(string name)
		{
			return Path.Combine(_filesDirectory, name + _extension);
		}

		private string ReadState(string file)
		{
			string path = Path.Combine(_directory, file);
			return File.Exists(path) ? File.ReadAllText(path) : null;
		}

		/// <summary>
		/// A null value removes the stored one.
		/// </summary>
		private void WriteState(string file, string value)
		{
			string path = Path.Combine(_directory, file);
			if (value == null)
			{
				File.Delete(path);
			}
			else
			{
				File.WriteAllText(path, value);
			}
		}
	}
}
