using System;
using System.Collections.Generic;
using Common;
using Logic;
using RPG;
using SharedTypes;
using UnityEngine;

namespace Gui
{
	/// <summary>
	/// The book of the hero (the B key, the spellbook button of AdventurePanel) with two tabs: the spellbook (the
	/// hero's scrolls on the shelf, and the quick scroll slots that the battle's hot scroll panel shows; dragging a
	/// scroll into a slot sets the hero's hot spells on the server) and the runebook (RunebookWidget).
	/// </summary>
	public sealed class SpellbookForm : Form
	{
		public const string TypeName = "SpellbookForm";

		private static readonly Common.Logger.Logger _Log = Common.Logger.Logger.get(typeof(SpellbookForm));

		public enum BookTabs
		{
			Spellbook,
			Runebook
		}

		[BindWidget("title")]
		private RichTextWidget _title = null;
		[BindWidget("spellbookTabBtn")]
		private ButtonWidget _spellbookTabBtn = null;
		[BindWidget("runebookTabBtn")]
		private ButtonWidget _runebookTabBtn = null;
		[BindWidget("spellbook")]
		private SpellbookWidget _spellbook = null;
		[BindWidget("runebook")]
		private RunebookWidget _runebook = null;
		[BindWidget("globalCloseBtn")]
		private ButtonWidget _closeBtn = null;

		/// <summary>The scrolls of the shelf and the quick scroll slots of the spellbook tab, in layout order.</summary>
		private readonly List<SpellbookScrollWidget> _shelf = new List<SpellbookScrollWidget>();
		private readonly List<SpellbookQuickScrollWidget> _quickScrolls = new List<SpellbookQuickScrollWidget>();
		/// <summary>The hot spells as the server knows them (to send only the slots that changed).</summary>
		private readonly List<uint> _sentHotScrolls = new List<uint>();

		private BookTabs _tab = BookTabs.Spellbook;

		private static SpellbookForm _form;

		public SpellbookForm()
		{
			if (GetType() == typeof(SpellbookForm))
			{
				Reset();
			}
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override Widget Clone()
		{
			return new SpellbookForm().Copy(this);
		}

		public override void OnBindWidget(Widget theChild)
		{
			base.OnBindWidget(theChild);
			SpellbookScrollWidget scroll = theChild as SpellbookScrollWidget;
			if (scroll != null && !_shelf.Contains(scroll))
			{
				_shelf.Add(scroll);
			}
			SpellbookQuickScrollWidget quick = theChild as SpellbookQuickScrollWidget;
			if (quick != null && quick.hotScrollsPanel == null && !_quickScrolls.Contains(quick))
			{
				_quickScrolls.Add(quick);
			}
		}

		#region static

		/// <summary>The open book (null: closed).</summary>
		public static SpellbookForm Form
		{
			get { return _form; }
		}

		/// <summary>Opens the book at the tab; when it is open at that tab already, closes it (returns null).</summary>
		public static SpellbookForm Show(BookTabs iType)
		{
			if (_form != null)
			{
				if (_form._tab == iType)
				{
					_form.close();
					return null;
				}
				_form._selectTab(iType);
				return _form;
			}
			_form = Manager.Singleton.ActivateForm(TypeName, true) as SpellbookForm;
			if (_form == null)
			{
				_Log.Error("SpellbookForm: create failure");
				return null;
			}
			_form._init(iType);
			return _form;
		}

		public static void Close()
		{
			if (_form != null)
			{
				_form.close();
			}
		}

		/// <summary>Sets the title of the open book (a text id).</summary>
		public static void setFormTitle(string textId)
		{
			if (_form != null && _form._title != null)
			{
				_form._title.TextId = textId;
			}
		}

		/// <summary>The hero's scrolls or runes changed: the open book shows them again.</summary>
		public static void updateItems()
		{
			if (_form != null)
			{
				_form._updateItems();
			}
		}

		/// <summary>The server upgraded the spell abilityId to level: the scrolls that cast it show the new spell.</summary>
		public static void upgradeSpell(uint abilityId, uint level)
		{
			_Log.Debug("upgradeSpell: ability {0} level {1}", abilityId, level);
			if (_form != null)
			{
				_form._updateItems();
			}
		}

		#endregion

		public BookTabs activeTab
		{
			get { return _tab; }
		}

		private void _init(BookTabs iType)
		{
			_snapshotHotScrolls();
			_selectTab(iType);
			_updateItems();
		}

		public override void OnActivate()
		{
			base.OnActivate();
			if (_spellbook != null)
			{
				_spellbook.HotScrollsChanged += _onHotScrollsChanged;
			}
			LogicSession session = GameCore.getSession();
			if (session != null)
			{
				session.heroDescUpdated += _updateItems;
			}
		}

		public override void OnDeactivate()
		{
			if (_spellbook != null)
			{
				_spellbook.HotScrollsChanged -= _onHotScrollsChanged;
			}
			LogicSession session = GameCore.getSession();
			if (session != null)
			{
				session.heroDescUpdated -= _updateItems;
			}
			if (_form == this)
			{
				_form = null;
			}
			base.OnDeactivate();
		}

		public void close()
		{
			Manager.Singleton.DeactivateForm(this);
		}

		private void _selectTab(BookTabs iType)
		{
			_tab = iType;
			if (_spellbook != null)
			{
				_spellbook.Visible = iType == BookTabs.Spellbook;
			}
			if (_runebook != null)
			{
				_runebook.Visible = iType == BookTabs.Runebook;
			}
			if (_spellbookTabBtn != null)
			{
				_spellbookTabBtn.Pressed = iType == BookTabs.Spellbook;
			}
			if (_runebookTabBtn != null)
			{
				_runebookTabBtn.Pressed = iType == BookTabs.Runebook;
			}
			if (iType == BookTabs.Runebook && _runebook != null)
			{
				_runebook.setFormTitle();
			}
			else if (_title != null)
			{
				_title.TextId = "SpellbookSpellbookTitle";
			}
		}

		private void _updateItems()
		{
			LogicSession session = GameCore.getSession();
			if (session == null || session.playerData == null || session.playerData.description == null)
			{
				return;
			}
			HeroDescription hero = session.playerData.description;

			// the shelf: the hero's scrolls, then empty places
			List<SpellbookDescription.ScrollInfo> scrolls = new List<SpellbookDescription.ScrollInfo>();
			if (hero.spellbook != null && hero.spellbook.scrolls != null)
			{
				scrolls = hero.spellbook.scrolls.FindAll(s => s != null && s.itemId != uint.MaxValue && s.count > 0);
			}
			if (scrolls.Count > _shelf.Count)
			{
				_Log.Error("SpellbookForm: {0} scrolls, {1} places on the shelf", scrolls.Count, _shelf.Count);
			}
			for (int i = 0; i < _shelf.Count; ++i)
			{
				if (i < scrolls.Count)
				{
					_shelf[i].setScroll(scrolls[i].itemId, _getScrollImage(session, scrolls[i].itemId), scrolls[i].count);
				}
				else
				{
					_shelf[i].setScroll(uint.MaxValue, string.Empty, 0);
				}
			}

			// the quick scroll slots: the hero's hot spells; the slots beyond the hero's slots are locked
			List<uint> hot = hero.hotSpells != null ? hero.hotSpells.scrolls : null;
			for (int i = 0; i < _quickScrolls.Count; ++i)
			{
				SpellbookQuickScrollWidget quick = _quickScrolls[i];
				quick.Visible = SpellbookQuickScrollWidget.getScrollRow(i) <= hero.hotSpellsRows;
				quick.showLockImage(hero.hotSpellsSlots <= i);
				quick.setScroll(hot != null && i < hot.Count ? hot[i] : uint.MaxValue, false);
				quick.updateScrollsCountText();
			}

			if (_runebook != null)
			{
				_runebook.updateItems();
			}
		}

		private static string _getScrollImage(LogicSession session, uint scrollItemId)
		{
			Loot.ItemDesc item = session.itemsCollection != null ? session.itemsCollection.getItemDefaults(scrollItemId) : null;
			if (item == null)
			{
				return string.Empty;
			}
			AbilityBase ability = UpgradeSpellManager.getInstanceAbilityByCurrentPlayerData(item.abilityToCast);
			return ability != null ? ability.iconPath : string.Empty;
		}

		private void _snapshotHotScrolls()
		{
			_sentHotScrolls.Clear();
			LogicSession session = GameCore.getSession();
			if (session != null && session.playerData != null && session.playerData.description != null && session.playerData.description.hotSpells != null)
			{
				_sentHotScrolls.AddRange(session.playerData.description.hotSpells.scrolls);
			}
		}

		/// <summary>A scroll was dragged into a slot: the slots that changed go to the server.</summary>
		private void _onHotScrollsChanged(SpellbookWidget theWidget)
		{
			LogicSession session = GameCore.getSession();
			if (session == null || session.serverLocation == null)
			{
				return;
			}
			List<SpellbookQuickScrollWidget> slots = theWidget.quickScrolls;
			for (int i = 0; i < slots.Count; ++i)
			{
				uint scrollId = slots[i].scrollItemId;
				uint sent = i < _sentHotScrolls.Count ? _sentHotScrolls[i] : uint.MaxValue;
				if (scrollId != sent)
				{
					session.serverLocation.setScrollOnHotSpellsPanel(i, scrollId);
				}
			}
			while (_sentHotScrolls.Count < slots.Count)
			{
				_sentHotScrolls.Add(uint.MaxValue);
			}
			for (int i = 0; i < slots.Count; ++i)
			{
				_sentHotScrolls[i] = slots[i].scrollItemId;
			}
		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);
			if (theEvent != ButtonEvent.Click)
			{
				return;
			}
			if (theButton == _closeBtn)
			{
				close();
			}
			else if (theButton == _spellbookTabBtn)
			{
				_selectTab(BookTabs.Spellbook);
			}
			else if (theButton == _runebookTabBtn)
			{
				_selectTab(BookTabs.Runebook);
			}
		}

		public override void KeyDown(KeyCode key)
		{
			if (key == KeyCode.Escape)
			{
				close();
				return;
			}
			base.KeyDown(key);
		}
	}
}
