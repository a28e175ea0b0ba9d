using UnityEngine;

/// <summary>
/// An effect (a prefab of particles, animations, sounds) that plays once and then removes itself:
/// it waits delayStart seconds with its children hidden, shows them, and destroys its object after timeLife more.
/// Arena times unit appearances by it (timeLife, actualTimeLife).
/// </summary>
public class EffectPlayOnce : MonoBehaviour
{
    /// <summary>Seconds the effect plays (from the moment it shows).</summary>
    public float timeLife = 2.0f;

    /// <summary>Seconds after its creation before the effect shows.</summary>
    public float delayStart = 0.0f;

    /// <summary>Destroy the object when the effect is over (off for effects that a script removes itself).</summary>
    public bool destroyOnEnd = true;

    private float _startTime;
    private bool _shown;

    /// <summary>The whole time from the creation of the effect to its end: the delay and the playing time.</summary>
    public float actualTimeLife
    {
        get { return Mathf.Max(0.0f, delayStart) + Mathf.Max(0.0f, timeLife); }
    }

    void Start()
    {
        _startTime = Time.time;
        _shown = delayStart <= 0.0f;
        if (!_shown)
        {
            _setChildrenActive(false);
        }
        if (destroyOnEnd)
        {
            Destroy(gameObject, actualTimeLife);
        }
    }

    void Update()
    {
        if (!_shown && Time.time - _startTime >= delayStart)
        {
            _shown = true;
            _setChildrenActive(true);
        }
    }

    private void _setChildrenActive(bool theActive)
    {
        foreach (Transform child in transform)
        {
            child.gameObject.SetActiveRecursively(theActive);
        }
    }
}
