// Stand-in of the engine's API (no engine runs here): WWW and WWWForm doing real HTTP through the
// framework's HttpClient (and file:// reads); a host that is not this machine, nor named in
// PlayerLoop.hosts, fails with an error, as when offline. AssetBundle reads its assets from bytes holding a zip of plain files, Resources from a
// folder of plain files; each file is a TextAsset, and any other type asked for comes back null.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine {
	public sealed class WWW : IDisposable {
		static readonly HttpClient client = new HttpClient();
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		volatile bool m_Done;
		string m_Error;
		byte[] m_Bytes = new byte[0];
		AssetBundle m_AssetBundle;

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers) {
			this.url = url;
			Task.Run(() => Fetch(postData, headers, null));
		}
		WWW(string url, string cacheFile) {
			this.url = url;
			Task.Run(() => Fetch(null, null, cacheFile));
		}

		public string url { get; }
		public bool isDone => m_Done;
		/// <summary>
		/// This jumps straight from 0 to 1 when the request finishes, unlike Unity, where progress
		/// rises through fractions as the data arrives.
		/// </summary>
		public float progress => m_Done ? 1f : 0f;
		public string error => m_Done ? m_Error : null;
		public byte[] bytes => m_Done ? m_Bytes : new byte[0];
		public string text => TextAsset.Decode(bytes);
		/// <summary>
		/// Nothing in this stub reads this value, whereas Unity uses it as the priority of the
		/// thread that decompresses a downloaded asset bundle.
		/// </summary>
		public ThreadPriority threadPriority { get; set; } = ThreadPriority.Normal;
		public AssetBundle assetBundle => m_AssetBundle ?? (m_Done && m_Error == null ? m_AssetBundle = AssetBundle.CreateFromMemoryImmediate(m_Bytes) : null);
		public void Dispose() => cancel.Cancel();

		public static WWW LoadFromCacheOrDownload(string url, int version) {
			string file = Caching.FileFor(url, version);
			return File.Exists(file) ? new WWW(new Uri(Path.GetFullPath(file)).AbsoluteUri, (string)null) : new WWW(url, file);
		}
		public static string EscapeURL(string s) => WebUtility.UrlEncode(s);

		// Hosts this machine answers for: loopback, its own name and the addresses of its interfaces.
		internal static bool IsThisMachine(string host) {
			if (string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase) || string.Equals(host, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase))
				return true;
			if (!IPAddress.TryParse(host.Trim('[', ']'), out IPAddress ip)) return false;
			return IPAddress.IsLoopback(ip) || NetworkInterface.GetAllNetworkInterfaces()
				.SelectMany(n => n.GetIPProperties().UnicastAddresses).Any(a => a.Address.Equals(ip));
		}

		async Task Fetch(byte[] postData, Dictionary<string, string> headers, string cacheFile) {
			try {
				if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri)) { m_Error = "Malformed URL: " + url; return; }
				if (uri.IsFile) {
					if (!File.Exists(uri.LocalPath)) { m_Error = "Couldn't open file " + uri.LocalPath; return; }
					m_Bytes = await File.ReadAllBytesAsync(uri.LocalPath, cancel.Token);
					return;
				}
				if (PlayerLoop.hosts.TryGetValue(uri.Host, out string local)) uri = new Uri(local.TrimEnd('/') + uri.PathAndQuery);
				if (!IsThisMachine(uri.Host)) { m_Error = "Could not resolve host: " + uri.Host; return; }
				var request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri);
				if (postData != null) request.Content = new ByteArrayContent(postData);
				if (headers != null)
					foreach (var h in headers)
						if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null) {
							request.Content.Headers.Remove(h.Key);
							request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
				using (HttpResponseMessage response = await client.SendAsync(request, cancel.Token)) {
					m_Bytes = await response.Content.ReadAsByteArrayAsync(cancel.Token);
					if (!response.IsSuccessStatusCode) m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
					else if (cacheFile != null) {
						Directory.CreateDirectory(Path.GetDirectoryName(cacheFile));
						File.WriteAllBytes(cacheFile, m_Bytes);
					}
				}
			} catch (OperationCanceledException) {
				m_Error = "Request aborted";
			} catch (Exception e) {
				m_Error = e.Message;
			} finally {
				m_Done = true;
			}
		}
	}

	public sealed class WWWForm {
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		readonly List<Tuple<string, byte[], string, string>> files = new List<Tuple<string, byte[], string, string>>();
		readonly string boundary = "----UnityBoundary" + Guid.NewGuid().ToString("N");

		public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
		public void AddBinaryData(string fieldName, byte[] contents) => AddBinaryData(fieldName, contents, null, null);
		public void AddBinaryData(string fieldName, byte[] contents, string fileName) => AddBinaryData(fieldName, contents, fileName, null);
		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType) =>
			files.Add(Tuple.Create(fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));

		public Dictionary<string, string> headers => new Dictionary<string, string> {
			{ "Content-Type", files.Count == 0 ? "application/x-www-form-urlencoded" : "multipart/form-data; boundary=\"" + boundary + "\"" }
		};
		public byte[] data {
			get {
				if (files.Count == 0)
					return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => WWW.EscapeURL(f.Key) + "=" + WWW.EscapeURL(f.Value))));
				var body = new MemoryStream();
				void Write(string s) { byte[] b = Encoding.UTF8.GetBytes(s); body.Write(b, 0, b.Length); }
				foreach (var f in fields)
					Write("--" + boundary + "\r\nContent-Type: text/plain; charset=\"utf-8\"\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\n\r\n" + f.Value + "\r\n");
				foreach (var f in files) {
					Write("--" + boundary + "\r\nContent-Type: " + f.Item4 + "\r\nContent-Disposition: form-data; name=\"" + f.Item1 + "\"; filename=\"" + f.Item3 + "\"\r\n\r\n");
					body.Write(f.Item2, 0, f.Item2.Length);
					Write("\r\n");
				}
				Write("--" + boundary + "--\r\n");
				return body.ToArray();
			}
		}
	}

	// Downloaded asset bundles, kept as files under Application.temporaryCachePath.
	public static class Caching {
		/// <summary>
		/// Nothing here consults this flag: LoadFromCacheOrDownload writes and reads the cache
		/// folder even when it is false, whereas Unity turns asset bundle caching off when it is
		/// false.
		/// </summary>
		public static bool enabled { get; set; } = true;
		static string Folder => Path.Combine(Application.temporaryCachePath, "AssetBundles");
		internal static string FileFor(string url, int version) {
			var hash = new StringBuilder();
			foreach (byte b in System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes(url))) hash.Append(b.ToString("x2"));
			return Path.Combine(Folder, hash + "." + version);
		}
		public static bool IsVersionCached(string url, int version) => File.Exists(FileFor(url, version));
		public static bool CleanCache() {
			if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
			return true;
		}
	}

	public class TextAsset : Object {
		internal byte[] m_Bytes = new byte[0];
		public TextAsset() { }
		internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
		public string text => Decode(m_Bytes);
		// UTF-8, a leading byte order mark skipped.
		internal static string Decode(byte[] b) {
			int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
			return Encoding.UTF8.GetString(b, skip, b.Length - skip);
		}
		public override string ToString() => text;
	}

	// Assets read from plain files: each file is a TextAsset.
	internal static class Assets {
		internal static Object FromBytes(string name, byte[] bytes, Type type) =>
			type.IsAssignableFrom(typeof(TextAsset)) ? new TextAsset(bytes) { name = Path.GetFileNameWithoutExtension(name) } : null;
	}

	public sealed class AssetBundle : Object {
		readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
		readonly List<Object> loaded = new List<Object>();

		public static AssetBundle CreateFromMemoryImmediate(byte[] binary) {
			var bundle = new AssetBundle();
			try {
				using (var zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read))
					foreach (ZipArchiveEntry e in zip.Entries) {
						if (e.FullName.EndsWith("/")) continue;
						using (var s = e.Open()) { var m = new MemoryStream(); s.CopyTo(m); bundle.entries[e.FullName] = m.ToArray(); }
					}
			} catch (InvalidDataException) {
				Debug.LogWarning("The asset bundle's data holds no assets this player can read.");
			}
			return bundle;
		}

		string Find(string name) =>
			entries.Keys.FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(Path.GetFileNameWithoutExtension(k), name, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(Path.ChangeExtension(k, null), name, StringComparison.OrdinalIgnoreCase));
		public Object mainAsset => entries.Count > 0 ? Load(entries.Keys.First()) : null;
		public Object Load(string name) => Load(name, typeof(Object));
		public Object Load(string name, Type type) {
			string key = Find(name);
			Object asset = key != null ? Assets.FromBytes(key, entries[key], type) : null;
			if (asset != null) loaded.Add(asset);
			return asset;
		}
		public AssetBundleRequest LoadAsync(string name) => LoadAsync(name, typeof(Object));
		/// <summary>
		/// This loads at once and returns a request that is already marked done, while Unity's
		/// LoadAsync finishes on later frames.
		/// </summary>
		public AssetBundleRequest LoadAsync(string name, Type type) => new AssetBundleRequest { asset = Load(name, type), m_Done = true };
		public void Unload(bool unloadAllLoadedObjects) {
			if (unloadAllLoadedObjects) foreach (Object o in loaded) DestroyImmediate(o);
			loaded.Clear();
			entries.Clear();
			m_Destroyed = true;
		}
	}

	public sealed class AssetBundleRequest : AsyncOperation {
		public Object asset { get; internal set; }
	}

	public static class Resources {
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		// An object the start program made in code, loaded under this path (what a prefab would be).
		public static void Register(string path, Object asset) => cache[path + "|"] = asset;

		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static Object Load(string path, Type systemTypeInstance) {
			if (cache.TryGetValue(path + "|", out Object made) && made != null) {
				if (systemTypeInstance.IsInstanceOfType(made)) return made;
				// A component type asked of a prefab gives that component of the prefab, as in the engine.
				if (made is GameObject prefab && typeof(Component).IsAssignableFrom(systemTypeInstance)) return prefab.GetComponent(systemTypeInstance);
			}
			string key = path + "|" + systemTypeInstance.FullName;
			if (cache.TryGetValue(key, out Object asset) && asset != null) return asset;
			string full = Path.Combine(Application.dataPath, "Resources", path), dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			foreach (string file in Directory.GetFiles(dir, Path.GetFileName(full) + ".*").OrderBy(f => f)) {
				asset = Assets.FromBytes(file, File.ReadAllBytes(file), systemTypeInstance);
				if (asset != null) return cache[key] = asset;
			}
			return null;
		}
		/// <summary>
		/// The body is empty here, whereas Unity frees the asset's memory and reloads it from disk
		/// when it is next used.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }
		/// <summary>
		/// This frees nothing, so the cache above keeps every loaded asset, and it returns an
		/// operation that is already done; Unity unloads, over time, each asset that is no longer
		/// referenced.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { m_Done = true };
		public static Object[] FindObjectsOfTypeAll(Type type) => Engine.FindObjects(type, true);
	}
}
