// Stand-in for Unity's Standard Assets ImageEffectBase: a camera image effect holding a shader and its material.
using UnityEngine;

[RequireComponent(typeof(Camera))]
[AddComponentMenu("")]
public class ImageEffectBase : MonoBehaviour
{
    public Shader shader;
    private Material m_Material;

    protected virtual void Start()
    {
        if (!shader || !shader.isSupported) enabled = false;
    }

    protected Material material
    {
        get
        {
            // Unlike the Standard Assets class, which marks the new material HideAndDontSave, this
            // stub leaves its hideFlags as they are.
            if (m_Material == null) m_Material = new Material(shader);
            return m_Material;
        }
    }

    protected virtual void OnDisable()
    {
        if (m_Material) DestroyImmediate(m_Material);
    }
}
