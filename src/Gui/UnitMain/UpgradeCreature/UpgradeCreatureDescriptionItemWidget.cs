/*
 * Builds one row of an upgrade description: an icon on the left and rich text to its right.
 * setData sizes both parts and vertically centres the shorter one against the taller. It then
 * sizes the row to fit them and stretches a hint area over the whole row. The hint shows either
 * plain tooltip text or, when an ability is given, an ability template whose values come through a
 * formatter context.
 */
using UnityEngine;
using Geom2d;
using RPG;
using DataStructs.UpgradeUnit;
using SharedTypes;
using Common;
using Common.Logger;

namespace Gui
{
    public class UpgradeCreatureDescriptionItemWidget : CustomWidget, IToolTipOwner
    {
        /// <summary>
        /// Tooltip data exposed through the explicit IToolTipOwner implementation below.
        /// </summary>
        private ToolTipData _toolTipData = new ToolTipData();
        private static Logger _log = Logger.get(typeof(UpgradeCreatureDescriptionItemWidget));
        
        [BindWidget("image")]
        protected ImageWidget _image;
        [BindWidget("descr")]
        protected RichTextWidget _text;
        [BindWidget("hint")]
        protected HintAreaWidget _hint;

        ToolTipData IToolTipOwner.ToolTip
        {
            get { return _toolTipData; }
        }
        
        bool IToolTipOwner.IsMouseOver
        {
            get { return IsMouseOver; }
        }

        public new const string TypeName = "UpgradeCreatureDescriptionItemWidget";

        public UpgradeCreatureDescriptionItemWidget() {
            if ((base.GetType() == typeof(UpgradeCreatureDescriptionItemWidget))) {
                this.Reset();
            }
        }

        public override string GetTypeName() {
            return TypeName;
        }

        /// <summary>
        /// The text height is read after SetActualSize, so the layout below uses the height
        /// measured for the new text.
        /// </summary>
        public void setData(string imageId, string text, Geom2d.Size imageSize, int shift, string tooltipTxt, AbilityBase abil) {
            _image.ImageId = imageId;
            _image.Size = imageSize;
            _text.Text = text;
            _text.SetActualSize();

            int textH = _text.Height;
            int imageH = _image.Height;

            int yShiftImage = 0;
            int yShiftText = 0;
            int host = imageH;

            // The shorter part is offset by half the height difference. For example, an image 40
            // high and text 20 high give yShiftImage = 10, so the text sits at y = 10 and the row
            // is 40 high. When the heights are equal, both offsets stay 0.
            if (imageH > textH) {
                yShiftImage = (imageH-textH)/2;
            }
            else if (imageH < textH) {
                yShiftText = (textH-imageH)/2;
                host = textH;
            }

            // The image takes yShiftText and the text takes yShiftImage. Each shift is non-zero
            // only when the other part is taller.
            _image.Position = new Geom2d.Vector(0, yShiftText);
            _text.Position = new Geom2d.Vector(_image.Width + shift, yShiftImage);
            // Row width is image width, plus the gap, plus text width; row height is the taller of
            // the two parts.
            Size = new Geom2d.Size(_image.Width + shift + _text.Width, host);
            _hint.Size = Size;
            _hint.Position = new Geom2d.Vector(0, 0);
            // Without an ability the tooltip is a literal string; with one, a text template id is
            // chosen instead.
            if (abil == null) {
                _hint.ToolTip.Text = tooltipTxt;
            }
            else {
                if (abil.isActive) {
                    // Active abilities get the limited-shot template unless their shot count is
                    // unlimited. Passive abilities always use the passive template.
                    _hint.ToolTip.TextId = abil.isUnlimitedShotCount ? UnitFullInfoForm.abilityNormalTemplate : UnitFullInfoForm.abilityNormalLimitedShotTemplate;
                }
                else {
                    _hint.ToolTip.TextId = UnitFullInfoForm.abilityPassiveTemplate;
                }

                AbilityButtonContext context = new AbilityButtonContext() {
                    ability = abil,
                };

                // The tooltip resolves template parameters through the formatter, which wraps the
                // ability context's parameter lookup.
                DigitsFormat formatter = new DigitsFormat(context.OnContextParam);

                _hint.ToolTip.Context = formatter.OnContextParam;
            }
        }

        public override void OnUpdateState() {
            base.OnUpdateState();
            if ((_image == null) || _text == null)
                return;
        }
    }
}
