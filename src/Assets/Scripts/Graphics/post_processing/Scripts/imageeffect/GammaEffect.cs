using UnityEngine;

[AddComponentMenu("Image Effects/Gamma")]
[ExecuteInEditMode]
public class GammaEffect: ImageEffectBase
{
	public float gamma = 1.0f;
	// Called by camera to apply image effect
	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		// The shader receives the reciprocal: gamma 2 sends 0.5, and gamma 0 sends infinity.
		material.SetFloat("_Gamma", 1.0f / gamma);
		UnityEngine.Graphics.Blit (source, destination, material);
	}
}
