/*
 * A button that scrolls a panel, found by its bound name through the root form, by a fixed step on
 * mouse release, snapping the panel origin to whole steps. It subscribes to the panel's events so
 * that each scroll invalidates it and its enabled or disabled state is recomputed.
 */
using UnityEngine;
using System;
using Common;
using Geom2d;

namespace Gui {
	public class ScrollButtonWidget : ButtonWidget {
		public const string TypeName = "scroll_button";

		PanelWidget _panel = null;
		[BindAttribute("panel")] string _panelName = string.Empty;
		[BindAttribute("scroll_step")] Vector _scrollStep = Vector.Empty;

		public ScrollButtonWidget() {
		}

		public PanelWidget panel {
			get {
				// The panel is looked up lazily and stored through the setter, which moves the
				// event subscription to the new panel.
				if (_panel == null && !string.IsNullOrEmpty(_panelName)) {
					var _form = Root as Form;
					if (_form != null)
						panel = _form.FindWidget<PanelWidget>((p) => (p.Name == _panelName));
				}
				return _panel;
			}
			set {
				if (_panel != null)
					_panel.panelListener -= _onPanelEvent;
				_panel = value;
				if (_panel != null)
					_panel.panelListener += _onPanelEvent;
			}
		}

		public Vector scrollStep {
			get { return _scrollStep; }
			set { _scrollStep = value; }
		}

		public override string GetTypeName() {
			return TypeName;
		}

		public override void MouseButtonUp(KeyCode key, Vector position) {
			base.MouseButtonUp(key, position);

			if (panel == null || scrollStep == Vector.Empty)
				return;
			Vector delta = Vector.Empty;
			if (scrollStep.X != 0) {
				// Example with step 50: origin -120 leaves remainder 20, so the delta is 30;
				// origin -100 gives the full 50. For a negative step only the remainder is used.
				delta.X = Math.Abs(panel.Origin.X % scrollStep.X);
				if (delta.X != 0)
					delta.X = (scrollStep.X > 0 ? scrollStep.X : 0) - delta.X;
				else
					delta.X = scrollStep.X;
			}
			if (scrollStep.Y != 0) {
				delta.Y = Math.Abs(panel.Origin.Y % scrollStep.Y);
				if (delta.Y != 0)
					delta.Y = (scrollStep.Y > 0 ? scrollStep.Y : 0) - delta.Y;
				else
					delta.Y = scrollStep.Y;
			}
			panel.Scroll(-delta);
		}

		protected override ButtonState GetState() {
			if (panel == null || scrollStep == Vector.Empty)
				return ButtonState.Disable;

			ButtonState st = base.GetState();
			if (st != ButtonState.Disable) {
				bool condition;
				// Disabled when, on every axis with a step, the panel is already at that limit:
				// origin at or above zero for a negative step, or scrolled to the bound for a
				// positive one.
				if ((scrollStep.X >= 0 || panel.Origin.X >= 0) && (scrollStep.Y >= 0 || panel.Origin.Y >= 0) &&
						(scrollStep.X <= 0 || -panel.Origin.X >= panel.Bound.Width - panel.Width) &&
						(scrollStep.Y <= 0 || -panel.Origin.Y >= panel.Bound.Height - panel.Height))
					condition = false;
				else
					condition = true;
				if (!condition)
					st = ButtonState.Disable;
			}
			return st;
		}

		void _onPanelEvent(PanelWidget panel, PanelEvent panelEvent, object eventParam) {
			if (panelEvent == PanelEvent.Scroll) {
				Invalidate();
			}
		}
	}
}
