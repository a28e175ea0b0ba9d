/*
 * Shows a floating tooltip form, filled with any widgets, next to an owner widget. CustomTooltip
 * holds the owner and the content list. show activates CustomTooltipForm and gives it a filler
 * that adds each non-null content widget to a fresh vertical sizer. It then places the form
 * against the owner corner that faces the screen center. CustomTooltipForm sizes itself and its
 * back frame to the sizer plus the frame border.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Geom2d;
using BattleLogic1;
using Logic;
using SharedTypes;
using Loot;
using RPG;
using Gui;
using Common.Logger;

namespace Gui
{
	public class CustomTooltip
	{
		public CustomTooltip()
		{
		}

		public Widget owner
		{
			get
			{
				return _owner;
			}
			set
			{
				_owner = value;
			}
		}

		/// <summary>
		/// The list is created on first read, so content is never null when read through this
		/// getter and callers can add widgets straight away.
		/// </summary>
		public List<Widget> content
		{
			get
			{
				if (_content == null)
				{
					_content = new List<Widget>();
				}
				return _content;
			}
			private set
			{
				_content = value;
			}
		}

		public void show()
		{
			if (content == null || owner == null)
			{
				return;
			}

			CustomTooltipForm toolForm = Manager.Singleton.ActivateToolForm("CustomTooltipForm") as CustomTooltipForm;
			if (toolForm == null)
			{
				return;
			}

			toolForm.setContent((SizerWidget sizer)=>
				{ foreach (var child in content)
					{
						if (child != null)
						{
							sizer.AddChild(child);
						}

					}
				} );

			Vector center = Manager.Singleton.ScaledRect.Center;
			Vector ownCenter = owner.WorldPosition + owner.LocalRect.Center;

			// Compares the owner's center with the screen center to choose a corner. Where X is at
			// or past center, the form's width is subtracted so it ends at the owner's Pt01/Pt11
			// side. Where Y is at or past center, its height is subtracted and the Pt00/Pt01
			// corner is used.
			if (ownCenter.X >= center.X)
			{
				if (ownCenter.Y >= center.Y)
				{
					toolForm.Origin = new Vector(owner.WorldRect.Pt01.X - toolForm.Width, owner.WorldRect.Pt01.Y - toolForm.Height);
				}
				else
				{
					toolForm.Origin = new Vector(owner.WorldRect.Pt11.X - toolForm.Width, owner.WorldRect.Pt11.Y);
				}
			}
			else if (ownCenter.Y >= center.Y)
			{
				toolForm.Origin = new Vector(owner.WorldRect.Pt00.X, owner.WorldRect.Pt00.Y - toolForm.Height);
			}
			else
			{
				toolForm.Origin = new Vector(owner.WorldRect.Pt10.X, owner.WorldRect.Pt10.Y);
			}

		}

		public void hide()
		{
			Manager.Singleton.DeactivateForm("CustomTooltipForm");
		}

		private Widget _owner;
		private List<Widget> _content;
	}

	public class CustomTooltipForm : Form
	{
		public const string TypeName = "CustomTooltipForm";

		public CustomTooltipForm()
		{
			if (GetType() == typeof(CustomTooltipForm))
			{
				Reset();
			}
		}

		public override string GetTypeName()
		{
			return CustomTooltipForm.TypeName;
		}

		/// <summary>
		/// clear must run first: it swaps in a new empty sizer so the filler never adds to old
		/// content, and update then sizes the form to the result.
		/// </summary>
		public void setContent(Action<SizerWidget> filler)
		{
			clear();
			filler(_mainSizer);
			update();
		}

		/// <summary>
		/// Detaches the old sizer and zeroes the form and back sizes, so update starts from
		/// nothing.
		/// </summary>
		public void clear()
		{
			_mainSizer.DetachSelf();
			_mainSizer = new SizerWidget(SizerWidget.Type.Vertical);
			AddChild(_mainSizer);
			Width = 0;
			Height = 0;
			_back.Width = 0;
			_back.Height = 0;
		}

		public void update()
		{
			// Each child reached by ForEachChild is made mouse-invisible before sizing.
			ForEachChild(true, delegate(Widget child)
			{
				child.MouseVisible = false;
			});

			_mainSizer.UpdateSize();
			// Example: a 100x40 sizer with 8-pixel borders on every side gives a 116x56 form and
			// frame, with the sizer placed at (8, 8).
			int fullWidth = _mainSizer.Width + _back.Border.Left + _back.Border.Right;
			int fullHeight = _mainSizer.Height + _back.Border.Top + _back.Border.Bottom;

			this.Width = fullWidth;
			this.Height = fullHeight;

			_back.Width = fullWidth;
			_back.Height = fullHeight;

			_mainSizer.X = _back.Border.Left;
			_mainSizer.Y = _back.Border.Top;
		}

		private SizerWidget _mainSizer = new SizerWidget(SizerWidget.Type.Vertical);
		[BindWidget("back")] FrameWidget _back;
	}
}
