/*
 * Small arena marker that shows a unit's turn-order number over a background image. UpdateInfo
 * shows both for a positive order and hides them otherwise. OnUpdate resets the whole widget's
 * visibility every frame from ArenaShowTooltipCheker.CheckShowPopup.
 */
namespace Gui
{
    public class ArenaUnitOrderWidget : JointWidget
    {
        [BindWidget("order")]
        protected RichTextWidget mOrderText;
        [BindWidget("back")]
        protected ImageWidget mBackImage;

        public ArenaUnitOrderWidget()
        {
            if (GetType() == typeof(ArenaUnitOrderWidget))
            {
                Reset();
            }
        }
        public override string GetTypeName()
        {
            return TypeName;
        }

        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);

            var theCopy = theWidget as ArenaUnitOrderWidget;
            if (theCopy != null)
            {

            }

            return this;
        }

        public override Widget Clone()
        {
            return new ArenaUnitOrderWidget().Copy(this);
        }
        public void UpdateInfo(int theOrderId)
        {
            if (mOrderText != null)
            {
                // Zero and negative orders count as no order: the text is emptied, and both the
                // text and the background are hidden.
                if (theOrderId > 0)
                {
                    mOrderText.Text = theOrderId.ToString();
                }
                else
                {
                    mOrderText.Text = string.Empty;
                }
                mOrderText.Visible = theOrderId > 0;
                // The background is toggled only when the order text is bound, and it always
                // follows the text's visibility.
                if (mBackImage != null)
                {
                    mBackImage.Visible = mOrderText.Visible;
                }
            }
        }
        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);
            // Recomputed every frame, so a Visible value set elsewhere lasts only until the next
            // update.
            Visible = ArenaShowTooltipCheker.CheckShowPopup();
        }
        public const string TypeName = "arena_unit_order";
    }
}
