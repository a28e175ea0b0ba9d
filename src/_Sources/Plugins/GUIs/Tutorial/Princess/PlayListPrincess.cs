using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The princess (the player's adviser) of a scene, animated by a play list: the tutorial step "PrincessAnimation"
/// finds her game object and calls StartTutorial, which plays the clips of tutorialPlayList one after another on her
/// Animation (the object's own or one of its children); when the last clip ends, the tutorial goes on to its next
/// step. Without an Animation or clips the tutorial goes on at once.
/// </summary>
public class PlayListPrincess : MonoBehaviour
{
	private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(PlayListPrincess));

	/// <summary>The names of the clips that the tutorial plays, in order (empty: the Animation's default clip).</summary>
	public string[] tutorialPlayList = new string[0];

	private readonly Queue<string> _queue = new Queue<string>();
	private Animation _animation;
	private string _playing;
	private bool _tutorialStarted;

	/// <summary>Plays the tutorial play list; the tutorial goes on when it ends.</summary>
	public void StartTutorial()
	{
		_animation = GetComponent<Animation>();
		if (_animation == null)
		{
			_animation = GetComponentInChildren<Animation>();
		}

		_queue.Clear();
		if (tutorialPlayList != null && tutorialPlayList.Length > 0)
		{
			foreach (string clipName in tutorialPlayList)
			{
				if (!string.IsNullOrEmpty(clipName))
				{
					_queue.Enqueue(clipName);
				}
			}
		}
		else if (_animation != null && _animation.clip != null)
		{
			_queue.Enqueue(_animation.clip.name);
		}

		_tutorialStarted = true;
		_playing = null;
		_log.Debug("StartTutorial: '{0}' plays {1} clips", name, _queue.Count);
		_playNext();
	}

	void Update()
	{
		if (!_tutorialStarted)
		{
			return;
		}
		if (_playing == null || _animation == null || !_animation.IsPlaying(_playing))
		{
			_playNext();
		}
	}

	private void _playNext()
	{
		while (_animation != null && _queue.Count > 0)
		{
			string clipName = _queue.Dequeue();
			if (_animation.Play(clipName))
			{
				_playing = clipName;
				return;
			}
			_log.Warn("'{0}' has no animation clip '{1}'", name, clipName);
		}
		_finish();
	}

	private void _finish()
	{
		_tutorialStarted = false;
		_playing = null;
		_queue.Clear();
		if (Gui.TutorialManager.Singleton.Started)
		{
			Gui.TutorialManager.Singleton.ShowNext();
		}
	}
}
