/*
 * Combines sharpening and saturation: each frame it copies sharpCoef, the ramp texture, the offset
 * and the saturation into the material and blits through it. Its enabled state follows the
 * RENDER_IMAGE_POSTPROCESS option, read in Awake and updated by a change subscription that
 * OnDestroy removes.
 */
using UnityEngine;

[AddComponentMenu("Image Effects/Sharp And Saturation")]
[ExecuteInEditMode]
public class SharpAndSaturationEffect: ImageEffectBase
{
	void Awake()
	{
		enabled = GameSettings.GetBoolOption(GameSettings.Options.RENDER_IMAGE_POSTPROCESS);
		GameSettings.SubscribeOnOptionChange(OnPostprocessOptionsChanged);
		shader = Shader.Find("Hidden/Sharp&Saturation Effect");
	}
	
	void OnDestroy()
	{
		GameSettings.UnsubscribeOnOptionChange(OnPostprocessOptionsChanged);
	}

	private void OnPostprocessOptionsChanged(GameSettings.Options option, object newValue)
	{
		if (option == GameSettings.Options.RENDER_IMAGE_POSTPROCESS)
		{
			// The new value is cast to bool; changes to any other option are ignored.
			enabled = (bool)newValue;
		}
	}

	public float sharpCoef;
	public Texture textureRamp; // uv math
	public float rampOffset;
	public float saturation;
	// Called by camera to apply image effect
	void OnRenderImage ( RenderTexture source, RenderTexture destination )
	{
		material.SetFloat("_SharpCoef",sharpCoef);
		material.SetTexture("_RampTex",textureRamp);
		material.SetFloat("_RampOffset",rampOffset);
		material.SetFloat("_Sat",saturation);
		UnityEngine.Graphics.Blit (source, destination, material);
	}
}
