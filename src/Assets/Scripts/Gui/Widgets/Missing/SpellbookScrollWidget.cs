using UnityEngine;

namespace Gui
{
	/// <summary>
	/// A scroll on the shelf of the spellbook (SpellbookWidget): its layout ("scrollWidget") shows the
	/// scroll's image ("scrollImage") and count ("scrollsCount"); a left press starts dragging it (with its
	/// image at DRAG_IMAGE_SIZE) to a quick scroll slot of its spellbook. Its button "upgradeBtn", shown when the
	/// scroll's spell has upgrades, opens UpgradeSpellForm for that spell.
	/// </summary>
	public class SpellbookScrollWidget : CustomWidget, IDragDropElement, SpellbookWidget.IDragOnSpellbook
	{
		public new const string TypeName = "scrollWidget";

		/// The size of the image that follows the mouse while a scroll is dragged.
		public static readonly Geom2d.Size DRAG_IMAGE_SIZE = new Geom2d.Size(64, 64);

		[BindWidget("scrollImage")]
		protected ImageWidget _scrollImage = null;
		[BindWidget("scrollsCount")]
		protected RichTextWidget _scrollsCountText = null;
		[BindWidget("upgradeBtn")]
		protected ButtonWidget _upgradeBtn = null;

		protected uint _scrollItemId = uint.MaxValue;
		protected string _imageName = string.Empty;
		protected ulong _count = 0;
		protected SpellbookWidget _owner;
		protected bool _allowDrop = false;

		public SpellbookScrollWidget() : base()
		{
			if (GetType() == typeof(SpellbookScrollWidget))
			{
				Reset();
			}
		}

		public uint scrollItemId
		{
			get { return _scrollItemId; }
		}

		public bool isHasItem
		{
			get { return _scrollItemId != uint.MaxValue; }
		}

		public string dragImageName
		{
			get { return _imageName; }
		}

		public Geom2d.Size dragImageSize
		{
			get { return DRAG_IMAGE_SIZE; }
		}

		public ulong scrollsCount
		{
			get { return _count; }
		}

		/// A shelf scroll takes no drop.
		public bool AllowDrop
		{
			get { return _allowDrop; }
			set { _allowDrop = value; }
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override Widget Clone()
		{
			return new SpellbookScrollWidget().Copy(this);
		}

		public void setOwner(SpellbookWidget theOwner)
		{
			_owner = theOwner;
		}

		/// Shows the scroll (its item id, image and count); uint.MaxValue: none.
		public void setScroll(uint theItemId, string theImageId, ulong theCount)
		{
			_scrollItemId = theItemId;
			_imageName = theImageId ?? string.Empty;
			_count = theCount;
			if (_scrollImage != null)
			{
				_scrollImage.ImageId = _imageName;
			}
			if (_scrollsCountText != null)
			{
				_scrollsCountText.Text = isHasItem ? _count.ToString() : string.Empty;
			}
			CursorName = isHasItem ? "kg_take" : "kg_nopath";
			if (_upgradeBtn != null)
			{
				_upgradeBtn.Visible = RPG.UpgradeSpellManager.getDataForAbility(spellId) != null;
			}
		}

		/// The spell that the scroll casts (uint.MaxValue: none).
		public uint spellId
		{
			get
			{
				Logic.LogicSession session = GameCore.getSession();
				Loot.ItemDesc item = isHasItem && session != null && session.itemsCollection != null ? session.itemsCollection.getItemDefaults(_scrollItemId) : null;
				return item != null ? item.abilityToCast : uint.MaxValue;
			}
		}

		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
			if (_upgradeBtn != null)
			{
				_upgradeBtn.Listener += _onUpgradeButton;
			}
		}

		private void _onUpgradeButton(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			RPG.AbilityBase spell = RPG.AbilityBase.getAbilityById(spellId);
			if (theEvent != ButtonEvent.Click || spell == null)
			{
				return;
			}
			UpgradeSpellForm form = UpgradeSpellForm.Show();
			if (form != null)
			{
				form.setUpgradeData(spell.id, _imageName, spell.getNameTag());
			}
		}

		public override void MouseButtonDown(KeyCode theKey, Geom2d.Vector thePos)
		{
			base.MouseButtonDown(theKey, thePos);
			if (theKey == KeyCode.Mouse0 && _owner != null && isHasItem)
			{
				((IDragDropScroll)_owner).startDragging(this);
			}
		}

		void IDragDropElement.OnDragDrop(object theData)
		{
			if (_owner != null)
			{
				((IDragDropScroll)_owner).onDragResult(this, true, theData);
			}
		}

		void IDragDropElement.OnDragCancel(object theData)
		{
			if (_owner != null)
			{
				((IDragDropScroll)_owner).onDragResult(this, false, theData);
			}
		}
	}
}
