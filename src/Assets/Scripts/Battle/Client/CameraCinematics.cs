using UnityEngine;

/// <summary>
/// The camera flight over the arena at the start of a battle (a component of the arena's camera, or of a
/// tutorial camera): init() remembers the camera's place for the battle, start() plays the flight (the camera's
/// Animation, or flightTime seconds), skip() ends it at once. When the flight ends, the camera is back at its
/// battle place, the arena's unit bars and input are unlocked, and a running tutorial goes on to its next step.
/// </summary>
public class CameraCinematics : MonoBehaviour
{
    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(CameraCinematics));

    /// <summary>Seconds the flight lasts when the camera has no animation clip.</summary>
    public float flightTime = 5.0f;

    private bool _inited;
    private bool _started;
    private bool _completed;
    private float _startTime;
    private float _duration;
    private Vector3 _battlePosition;
    private Quaternion _battleRotation;

    public bool isInited
    {
        get { return _inited; }
    }

    public bool isStarted
    {
        get { return _started; }
    }

    public bool isCompleted
    {
        get { return _completed; }
    }

    /// <summary>Remembers where the camera stands for the battle (where the flight ends).</summary>
    public void init()
    {
        _battlePosition = transform.position;
        _battleRotation = transform.rotation;
        _inited = true;
        _started = false;
        _completed = false;
    }

    /// <summary>Starts the flight (once).</summary>
    public void start()
    {
        if (_started || _completed)
        {
            return;
        }
        if (!_inited)
        {
            init();
        }

        _started = true;
        _startTime = Time.time;
        _duration = flightTime;

        Animation anim = GetComponent<Animation>();
        if (anim != null && anim.clip != null)
        {
            _duration = anim.clip.length;
            anim.Play(anim.clip.name);
        }
        _log.Debug("CameraCinematics.start(): '{0}' flies for {1} s", name, _duration);
    }

    /// <summary>Ends the flight now (or instead of it, when it did not start).</summary>
    public void skip()
    {
        if (_completed)
        {
            return;
        }
        if (!_inited)
        {
            init();
        }
        Animation anim = GetComponent<Animation>();
        if (anim != null)
        {
            anim.Stop();
        }
        _complete();
    }

    void Update()
    {
        if (_started && !_completed && Time.time - _startTime >= _duration)
        {
            _complete();
        }
    }

    private void _complete()
    {
        _started = true;
        _completed = true;
        transform.position = _battlePosition;
        transform.rotation = _battleRotation;

        Arena arena = FindObjectOfType(typeof(Arena)) as Arena;
        if (arena != null && arena.arenaForm != null)
        {
            arena.setLockUnitBars(false);
            arena.setBlockInput(false);
        }

        if (Gui.TutorialManager.Singleton.Started)
        {
            Gui.TutorialManager.Singleton.ShowNext();
        }
    }
}
