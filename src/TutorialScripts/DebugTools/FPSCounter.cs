using UnityEngine;

/// <summary>
/// The frame rate shown in the corner of the screen, switched on and off by the cheat command "showfps"
/// (LogicSession.executeCheatCommand). Switching it on creates the counter's game object (kept across scenes); the
/// counter measures the frames of each half second and draws the rate while it is on.
/// </summary>
public class FPSCounter : MonoBehaviour
{
	private const float UpdateInterval = 0.5f;

	private static bool _enabled;
	private static FPSCounter _instance;

	private float _intervalStart;
	private int _intervalFrames;
	private float _fps;

	/// <summary>Whether the frame rate is shown.</summary>
	public static bool mEnabled
	{
		get { return _enabled; }
		set
		{
			_enabled = value;
			if (_enabled && _instance == null)
			{
				GameObject go = new GameObject("FPSCounter");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<FPSCounter>();
			}
		}
	}

	/// <summary>The last measured frame rate (frames a second).</summary>
	public static float fps
	{
		get { return _instance == null ? 0f : _instance._fps; }
	}

	void Awake()
	{
		_intervalStart = Time.realtimeSinceStartup;
		_intervalFrames = 0;
	}

	void Update()
	{
		++_intervalFrames;
		float now = Time.realtimeSinceStartup;
		float elapsed = now - _intervalStart;
		if (elapsed >= UpdateInterval)
		{
			_fps = _intervalFrames / elapsed;
			_intervalFrames = 0;
			_intervalStart = now;
		}
	}

	void OnGUI()
	{
		if (!_enabled)
		{
			return;
		}
		GUI.Label(new Rect(5, 5, 120, 20), string.Format("FPS: {0:F1}", _fps));
	}

	void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}
}
