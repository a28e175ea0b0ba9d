/*
 * Shows a tooltip built from this widget's own children. Children are hidden as soon as they are
 * added and shown again when removed, so they appear only inside the tooltip. On mouse enter, each
 * child is cloned into the tooltip content and made visible, and the tooltip is shown after _delay
 * via CommandManager. Mouse leave hides it. Enter, leave and click are also raised as public
 * events.
 */
using System;
using Common;
using Geom2d;
using UnityEngine;

namespace Gui
{
	public class CustomTooltipAreaWidget : Widget
	{
		public new const string TypeName = "custom_tooltip_area";

		/// <summary>
		/// Read from the layout's "delay" attribute and passed to CommandManager.Post as the show
		/// delay.
		/// </summary>
		[BindAttribute("delay")] private float _delay;

		private CustomTooltip _tooltip = new CustomTooltip();

		public event Action<KeyCode, Vector, int> clicked;
		public event Action mouseEntered;
		public event Action mouseLeaved;

		public CustomTooltip tooltip
		{
			get { return _tooltip; }
			private set { _tooltip = value; }
		}

		public CustomTooltipAreaWidget()
		{
			if (GetType() == typeof(CustomTooltipAreaWidget))
				Reset();
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override void OnAddedToParent()
		{
			base.OnAddedToParent();

			// The tooltip gets its owner only on attach, so it is not linked to this area before
			// then.
			tooltip.owner = this;
		}

		public override void OnChildAdded(Widget widget)
		{
			base.OnChildAdded(widget);

			if (widget == null || tooltip == null)
			{
				return;
			}
			widget.Visible = false;
		}

        public override void OnChildRemoved(Widget widget)
        {
            base.OnChildRemoved(widget);
            if (widget == null)
            {
                return;
            }
            widget.Visible = true;
        }

		public override void MouseEnter()
		{
			base.MouseEnter();

			// Clearing first keeps repeated hovers from piling up clones of the same children.
			tooltip.content.Clear();
			ForEachChild(false, (widget) =>
				{
					var childClone = widget.Clone();
					tooltip.content.Add(childClone);
					// The clone is made visible explicitly, since the child it was cloned from is
					// hidden.
					childClone.Visible = true;
				}
			);
			// show is deferred through the command manager rather than called directly. The
			// entered event is raised right away, without waiting for it.
			CommandManager.Singleton.Post((sender, data) => { tooltip.show(); }, null, null, _delay);

			_raiseMouseEnteredEvent();
		}

		public override void MouseLeave()
		{
			base.MouseLeave();
			tooltip.hide();

			_raiseMouseLeavedEvent();
		}

		public override void MouseButtonClick(KeyCode key, Vector pos, int clickCount)
		{
			base.MouseButtonClick(key, pos, clickCount);
			_raiseClickedEvent(key, pos, clickCount);
		}

		private void _raiseClickedEvent(KeyCode key, Vector pos, int clickCount)
		{
			if (clicked != null)
				clicked(key, pos, clickCount);
		}

		private void _raiseMouseEnteredEvent()
		{
			if (mouseEntered != null)
				mouseEntered();
		}

		private void _raiseMouseLeavedEvent()
		{
			if (mouseLeaved != null)
				mouseLeaved();
		}
	}
}
