using System;
using Common;
using Logic;
using SharedTypes;

namespace Gui
{
	/// <summary>
	/// The dialog that selects a number of creatures (or buildings): how many to put in a stack (Count), how to split
	/// them between two stacks of the same creature (Exchange), how many to buy (Buy) or to revive (Revive) at a price
	/// each. The caller sets the data (setCountData, setExchangeData, setBuyData, setReviveData), listens for the
	/// form's Deactivate and then reads isOk, mode, Uid, count1/count2 and stackId1/stackId2.
	/// </summary>
	public sealed class UnitCountForm : Form
	{
		public const string TypeName = "UnitCountForm";
		private const string _resUnitsFolder = "textures/units/";
		private const string _resItemsFolder = "textures/";

		private static readonly Common.Logger.Logger _Log = Common.Logger.Logger.get(typeof(UnitCountForm));

		public enum Mode
		{
			None,
			Count,
			Exchange,
			Buy,
			Revive
		}

		public enum ObjectType
		{
			Unit,
			Building
		}

		public enum BuyType
		{
			Money,
			Resurrect
		}

		[BindWidget("title")]
		private RichTextWidget _title = null;
		[BindWidget("objectImage")]
		private ImageWidget _objectImage = null;
		[BindWidget("objectName")]
		private RichTextWidget _objectName = null;
		[BindWidget("count1")]
		private RichTextWidget _count1Text = null;
		[BindWidget("count2")]
		private RichTextWidget _count2Text = null;
		[BindWidget("minusBtn")]
		private ButtonWidget _minusBtn = null;
		[BindWidget("plusBtn")]
		private ButtonWidget _plusBtn = null;
		[BindWidget("minBtn")]
		private ButtonWidget _minBtn = null;
		[BindWidget("maxBtn")]
		private ButtonWidget _maxBtn = null;
		[BindWidget("pricePanel")]
		private Widget _pricePanel = null;
		[BindWidget("priceIcon")]
		private ImageWidget _priceIcon = null;
		[BindWidget("price")]
		private RichTextWidget _priceText = null;
		[BindWidget("okBtn")]
		private ButtonWidget _okBtn = null;
		[BindWidget("cancelBtn")]
		private ButtonWidget _cancelBtn = null;
		[BindWidget("globalCloseBtn")]
		private ButtonWidget _closeBtn = null;

		private uint _minCount1;
		private uint _maxCount1;
		private uint _total;
		private uint _price;

		public UnitCountForm()
		{
			if (GetType() == typeof(UnitCountForm))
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
			return new UnitCountForm().Copy(this);
		}

		public override void Reset()
		{
			base.Reset();
			_clearData();
		}

		#region result

		/// <summary>The player confirmed the count (OK); false when the dialog was cancelled or closed.</summary>
		public bool isOk { get; private set; }

		public Mode mode { get; private set; }

		public ObjectType objectType { get; private set; }

		public BuyType buyType { get; private set; }

		/// <summary>The creature (or item) the dialog counts.</summary>
		public uint Uid { get; private set; }

		/// <summary>The selected count (Count, Buy, Revive) or the count of the first stack (Exchange).</summary>
		public uint count1 { get; private set; }

		/// <summary>The count of the second stack (Exchange): the rest of the two stacks' total.</summary>
		public uint count2 { get; private set; }

		public uint stackId1 { get; private set; }

		public uint stackId2 { get; private set; }

		/// <summary>The price of one (Buy, Revive).</summary>
		public uint price
		{
			get { return _price; }
		}

		/// <summary>The price of the selected count (Buy, Revive).</summary>
		public uint totalPrice
		{
			get { return _price * count1; }
		}

		#endregion

		#region static

		public static UnitCountForm Show()
		{
			UnitCountForm form = Manager.Singleton.ActivateForm(TypeName, true) as UnitCountForm;
			if (form != null)
			{
				form._clearData();
			}
			else
			{
				_Log.Error("UnitCountForm: create failure");
			}
			return form;
		}

		public static void Close()
		{
			if (Manager.Singleton.FindForm(TypeName) != null)
			{
				Manager.Singleton.DeactivateForm(TypeName);
			}
		}

		#endregion

		#region data

		/// <summary>How many creatures to put in stack stackId: 1..maxCount, starting at count.</summary>
		public void setCountData(uint uid, ObjectType type, uint maxCount, uint stackId, uint count)
		{
			_setObject(Mode.Count, uid, type);
			stackId1 = stackId;
			stackId2 = uint.MaxValue;
			_minCount1 = maxCount > 0 ? 1u : 0u;
			_maxCount1 = maxCount;
			_price = 0;
			_setCount1(count);
		}

		/// <summary>
		/// How to split count1 + count2 creatures between the stacks stackId1 and stackId2, neither holding more than
		/// maxCount; allowEmptyStack lets one of the stacks keep none.
		/// </summary>
		public void setExchangeData(uint uid, ObjectType type, uint maxCount, uint theStackId1, uint theCount1, uint theStackId2, uint theCount2, bool allowEmptyStack)
		{
			_setObject(Mode.Exchange, uid, type);
			stackId1 = theStackId1;
			stackId2 = theStackId2;
			_total = theCount1 + theCount2;
			uint minStack = allowEmptyStack ? 0u : 1u;
			_maxCount1 = Math.Min(maxCount, _total >= minStack ? _total - minStack : 0u);
			_minCount1 = _total > maxCount ? _total - maxCount : 0u;
			_minCount1 = Math.Max(_minCount1, Math.Min(minStack, _maxCount1));
			_price = 0;
			_setCount1(theCount1);
		}

		/// <summary>How many to buy, 1..maxCount, starting at count, at price each.</summary>
		public void setBuyData(uint uid, ObjectType type, uint maxCount, uint count, uint thePrice, BuyType theBuyType)
		{
			_setPriced(Mode.Buy, uid, type, maxCount, count, thePrice, theBuyType);
		}

		/// <summary>How many dead creatures to revive, 1..maxCount, starting at count, at price each.</summary>
		public void setReviveData(uint uid, ObjectType type, uint maxCount, uint count, uint thePrice, BuyType theBuyType)
		{
			_setPriced(Mode.Revive, uid, type, maxCount, count, thePrice, theBuyType);
		}

		private void _setPriced(Mode theMode, uint uid, ObjectType type, uint maxCount, uint count, uint thePrice, BuyType theBuyType)
		{
			_setObject(theMode, uid, type);
			buyType = theBuyType;
			stackId1 = uint.MaxValue;
			stackId2 = uint.MaxValue;
			_minCount1 = maxCount > 0 ? 1u : 0u;
			_maxCount1 = maxCount;
			_price = thePrice;
			_setCount1(count);
		}

		private void _clearData()
		{
			isOk = false;
			mode = Mode.None;
			objectType = ObjectType.Unit;
			buyType = BuyType.Money;
			Uid = uint.MaxValue;
			count1 = 0;
			count2 = 0;
			stackId1 = uint.MaxValue;
			stackId2 = uint.MaxValue;
			_minCount1 = 0;
			_maxCount1 = 0;
			_total = 0;
			_price = 0;
		}

		private void _setObject(Mode theMode, uint uid, ObjectType type)
		{
			isOk = false;
			mode = theMode;
			Uid = uid;
			objectType = type;

			string name = string.Empty;
			string image = string.Empty;
			if (type == ObjectType.Unit)
			{
				DataStructs.ArmyUnit unit = DataStructs.ArmyUnit.getDescByCreatureId(uid);
				if (unit != null)
				{
					name = unit.name;
					image = _resUnitsFolder + unit.icon;
				}
			}
			else
			{
				LogicSession session = GameCore.getSession();
				Loot.ItemDesc item = (session != null && session.itemsCollection != null) ? session.itemsCollection.getItemDefaults(uid) : null;
				if (item != null)
				{
					name = item.name;
					if (!string.IsNullOrEmpty(item.icon))
					{
						int dot = item.icon.LastIndexOf('.');
						image = _resItemsFolder + (dot > 0 ? item.icon.Substring(0, dot) : item.icon);
					}
				}
			}
			if (name.Length == 0)
			{
				_Log.Error("UnitCountForm: unknown {0} {1}", type, uid);
			}

			if (_title != null)
			{
				_title.TextId = "UCF_Title_" + theMode;
			}
			if (_objectName != null)
			{
				_objectName.Format(name);
			}
			if (_objectImage != null)
			{
				_objectImage.ImageId = image;
			}
			if (_count2Text != null)
			{
				_count2Text.Visible = theMode == Mode.Exchange;
			}
			if (_pricePanel != null)
			{
				_pricePanel.Visible = theMode == Mode.Buy || theMode == Mode.Revive;
			}
			if (_priceIcon != null)
			{
				_priceIcon.ImageId = ShopHelper.getPriceIconId(false);
			}
		}

		private void _setCount1(uint theCount)
		{
			uint value = Math.Max(_minCount1, Math.Min(_maxCount1, theCount));
			count1 = value;
			count2 = mode == Mode.Exchange ? _total - value : 0u;
			_updateView();
		}

		private void _updateView()
		{
			if (_count1Text != null)
			{
				_count1Text.Format(count1);
			}
			if (_count2Text != null && mode == Mode.Exchange)
			{
				_count2Text.Format(count2);
			}
			if (_priceText != null)
			{
				_priceText.Format(totalPrice);
			}
			if (_minusBtn != null)
			{
				_minusBtn.Enabled = count1 > _minCount1;
			}
			if (_minBtn != null)
			{
				_minBtn.Enabled = count1 > _minCount1;
			}
			if (_plusBtn != null)
			{
				_plusBtn.Enabled = count1 < _maxCount1;
			}
			if (_maxBtn != null)
			{
				_maxBtn.Enabled = count1 < _maxCount1;
			}
			if (_okBtn != null)
			{
				_okBtn.Enabled = mode == Mode.Exchange || count1 > 0;
			}
		}

		#endregion

		#region events

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);
			if (theEvent != ButtonEvent.Click)
			{
				return;
			}

			if (theButton == _minusBtn)
			{
				_setCount1(count1 > 0 ? count1 - 1 : 0);
			}
			else if (theButton == _plusBtn)
			{
				_setCount1(count1 + 1);
			}
			else if (theButton == _minBtn)
			{
				_setCount1(_minCount1);
			}
			else if (theButton == _maxBtn)
			{
				_setCount1(_maxCount1);
			}
			else if (theButton == _okBtn)
			{
				_close(true);
			}
			else if (theButton == _cancelBtn || theButton == _closeBtn)
			{
				_close(false);
			}
		}

		public override void KeyDown(UnityEngine.KeyCode key)
		{
			switch (key)
			{
				case UnityEngine.KeyCode.Escape:
					_close(false);
					break;
				case UnityEngine.KeyCode.Return:
				case UnityEngine.KeyCode.KeypadEnter:
					if (_okBtn == null || _okBtn.Enabled)
					{
						_close(true);
					}
					break;
				case UnityEngine.KeyCode.LeftArrow:
				case UnityEngine.KeyCode.DownArrow:
					_setCount1(count1 > 0 ? count1 - 1 : 0);
					break;
				case UnityEngine.KeyCode.RightArrow:
				case UnityEngine.KeyCode.UpArrow:
					_setCount1(count1 + 1);
					break;
				default:
					base.KeyDown(key);
					break;
			}
		}

		public override void MouseWheel(float theValue)
		{
			base.MouseWheel(theValue);
			if (theValue > 0)
			{
				_setCount1(count1 + 1);
			}
			else if (theValue < 0)
			{
				_setCount1(count1 > 0 ? count1 - 1 : 0);
			}
		}

		private void _close(bool theOk)
		{
			isOk = theOk && mode != Mode.None;
			Manager.Singleton.DeactivateForm(this);
		}

		#endregion
	}
}
