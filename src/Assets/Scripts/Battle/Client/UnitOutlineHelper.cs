using System.Collections.Generic;
using UnityEngine;

using Battle;

/// <summary>
/// The look of a unit's model on the arena (a component of the model, UnitStack.unitOutlineHelper):
/// the outline of own and enemy units (brighter for an own unit under the mouse), the transparency of a corpse
/// that a living unit stands on, hiding the model and fading it in or out.
/// </summary>
public class UnitOutlineHelper : MonoBehaviour
{
    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(UnitOutlineHelper));

    /// <summary>The alpha of a corpse that a living unit stands on.</summary>
    public const float TransparentCorpseAlpha = 0.3f;

    private class RendererData
    {
        public Renderer renderer;
        public Material normal;
        public Material outline;
        public Material mouseOver;
    }

    private readonly List<RendererData> _renderers = new List<RendererData>();
    private bool _mouseOver;
    private float _alpha = 1.0f;

    private bool _fading;
    private float _fadeFrom;
    private float _fadeTo;
    private float _fadeTime;
    private float _fadeStart;

    /// <summary>The unit the model shows.</summary>
    public UnitStack stack { get; private set; }

    public void setStack(UnitStack theStack)
    {
        stack = theStack;
    }

    /// <summary>
    /// Makes the outlined materials of the model's renderers: the arena's own-unit outline for this player's unit
    /// (and its mouse-over one), the enemy outline for the others.
    /// </summary>
    public void setOutlineMaterials(ArenaUnits theUnits, Arena theArena)
    {
        _renderers.Clear();
        if (theArena == null)
        {
            return;
        }

        bool mine = stack != null && theArena.currPlayer != null && theArena.currPlayer.isMine(stack.unitStackBase);
        Material outline = mine ? theArena.outlineSelfMaterial : theArena.outlineEnemyMaterial;
        Material mouseOver = mine ? theArena.outlineMouseOverSelfMaterial : null;

        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
        {
            RendererData data = new RendererData();
            data.renderer = r;
            data.normal = r.material;
            data.outline = _makeOutlined(outline, data.normal);
            data.mouseOver = _makeOutlined(mouseOver, data.normal);
            _renderers.Add(data);
        }
        _apply();
    }

    public void setMouseOver(bool theOver)
    {
        if (_mouseOver != theOver)
        {
            _mouseOver = theOver;
            _apply();
        }
    }

    /// <summary>A living unit came onto the corpse's cell: the corpse shows through.</summary>
    public void setUnitAsTransparentCorpse()
    {
        _fading = false;
        _setRenderersEnabled(true);
        _setAlpha(TransparentCorpseAlpha);
    }

    /// <summary>The corpse's cell is free again.</summary>
    public void setUnitAsNormalCorpse()
    {
        _fading = false;
        _setRenderersEnabled(true);
        _setAlpha(1.0f);
    }

    /// <summary>Hides the model (a newer corpse lies on its cell).</summary>
    public void hideRenderModel()
    {
        _fading = false;
        _setRenderersEnabled(false);
    }

    /// <summary>Shows the model and changes its alpha from theFrom to theTo over theTime seconds.</summary>
    public void startChengeAlphaForRenderModel(float theFrom, float theTo, float theTime)
    {
        _setRenderersEnabled(true);
        _setAlpha(theFrom);
        if (theTime <= 0.0f)
        {
            _setAlpha(theTo);
            _fading = false;
            return;
        }
        _fadeFrom = theFrom;
        _fadeTo = theTo;
        _fadeTime = theTime;
        _fadeStart = Time.time;
        _fading = true;
    }

    /// <summary>The mouse came onto a cell: an own unit standing there gets the mouse-over outline.</summary>
    public static void mouseEnterCell(Cell theCell, Arena theArena)
    {
        UnitOutlineHelper helper = _getHelper(theCell, theArena);
        if (helper != null)
        {
            helper.setMouseOver(true);
        }
    }

    public static void mouseLeaveCell(Cell theCell, Arena theArena)
    {
        UnitOutlineHelper helper = _getHelper(theCell, theArena);
        if (helper != null)
        {
            helper.setMouseOver(false);
        }
    }

    private static UnitOutlineHelper _getHelper(Cell theCell, Arena theArena)
    {
        if (theCell == null || theArena == null || theArena.units == null || theCell.stackId == 0)
        {
            return null;
        }
        UnitStack unit = theArena.units.getUnitStackById(theCell.stackId);
        return unit != null ? unit.unitOutlineHelper : null;
    }

    void Update()
    {
        if (!_fading)
        {
            return;
        }
        float t = Mathf.Clamp01((Time.time - _fadeStart) / _fadeTime);
        _setAlpha(Mathf.Lerp(_fadeFrom, _fadeTo, t));
        if (t >= 1.0f)
        {
            _fading = false;
        }
    }

    private void _apply()
    {
        foreach (RendererData data in _renderers)
        {
            if (data.renderer == null)
            {
                continue;
            }
            Material m = data.normal;
            if (_alpha >= 1.0f)
            {
                if (_mouseOver && data.mouseOver != null)
                {
                    m = data.mouseOver;
                }
                else if (data.outline != null)
                {
                    m = data.outline;
                }
            }
            data.renderer.material = m;
        }
    }

    private void _setAlpha(float theAlpha)
    {
        _alpha = Mathf.Clamp01(theAlpha);
        foreach (RendererData data in _renderers)
        {
            if (data.normal != null)
            {
                Color c = data.normal.color;
                c.a = _alpha;
                data.normal.color = c;
            }
        }
        if (_renderers.Count == 0)
        {
            foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
            {
                if (r.material != null)
                {
                    Color c = r.material.color;
                    c.a = _alpha;
                    r.material.color = c;
                }
            }
        }
        _apply();
    }

    private void _setRenderersEnabled(bool theEnabled)
    {
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
        {
            r.enabled = theEnabled;
        }
    }

    private static Material _makeOutlined(Material theOutline, Material theNormal)
    {
        if (theOutline == null)
        {
            return null;
        }
        Material m = new Material(theOutline);
        if (theNormal != null)
        {
            m.mainTexture = theNormal.mainTexture;
        }
        return m;
    }
}
