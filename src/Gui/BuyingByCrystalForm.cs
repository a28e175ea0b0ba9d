/*
 * Quantity-picking purchase dialog for a shop item priced in gold or crystals. show picks one of
 * two layouts depending on whether the item maps to a rune, activates it and runs _init. _init
 * fills the icons, balances, item picture and description, and sets the starting count. A drum
 * widget changes the count by the step it reports, and the count setter keeps the total price in
 * sync. Closing or buying sets Result, passes the form to the caller's callback, then deactivates
 * the form under the layout name it was opened with.
 */
using Common;
using Graphics;
using Logic;
using Loot;
using Runes;
using SharedTypes;
using System;

namespace Gui
{
    public class BuyingByCrystalForm : Form
    {
        public const string TypeName = "BuyingByCrystalForm";
        public const string TypeNameAll = "BuyingByCrystalFormAll";

        /// <summary>
        /// Bound by name; assigning a different drum subscribes _movingDrum_Listener to it so its
        /// steps reach _updateValue.
        /// </summary>
        [BindWidget("movingDrum")]
        protected DrumWidget movingDrum
        {
            get
            {
                return _movingDrum;
            }
            set
            {
                if (value != _movingDrum)
                {
                    _movingDrum = value;
                    _movingDrum.Listener += _movingDrum_Listener;
                }
            }
        }
        protected DrumWidget _movingDrum;

        [BindWidget("titleImage")] protected ImageWidget _titleImage;
        [BindWidget("titleText")] protected RichTextWidget _titleText;
        [BindWidget("titleContent")] protected RichTextWidget _titleContent;

        [BindWidget("globalCloseBtn")] protected ButtonWidget _closeBtn;
        [BindWidget("buyBtn")] protected ButtonWidget _buyBtn;

        [BindWidget("titlePriceIcon")] protected ImageWidget _titlePriceIcon;
        [BindWidget("titlePrice")] protected RichTextWidget _titlePrice;

        [BindWidget("goldImage")] protected ImageWidget _goldImage;
        [BindWidget("userGold")] protected RichTextWidget _userGold;
        [BindWidget("crystalImage")] protected ImageWidget _crystalImage;
        [BindWidget("userCrystal")] protected RichTextWidget _userCrystal;

        [BindWidget("buyingCount")] protected RichTextWidget _buyingCount;
        [BindWidget("endPriceImage")] protected ImageWidget _endPriceImage;
        [BindWidget("endPrice")] protected RichTextWidget _endPrice;

        [BindWidget("btnTextFormater")] protected TextFormaterWidget _btnTextFormater;

        /// <summary>
        /// Set by show before _init runs; _init and the count setter read its price.
        /// </summary>
        protected ItemForCredits2 _itemForCredits2 = null;
        protected ItemDesc _itemDesc = null;

        /// <summary>
        /// Starts at 0, so the first assignment in _init (at least 1) always differs and runs the
        /// setter.
        /// </summary>
        public uint _iCurrentValue = 0;
        public uint iCurrentValue
        {
            get
            {
                return _iCurrentValue;
            }
            // Only a changed value recomputes the total and resets the button text formatter; for
            // example, actualPrice 25 with a count of 4 formats 100.
            protected set
            {
                if (_iCurrentValue != value)
                {
                    _iCurrentValue = value;

                    _endPrice.Format(_itemForCredits2.actualPrice * _iCurrentValue);
                    _btnTextFormater.revertDefaults();
                }
            }
        }

        public BuyingByCrystalForm.Results Result
        {
            get;
            set;
        }

        protected Action<BuyingByCrystalForm> _actionResult = null;

        public enum Results : int
        {
            Ok,
            Cancel,
        };

        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(BuyingByCrystalForm));
        /// <summary>
        /// Layout name this instance was activated under; GetTypeName returns it, so close
        /// deactivates the right layout.
        /// </summary>
        private string _currentTypeName = TypeName;

        public BuyingByCrystalForm()
        {
            // Only reset when the derived type is actually BuyingByCrystalForm,
            // not one of it's derived types
            if (GetType() == typeof(BuyingByCrystalForm))
            {
                Reset();
            }
        }

        public override string GetTypeName()
        {
            return _currentTypeName;
        }

        /// <summary>
        /// Uses the rune layout only when the item's value resolves to a rune instance, and the All
        /// layout otherwise. The layout name and item are stored before _init runs, and the
        /// callback is stored after it.
        /// </summary>
        public static BuyingByCrystalForm show(ItemForCredits2 itemForCredits2, uint value, Action<BuyingByCrystalForm> action)
        {
            var type = TypeNameAll;
            var session = GameCore.getSession();
            if (session.itemsCollection.dictItemDefaults.ContainsKey(itemForCredits2.itemId))
            {
                var itemDesc = session.itemsCollection.dictItemDefaults[itemForCredits2.itemId];
                Rune rune = null;
                if (itemDesc.value > 0)
                {
                    rune = RuneManager.instance.getRuneInstance(itemDesc.value);
                    if (rune != null) type = TypeName;
                }
            }
            var buyingBy = Manager.Singleton.ActivateForm(type, true) as BuyingByCrystalForm;
            if (buyingBy != null)
            {
                buyingBy._currentTypeName = type;
                buyingBy._itemForCredits2 = itemForCredits2;
                buyingBy._init(value);
                buyingBy._actionResult = action;
            }

            return buyingBy;
        }

        #region Init

        /// <summary>
        /// Fills the dialog for the current item. Without item data, the gold icon and a zero price
        /// are used. The count starts at the requested value, or at 1 when zero is passed.
        /// </summary>
        protected void _init(uint count)
        {
            _log.Debug("init buying form, item {0}", _itemForCredits2.itemId);
            _buyBtn.Invalidate();

            var session = GameCore.getSession();
            var playerDescriptor = session.playerData.description;

            string priceIconId = null;
            int price = 0;
            if (_itemForCredits2 != null)
            {
                priceIconId = ShopHelper.getPriceIconId(_itemForCredits2.credits);
                price = _itemForCredits2.actualPrice;
                if (session.itemsCollection.dictItemDefaults.ContainsKey(_itemForCredits2.itemId))
                {
                    _itemDesc = session.itemsCollection.dictItemDefaults[_itemForCredits2.itemId];
                }
            }
            else
            {
                priceIconId = ShopHelper.getPriceIconId(false);
                price = 0;
            }

            iCurrentValue = count > 0 ? count : 1;

            _titlePriceIcon.ImageId = priceIconId;
            _goldImage.ImageId = ShopHelper.getPriceIconId(false);
            _crystalImage.ImageId = ShopHelper.getPriceIconId(true);
            _endPriceImage.ImageId = priceIconId;

            _titlePrice.Format(price);
            _userGold.Format(Helper.GetFormattedMoneyString((uint)playerDescriptor.GetMoney(MoneyType.Money)));
            _userCrystal.Format(Helper.GetFormattedMoneyString((uint)playerDescriptor.GetMoney(MoneyType.Crystal)));

            _buyingCount.Format(iCurrentValue);

            // A rune's book image replaces the item icon. The extension is cut off before
            // textures/ is prefixed, so sword.png becomes textures/sword.
            if (_itemDesc != null)
            {
                string imageName = _itemDesc.icon;
                Runes.Rune rune = null;
                if (_itemDesc.value > 0)
                {
                    rune = RuneManager.instance.getRuneInstance(_itemDesc.value);
                    if (rune != null) imageName = rune.runeBookImageName;
                }

                if (imageName.Length > 0)
                {
                    _titleImage.ImageId = "textures/" + imageName.Substring(0, imageName.LastIndexOf("."));
                }
                // Lets placeholders in the description be resolved from the item and rune through
                // the tooltip helper.
                _titleContent.Context = (string key, ref string value, ref bool result) =>
                {
                    Common.ItemTooltipHelper.OnContextParam(_itemDesc, null, null, rune, key, ref value, ref result);
                };
                _titleText.Format(_itemDesc.name);
                _titleContent.Format(_itemDesc.textDescription);

                var fmtSize = _titleContent.GetActualSize();

                // Grows the content box when the formatted text is taller, but never shrinks it.
                if (fmtSize.Height > _titleContent.Height)
                {
                    _titleContent.Height = fmtSize.Height;
                }
            }
        }

        #endregion //Init

        #region Private Methods

        /// <summary>
        /// The drum's parameter is a signed step added to the current count.
        /// </summary>
        private void _movingDrum_Listener(DrumWidget theWidget, DrumEvent theEvent, object theParam)
        {
            int ivalue = (int)theParam;
            _updateValue((int)iCurrentValue + ivalue);
        }

        #endregion //Private Methods

        /// <summary>
        /// Clamps the count to at least 1: a count of 2 with a step of -5 gives -3, which becomes
        /// 1. Derived forms override this to change the count display.
        /// </summary>
        protected virtual void _updateValue(int iValue)
        {
            iCurrentValue = iValue > 1 ? (uint)iValue : 1;
            _buyingCount.Format(iCurrentValue);
        }

        #region Events

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);

            if (theEvent == ButtonEvent.Click)
            {
                // Cancel is reported only if a callback was given; the form closes either way.
                if (theButton == _closeBtn)
                {
                    if (_actionResult != null)
                    {
                        Result = Results.Cancel;
                        _actionResult(this);
                    }
                    close();
                }
                else if (theButton == _buyBtn)
                {
                    _onBuy();
                }
            }
        }

        #endregion Events

        #region Public Methods

        public void close()
        {
            Manager.Singleton.DeactivateForm(GetTypeName());
        }

        #endregion //Public Methods

        #region Protected Methods

        /// <summary>
        /// The callback runs before close, so it can still read Result and the count from the form.
        /// </summary>
        protected void _onBuy()
        {
            if (_actionResult != null)
            {
                Result = Results.Ok;
                _actionResult(this);
            }
            close();
        }

        #endregion //Protected Methods
    }
}
