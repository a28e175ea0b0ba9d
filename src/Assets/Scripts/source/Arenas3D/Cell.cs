/*
 * Cell is the Unity component for one hexagonal arena tile. It wraps a CellBase from the battle
 * logic, turns its highlight, AoE and max-range flags into the renderer's material list, and
 * passes mouse events to its Arena. Setters only mark a dirty flag; Update rebuilds the materials
 * once per change and then asks the arena's cellsBaker to refresh the cell. setData must run
 * before mouse or tooltip handling, since those read arena. The before-show tooltip handler picks
 * the form and stores either the stack or damage-preview data in the owner's Tag, which the
 * after-show handler reads back to fill the form.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

using Battle;
using Battle1;
using Common;
using Gui;
using Storage;
using RPG;
using Units;

[RequireComponent(typeof(ToolTipOwner))]
public class Cell : MonoBehaviour
{
    public Material cellBonesMaterial;
    public Material cellBonesAvailableTargetHighlightMaterial;
    public Material cellBonesForMoveHighlightMaterial;
    public Material cellAoeHighlightMaterial;

    public GameObject mouseOverFriendPrefab;
    public GameObject mouseOverOtherPrefab;

    /// <summary>
    /// uint.MaxValue is the unset value, and _clear restores it.
    /// </summary>
    [HideInInspector]
    public uint   distForMaxRange = 0xffffffff;     // путь до достанувшей клетки

    [HideInInspector]
    public int    range;

    [HideInInspector]
    public bool   pfMark;              // Метка для pathfinding
    [HideInInspector]
    public Cell   pfParentCell;        // Родительская клетка для pathfinding
    private GameObject _mouseEffect;

    /// <summary>
    /// Starts true so that the first Update applies the materials even if no setter has run.
    /// </summary>
    private bool _needUpdateMaterial = true;
    private CellHighlightType _highlight = CellHighlightType.None;
    private HighlightForMaxRange _highlightForMaxRange;
    private ToolTipOwner _toolTipOwner;

    /// <summary>
    /// Id of the stack standing on the cell. 0 means empty, which isBusy, the tooltip handlers and
    /// _isNeedShowPreDamageTooltip all test.
    /// </summary>
    private uint _stackId;

    private bool _needAoeHighlight;
    /// <summary>
    /// Corpse left on this cell. It is drawn transparent while a live stack occupies the cell and
    /// normal otherwise.
    /// </summary>
    private UnitStack _deadUnit;        //store object

    /// <summary>
    /// Last screen position seen by OnMouseOver. It lets a frame with no mouse movement skip the
    /// move logic, and it is the start point for the sector-change test.
    /// </summary>
    private Vector3 _lastMousePos = Vector3.zero;
    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(Cell));

    public CellBase cellBase { get; private set; }

    public int id
    {
        get { return cellBase.id; }
    }

    public int[] neighborIds
    {
        get { return cellBase.neighborIds; }
    }

    public bool isBusy
    {
        get { return (_stackId != 0); }
    }

    public CellHighlightType highlight
    {
        get { return _highlight; }
        set 
        {
            // The highlight, needAoeHighlight and highlightForMaxRange setters mark the material
            // dirty only on a real change, so assigning the same value every frame costs nothing
            // until Update.
            if (_highlight != value)
            {
                _needUpdateMaterial = true;
                _highlight = value;
            }
        }
    }

    public bool needAoeHighlight
    {
        get { return _needAoeHighlight; }
        set 
        {
            if (value != _needAoeHighlight)
            {
                _needAoeHighlight = value;
                _needUpdateMaterial = true;
            }
        }
    }

    public Arena arena { get; private set; }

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

    public uint stackId 
    {
        get { return _stackId; }
        set 
        {
            _stackId = value;
            // The tooltip is enabled only while a stack occupies the cell.
            if (null != _toolTipOwner) _toolTipOwner.ToolTipVisible = isBusy;
            // The corpse switches to transparent when the cell becomes busy and back to normal
            // when it empties.
            if (deadUnit != null)
            {
                if (isBusy)
                {
                    this.deadUnit.unitOutlineHelper.setUnitAsTransparentCorpse();
                }
                else
                {
                    this.deadUnit.unitOutlineHelper.setUnitAsNormalCorpse();
                }
            }
        }
    }

    public UnitStack deadUnit
    {
        get { return _deadUnit; }    
    }

    public void pfReset()
    {
        pfMark = false;
        pfParentCell = null;
    }

    /// <summary>
    /// Resets through the property setters so the material is marked for rebuild and the tooltip
    /// and corpse state are updated. stackId is zeroed before the corpse reference is dropped, so
    /// any corpse is first switched back to its normal look.
    /// </summary>
    internal void _clear()
    {
        this.highlight = CellHighlightType.None;
        this.needAoeHighlight = false;
        this.range = 0;
        this.distForMaxRange = uint.MaxValue;
        this.stackId = 0;
        _deadUnit = null;
    }

    public void setCellBoneMtrl(Material material)
    {
        this.cellBonesMaterial = material;
        _needUpdateMaterial = true;
    }

    public bool isNeighbor(int cellId)
    {
        // Scans the neighbour id slots indexed by the Neighbors values below MAX_VAL.
        for (int i = (int)Neighbors.RIGHT_UP; i < (int)Neighbors.MAX_VAL; ++ i)
        {
            if (neighborIds[i] == cellId)
                return true;
        }
        return false;
    }

    public bool isNeighbor(Cell cell)
    {
        // A null cell is never a neighbour.
        return (cell != null) && isNeighbor(cell.id);
    }

    public bool getDirToNeighbor(Cell neighborCell, out Neighbors res)
    {
        // res stays MAX_VAL and false is returned for a null cell or a cell that is not adjacent.
        res = Neighbors.MAX_VAL;
        if (neighborCell != null)
        {
            for (Neighbors n = Neighbors.RIGHT_UP; n < Neighbors.MAX_VAL; ++ n)
            {
                if (neighborIds[(int) n] == neighborCell.id)
                {
                    res = n;
                    return true;
                }
            }
        }
        return false;
    }

    // pt - точка на плоскости гекса cell. Функция возвращает Neighbors соответствующий сектору (из 6 секторов), в котором находитс€ точка
    public Neighbors getDirToPointInPlane(Vector3 pt)
    {
        Neighbors neighbors = Neighbors.MAX_VAL;

        // Works on the offset from the cell's centre. y is subtracted, but the sector depends only
        // on x and z.
        Vector3 position = this.transform.position;
        pt.x -= position.x;
        pt.y -= position.y;
        pt.z -= position.z;

        // k is the slope z/|x|. The tests against ±1/√3 (tan 30°) split each side into upper,
        // middle and lower 60° sectors, and the sign of x picks right or left. Example: offset (1,
        // 0, 1) gives k = 1 > 0.577, so RIGHT_UP; offset (-2, 0, 0.5) gives k = 0.25, so LEFT.
        float k = (float) (pt.z / Math.Abs(pt.x));
        // x = 0 with z > 0 gives +infinity and counts as RIGHT_UP. x = 0 with z < 0 gives
        // -infinity and falls through to LEFT_DOWN. So does the exact centre, since 0/0 is NaN and
        // fails every comparison.
        if (float.IsPositiveInfinity(k))
        {
            neighbors = Neighbors.RIGHT_UP;
        }
        else if (k > (1.0f / Mathf.Sqrt(3.0f)))
        {
            if (pt.x > 0)
                neighbors = Neighbors.RIGHT_UP;
            else
                neighbors = Neighbors.LEFT_UP;
        }
        else if (k > (-1.0f / Mathf.Sqrt(3.0f)))
        {
            if (pt.x > 0)
                neighbors = Neighbors.RIGHT;
            else
                neighbors = Neighbors.LEFT;
        }
        else
        {
            if (pt.x > 0)
                neighbors = Neighbors.RIGHT_DOWN;
            else
                neighbors = Neighbors.LEFT_DOWN;
        }
        return neighbors;
    }

    /// <summary>
    /// Binds the cell to its arena and logic cell. Mouse handlers, tooltips, AoE code and Update's
    /// segment materials all dereference these.
    /// </summary>
    public void setData(Arena arena, CellBase cellBase)
    {
        this.arena = arena;
        this.cellBase = cellBase;
    }

    public void setMouseSelect()
    {
        // Removes any previous effect first, so each cell holds at most one hover effect.
        resetMouseSelect();

        AbilityBase ab = arena.abilityProcessor.activeAbility;
        // Only an occupied cell that the active ability can target gets the effect. Ally-targeting
        // abilities use the friend prefab and all others use the other prefab, and the ability's
        // area around this cell is flagged as well.
        if ((ab != null) && (stackId > 0))
        {
            UnitStackBase stack = this.arena.bl.stackContainer.getStackById(this.stackId);
            if ((stack != null) && arena.abilityProcessor.targetIsPresent(stack.unitModel))
            {
                GameObject ge = null;
                if (ab.availableAffectedTarget == AvailableTarget.Ally)
                {
                    ge = mouseOverFriendPrefab;
                }
                else
                {
                    ge = mouseOverOtherPrefab;
                }

                _mouseEffect = Instantiate(ge, transform.position, transform.rotation) as GameObject;
                _setAoeHighlight(ab);
            }
        }

    }

    public void resetMouseSelect()
    {
        if (null != _mouseEffect)
        {
            Destroy(_mouseEffect);
            _mouseEffect = null;
        }
    }

    /// <summary>
    /// A null argument is ignored. Replacing the corpse with a stack of a different id hides the
    /// old model; passing the same stack again only refreshes the reference.
    /// </summary>
    public void setDeadUnit(UnitStack us)
    {
        if (us != null)
        {
            if (_deadUnit != null && _deadUnit.id != us.id)
            {
                _deadUnit.unitOutlineHelper.hideRenderModel();
            }

            _deadUnit = us;
        }
    }

    public void resetDeadUnit()
    {
        // Drops the reference only. Unlike setDeadUnit, it neither hides the model nor changes its
        // corpse look.
        _deadUnit = null;
    }

    public static string getStrIds(List<Cell> cells)
    {
        // Builds a space-separated id list for logs: cells 3 and 7 give "3 7 " with a trailing
        // space. A null list, an empty list or a list of only nulls yields "Incorrect data.".
        string result = string.Empty;
        if (cells != null)
        {
            foreach (Cell cell in cells)
            {
                if (null != cell)
                    result += cell.id + " ";
            }
        }
        return string.IsNullOrEmpty(result) ? "Incorrect data." : result;
    }

    public void _setAoeHighlight(AbilityBase abil)
    {
        if (abil != null)
        {
            // A fixed-radius ability supplies its radius directly. A dynamic one uses the number
            // of entries in the range table for its area template. Other area types, or a template
            // missing from the table, leave 0 and flag nothing.
            uint radius = 0;

            if (abil.areaType == DistribTargetType.FixedRarius)
            {
                radius = abil.radiusAreaAbility;
            }
            else if (abil.areaType == DistribTargetType.DynamicRadius)
            {
                List<float> radiuses = null;
                if (AbilityBase.dynamicRanges.TryGetValue(abil.areaTemplate, out radiuses))
                {
                    radius = (uint) radiuses.Count;
                }
            }

            // Only radii 1 to 9 are drawn. Each board cell within radius steps of this cell is
            // flagged. Nothing is cleared here, so old flags stay until _resetAoeHighlight runs,
            // as it does in OnMouseExit.
            if (radius > 0 && radius < 10)
            {
                needAoeHighlight = true;
                arena.bl.arenaBoardBase.enumCells(
                    delegate(CellBase cb)
                    {
                        uint dist = this.arena.arenaHelper.getDistanceBetweenCells(this, cb.cellClient);
                        if (dist <= radius)
                        {
                            cb.cellClient.needAoeHighlight = true;
                        }
                    });
            }
        }
    }

    public void _setAoeHighlightForCone(AbilityBase abil, Neighbors dir, Arena arena)
    {
        ConeTemplate ct;
        // Only moved-attack abilities with a known cone template are handled. Each branch clears
        // the AoE flags on the whole board, then marks this cell and two neighbours set
        // symmetrically around dir.
        if (abil.movedAttack && AbilityBase.coneTemplates.TryGetValue(abil.areaTemplate, out ct))
        {
            if (ct.coneType == ConeTemplate.ConeType.Cone1_1)
            {
                Cell._resetAoeHighlight(arena);
                needAoeHighlight = true;

                // Slots wrap modulo 6. For Cone1_1 with dir at slot 0, the marked slots are 5 and
                // 1.
                int ind = (int)dir - 1;
                if (ind < 0) ind += 6;
                CellBase tmp = cellBase.neighbors[ind];
                if (tmp != null)
                {
                    tmp.cellClient.needAoeHighlight = true;
                }

                ind = ((int)dir + 1) % 6;
                tmp = cellBase.neighbors[ind];
                if (tmp != null)
                {
                    tmp.cellClient.needAoeHighlight = transform != null;
                }
            }
            else if (ct.coneType == ConeTemplate.ConeType.Cone3_1)
            {
                Cell._resetAoeHighlight(arena);
                needAoeHighlight = true;

                // Cone3_1 reaches two slots to each side: dir at slot 1 gives slot 5 (1 - 2 + 6)
                // and slot 3.
                int ind = (int)dir - 2;
                if (ind < 0) ind += 6;
                CellBase tmp = cellBase.neighbors[ind];
                if (tmp != null)
                {
                    tmp.cellClient.needAoeHighlight = true;
                }

                ind = ((int)dir + 2) % 6;
                tmp = cellBase.neighbors[ind];
                if (tmp != null)
                {
                    tmp.cellClient.needAoeHighlight = transform != null;
                }
            }
            else
            {
                _log.Error("Unknown cone type - '{0}'", ct.coneType);
            }
        }
    }

    public static void _resetAoeHighlight(Arena arena)
    {
        // Clears the AoE flag on every board cell. Each cell whose flag actually changes rebuilds
        // its materials in its next Update.
        arena.bl.arenaBoardBase.enumCells(
            delegate(CellBase cb)
            {
                cb.cellClient.needAoeHighlight = false;
            });
    }


    void Start()
    {
        // All four inspector materials get one unsorted alpha render queue. renderQueue is set on
        // the Material objects themselves, so every renderer that shares them is affected.
        int newRenderQueuue = RenderQueuue.GetUnsortedAlphaLayer(0);
        this.cellBonesMaterial.renderQueue = newRenderQueuue;
        this.cellBonesAvailableTargetHighlightMaterial.renderQueue = newRenderQueuue;
        this.cellBonesForMoveHighlightMaterial.renderQueue = newRenderQueuue;
        this.cellAoeHighlightMaterial.renderQueue = newRenderQueuue;

        // ToolTipOwner is guaranteed by RequireComponent. Until this runs, _toolTipOwner is null,
        // which the stackId setter checks for.
        _toolTipOwner = this.GetComponent<ToolTipOwner>();
        _toolTipOwner.BeforeShow += OnBeforShowToolTip;
        _toolTipOwner.AfterShow += OnAfterShowToolTip;
        _toolTipOwner.ToolTip.Context += this._onContextParam;
    }

    private void OnBeforShowToolTip(ToolTipOwner theOwner, ref bool theShow)
    {
        // Tooltips show only while the arena form is the widget under the pointer and the cell
        // holds a stack that can be found.
        if (!object.ReferenceEquals(this.arena.arenaForm, Manager.Singleton.OverWidget))
        {
            theShow = false;
            return;
        }

        UnitStackBase stack = this.arena.bl.stackContainer.getStackById(stackId);
        if (null == stack)
        {
            theShow = false;
            return;
        }

        // Tag carries the stack to OnAfterShowToolTip, and is replaced by the preview data when
        // the pre-damage form is chosen.
        theOwner.Tag = stack;

        // When the popup check passes, the full form is used in its pawn or unit variant.
        // Otherwise the small form is used, upgraded to the damage-preview form when
        // _isNeedShowPreDamageTooltip produces data.
        if (ArenaShowTooltipCheker.CheckShowPopup())
        {
            if (stack.isPawn)
            {
                theOwner.ToolTipForm = PawnInfoTooltipForm.TypeName;
            }
            else
            {
                theOwner.ToolTipForm = UnitInfoTooltipForm.TypeName;
            }
        }
        else
        {
            theOwner.ToolTipForm = "UnitInfoSmallTooltipForm";

            PreCalcBase preCalcInfo;
            if (_isNeedShowPreDamageTooltip(stack, out preCalcInfo))
            {
                theOwner.ToolTipForm = "UnitInfoPreDmgTooltipForm";
                theOwner.Tag = preCalcInfo;
            }
        }
        theOwner.ToolTipAnchor0 = new Vector3(0f, -0.5f, 0f);
        theOwner.ToolTipAnchor1 = stack.unitModel.player.effectHeadPoint;
    }

    private void OnAfterShowToolTip(ToolTipOwner theOwner, ToolTipForm theForm)
    {
        // Dispatches on the form name chosen before showing and casts Tag back to the type stored
        // for that form. The full unit form is filled with null fields when Tag holds no stack.
        if (theOwner.ToolTipForm == UnitInfoTooltipForm.TypeName)
        {
            UnitInfoTooltipForm form = theForm as UnitInfoTooltipForm;
            if (null != form)
            {
                UnitStackBase stack = theOwner.Tag as UnitStackBase;
                if (null == stack)
                {
                    form.setUnitDescription(null, null, null, false, false, StoreUnitWidget.ActionType.None);
                }
                else 
                {
                    form.setUnitDescription(stack.unitBase.unitDescription, stack.affectedAbilities, stack.unitModel, true, false, StoreUnitWidget.ActionType.None); 
                }
            }
        }
        else if (theOwner.ToolTipForm == PawnInfoTooltipForm.TypeName)
        {
            PawnInfoTooltipForm form = theForm as PawnInfoTooltipForm;
            if (null != form)
            {
                form.initTooltip(theOwner.Tag as UnitStackBase);
            }
        }
        else if (theOwner.ToolTipForm == "UnitInfoSmallTooltipForm")
        {
            UnitInfoSmallTooltipForm form = theForm as UnitInfoSmallTooltipForm;
            if (null != form)
            {
                UnitStackBase stack = theOwner.Tag as UnitStackBase;
                form.setUnitDescription(stack);
            }
        }
        else if (theOwner.ToolTipForm == "UnitInfoPreDmgTooltipForm")
        {
            UnitInfoPreDmgTooltipForm form = theForm as UnitInfoPreDmgTooltipForm;
            if (null != form)
            {
                PreCalcBase preCalcInfo = theOwner.Tag as PreCalcBase;
                form.initTooltip(preCalcInfo);
            }
        }
    }

    private void _onContextParam(string theName, ref string theValue, ref bool theResult)
    {
        // Answers only the "unit" parameter, with the stack's localized name. It does nothing if
        // an earlier handler already resolved the value or the cell is empty, and it leaves an
        // empty string if the stack can't be found.
        if (theResult || stackId == 0)
            return;

        if (theName.Equals("unit"))
        {
            theResult = true;
            theValue = string.Empty;
            UnitStackBase stack = this.arena.bl.stackContainer.getStackById(stackId);
            if (null != stack)
            {
                theValue = TextManager.Singleton.GetText(stack.unitBase.name);
            }
        }
    }

    void Awake()
    {
        // Every cell uses the same generated hex mesh for drawing and for the collider, so the
        // OnMouse callbacks fire over the hex shape.
        GetComponent<MeshFilter>().sharedMesh = CellMeshGenerator.getMesh();
        GetComponent<MeshCollider>().sharedMesh = CellMeshGenerator.getMesh();
        renderer.sharedMaterial = cellBonesMaterial;
    }

    void Update()
    {
        if (_needUpdateMaterial)
        {
            _needUpdateMaterial = false;

            List<Material> mtrs = new List<Material>(7);
            // The AoE flag takes precedence over the highlight type when choosing the base
            // material.
            if (_needAoeHighlight)
            {
                mtrs.Add(cellAoeHighlightMaterial);
            }
            else
            {
                switch (_highlight)
                {
                    case CellHighlightType.AvailableTarget:
                        mtrs.Add(cellBonesAvailableTargetHighlightMaterial);
                        break;
                    case CellHighlightType.ForMove:
                        mtrs.Add(cellBonesForMoveHighlightMaterial);
                        break;
                    default:
                        mtrs.Add(cellBonesMaterial);
                        break;
                }
            }

            // Each set bit of highlightForMaxRange appends one edge-segment material after the
            // base, and capacity 7 covers the base plus all six bits. Example: flags 16 | 2 = 18
            // give [base, cellSegmentsMat[4], cellSegmentsMat[1]].
            if ( ((int)_highlightForMaxRange & 16) > 0)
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

            if (( (int)_highlightForMaxRange & 4) > 0)
            {
                mtrs.Add(arena.cellSegmentsMat[0]);
            }

            if (((int)_highlightForMaxRange & 1) > 0)
            {
                mtrs.Add(arena.cellSegmentsMat[2]);
            }
            this.renderer.materials = mtrs.ToArray();

            // The baker is told only after the renderer's materials are replaced, so it sees the
            // new list.
            if (this.arena.cellsBaker != null)
            {
                this.arena.cellsBaker.UpdateCell(this);
            }
        }
    }

    void OnMouseUp()
    {
    }

    void OnMouseDown()
    {
        arena.mouseClick(this, false);
    }

    void OnMouseEnter()
    {
        arena.mouseEnterToCell(this);
    }

    void OnMouseExit()
    {
        // Removes the hover effect and every AoE flag before notifying the arena, so the next
        // hovered cell starts with no AoE marks.
        this.resetMouseSelect();
        Cell._resetAoeHighlight(arena);
        arena.mouseExitFromCell(this);
    }

    void OnMouseOver()
    {
        // Runs every frame while the pointer is over the cell, and does nothing until the arena
        // and its form exist.
        if (this.arena == null || this.arena.arenaForm == null)
            return;

        Vector3 tmp = Input.mousePosition;
        // Move handling runs only when the mouse moved or an ability was picked from the keyboard.
        // The tooltip is marked for refresh only if the pointer crossed into another hex sector or
        // on a keyboard pick, and the keyboard flag is consumed here.
        if (!(_lastMousePos == tmp) || this.arena.arenaForm.selectAbilityFromKeyboard)
        {
            arena.isNeedUpdateCellTooltip = _isChangeMouseSector(_lastMousePos, tmp) || this.arena.arenaForm.selectAbilityFromKeyboard;
            _lastMousePos = tmp;
            arena.arenaForm.selectAbilityFromKeyboard = false;
            this.arena.mouseMove(this);
        }

        // If the shown form no longer fits the popup mode (a full form while the check fails, or a
        // small or preview form while it passes), hiding and reshowing reruns OnBeforShowToolTip
        // to pick the right form. Otherwise a pending refresh request from the arena is consumed
        // the same way.
        if (null != this._toolTipOwner)
        {
            if ((this._toolTipOwner.ToolTipForm == UnitInfoTooltipForm.TypeName && !ArenaShowTooltipCheker.CheckShowPopup()))
            {
                this._toolTipOwner.HideTooltip();
                this._toolTipOwner.ShowTooltip();
            }
            else if (this._toolTipOwner.ToolTipForm == PawnInfoTooltipForm.TypeName && !ArenaShowTooltipCheker.CheckShowPopup())
            {
                this._toolTipOwner.HideTooltip();
                this._toolTipOwner.ShowTooltip();
            }
            else if (this._toolTipOwner.ToolTipForm == "UnitInfoSmallTooltipForm" && ArenaShowTooltipCheker.CheckShowPopup())
            {
                this._toolTipOwner.HideTooltip();
                this._toolTipOwner.ShowTooltip();
            }
            else if (this._toolTipOwner.ToolTipForm == "UnitInfoPreDmgTooltipForm" && ArenaShowTooltipCheker.CheckShowPopup())
            {
                this._toolTipOwner.HideTooltip();
                this._toolTipOwner.ShowTooltip();
            }
            else if (arena.isNeedUpdateCellTooltip)
            {
                arena.isNeedUpdateCellTooltip = false;
                this._toolTipOwner.HideTooltip();
                this._toolTipOwner.ShowTooltip();
            }
        }
    }

    private bool _isChangeMouseSector(Vector3 lastMousePos, Vector3 newMousePos)
    {
        return _getMouseSector(lastMousePos) != _getMouseSector(newMousePos);
    }

    private Neighbors _getMouseSector(Vector3 mousePos)
    {
        // сюда попадаем только, если мышь уже навелась на клетку cell
        Ray ray = arena.arenaCamera.ScreenPointToRay(mousePos);
        // RaycastAll returns hits in no set order. The first hit carrying a Cell is used, and its
        // point is mapped to a sector relative to this cell. With no cell hit, MAX_VAL is
        // returned, which compares as a sector of its own.
        RaycastHit[] hit = Physics.RaycastAll(ray);
        if (hit.Length > 0)
        {
            for (int i = 0; i < hit.Length; i++)
            {
                Cell hitCell = hit[i].collider.gameObject.GetComponent<Cell>();
                if (null != hitCell)
                {
                    return getDirToPointInPlane(hit[i].point);
                }
            }
        }
        return Neighbors.MAX_VAL;
    }

    private bool _isNeedShowPreDamageTooltip(UnitStackBase target, out PreCalcBase info)
    {
        info = null;

        AbilityBase abil = arena.abilityProcessor.activeAbility;
        // No preview without an active ability, a selected stack that can act, and an occupied
        // cell.
        if (abil == null || arena.selectedUnit.stack == null || !arena.selectedUnit.canInteraction || stackId == 0)
            return false;

        UnitStackBase sourceStackCopy = arena.selectedUnit.stack.unitStackBase;

        if (target == null || target.isDead || sourceStackCopy.isDead)
            return false;

        // For an untargetable target, preview data comes only from createSpecialInfo, in the Spell
        // or Dot case handled below.
        if (!arena.abilityProcessor.targetIsPresent(target.unitModel))
        {
            if (abil.classAbility == ClassAbility.Spell || abil.classAbility == ClassAbility.Dot)
            {
                // если таргет -- враг и он меняет текущую абилку медом превращения 
                if (sourceStackCopy.realSide != target.realSide && sourceStackCopy.unitBase.abilityChanger.isChanged(abil.id))
                {
                    info = PreCalcHelper.createSpecialInfo(target);
                    return null != info;
                }
            }
            return false;
        }

        // Only Damage, Dot, Healing and Hot abilities are previewed.
        switch (abil.classAbility)
        {
            case ClassAbility.Damage:
            case ClassAbility.Dot:
            case ClassAbility.Healing:
            case ClassAbility.Hot:
                break;
            default:
                return false;
        }

        // The source's cell and facing are saved so that the temporary move and turn for a moved
        // attack can be undone after the calculation.
        CellBase cell = sourceStackCopy.cell;
        Neighbors dir = sourceStackCopy.direction;
        bool changeCell = false;
        bool changeDir = false;
        if (abil.movedAttack)
        {
            List<int> path = arena.pathFinding.getCurrPath();
            // With no planned path (fewer than two cells) and an adjacent target, the source only
            // turns to face it. With a path, it is placed on the path's last cell facing the
            // target. Any other case gives no preview.
            if ((path == null || path.Count < 2) && sourceStackCopy.cell.isNeighbor(target.cell.id))
            {
                Neighbors neighborDir;
                if (sourceStackCopy.cell.getDirectionToNeighbor(target.cell.id, out neighborDir, false))
                {
                    sourceStackCopy.setDirection(neighborDir);
                    changeDir = true;
                }
                else
                {
                    _log.Error("Cell._isNeedShowPreDamageTooltip(): can't get direction from cellId={0} to cellId={1}", sourceStackCopy.cell.id, target.cell.id);
                    return false;
                }
            }
            else if (path != null)
            {
                CellBase pathEnd = arena.bl.arenaBoardBase.getCellById(path[path.Count - 1]);
                if (pathEnd == null)
                    return false;

                Neighbors neighborDir;
                if (pathEnd.getDirectionToNeighbor(target.cell.id, out neighborDir, false))
                {
                    sourceStackCopy.setDirection(neighborDir);
                    changeDir = true;

                    sourceStackCopy.moveToCellForLife(pathEnd);
                    changeCell = true;
                }
                else
                {
                    _log.Error("Cell._isNeedShowPreDamageTooltip(): can't get direction from cellId={0} to cellId={1}", sourceStackCopy.cell.id, target.cell.id);
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        bool aResult = false;

        LinkedList<TargetData> targets = new LinkedList<TargetData>();
        // canCast collects the affected targets, and createPreCalcInfo turns them into the preview
        // data.
        if (abil.canCast(sourceStackCopy, target, arena.bl, targets, arena.bl.roundSystem.currMover.alreadyMoved))
        {
            aResult = PreCalcHelper.createPreCalcInfo(abil, sourceStackCopy, targets, arena.bl, out info);
        }

        // The rollback runs whether or not a preview was built, restoring the cell first and then
        // the facing.
        if (changeCell)
            sourceStackCopy.moveToCellForLife(cell);
        if (changeDir)
            sourceStackCopy.setDirection(dir);

        return aResult;
    }
}
