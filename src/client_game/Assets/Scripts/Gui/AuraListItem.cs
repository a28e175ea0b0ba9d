/*
 * List row that shows either an aura's icon and name (AuraInfo mode) or a buy-aura button with a
 * no-auras text (BuyButton mode). The constructor resets the widget and wires the buy button to
 * open the premium shop. mode and aura are plain properties that take effect only when update is
 * called. Mouse enter and leave reach the icon only in AuraInfo mode.
 */
using Gui;

namespace Gui
{
    public sealed class AuraListItem : CustomWidget
    {
        public enum Mode
        {
            AuraInfo,
            BuyButton
        }

        public AuraListItem()
        {
            // _buyButton is null-checked afterwards, so the listener is attached only if the
            // button is set by this point.
            Reset();
            _resetButtons();
        }
        public AuraListItem(Mode mode, SharedTypes.GlobalImpacts.GlobalImpactDescription aura)
            : this()
        {
            this.mode = mode;
            this.aura = aura;
        }

        public SharedTypes.GlobalImpacts.GlobalImpactDescription aura { get; set; }

        public Mode mode { get; set; }

        private void _resetButtons()
        {
            if (_buyButton != null)
            {
                _buyButton.Listener += delegate (ButtonWidget b, ButtonEvent e, object p)
                {
                    if (e == ButtonEvent.Click)
                    {
                        // A click opens the premium shop on the category with this name.
                        PremiumShopForm.ShowByCategoryName("PS_TAB_4");
                    }
                };
            }
        }

        public const string TypeName = "aura_list_item";

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void MouseEnter()
        {
            base.MouseEnter();
            if (mode == Mode.AuraInfo && _icon != null)
            {
                _icon.MouseEnter();
            }
        }

        public override void MouseLeave()
        {
            base.MouseLeave();
            if (mode == Mode.AuraInfo && _icon != null)
            {
                _icon.MouseLeave();
            }
        }

        /// <summary>
        /// Each bound child is null-checked, and its visibility follows the current mode.
        /// </summary>
        public void update()
        {
            if (_buyButtonBackImage != null)
            {
                _buyButtonBackImage.Visible = mode == Mode.BuyButton;
            }
            if (_noAurasText != null)
            {
                _noAurasText.Visible = mode == Mode.BuyButton;
            }
            if (_icon != null)
            {
                _icon.Visible = mode == Mode.AuraInfo;
                // A null aura leaves the icon and text from any previous aura in place.
                if (aura != null)
                {
                    _icon.impactDesc = aura;
                }
            }

            if (_text != null)
            {
                _text.Visible = mode == Mode.AuraInfo;
                if (aura != null)
                {
                    Loot.ItemDesc impact = null;
                    // The display name comes from the session's impact items by impactId; if no
                    // entry exists, the text is left unchanged.
                    GameCore.getSession().impactItems.TryGetValue(aura.impactId, out impact);
                    if (impact != null && _text != null)
                    {
                        _text.Text = Common.TextManager.Singleton.GetText(impact.name);
                    }
                }
            }
        }
        [BindWidget("aura_icon")] private ActiveImpactIconWidget _icon;
        [BindWidget("aura_name")] private RichTextWidget _text;
        [BindWidget("no_auras_text")] private RichTextWidget _noAurasText;
        [BindWidget("buy_auras_button_back")] private ImageWidget _buyButtonBackImage;
        [BindWidget("buy_auras_button")] private ButtonWidget _buyButton;
    }
}
