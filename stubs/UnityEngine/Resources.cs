// A plain stand-in for Unity's engine (UnityEngine.Resources, TextAsset, AsyncOperation): text assets
// are read from Engine.ResourcesPath; any other path is audio and comes back as a blank AudioClip.
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static partial class Resources
	{
		static readonly string[] s_textExtensions = { ".txt", ".csv" };

		// Unity's untyped Load returns whatever asset sits at the path. Here only text files exist; any
		// other path is missing art or audio, and the only kind the game loads without naming a type is
		// audio (AudioEventPackage: `Load(path) as AudioClip`), so a blank AudioClip stands in for it.
		public static Object Load(string path)
		{
			return (Object)LoadText(path) ?? new AudioClip { name = Path.GetFileName(path) };
		}

		// Only text assets are loaded by type (a test's TextAsset).
		public static T Load<T>(string path) where T : Object
		{
			return Load(path) as T;
		}

		static TextAsset LoadText(string path)
		{
			foreach (string ext in s_textExtensions)
			{
				string file = Path.Combine(Engine.ResourcesPath, path + ext);
				if (File.Exists(file))
					return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
			}
			return null;
		}

		public static ResourceRequest LoadAsync(string path)
		{
			return new ResourceRequest { asset = Load(path) };
		}

		public static void UnloadAsset(Object assetToUnload) { }

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}

	public partial class TextAsset : Object
	{
		readonly byte[] m_bytes;

		public TextAsset() : this(new byte[0]) { }

		internal TextAsset(byte[] bytes) { m_bytes = bytes; }

		public string text { get { return Encoding.UTF8.GetString(m_bytes); } }
	}

	// Loads here finish at once.
	public partial class AsyncOperation : YieldInstruction
	{
		public bool isDone { get { return true; } }
	}

	public partial class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}
}
