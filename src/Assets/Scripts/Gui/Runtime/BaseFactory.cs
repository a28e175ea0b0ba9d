/*
 * Maps layout tag names to new instances of the built-in widget and form classes. Each call
 * returns a new object, and an unknown tag gives null. The tags are compared as exact,
 * case-sensitive strings.
 */
namespace Gui
{
    /// <summary>Makes the framework's own widgets from their layout tags, and the plain forms.</summary>
    public class BaseFactory : IFactory
    {
        /// <summary>
        /// The factory keeps no state, so this shared instance behaves like any other.
        /// </summary>
        public static readonly BaseFactory Singleton = new BaseFactory();

        /// <summary>
        /// theAlias is passed only to the CustomWidget constructor; all the other widgets are
        /// created without it.
        /// </summary>
        public Widget CreateWidget(string theTypeName, string theAlias)
        {
            switch (theTypeName)
            {
                // Each case label is a TypeName constant. Two classes with equal TypeName values
                // would be rejected by the compiler as duplicate case labels.
                case Widget.TypeName: return new Widget();
                case AnchorWidget.TypeName: return new AnchorWidget();
                case CustomWidget.TypeName: return new CustomWidget(theAlias);
                case ImageWidget.TypeName: return new ImageWidget();
                case IconWidget.TypeName: return new IconWidget();
                case RichTextWidget.TypeName: return new RichTextWidget();
                case ButtonWidget.TypeName: return new ButtonWidget();
                case ButtonExWidget.TypeName: return new ButtonExWidget();
                case CheckboxWidget.TypeName: return new CheckboxWidget();
                case CheckboxExWidget.TypeName: return new CheckboxExWidget();
                case PanelWidget.TypeName: return new PanelWidget();
                case ContainerWidget.TypeName: return new ContainerWidget();
                case ProgressWidget.TypeName: return new ProgressWidget();
                case SliderWidget.TypeName: return new SliderWidget();
                case SlotWidget.TypeName: return new SlotWidget();
                case EditWidget.TypeName: return new EditWidget();
                case ScrollBarWidget.TypeName: return new ScrollBarWidget();
                case AnimationWidget.TypeName: return new AnimationWidget();
                case FrameWidget.TypeName: return new FrameWidget();
                case FillWidget.TypeName: return new FillWidget();
                case GrayingWidget.TypeName: return new GrayingWidget();
                case HintAreaWidget.TypeName: return new HintAreaWidget();
                case JointWidget.TypeName: return new JointWidget();
                case ListWidget.TypeName: return new ListWidget();
                case ListItemWidget.TypeName: return new ListItemWidget();
                case ListViewWidget.TypeName: return new ListViewWidget();
                case ListViewItemWidget.TypeName: return new ListViewItemWidget();
                case ComboBoxWidget.TypeName: return new ComboBoxWidget();
                case TextViewWidget.TypeName: return new TextViewWidget();
                case DrumWidget.TypeName: return new DrumWidget();
                case ControllerWidget.TypeName: return new ControllerWidget();
                case MaterialDrawerWidget.TypeName: return new MaterialDrawerWidget();
                case CheckboxCompositeWidget.TypeName: return new CheckboxCompositeWidget();
                case TranslocateWidget.TypeName: return new TranslocateWidget();
                case Customs.SettingsWidget.TypeName: return new Customs.SettingsWidget();
            }
            // Reached for any unlisted tag, and also for a null theTypeName, because a null string
            // matches no case.
            return null;
        }

        /// <summary>
        /// theAlias is not used here. Only the plain form and the tooltip form are known, so every
        /// other form tag yields null.
        /// </summary>
        public Form CreateForm(string theTypeName, string theAlias)
        {
            switch (theTypeName)
            {
                case Form.TypeName: return new Form();
                case ToolTipForm.TypeName: return new ToolTipForm();
            }
            return null;
        }
    }
}
