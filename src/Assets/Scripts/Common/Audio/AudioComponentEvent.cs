/// <summary>
/// What happened to an AudioComponent (a game object that carries an AudioSource): it was created (Awake) or
/// destroyed (OnDestroy). SoundManager and MusicManager listen to drop the sources of destroyed components.
/// </summary>
public enum AudioComponentEvent
{
    Create,
    Destroy,
}
