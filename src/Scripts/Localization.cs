/*
 * Loads a language's texts from the localization/ resource folder into the shared TextManager,
 * captured by the constructor.
 */
using UnityEngine;

using Common;

public class Localization : MonoBehaviour
{
	public Localization()
	{
		_texts = TextManager.Singleton;
	}

	public string language = "ru";

	private static TextManager _texts = null;

	public void Load(string language)
	{
		_texts.ResourcePath = "localization/";
		_texts.Load(language);
	}

    public void Start()
    {
    }
}
