/*
 * Shows one army unit stack as an avatar with count text, an upgrade badge and a morale indicator,
 * and passes mouse input to an optional listener. The size comes from the alias form name or is
 * passed in, and it picks the avatar texture folder. Callers fill the widget through initStoreItem
 * or initPVPBatleResultItem, which format the count text and call _init; _init looks up the unit
 * description from the session and _fillUnitInfo draws it. Drawing waits until OnAddedToParent
 * marks the bound child widgets ready, so fill calls made before that only store state. On mouse
 * enter the widget shows either a full unit tooltip form or a short gradation text tooltip, and on
 * leave it hides the matching one.
 */
using System.Collections.Generic;
using UnityEngine;
using Common;
using Gui;

namespace Gui
{    
    public class UnitInfoWidget : CustomWidget, IToolTipOwner
    {
        public const string TypeName = "unit_info";

        static Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(UnitInfoWidget));

        /// <summary>
        /// Each value except Unknown is also an index into _aliasForms: Big is 0 for
        /// "unit_info_big", Small is 1 and Medium is 2.
        /// </summary>
        public enum SizeType: int
        {
            Unknown = -1,
            Big   = 0,
            Small = 1,
            Medium = 2
        }
        
        /// <summary>
        /// The parameters depend on the event: MouseMove and MouseDrag pass the position as
        /// theParam1, MouseDown passes key then position, MouseUp passes only the position,
        /// MouseWheel passes the wheel value, MouseClick passes key, position and click count, and
        /// MouseEnter and MouseLeave pass nothing.
        /// </summary>
        public delegate void UnitInfoListener(UnitInfoWidget theWidget, UnitInfoEvent theEvent, object theParam1, object theParam2, object theParam3); 
        public enum UnitInfoEvent
        {
            MouseEnter,
            MouseLeave,
            MouseMove,
            MouseDrag,
            MouseDown,
            MouseUp,
            MouseWheel,
            MouseClick
        }
        /// <summary>
        /// _getCount looks up this table by unitsCount cast to the enum, so in gradation mode the
        /// stored count must be a gradation value and not a head count; the unknown gradation gives
        /// an empty label.
        /// </summary>
        private static readonly Dictionary<Protocol.UnitsCountGradation, string> _unitCounts = new Dictionary<Protocol.UnitsCountGradation, string>()
        {
            {Protocol.UnitsCountGradation.FEW_UNITS_IN_STACK,   "AS_CountFew"},
            {Protocol.UnitsCountGradation.LITTLE_UNITS_IN_STACK,"AS_CountLittle"},
            {Protocol.UnitsCountGradation.GROUP_UNITS_IN_STACK, "AS_CountGroup"},
            {Protocol.UnitsCountGradation.MANY_UNITS_IN_STACK,  "AS_CountMany"},
            {Protocol.UnitsCountGradation.HORDE_UNITS_IN_STACK, "AS_CountHorde"},
            {Protocol.UnitsCountGradation.UNKNOWN_COUNT_IN_STACK, string.Empty}
        };

        /// <summary>
        /// The order must match the SizeType values, because both _setSizeByAlias and _getAliasName
        /// convert between size and alias by array index.
        /// </summary>
        private static string[] _aliasForms = new string[] { "unit_info_big", "unit_info_small", "unit_info_medium" };

        protected ToolTipData mToolTip = new ToolTipData();

        [BindAttribute("tooltip_form")]
        protected string mToolTipName = string.Empty;

        [BindAttribute("tooltip_delay")]
        protected float mToolTipDelay = 0.5f;

        /// <summary>
        /// Set by _init; when true, MouseEnter opens a tooltip.
        /// </summary>
        protected bool  mShowToolTip = false;
        /// <summary>
        /// Only the six-argument initStoreItem sets this, and no other path clears it, so once it
        /// is on, later fills keep the colored "count/limit" text.
        /// </summary>
        protected bool  mShowColoredCount = false;
        /// <summary>
        /// Raw count from the last initStoreItem; -1 means unknown and is shown as "???".
        /// </summary>
        protected int   mStoreCount = 0;

        /// <summary>
        /// Chooses between the gradation text tooltip and the unit tooltip form; _hideToolTip reads
        /// it to know which form name to hide.
        /// </summary>
        protected bool  mShowGradationToolTip = false;

        protected bool  mFixedTooltipPosition = false;
        /// <summary>
        /// Offset added to the root widget's world position when FixedTooltipPosition is true.
        /// </summary>
        protected Geom2d.Vector mTooltipPosition = new Geom2d.Vector(0, 0);

        protected UnitInfoListener _Listener = null;

        [BindWidget("avatarIcon")]
        protected ImageWidget   _avatarIcon = null;

        [BindWidget("stackSize")]
        protected ImageWidget   _stacksImage = null;

        [BindWidget("count")]
        protected RichTextWidget _count = null;

        [BindWidget("avatar")]
        protected Widget         _avatar = null;

        [BindWidget("avatar_dis")]
        protected Widget         _avatarDis = null;

        [BindWidget("upgrade")]
        protected ImageWidget   _upgrade = null;

        private const string    _resAvatarFolder = "textures/units_avatars/";        
        private const string    _resUnitsFolder = "textures/units/";

        [BindWidget("morality_max")]
        protected ImageWidget moralityMax = null;

        [BindWidget("morality_positiove")]
        protected ImageWidget moralityPos = null;

        [BindWidget("morality_negative")]
        protected ImageWidget moralityNeg = null;

        [BindWidget("morality_min")]
        protected ImageWidget moralityMin = null;

        [BindWidget("morality_value")]
        protected RichTextWidget moralityValue = null;

        /// <summary>
        /// _fillUnitInfo does nothing while this is false, so the bound child widget fields are
        /// read only after the widget has been added to a parent.
        /// </summary>
        bool _bControlsInited = false;
    
        private const string _toolTipTextId = "AS_GradationToolTipTmpl";

        /// <summary>
        /// Captured once at construction; when it is null, _init stores the fields but loads and
        /// draws nothing.
        /// </summary>
        private Logic.LogicSession      _session = GameCore.getSession();
        
        public uint         creatureUid
        {
            get; private set;
        }

        public string       storeCount
        {
            get; private set;
        }

        public uint        unitsCount
        {
            get; private set;
        }

        public bool         isPlayerUnit
        {
            get; private set;
        }

        public bool         showUpgrade
        {
            get; private set;
        }

        public SizeType     size
        {
            get; private set;
        }

        public ToolTipData  ToolTip
        {
            get 
            {
                return mToolTip;
            }
        }

        public string       ToolTipName
        {
            get {return mToolTipName;}
            set {mToolTipName = value;}
        }

        public float        ToolTipDelay
        {
            get {return mToolTipDelay;}
            set {mToolTipDelay = value;}
        }

        public Geom2d.Vector TooltipPosition
        {
            get { return mTooltipPosition; }
            set { mTooltipPosition = value; }
        }

        public bool          FixedTooltipPosition
        {
            get { return mFixedTooltipPosition; }
            set { mFixedTooltipPosition = value; }
        }

        public UnitInfoListener   Listener
        {
            get {return _Listener;}
            set {_Listener = value;}
        }

        /// <summary>
        /// uint.MaxValue as the uid marks "no unit", so _init clears unitDesc and the disabled
        /// avatar is shown.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            _init(uint.MaxValue, string.Empty, false, false, false);
        }

        /// <summary>
        /// Reset runs only when the exact type is UnitInfoWidget and is skipped when constructing a
        /// derived type.
        /// </summary>
        public UnitInfoWidget(string aliasForm)
            : base(aliasForm)
        {
            _setSizeByAlias();

            if(GetType() == typeof(UnitInfoWidget))
            {
                Reset();
            }
        }
        
        /// <summary>
        /// An alias that matches none of the three names leaves size at its default value 0, which
        /// is Big and not Unknown.
        /// </summary>
        private void _setSizeByAlias()
        {
            if(string.IsNullOrEmpty(Alias))
                return;

            for(int i = 0; i < _aliasForms.Length; ++i)
            {
                if(_aliasForms[i] == Alias)
                {
                    size = (SizeType)i;
                    break;
                }
            }
        }

        /// <summary>
        /// Sets the alias from the size; Unknown gives an empty alias.
        /// </summary>
        public UnitInfoWidget(SizeType _size)
        {
            size = _size;
            Alias = _getAliasName();

            if(GetType() == typeof(UnitInfoWidget))
            {
                Reset();
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        private string _getAliasName()
        {
            if(size == SizeType.Unknown)
            {
                return string.Empty;
            }

            return _aliasForms[(int)size];
        }

        public void initStoreItem(uint _creatureUid, int _storeCount, bool _showToolTip = true, bool _isPlayerUnit = false, bool _showUpgrade = false)
        {
            initStoreItem(_creatureUid, _storeCount, _showToolTip, _isPlayerUnit, true, false, _showUpgrade);
        }
        /// <summary>
        /// Only sets the color flag; count display is forced on and gradation off, as in the short
        /// overload.
        /// </summary>
        public void initStoreItem(uint _creatureUid, int _storeCount, bool _showToolTip, bool _isPlayerUnit, bool _showUpgrade, bool _isColoredCount)
        {
            mShowColoredCount = _isColoredCount;

            initStoreItem(_creatureUid, _storeCount, _showToolTip, _isPlayerUnit, true, false, _showUpgrade);
        }
        /// <summary>
        /// unitsCount takes the same value cast to uint, so -1 becomes uint.MaxValue; when the
        /// count is hidden the text is a single space.
        /// </summary>
        public void initStoreItem(uint _creatureUid, int _storeCount, bool _showToolTip, bool _isPlayerUnit, bool _isShowCount, bool _isGradation, bool _showUpgrade)
        {
            mShowGradationToolTip = _isGradation;
            unitsCount = (uint)_storeCount;

            string countText = " ";
            mStoreCount = _storeCount;

            if (_isShowCount)
            {
                countText = Common.TextManager.Singleton.ParseAndFormat("AM_UnitStoreCount", _storeCount != -1 ? _storeCount.ToString() : "???");
            }

            if (_isGradation)
            {
                _stacksImage.Visible = true;
                // A count of 3 selects frame 2; the count here is the gradation step, not a unit
                // total.
                _stacksImage.ImageFrame = (uint)(_storeCount - 1);
            }

            _init(_creatureUid, countText, _showToolTip, _isPlayerUnit, _showUpgrade);
        }

        /// <summary>
        /// Count text is built from the defeated and starting counts; the gradation and color flags
        /// keep whatever the last initStoreItem set.
        /// </summary>
        public void initPVPBatleResultItem(uint _creatureUid, uint _defeatCount, uint _startCount, bool _showToolTip, bool _isPlayerUnit, bool _showUpgrade)
        {
            string countText = Common.TextManager.Singleton.ParseAndFormat("AM_PVPBatleResultItem", _defeatCount, _startCount);

            _init(_creatureUid, countText, _showToolTip, _isPlayerUnit, _showUpgrade);
        }
        
        private void _init(uint _creatureUid, string _storeCount, bool _showToolTip, bool _isPlayerUnit, bool _showUpgrade)
        {
            creatureUid = _creatureUid;
            storeCount  = _storeCount;
            mShowToolTip = _showToolTip;
            isPlayerUnit = _isPlayerUnit;
            showUpgrade = _showUpgrade;

            if (_session == null)
            {
                return;
            }

            // uint.MaxValue is the "no unit" sentinel used by Reset.
            if(creatureUid != uint.MaxValue)
            {
                _loadUnitDescription(creatureUid);
            }
            else
            {
                unitDesc = null;
                _fillUnitInfo();
            }
            
            MouseVisible = _showToolTip;
            Invalidate();
        }

        public DataStructs.ArmyUnit unitDesc
        {
            get; private set;
        }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();

            _bControlsInited = true;

            _fillUnitInfo();
        }

        /// <summary>
        /// The upgrade list is used only for the player's own units, while equipment is passed
        /// whenever the player description exists. If the lookup fails, the method logs and returns
        /// without redrawing, so the previous avatar stays on screen while unitDesc is null.
        /// </summary>
        private void _loadUnitDescription(uint uid)
        {
            SharedTypes.UpgradeUnitDataList listUpgradeCreatures = null;

            if(isPlayerUnit && _session.playerData != null && _session.playerData.description != null)
            {
                listUpgradeCreatures = _session.playerData.description.listUpgradeCreatures;
            }

            unitDesc = DataStructs.UpgradeUnit.UpgradeUnitManager.getInstanceDescription(uid, listUpgradeCreatures, (_session.playerData != null && _session.playerData.description != null) ? _session.playerData.description.equipment : null);

            if(unitDesc == null)
            {
                _log.ErrorA("Army description id {0} not found", uid);
                return;
            }

            _fillUnitInfo();
            Invalidate();
        }
        
        /// <summary>
        /// Shows the avatar when a description exists and the disabled avatar otherwise, then
        /// always refreshes the upgrade, morale and widget state.
        /// </summary>
        private void _fillUnitInfo()
        {
            if(!_bControlsInited)
            {
                return;
            }

            _avatar.Visible     = unitDesc != null;
            _avatarDis.Visible  = unitDesc == null;

            if(unitDesc != null)
            {
                // Big reads from the avatars folder; Small and Medium both read from the units
                // folder.
                if(size == SizeType.Big)
                {
                    _avatarIcon.ImageId = _resAvatarFolder + unitDesc.icon;
                }
                else if(size == SizeType.Small)
                {
                    _avatarIcon.ImageId = _resUnitsFolder +  unitDesc.icon;
                }
				else
				{
					_avatarIcon.ImageId = _resUnitsFolder +  unitDesc.icon;
				}

                if (mShowColoredCount)
                {
                    SharedTypes.HeroDescription pd = _session.playerData.description;

                    uint leadership = pd.buffedLeadership(true);
                    // Positive morale adds a tier-based share of leadership and any other morale
                    // adds nothing; minimum morale then forces -1, which makes the limit 0.
                    float moral = pd.listMoralCreatures.getCreatureMoral(creatureUid, (float)pd.impacts.maxMoralAbsModifier) > 0 ? Logic.BaseCoefficients.getIncreaseCreatureStackLeadershipMoralByTier(unitDesc.tier) : 0;

                    if (pd.listMoralCreatures.isCreatureMoralMin(creatureUid))
                    {
                        moral = -1.0f;
                    }

                    // The cast applies to the product before the integer division: leadership
                    // 1000, moral 0.2 and cost 50 give (uint)1200 / 50 = 24.
                    uint limitUnits = (uint)(leadership*(1.0f+moral))/unitDesc.leaderShipCost;

                    uint creatureCountSklep = pd.unitsSklep.getCreatureCountByCreatureId(unitDesc.uid);

                    string colorString = "AM_UnitStoreCountWhite";

                    // At or above the limit the count is white; below it, it is red if any of this
                    // creature is in unitsSklep and yellow otherwise. -1 counts as below any
                    // positive limit.
                    if (mStoreCount < limitUnits)
                    {
                        if (creatureCountSklep > 0)
                        {
                            colorString = "AM_UnitStoreCountRed";
                        }
                        else
                        {
                            colorString = "AM_UnitStoreCountYellow";
                        }
                    }

                    string ss = mStoreCount != -1 ? mStoreCount.ToString() : "???";
                    // The limit is appended after a slash, for example "12" and "/24".
                    storeCount = Common.TextManager.Singleton.ParseAndFormat(colorString, ss, "/"+limitUnits.ToString());
                }

                // The count label is written only when a description exists.
                _count.Text = storeCount;
            }

            _updateUpgradeState();
            _updateMoralityState();
            UpdateState();
        }
        
        public override void MouseMove(Geom2d.Vector thePos)
        {            
            base.MouseMove(thePos);
            
            if (_Listener != null) _Listener(this, UnitInfoEvent.MouseMove, thePos, null, null);
        }

        public override void MouseDrag(Geom2d.Vector thePos)
        {
            base.MouseDrag(thePos);
            
            if (_Listener != null) _Listener(this, UnitInfoEvent.MouseDrag, thePos, null, null);
        }
        
        public override void MouseButtonDown(KeyCode theKey, Geom2d.Vector thePos)
        {
            base.MouseButtonDown(theKey, thePos);
            
            // Down and up reach the listener only while the widget is world-enabled and the mouse
            // is over it; down passes key and position, up passes the position only.
            if (mWorldEnabled && _Listener != null && mIsMouseOver) _Listener(this, UnitInfoEvent.MouseDown, theKey, thePos, null);
        }

        public override void MouseButtonUp(KeyCode theKey, Geom2d.Vector thePos)
        {
            base.MouseButtonUp(theKey, thePos);
            
            if (mWorldEnabled && _Listener != null && mIsMouseOver) _Listener(this, UnitInfoEvent.MouseUp, thePos, null, null);
        }

        public override void MouseWheel(float theValue)
        {
            base.MouseWheel(theValue);

            if (_Listener != null) _Listener(this, UnitInfoEvent.MouseWheel, theValue, null, null);
        }

        public override void MouseButtonClick(KeyCode theKey, Geom2d.Vector thePos, int theClickCount)
        {
            base.MouseButtonClick(theKey, thePos, theClickCount);
            
            if (_Listener != null) _Listener(this, UnitInfoEvent.MouseClick, theKey, thePos, theClickCount);
        }
                
        /// <summary>
        /// The listener is told about every enter, but a tooltip opens only when a description is
        /// loaded.
        /// </summary>
        public override void MouseEnter()
        {
            base.MouseEnter();

            if (_Listener != null) _Listener(this, UnitInfoEvent.MouseEnter, null, null, null);

            if (unitDesc == null)
            {
                return;
            }

            if (mShowToolTip) _showToolTip();
        }

        /// <summary>
        /// With a fixed position, the tooltip goes at the root's world position plus
        /// TooltipPosition; otherwise ToolTip places it by this widget. The gradation branch fills
        /// this widget's own ToolTip text and shows it in "ToolTip2Form".
        /// </summary>
        protected void _showToolTip()
        {
            if (!mShowGradationToolTip)
            {
                UnitInfoTooltipForm form = null;

                if (FixedTooltipPosition)
                {
                    Geom2d.Vector position = Root.WorldPosition;
                    position += TooltipPosition;

                    form = Gui.ToolTip.ForceShow((IToolTipOwner)this, position, ToolTipName, ToolTipDelay) as UnitInfoTooltipForm;
                }
                else
                {
                    form = Gui.ToolTip.ForceShow((Widget)this, ToolTipName, ToolTipDelay) as UnitInfoTooltipForm;
                }

                form.setUnitDescription(unitDesc, null, null, isPlayerUnit, false, StoreUnitWidget.ActionType.None);
            }
            else
            {
                ToolTip.Text = Common.TextManager.Singleton.ParseAndFormat(
                                                                    _toolTipTextId, 
                                                                    _getCreatureName(), 
                                                                    _getCount());

                // This name must match the one _hideToolTip hides in gradation mode.
                Gui.ToolTip.Show(this, "ToolTip2Form", ToolTipDelay);
            }
        }
        
        /// <summary>
        /// Returns an empty string when the "unit_name" parameter cannot be resolved for unitDesc.
        /// </summary>
        protected string _getCreatureName()
        {
            bool res = false;
            string text = string.Empty;

            Helper.GetUnitContextParam(unitDesc, "unit_name", ref text, ref res);

            if (!res)
            {
                return string.Empty;
            }
            return text;
        }

        protected string _getCount()
        {
            return _unitCounts[(Protocol.UnitsCountGradation)unitsCount];
        }
        
        protected virtual void _hideToolTip()
        {            
            Gui.ToolTip.Hide(mShowGradationToolTip ? "ToolTip2Form" : ToolTipName);
        }
        
        public override void MouseLeave()
        {
            base.MouseLeave();

            if (_Listener != null) _Listener(this, UnitInfoEvent.MouseLeave, null, null, null);
            
            _hideToolTip();
        }
        
        /// <summary>
        /// The badge is visible only with showUpgrade, a description and a non-zero level; frame =
        /// level - 1, so level 1 shows frame 0. A negative level makes the badge visible but leaves
        /// its frame unchanged.
        /// </summary>
        private void _updateUpgradeState()
        {
            if (_upgrade == null)
            {
                return;
            }

            _upgrade.Visible = showUpgrade && unitDesc != null && unitDesc.upgradeLevel != 0;

            if (!showUpgrade || unitDesc == null || unitDesc.upgradeLevel == 0)
            {
                return;
            }
            
            if (unitDesc.upgradeLevel > 0)
            {
                _upgrade.ImageFrame = unitDesc.upgradeLevel - 1;
            }
        }
        
        
        
        /// <summary>
        /// Only player units with a description are handled; for all others the morale widgets are
        /// left as they were, not hidden. The max check comes first, so a value at both bounds
        /// shows the max icon. For example, with min -10 and max 20, morale 0 shows the negative
        /// icon and 5 shows the positive one.
        /// </summary>
        private void _updateMoralityState()
        {
            if (unitDesc == null || isPlayerUnit == false)
            {
                return;
            }

            moralityValue.Visible = true;

            float creatureMorality = _session.playerData.description.listMoralCreatures.getCreatureMoral(unitDesc.uid, (float)_session.playerData.description.impacts.maxMoralAbsModifier);

            moralityValue.Text = Common.TextManager.Singleton.ParseAndFormat("AM_UnitMoralityValue", creatureMorality);

            float minMorale = Logic.BaseCoefficients.getMinCreatureMoralByTier(unitDesc.tier);
            float maxMorale = Logic.BaseCoefficients.getMaxCreatureMoralByTier(unitDesc.tier, (float)_session.playerData.description.impacts.maxMoralAbsModifier);


            moralityMax.Visible = false;
            moralityMin.Visible = false;
            moralityNeg.Visible = false;
            moralityPos.Visible = false;

            if (creatureMorality >= maxMorale)
            {
                moralityMax.Visible = true;
            }
            else if (creatureMorality <= minMorale)
            {
                moralityMin.Visible = true;
            }

            else if (creatureMorality <= 0) 
            {
                moralityNeg.Visible = true;
            }
            else
            {
                moralityPos.Visible = true;
            }
        }

        bool IToolTipOwner.IsMouseOver
        {
            get
            {
                return IsMouseOver;
            }
        }
    }
}
