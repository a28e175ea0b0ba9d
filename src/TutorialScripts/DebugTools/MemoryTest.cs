using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// A memory leak finder driven by cheat commands (LogicSession.executeCheatCommand): "mts" saves a snapshot of the
/// engine objects that are loaded (textures, audio clips, meshes, game objects, components...), "mtc" takes a new
/// snapshot and logs what changed since the saved one, per type: how many objects appeared and went and how the
/// estimated texture memory changed. The "+" variants ("mts+", "mtc+") also list the objects themselves.
/// "mtwt NAME" logs the loaded textures of that name.
/// </summary>
public class MemoryTest
{
	private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(MemoryTest));

	private static MemoryTest _instance;

	/// <summary>One engine object of a snapshot.</summary>
	private class Entry
	{
		public int id;
		public string type;
		public string name;
		public long bytes;

		public override string ToString()
		{
			return bytes > 0 ? string.Format("{0} '{1}' ({2} KB)", type, name, bytes / 1024) : string.Format("{0} '{1}'", type, name);
		}
	}

	private Dictionary<int, Entry> _snap;
	private long _snapManagedBytes;
	private DateTime _snapTime;

	public static MemoryTest instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new MemoryTest();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Saves a snapshot of the loaded objects (in place of the one saved before) and logs its summary; detailed
	/// also lists every object.
	/// </summary>
	public void saveMemorySnap(bool detailed = false)
	{
		_snap = _takeSnap();
		_snapManagedBytes = GC.GetTotalMemory(false);
		_snapTime = DateTime.Now;

		StringBuilder log = new StringBuilder();
		log.AppendFormat("MemoryTest: snapshot saved, {0} objects, managed heap {1} KB\n", _snap.Count, _snapManagedBytes / 1024);
		foreach (var group in _snap.Values.GroupBy(e => e.type).OrderByDescending(g => g.Sum(e => e.bytes)).ThenBy(g => g.Key))
		{
			log.AppendFormat("  {0}: {1} objects, {2} KB\n", group.Key, group.Count(), group.Sum(e => e.bytes) / 1024);
			if (detailed)
			{
				foreach (Entry entry in group.OrderByDescending(e => e.bytes).ThenBy(e => e.name))
				{
					log.AppendFormat("    {0}\n", entry);
				}
			}
		}
		_log.Info("{0}", log.ToString());
	}

	/// <summary>
	/// Compares the loaded objects with the saved snapshot and logs the difference per type; detailed also lists the
	/// objects that appeared and went. Without a saved snapshot it saves one.
	/// </summary>
	public void compareSnap(bool detailed = false)
	{
		if (_snap == null)
		{
			_log.Warn("MemoryTest: no snapshot saved yet, saving one now");
			saveMemorySnap(detailed);
			return;
		}

		Dictionary<int, Entry> now = _takeSnap();
		long managedNow = GC.GetTotalMemory(false);
		List<Entry> added = now.Values.Where(e => !_snap.ContainsKey(e.id)).ToList();
		List<Entry> removed = _snap.Values.Where(e => !now.ContainsKey(e.id)).ToList();

		StringBuilder log = new StringBuilder();
		log.AppendFormat("MemoryTest: since the snapshot of {0:T}: {1} objects now ({2:+#;-#;0}), {3} appeared, {4} went; managed heap {5} KB ({6:+#;-#;0} KB)\n",
			_snapTime, now.Count, now.Count - _snap.Count, added.Count, removed.Count, managedNow / 1024, (managedNow - _snapManagedBytes) / 1024);

		var types = added.Select(e => e.type).Concat(removed.Select(e => e.type)).Distinct().OrderBy(t => t);
		foreach (string type in types)
		{
			List<Entry> typeAdded = added.Where(e => e.type == type).ToList();
			List<Entry> typeRemoved = removed.Where(e => e.type == type).ToList();
			long deltaBytes = typeAdded.Sum(e => e.bytes) - typeRemoved.Sum(e => e.bytes);
			log.AppendFormat("  {0}: +{1} -{2}, {3:+#;-#;0} KB\n", type, typeAdded.Count, typeRemoved.Count, deltaBytes / 1024);
			if (detailed)
			{
				foreach (Entry entry in typeAdded)
				{
					log.AppendFormat("    + {0}\n", entry);
				}
				foreach (Entry entry in typeRemoved)
				{
					log.AppendFormat("    - {0}\n", entry);
				}
			}
		}
		_log.Info("{0}", log.ToString());
	}

	/// <summary>
	/// Logs the loaded textures named textureName (their size, format and estimated memory).
	/// </summary>
	public void showTexture(string textureName)
	{
		if (string.IsNullOrEmpty(textureName))
		{
			_log.Warn("MemoryTest.showTexture: no texture name given");
			return;
		}
		List<Texture> textures = Resources.FindObjectsOfTypeAll(typeof(Texture)).Cast<Texture>()
			.Where(t => t != null && string.Equals(t.name, textureName, StringComparison.OrdinalIgnoreCase)).ToList();
		if (textures.Count == 0)
		{
			_log.Warn("MemoryTest.showTexture: no loaded texture '{0}'", textureName);
			return;
		}
		foreach (Texture texture in textures)
		{
			Texture2D texture2D = texture as Texture2D;
			_log.Info("MemoryTest: texture '{0}' {1}x{2}{3}, {4} KB, id {5}", texture.name, texture.width, texture.height,
				texture2D != null ? " " + texture2D.format : string.Empty, textureBytes(texture) / 1024, texture.GetInstanceID());
		}
	}

	/// <summary>The estimated memory of a texture: its pixels times the bytes of a pixel of its format.</summary>
	public static long textureBytes(Texture texture)
	{
		if (texture == null)
		{
			return 0;
		}
		double bytesPerPixel = 4;
		Texture2D texture2D = texture as Texture2D;
		if (texture2D != null)
		{
			switch (texture2D.format)
			{
			case TextureFormat.Alpha8: bytesPerPixel = 1; break;
			case TextureFormat.ARGB4444:
			case TextureFormat.RGB565: bytesPerPixel = 2; break;
			case TextureFormat.RGB24: bytesPerPixel = 3; break;
			case TextureFormat.DXT1: bytesPerPixel = 0.5; break;
			case TextureFormat.DXT5: bytesPerPixel = 1; break;
			default: bytesPerPixel = 4; break;
			}
		}
		return (long)((long)texture.width * texture.height * bytesPerPixel);
	}

	private static Dictionary<int, Entry> _takeSnap()
	{
		Dictionary<int, Entry> snap = new Dictionary<int, Entry>();
		foreach (UnityEngine.Object obj in Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Object)))
		{
			if (obj == null)
			{
				continue;
			}
			Entry entry = new Entry
			{
				id = obj.GetInstanceID(),
				type = obj.GetType().Name,
				name = obj.name,
				bytes = textureBytes(obj as Texture),
			};
			snap[entry.id] = entry;
		}
		return snap;
	}
}
