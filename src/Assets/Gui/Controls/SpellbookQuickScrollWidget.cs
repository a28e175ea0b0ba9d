/*
 * Quick-scroll slot widget used in the spellbook and in hot-scroll panels. It holds a scroll item
 * id, with uint.MaxValue meaning empty, resolves the scroll's ability against the player's spell
 * upgrades, and shows its icon, count, cooldown, lock and selection state. Drag start, drop and
 * cancel go to an owner given to setOwner; a non-null owner also turns on spellbook mode, which
 * changes the lock image and the tooltip. While attached it listens for hero description updates
 * from a LogicSession, re-resolves its scroll on each update, and unsubscribes on release.
 */
namespace Gui
{
    using System;
    using UnityEngine;
    using Common;
    using SharedTypes;
    
    public sealed class SpellbookQuickScrollWidget : CustomWidget, IDragDropElement, IToolTipOwner, SpellbookWidget.IDragOnSpellbook
	{
        public delegate void SpellbookQuickScrollWidgetListener(SpellbookQuickScrollWidget sender);

        public const string TypeName = "quickScrollWidget";

        private const string ABILITY_TOOLTIP_FORM = "ToolTip2Form";
		public const string SPELL_ICONS_FOLDER = "abilities/";
        public const string SPELL_ICON_FILE_SUFFIX = "_pic";
        [BindWidget("quickScrollImage")]
        private ImageWidget _scrollImage;
        [BindWidget("canDragHereImage")]
        private ImageWidget _imageCanDragHere;
        [BindWidget("lockImage")]
        private ImageWidget _imageLockEnabled;
        [BindWidget("lockImageDisabled")]
        private ImageWidget _imageLockDisabled;
        [BindWidget("scrollCooldownForeground")]
        private ImageWidget _scrollCooldownForeground;
        [BindWidget("scrollCooldownText")]
        private RichTextWidget _scrollCooldownText;
        [BindWidget("animSelected")]
        private AnimationWidget _animationSelected;
        [BindWidget("hotscrollScrollAddedAnim")]
        private AnimationWidget _hotscrollScrollAddedAnim;
        [BindWidget("scrollsCount")]
        private RichTextWidget _scrollsCountText;

        /// <summary>
        /// Last non-empty icon path, used as the drag image; it keeps its old value when a scroll
        /// without an icon is set.
        /// </summary>
        private string _imageName;

		/// <summary>
		/// Drag and drop coordinator; null until setOwner receives an owner, and drags and drop
		/// results are ignored while it is null.
		/// </summary>
		private IDragDropScroll _ruler;
        private bool _isAllowDrop = false;
        private bool _isSelected;
        /// <summary>
        /// True when setOwner received a non-null owner.
        /// </summary>
        private bool _isSpellbookMode;
        /// <summary>
        /// Whether either lock image is currently shown; recomputed by showLockImage.
        /// </summary>
        private bool _isLockOn;

        private SpellbookQuickScrollWidgetListener _myListener = null;

        //показ subtoolMessage на hint area используем только в battle quick scroll
        private bool _mouseOverWidget;
		
		/// <summary>
		/// uint.MaxValue marks an empty slot; isHasItem tests against it.
		/// </summary>
		private uint _scrollItemId = uint.MaxValue;

         //данные о подсказке
        private ToolTipData _toolTipData = new ToolTipData();
        private string _toolTipName = string.Empty;
        /// <summary>
        /// Delay passed to ToolTip.ForceShow; defaults to 0.5.
        /// </summary>
        [BindAttribute("tooltip_delay")]
        private float _toolTipDelay = 0.5f;

        /// <summary>
        /// When set, it can override the displayed scroll count for a given item id.
        /// </summary>
        public HotScrollsWidget hotScrollsPanel = null;

        /// <summary>
        /// When true and a cooldown is pending, hovering shows the battle-start cooldown tooltip
        /// instead of the default one.
        /// </summary>
        public bool cooldownOnBattleStart = false;
        private int _scrollCooldown = 0;

        public SpellbookQuickScrollWidget(string theAlias) : base(theAlias)
        {
            this.Reset();
            // A slot index of -1 leaves the hotkey line out of the tooltip; the slot is still
            // empty here, so the default tooltip gets no text id.
            this.slotIndex = -1;
            setDefaultTooltip();
        }
		
        #region IDragDropElement

        void IDragDropElement.OnDragDrop(object theData)
        {
            // A completed drop reports true and a cancel reports false to the same owner callback.
            if (_ruler != null)
            {
                _ruler.onDragResult(this, true, theData);
            }
        }

        void IDragDropElement.OnDragCancel(object theData)
        {
            if (_ruler != null)
            {
                _ruler.onDragResult(this, false, theData);
            }
        }

        #endregion

        #region Свойства

        public uint scrollItemId
        {
            get
            {
                return _scrollItemId;
            }
            set
            {
                _scrollItemId = value;
            }
        }
		
		public bool isHasItem
        {
			get 
			{
                return uint.MaxValue != scrollItemId;
			}
		}
		
        /// <summary>
        /// Resolved by setScroll, which resets it to null first; it stays null when the session
        /// data or the item description is missing.
        /// </summary>
        public RPG.AbilityBase scrollAbility { get; private set; }
		
		
		public string dragImageName
		{
			get
			{
				return _imageName;
			}
		}
		
		public Geom2d.Size  dragImageSize {
			get {
                // The drag image size is shared with SpellbookScrollWidget.
                return SpellbookScrollWidget.DRAG_IMAGE_SIZE;
			}
		}

        public bool isLockOn
        {
            get
            {
                return _isLockOn;
            }
        }

        public bool isSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // The animation starts only on a change from false to true and stops only on a
                // change from true to false, so setting the same value again does not restart it.
                if (!_isSelected && value && _animationSelected != null)
                {
                    _animationSelected.Visible = true;
                    _animationSelected.Start();
                }
                if (_isSelected && !value && _animationSelected != null)
                {
                    _animationSelected.Stop();
                    _animationSelected.Visible = false;
                }
                _isSelected = value;
            }
        }

        public ulong scrollsCount
        {
            get
            {
                // Resolution order: 0 for an empty slot, then the panel override, then the count
                // in the current player's spellbook; it stays 0 when there is no session or the
                // scroll is not in the spellbook.
                var count = 0UL;
                //может тянуть свиток с полки и у него нет ИД, показываем 0
                if (this.isHasItem)
                {
                    uint overridedCount;
                    //перекрыли количество в панели
                    if (hotScrollsPanel != null && hotScrollsPanel.isOverrideScrollsCount(this.scrollItemId, out overridedCount))
                    {
                        count = (ulong)overridedCount;
                    }
                    else
                    {
                        var session = GameCore.getSession();
                        if (session != null)
                        {
                            var heroDescr = session.playerData.description;
                            var itemDescr = heroDescr.spellbook.findScroll(this.scrollItemId);
                            if (itemDescr != null)
                                count = itemDescr.count;
                        }
                    }
                }
                return count;
            }
        }


        public int scrollCooldown
        {
            get
            {
                return _scrollCooldown;
            }
            set
            {
                // Negative values clamp to 0, and the overlay and number show only while the
                // cooldown is above 0, e.g. -3 stores 0 and hides both, while 2 shows "2".
                _scrollCooldown = Math.Max(0, value);
                if (_scrollCooldownForeground != null)
                    _scrollCooldownForeground.Visible = (0 < _scrollCooldown);
                if (_scrollCooldownText != null)
                {
                    _scrollCooldownText.Visible = (0 < _scrollCooldown);
                    if (_scrollCooldownText.Visible)
                        _scrollCooldownText.Text = scrollCooldown.ToString();
                }
            }
        }

        /// <summary>
        /// Becomes the hotkey text id suffix in OnContextParam; negative means no hotkey.
        /// </summary>
        public int slotIndex { get; set; }

        public SpellbookQuickScrollWidget.SpellbookQuickScrollWidgetListener Listener
        {
            get
            {
                return _myListener;
            }
            set
            {
                _myListener = value;
            }
        }

        #endregion

        #region Наследуется

        /// <summary>
        /// Subscribes only for a LogicSession; OnRelease checks the same condition so the
        /// unsubscribe matches.
        /// </summary>
        public override void OnAddedToParent()
        {
            base.OnAddedToParent();          
            var session = GameCore.getSession();
            if (session is Logic.LogicSession)
            {
                session.heroDescUpdated += onUpdateHeroDescription;
            }
        }

        public override void OnRelease()
        {
            var session = GameCore.getSession();
            if (session is Logic.LogicSession)
            {
                session.heroDescUpdated -= onUpdateHeroDescription;
            }

            base.OnRelease();
        }
		
		#endregion







        public void setOwner(SpellbookWidget owner)
        {
            // showLockImage reads _isSpellbookMode, so the mode is set first and the current lock
            // state is reapplied with the image for the new mode.
            _isSpellbookMode = !(null == owner);
            showLockImage(_isLockOn);
            _ruler = owner;
        }

        public void setDefaultTooltip()
        {
            // Used on hover outside spellbook mode when no battle-start cooldown applies.
            var prec = new DigitsFormat(OnContextParam);
            // an empty slot has no tooltip (its texts come from the scroll it holds)
            this.ToolTip.TextId = isHasItem ? "AbilityNormalRangeUnlimitedTemplate" : string.Empty;
            this.ToolTip.Context = prec.OnContextParam;
        }

        public void setScrollBookTooltip()
        {
            var prec = new DigitsFormat(OnContextParam);
            this.ToolTip.Context = prec.OnContextParam;
            this.ToolTip.TextId = "SpellbookScrollTooltip";
        }

        public void setBattleStartCooldownTooltip()
        {
            // Only the text id changes; the context set earlier is kept.
            this.ToolTip.TextId = "SpellbookQuickScrollStartBattle";
        }

        //------------------------------------------------------------------------------------------
        public static int getScrollColumn(int index)
        {
            // Slots run six per row: the column is index mod 6 and the row starts at 1, e.g. index
            // 7 is column 1, row 2, and index 5 is column 5, row 1.
            return index % 6;
        }

        //------------------------------------------------------------------------------------------
        public static int getScrollRow(int index)
        {
            return 1 + index / 6;
        }

        public void setScroll(uint baseItemId, bool allowAnim)
        {
            var session = GameCore.getSession();
            // The added animation plays only when allowAnim is true and the id actually changes.
            if (allowAnim && this.scrollItemId != baseItemId)
                runScrollAddedAnim();
            this.scrollItemId = baseItemId;

            this.scrollAbility = null;
            if (session != null && session.playerData != null && session.playerData.description != null && session.playerData.description.listUpgradeSpells != null)
            {
                var itemDescr = session.itemsCollection.getItemDefaults(scrollItemId);
                if (itemDescr != null)
                {
                    var quickScroll = Manager.Singleton.FindForm("ArenaForm") as ArenaForm;
                    // An open ArenaForm with an arena caps the resolved spell level at the arena's
                    // PvP maximum; otherwise uint.MaxValue leaves the level uncapped.
                    var maxSpellLevel = (quickScroll != null && (null != quickScroll.arena)) ? quickScroll.arena.bl.maxLevelForPvp : uint.MaxValue;

                    uint openedByLevel, srcAbilityId;
                    scrollAbility = RPG.UpgradeSpellManager.getInstanceAbilityByUpgradeData(itemDescr.abilityToCast, session.playerData.description.listUpgradeSpells, out openedByLevel, out srcAbilityId, maxSpellLevel);
                }
            }

            if (_scrollImage != null && session != null)
            {   
                var sa = this.scrollAbility;
                if (sa != null)
                {
                    _setImageName(sa.iconPath);
                }
                else
                {
                    _scrollImage.Image = null;
                }
            }

            // An empty slot hides the added animation and clears the tooltip text.
            if (!isHasItem && _hotscrollScrollAddedAnim != null)
            {
                _hotscrollScrollAddedAnim.Visible = false;
            }

            if (!isHasItem)
                this.ToolTip.TextId = string.Empty;

            // The cursor shows whether the slot holds something that can be taken.
            if(isHasItem)
                CursorName = "kg_take"; 
            else
                CursorName = "kg_nopath"; 
        }

        public void runScrollAddedAnim()
        {
            if (_hotscrollScrollAddedAnim != null)
            {
                _hotscrollScrollAddedAnim.Visible = true;
                _hotscrollScrollAddedAnim.Start();
            }
        }

        public void onUpdateHeroDescription()
        {
            // Re-resolves the ability from fresh hero data without replaying the added animation;
            // empty slots are skipped.
            if (this.isHasItem)
            {
                setScroll(this.scrollItemId, false);
            }
        }
        
		/// <summary>
		/// Reads scrollsCount, so the panel override and the spellbook lookup run on each call.
		/// </summary>
		public void updateScrollsCountText()
		{
            //при построении страницы приходят ошибки, что виджета нет
			if(_scrollsCountText != null)
			{
				_scrollsCountText.Text = this.scrollsCount.ToString();
			}
		}
        public void showLockImage(bool isVisible)
        {
            // At most one lock image can show: the disabled one outside spellbook mode and the
            // enabled one inside it. _isLockOn is true only if an image was actually made visible,
            // so it stays false when the matching image is not bound, even if isVisible is true.
            bool result = false;
            if(_imageLockDisabled != null)
            {
                _imageLockDisabled.Visible = isVisible && (!_isSpellbookMode);
                result = result || _imageLockDisabled.Visible;
            }
            if (_imageLockEnabled != null)
            {
                _imageLockEnabled.Visible = isVisible && _isSpellbookMode;
                result = result || _imageLockEnabled.Visible;
            }
            _isLockOn = result;
        }

        #region Мышь



        public override void MouseEnter()
        {
            base.MouseEnter();
            if (_mouseOverWidget)       // что бы не выполнялось много раз
                return;

            _mouseOverWidget = true;    // устанавливаем особенное значение

            // Empty slots get no tooltip, but the guard flag is still set so MouseLeave can reset
            // it.
            if (isHasItem)
            {
                _showTooltip();
            }
        }

        //--------------------------------------------------------------------------------------
        public override void MouseLeave()
        {
            base.MouseLeave();
            // Clearing the guard lets the next enter show the tooltip again.
            _mouseOverWidget = false;
            if (isHasItem)
            {
                _hideTooltip();
            }

        }

        /// <summary>
        /// выбор панели и слота в спеллбуке напрямую, не доходит на виджет панели, приходит виджет со slotbookwidget
        /// </summary>
        public override void MouseButtonClick(KeyCode theKey, Geom2d.Vector thePos, int theClickCount)
        {
            base.MouseButtonClick(theKey, thePos, theClickCount);
            // The listener fires first; then the owner, if it is a SpellbookWidget, receives the
            // click.
            if (_myListener != null)
            {
               _myListener.Invoke(this);
            }
            var book = _ruler as SpellbookWidget; //владелец свитка спеллбук
            if(book != null)
            {
                book.onQuickScrollWidgetClick(this);
            }
        }

        

        public override void MouseButtonDown(KeyCode theKey, Geom2d.Vector thePos)
        {
            base.MouseButtonDown(theKey, thePos);

            // Only the left button starts a drag, and only when an owner is set; the slot's
            // contents are not checked here.
            if (theKey == KeyCode.Mouse0 && _ruler != null)
            {
                _ruler.startDragging(this);
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public void OnContextParam(string theName, ref string theValue, ref bool theResult)
        {
            // Answers only if no earlier handler resolved the name, the slot is filled and an
            // ability is resolved. hotkey_info is built from a text id with slotIndex appended,
            // e.g. slot 2 uses SpellbookQuickScrollHotkey_Scroll2, and a negative index skips it.
            // Any other name, or hotkey_info with no index, falls through to
            // Helper.GetAbilityContextParam.
            if (!theResult && this.isHasItem && this.scrollAbility != null)
            {
                switch (theName)
                {
                    case "hotkey_info":
                        if (this.slotIndex >= 0)
                        {
                            theValue = TextManager.Singleton.ParseAndFormat("SpellbookQuickScrollHotkeyInfo", "SpellbookQuickScrollHotkey_Scroll" + this.slotIndex);
                            theResult = true;
                        }
                        break;
                }
                if (!theResult)
                {
                    Helper.GetAbilityContextParam(this.scrollAbility, theName, ref theValue, ref theResult);
                }
            }
        }

        private void _hideTooltip()
        {
            Gui.ToolTip.Hide(ABILITY_TOOLTIP_FORM);
        }

        private void _showTooltip()
        {
            // Template priority is spellbook mode, then the battle-start cooldown, then the
            // default; ForceShow then shows ToolTip2Form after the delay.
            if (_isSpellbookMode)
            {
                this.setScrollBookTooltip();
            }
            else if (cooldownOnBattleStart && 0 < scrollCooldown)
            {
                setBattleStartCooldownTooltip();
            }
            else
            {
                this.setDefaultTooltip();
            }
            Gui.ToolTip.ForceShow(this, ABILITY_TOOLTIP_FORM, _toolTipDelay);
        }

        private void _setImageName(string abilityIcon)
        {
            if (_scrollImage != null)
            {
                // An empty path clears the image id but keeps the previous _imageName.
                if (!string.IsNullOrEmpty(abilityIcon))
                {
                    _imageName = abilityIcon;
                    _scrollImage.ImageId = _imageName;
                }
                else
                {
                    _scrollImage.ImageId = string.Empty;
                }
            }
        }
        #endregion


        #region Данные о подсказке


        public ToolTipData ToolTip
        {
            get { return _toolTipData; }
        }

        #endregion

        public bool AllowDrop
        {
            get
            {
                return _isAllowDrop;
            }
            set
            {
                // The flag is stored even when the highlight image is not bound; when it is bound,
                // the image follows the flag.
                _isAllowDrop = value;
                if (_imageCanDragHere != null)
                {
                    _imageCanDragHere.Visible = _isAllowDrop;
                }
            }
        }

        #region IToolTipOwner

        //use for show tooltip on hintarea
        bool IToolTipOwner.IsMouseOver
        {
            get
            {
                // Exposes the base widget's IsMouseOver through the interface.
                return IsMouseOver;
            }
        }

        #endregion

    }
}
