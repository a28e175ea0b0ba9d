using UnityEngine;

/// <summary>
/// The ruby (red brilliant) that a battle drops, as a game object of the arena scene (made from Arena.flyRubyPrefab):
/// it stays over the battlefield until the player touches the ruby's widget (ArenaFlyRubyWidget), which then flies to
/// the player's panel and removes the game object.
/// </summary>
public class FlyRubyGo : MonoBehaviour
{
	private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(FlyRubyGo));

	/// <summary>Removes the ruby's game object from the scene.</summary>
	public void remove()
	{
		_log.Debug("remove: {0}", name);
		Destroy(gameObject);
	}
}
