/*
 * Looks up the sharpen shader in Awake, and each frame passes sharpCoef to the material as
 * _SharpCoef before blitting the camera image.
 */
using UnityEngine;

[AddComponentMenu("Image Effects/Sharp")]
[ExecuteInEditMode]
public class SharpEffect: ImageEffectBase
{
	void Awake()
	{
		shader = Shader.Find("Hidden/Sharp Effect");
	}

	public float sharpCoef;
	// Called by camera to apply image effect
	void OnRenderImage ( RenderTexture source, RenderTexture destination)
	{
		material.SetFloat("_SharpCoef",sharpCoef);
		UnityEngine.Graphics.Blit (source, destination, material);
	}
}
