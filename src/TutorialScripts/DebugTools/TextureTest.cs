using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Lists the loaded textures, the biggest first, with their size and estimated memory and the total (cheat command
/// "ttsa", LogicSession.executeCheatCommand).
/// </summary>
public class TextureTest
{
	private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(TextureTest));

	private static TextureTest _instance;

	public static TextureTest instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new TextureTest();
			}
			return _instance;
		}
	}

	/// <summary>Logs every loaded texture and their total memory.</summary>
	public void showAll()
	{
		List<Texture> textures = Resources.FindObjectsOfTypeAll(typeof(Texture)).Cast<Texture>()
			.Where(t => t != null).OrderByDescending(t => MemoryTest.textureBytes(t)).ThenBy(t => t.name).ToList();
		long total = 0;
		StringBuilder log = new StringBuilder();
		foreach (Texture texture in textures)
		{
			long bytes = MemoryTest.textureBytes(texture);
			total += bytes;
			log.AppendFormat("  '{0}' {1}x{2}, {3} KB\n", texture.name, texture.width, texture.height, bytes / 1024);
		}
		_log.Info("TextureTest: {0} textures loaded, {1} KB\n{2}", textures.Count, total / 1024, log.ToString());
	}
}
