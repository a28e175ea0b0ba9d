/*
 * A panel whose child Layer widgets scroll at different rates. A two-axis shift in [0, 1] is
 * mapped across the span defined by shiftBounds, and each layer is moved from the position it had
 * when added, scaled by its own factor. Touch drags convert pixel deltas into shift fractions, and
 * every change of the shift raises the shifted event.
 */
using System;
using Common;
using UnityEngine;
using Geom2d;
using Gui.Interfaces;


namespace Gui {
	public class ParallaxPanelWidget : AnchorWidget, ITouchScrollWidget {
		public const string TypeName = "parallax_panel";

		private Vector2 _shift = Vector2.zero;	//!< Current shift amount x, y in range [0 ; 1]

		#region ITouchScrollWidget impl

		void ITouchScrollWidget.OnTouchScroll(Vector delta) {
			// A pixel delta becomes a fraction of the scrollable span Left + Right - Width. For
			// example, bounds 100 and 300 with width 200 give a span of 200, so a 50-pixel drag
			// adds 0.25.
			shift += new Vector2(
				(float) delta.x / (shiftBounds.Left + shiftBounds.Right - Width),
				(float) delta.y / (shiftBounds.Top + shiftBounds.Bottom - Height)
				);
		}

		#endregion

		[BindAttribute("bounds")]
		public RectIndent shiftBounds { get; set; }

		public Vector2 shift {
			get { return _shift; }
			set {
				// The check compares the unclamped value, then each axis is clamped to [0, 1]
				// before shifted fires.
				if (_shift != value) {
					_shift.x = Mathf.Clamp01(value.x);
					_shift.y = Mathf.Clamp01(value.y);

					if (shifted != null) shifted(this);
				}
			}
		}

		public event Action<ParallaxPanelWidget> shifted;

		public ParallaxPanelWidget() {
			if (GetType() == typeof(ParallaxPanelWidget))
				Reset();
		}

		public override void Reset() {
			base.Reset();

			mWantFocus = true;
		}

		public override string GetTypeName() { return TypeName; }

		public override void OnAddedToParent() {
			base.OnAddedToParent();
		}

		public override void OnUpdateState() {
			base.OnUpdateState();

			// Maps the shift to pixels as span * shift - Left. With span 200 and left 100, a shift
			// of 0.5 gives 0 and a shift of 1 gives 100.
			var fullShift = new Vector(
				(int)((shiftBounds.Left + shiftBounds.Right - Width) * shift.x - shiftBounds.Left),
				(int)((shiftBounds.Top + shiftBounds.Bottom - Height) * shift.y - shiftBounds.Top)
				);

			foreach (var w in mChilds) {
				var layer = w as Layer;
				if (layer != null) {
					// Each layer is placed relative to the position it had when added, so a factor
					// of 0.5 moves it half as far as the full shift; children that are not layers
					// are left alone.
					layer.Position = layer.initialPosition - fullShift * layer.scrollFactor;
				}
			}
		}

		public class Layer : AnchorWidget {
			public const string TypeName = "parallax_panel.layer";

			[BindAttribute("factor")]
			public float scrollFactor { get; set; }
			public Vector initialPosition { get; set; }

			public Layer() {
				scrollFactor = 1.0f;

				if (GetType() == typeof(Layer))
					Reset();
			}

			public override string GetTypeName() { return TypeName; }

			public override void OnAddedToParent() {
				base.OnAddedToParent();

				// Records the layout position once, as the base for every later parallax offset.
				initialPosition = Position;
			}
		}
	}
}
