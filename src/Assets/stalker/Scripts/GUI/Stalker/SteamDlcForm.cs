/*
 * Shows one window for each activated Steam DLC, driven by a session task. SteamDlcTask.handleTask
 * opens the form and passes removeTask as the close callback, so the task stays until the player
 * closes the window. _init fills the title, text and image, then stacks one SteamDlcItemWidget for
 * each known item in a column. The OK button, the close button, Escape and Enter all deactivate
 * the form. OnDeactivate then calls the stored callback once.
 */
using System;
using System.Collections.Generic;
using Common;
using Geom2d;
using Logic;
using Loot;
using SteamDlc;
using UnityEngine;

namespace Gui
{
	/// <summary>
	/// Tells the player that a Steam DLC was activated (the server's ACTIVATE_STEAM_DLC event, one SteamDlcTask per
	/// DLC) and lists what it gave: one SteamDlcItemWidget ("SteamDlcItem" layout) per item of the DLC.
	/// </summary>
	public sealed class SteamDlcForm : Form
	{
		public const string TypeName = "SteamDlcForm";

		private static readonly Common.Logger.Logger _Log = Common.Logger.Logger.get(typeof(SteamDlcForm));

		/// <summary>The session task that shows the form for one DLC; it ends when the form is closed.</summary>
		public sealed class SteamDlcTask : CommonTask
		{
			private readonly DlcDescription _dlc;

			public SteamDlcTask(DlcDescription dlc)
			{
				_dlc = dlc;
			}

			public DlcDescription dlc
			{
				get { return _dlc; }
			}

			public override bool handleTask()
			{
				// Returns true when the base returns true, when there is no DLC, or when the form
				// could not be created. It returns false while the form is shown.
				if (base.handleTask())
				{
					return true;
				}
				if (_dlc == null)
				{
					return true;
				}
				SteamDlcForm form = SteamDlcForm.show(_dlc, removeTask);
				return form == null;
			}
		}

		/// <summary>One item that a DLC gave: its icon, name and count.</summary>
		public sealed class SteamDlcItemWidget : CustomWidget
		{
			public new const string TypeName = "SteamDlcItem";
			private const string _resItemsFolder = "textures/";

			[BindWidget("icon")]
			private ImageWidget _icon = null;
			[BindWidget("name")]
			private RichTextWidget _name = null;
			[BindWidget("count")]
			private RichTextWidget _count = null;

			public SteamDlcItemWidget()
			{
				if (GetType() == typeof(SteamDlcItemWidget))
				{
					Reset();
				}
			}

			public override string GetTypeName()
			{
				return TypeName;
			}

			public override Widget Clone()
			{
				return new SteamDlcItemWidget().Copy(this);
			}

			public uint itemId { get; private set; }

			public uint count { get; private set; }

			public void init(ItemDesc theItem, uint theCount)
			{
				// uint.MaxValue stands for no item.
				itemId = theItem != null ? theItem.uid : uint.MaxValue;
				count = theCount;
				if (_icon != null)
				{
					string icon = theItem != null ? theItem.icon : string.Empty;
					// The extension after the last dot is cut off and the folder prefix is added.
					// Example: "sword.png" becomes "textures/sword". A name whose only dot is at
					// index 0, such as ".png", is kept whole.
					int dot = string.IsNullOrEmpty(icon) ? -1 : icon.LastIndexOf('.');
					_icon.ImageId = string.IsNullOrEmpty(icon) ? string.Empty : _resItemsFolder + (dot > 0 ? icon.Substring(0, dot) : icon);
				}
				if (_name != null)
				{
					_name.Text = theItem != null ? TextManager.Singleton.GetText(theItem.name) : string.Empty;
				}
				if (_count != null)
				{
					// The count is hidden for 0 or 1 but is formatted either way.
					_count.Visible = theCount > 1;
					_count.Format(theCount);
				}
			}
		}

		[BindWidget("title")]
		private RichTextWidget _title = null;
		[BindWidget("text")]
		private RichTextWidget _text = null;
		[BindWidget("dlcImage")]
		private ImageWidget _dlcImage = null;
		[BindWidget("itemsPanel")]
		private Widget _itemsPanel = null;
		[BindWidget("okBtn")]
		private ButtonWidget _okBtn = null;
		[BindWidget("globalCloseBtn")]
		private ButtonWidget _closeBtn = null;

		/// <summary>
		/// OnDeactivate takes this callback and clears it before calling it, so it runs at most
		/// once for each _init.
		/// </summary>
		private Action _onClose;

		public SteamDlcForm()
		{
			if (GetType() == typeof(SteamDlcForm))
			{
				Reset();
			}
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override Widget Clone()
		{
			return new SteamDlcForm().Copy(this);
		}

		/// <summary>Shows what theDlc gave; onClose (may be null) is called when the player closes the form.</summary>
		public static SteamDlcForm show(DlcDescription theDlc, Action onClose)
		{
			SteamDlcForm form = Manager.Singleton.ActivateForm(TypeName, true) as SteamDlcForm;
			if (form == null)
			{
				_Log.Error("SteamDlcForm: create failure");
				return null;
			}
			form._init(theDlc, onClose);
			return form;
		}

		private void _init(DlcDescription theDlc, Action onClose)
		{
			_onClose = onClose;
			if (_title != null)
			{
				// A DLC with no titleId gets the default SDF_Title.
				_title.TextId = string.IsNullOrEmpty(theDlc.titleId) ? "SDF_Title" : theDlc.titleId;
			}
			if (_text != null)
			{
				if (string.IsNullOrEmpty(theDlc.textId))
				{
					// Without a textId, the text is the SDF_Activated message formatted with the
					// DLC name.
					_text.Format("SDF_Activated", theDlc.name);
				}
				else
				{
					_text.TextId = theDlc.textId;
				}
			}
			if (_dlcImage != null)
			{
				_dlcImage.ImageId = theDlc.image ?? string.Empty;
			}
			if (_itemsPanel == null)
			{
				return;
			}
			// Old rows are removed first, so filling the panel again does not duplicate them.
			_itemsPanel.RemoveAllChilds();
			LogicSession session = GameCore.getSession();
			// Rows are placed at x 0, each one below the last, using each widget's Height after
			// init.
			int y = 0;
			foreach (DlcDescription.Item item in theDlc.items)
			{
				// Without a session every item is treated as unknown. It is logged and skipped,
				// and leaves no gap in the column.
				ItemDesc desc = session != null ? session.itemsCollection.getItemDefaults(item.itemId) : null;
				if (desc == null)
				{
					_Log.Error("SteamDlcForm: unknown item {0} of the DLC {1}", item.itemId, theDlc.name);
					continue;
				}
				SteamDlcItemWidget widget = new SteamDlcItemWidget();
				_itemsPanel.AddChild(widget);
				widget.init(desc, item.count);
				widget.Position = new Vector(0, y);
				y += widget.Height;
			}
		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);
			// The OK button and the close button both close the form the same way.
			if (theEvent == ButtonEvent.Click && (theButton == _okBtn || theButton == _closeBtn))
			{
				Manager.Singleton.DeactivateForm(this);
			}
		}

		public override void KeyDown(KeyCode key)
		{
			if (key == KeyCode.Escape || key == KeyCode.Return || key == KeyCode.KeypadEnter)
			{
				Manager.Singleton.DeactivateForm(this);
				return;
			}
			base.KeyDown(key);
		}

		public override void OnDeactivate()
		{
			// The field is cleared before the callback runs, so a second deactivation does not
			// call it again.
			base.OnDeactivate();
			Action onClose = _onClose;
			_onClose = null;
			if (onClose != null)
			{
				onClose();
			}
		}
	}
}
