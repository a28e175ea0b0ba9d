/*
 * Copies the ramp texture, ramp offset and saturation fields into the inherited material every
 * frame, then blits the camera image through it.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("Image Effects/Saturation")]
public class SaturationEffect: ImageEffectBase
{
	public Texture textureRamp; // uv math
	public float rampOffset;
	public float saturation;
	// Called by camera to apply image effect
	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		material.SetTexture("_RampTex",textureRamp);
		material.SetFloat("_RampOffset",rampOffset);
		material.SetFloat("_Sat",saturation);
		UnityEngine.Graphics.Blit (source, destination, material);
	}
}
