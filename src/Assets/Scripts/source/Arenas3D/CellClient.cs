/*
 * CellClient is a lighter hex-tile component. Like Cell, it rebuilds its material list in Update
 * only after a highlight setter marks it dirty, but AoE here is one of the highlight types rather
 * than a separate flag. It takes the occupying stack from cellBase.stackId. Its tooltip shows the
 * full unit form while the right mouse button is held and the small form otherwise, and passes the
 * unit's ArmyUnit description through Tag.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Common;
using Gui;
using Battle;
using Battle1;
using DataStructs;
using Units;

public class CellClient : MonoBehaviour 
{
    public Material cellBonesMaterial;
    public Material cellBonesAvailableTargetHighlightMaterial;
    public Material cellBonesForMoveHighlightMaterial;
    public Material cellAoeHighlightMaterial;

    public GameObject mouseOverFriendPrefab;
    public GameObject mouseOverOtherPrefab;

    /// <summary>
    /// uint.MaxValue marks the distance as unset.
    /// </summary>
    [HideInInspector]
    public uint distForMaxRange = 0xffffffff;     // путь до достанувшей клетки

    [HideInInspector]
    public int range;

    [HideInInspector]
    public bool pfMark;              // Метка для pathfinding

    [HideInInspector]
    public Cell pfParentCell;        // Родительская клетка для pathfinding

    private HighlightForMaxRange _highlightForMaxRange;

    private ToolTipOwner _toolTipOwner;
    private CellHighlightType _highlight = CellHighlightType.None;

    /// <summary>
    /// Starts true so the first Update applies the materials.
    /// </summary>
    private bool _needUpdateMaterial = true;

    public CellBase cellBase { get; private set; }
    public Arena arena { get; private set; }

    public CellHighlightType highlight
    {
        get { return _highlight; }
        set
        {
            if (_highlight != value)
            {
                _needUpdateMaterial = true;
                _highlight = value;
            }
        }
    }

    public HighlightForMaxRange highlightForMaxRange
    {
        get { return _highlightForMaxRange; }
        set
        {
            if (value != _highlightForMaxRange)
            {
                _needUpdateMaterial = true;
                _highlightForMaxRange = value;
            }
        }
    }

    public void pfReset()
    {
        pfMark = false;
        pfParentCell = null;
    }

    public static CellClient create(CellBase cellBase, GameObject cellPrefab, Quaternion rotation)
    {
        return null;
    }

    void Awake()
    {
        GetComponent<MeshFilter>().sharedMesh = CellMeshGenerator.getMesh();
        GetComponent<MeshCollider>().sharedMesh = CellMeshGenerator.getMesh();
        renderer.sharedMaterial = cellBonesMaterial;

        _toolTipOwner = this.GetComponent<ToolTipOwner>();
        // Assigns rather than adds, so these handlers replace any already set on the owner.
        _toolTipOwner.BeforeShow = this._onBeforShowToolTip;
        _toolTipOwner.AfterShow = this._onAfterShowToolTip;
        _toolTipOwner.ToolTip.Context = this._onContextParam;
    }
    void Update()
    {
        if (_needUpdateMaterial)
        {
            _needUpdateMaterial = false;

            List<Material> mtrs = new List<Material>(7);
            // ForAOE replaces the base material only when chosen as the highlight type; nothing
            // else overrides the switch.
            switch (_highlight)
            {
                case CellHighlightType.AvailableTarget:
                    mtrs.Add(cellBonesAvailableTargetHighlightMaterial);
                    break;
                case CellHighlightType.ForMove:
                    mtrs.Add(cellBonesForMoveHighlightMaterial);
                    break;
                case CellHighlightType.ForAOE:
                    mtrs.Add(cellAoeHighlightMaterial);
                    break;
                default:
                    mtrs.Add(cellBonesMaterial);
                    break;
            }

            // Segment bits map to materials exactly as in Cell.Update: 16→4, 8→5, 32→3, 2→1, 4→0
            // and 1→2.
            if (((int)_highlightForMaxRange & 16) > 0)
            {
                mtrs.Add(arena.cellSegmentsMat[4]);
            }

            if (((int)_highlightForMaxRange & 8) > 0)
            {
                mtrs.Add(arena.cellSegmentsMat[5]);
            }

            if (((int)_highlightForMaxRange & 32) > 0)
            {
                mtrs.Add(arena.cellSegmentsMat[3]);
            }

            if (((int)_highlightForMaxRange & 2) > 0)
            {
                mtrs.Add(arena.cellSegmentsMat[1]);
            }

            if (((int)_highlightForMaxRange & 4) > 0)
            {
                mtrs.Add(arena.cellSegmentsMat[0]);
            }

            if (((int)_highlightForMaxRange & 1) > 0)
            {
                mtrs.Add(arena.cellSegmentsMat[2]);
            }

            this.renderer.materials = mtrs.ToArray();
        }
    }

    private void _onBeforShowToolTip(ToolTipOwner theOwner, ref bool theShow)
    {
        // Shown only over the arena form and for an occupied cell. Tag carries the ArmyUnit
        // description, not the stack.
        if (!object.ReferenceEquals(this.arena.arenaForm, Manager.Singleton.OverWidget))
        {
            theShow = false;
            return;
        }

        UnitStackBase stack = this.arena.bl.stackContainer.getStackById(cellBase.stackId);
        if (null == stack)
        {
            theShow = false;
            return;
        }

        ArmyUnit desc = stack.unitBase.unitDescription;
        theOwner.Tag = desc;

        if (Input.GetKey(KeyCode.Mouse1))
        {
            theOwner.ToolTipForm = UnitInfoTooltipForm.TypeName;
        }
        else
        {
            theOwner.ToolTipForm = "UnitInfoSmallTooltipForm";
        }
        theOwner.ToolTipAnchor0 = new Vector3(0f, -0.5f, 0f);
        theOwner.ToolTipAnchor1 = stack.unitModel.player.effectHeadPoint;
    }

    private void _onAfterShowToolTip(ToolTipOwner theOwner, ToolTipForm theForm)
    {
        // The stack is looked up again here instead of taken from Tag. The full form still gets
        // the description from Tag when the stack is gone, while the small form then receives
        // null.
        UnitStackBase stack = this.arena.bl.stackContainer.getStackById(cellBase.stackId);
        if (theOwner.ToolTipForm == UnitInfoTooltipForm.TypeName)
        {
            UnitInfoTooltipForm form = theForm as UnitInfoTooltipForm;
            if (null != form)
            {
                if (null == stack)
                {
                    form.setUnitDescription(theOwner.Tag as ArmyUnit, null, null, false, false, StoreUnitWidget.ActionType.None);
                }
                else
                {
                    form.setUnitDescription(theOwner.Tag as ArmyUnit, stack.affectedAbilities, stack.unitModel, true, false, StoreUnitWidget.ActionType.None);
                }
            }
        }
        else if (theOwner.ToolTipForm == "UnitInfoSmallTooltipForm")
        {
            UnitInfoSmallTooltipForm form = theForm as UnitInfoSmallTooltipForm;
            if (null != form)
            {
                form.setUnitDescription(stack);
            }
        }
    }

    private void _onContextParam(string theName, ref string theValue, ref bool theResult)
    {
        // Answers only "unit" with the localized stack name. It skips if an earlier handler
        // already resolved the value or the cell is empty.
        if (theResult || cellBase.stackId == 0)
            return;

        if (theName.Equals("unit"))
        {
            theResult = true;
            theValue = string.Empty;
            UnitStackBase stack = this.arena.bl.stackContainer.getStackById(cellBase.stackId);
            if (null == stack) return;
            theValue = TextManager.Singleton.GetText(stack.unitBase.name);
        }
    }
}
