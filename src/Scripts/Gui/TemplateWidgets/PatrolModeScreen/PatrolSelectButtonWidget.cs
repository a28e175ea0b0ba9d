/*
 * A patrol-length choice button that reads its setup from user attributes when it is added to a
 * parent: the image id, the tooltip text and the length value. enable swaps the button image
 * between the configured image and the disabled image, and select toggles the selector overlay.
 */
using DataStructs;
using UnityEngine;

namespace Gui
{
	public class PatrolSelectButtonWidget : CustomWidget
	{
		public new const string TypeName = "patrol_select_button";
		
		private const string _imageAttributeName = "image";
		private const string _tooltipAttributeName = "tooltip";
		private const string _lengthAttributeName = "length";
		private const string _btnDisableImageId = "pm_btn_disable";
		
		[BindWidget("selector")]
		private ImageWidget _selector;
		[BindWidget("button")]
		private ButtonWidget _button;
		
		
		private string _imageId = string.Empty;
		private bool _enable;
		private SharedTypes.PatrolModeLength _type;
		
		public PatrolSelectButtonWidget()
		{
			
			// Если мы создаем класс PatrolSelectButtonWidget, то сбрасываем значения, чтобы не наследовать их от предков
			if (this.GetType() == typeof(PatrolSelectButtonWidget))
			{
				Reset();
			}
		}
		
		public bool enable {
			get { return _enable; }
			set {
				// The image is applied only when the value changes. OnAddedToParent sets _enable
				// to true before reset sets it to false, so the setter sees a change and applies
				// the disabled image.
				if (_enable != value) {
					_enable = value;
					if (_enable) {
						_button.ImageId = _imageId;
					} else {
						_button.ImageId = _btnDisableImageId;
					}
				}
			}
		}
		
		public bool select {
			get { return _selector.Visible; }
			set { _selector.Visible = value; }
		}
		
		public SharedTypes.PatrolModeLength type {
			get { return _type; }
		}
		
		public ButtonWidget button {
			get { return _button; }
		}
		
		public override string GetTypeName ()
		{
			return TypeName;
		}
		
		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
			_imageId = GetUserAttributeHelper.getAsStr(this, _imageAttributeName);
			_button.TooltipText = GetUserAttributeHelper.getAsStr(this, _tooltipAttributeName);
			// The integer attribute is cast straight to the enum.
			_type = (SharedTypes.PatrolModeLength) GetUserAttributeHelper.getAsInt(this, _lengthAttributeName);
			_enable = true;
			this.reset();
		}
		
		public void reset()
		{
			// After setup, the button is left deselected and disabled until a caller enables it.
			select = false;
			enable = false;
		}
	}
}
