/*
 * Blits each rendered frame through the inherited material, with the shader looked up by name in
 * Awake.
 */
using UnityEngine;

[AddComponentMenu("Image Effects/AlphaChannel Effect")]
[ExecuteInEditMode]
class AlphaChannelEffect : ImageEffectBase
{
	void OnRenderImage ( RenderTexture theSrc, RenderTexture theDst )
	{
		UnityEngine.Graphics.Blit ( theSrc, theDst, material );
	}

	void Awake()
	{
		shader = Shader.Find("Hidden/AlphaChannel Effect");
	}
}
