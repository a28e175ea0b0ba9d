/// <summary>
/// A listener of an AudioComponent's life (AudioComponent.Listner): called with the component and what happened to it.
/// </summary>
public delegate void AudioComponentListener(AudioComponent theComponent, AudioComponentEvent theEvent);
