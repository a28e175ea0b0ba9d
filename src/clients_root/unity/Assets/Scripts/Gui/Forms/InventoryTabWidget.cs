/*
 * A single inventory tab: a button that makes the tab active when clicked and whose pressed state
 * mirrors isActive. Changing isActive only flags a refresh, which OnUpdate applies on the next
 * update tick. Becoming active also raises activated. The label and tooltip text are looked up
 * from keys built from the widget's Name once it is added to a parent.
 */
using System;
using UnityEngine;
using Logic;
using Common;
using RPG;
using SharedTypes;
using DataStructs;
using GUI = Gui;

namespace Gui
{
	public class InventoryTabWidget : CustomWidget, ICustomTab<InventoryTabWidget>
	{
		public event Action<InventoryTabWidget> activated;
		public new const String	TypeName = "inventory_tab";
		private bool _needUpdate = false;

		[BindWidget("button")] protected FixedButtonExWidget _tabButton;
		private bool _isActive = false;
		/// <summary>
		/// Only a real change has any effect. When switching on, activated fires after _isActive is
		/// stored, so handlers see the tab as active. Switching off never fires the event.
		/// </summary>
		public bool isActive
		{
			get
			{
				return _isActive;
			}
			set
			{
				if (_isActive != value)
				{
					requestUpdate();
					_isActive = value;
					if (_isActive && activated != null)
					{
						activated(this);
					}
				}
			}
		}
		
		public InventoryTabWidget()
			: base()
		{
			// A derived type's constructor skips Reset here.
			if (this.GetType() == typeof(InventoryTabWidget))
			{
				Reset();
			}
		}
		
		public override String GetTypeName()
		{
			return TypeName;
		}

		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
			_tabButton.Listener += this.ButtonListener;
			initialize();
			update();
		}
		
		/// <summary>
		/// A click activates the tab only when activated has subscribers; with none, the click is
		/// ignored.
		/// </summary>
		protected void ButtonListener(ButtonWidget theWidget, ButtonEvent theEvent, System.Object theParam)
		{
			if (theEvent == ButtonEvent.Click)
			{
				if(activated != null)
				{
					isActive = true;
				}
			}
		}
		
		public override void OnUpdate(float delta)
		{
			base.OnUpdate(delta);
			if (!_needUpdate)
			{
				return;
			}
			// The flag is cleared before update, so a request made during update is kept for the
			// next tick.
			_needUpdate = false;
			update();
		}
		
		public void initialize()
		{
			// For a tab named "weapons", the keys are "IF_TabToolTip_weapons" and
			// "IF_TabName_weapons".
			_tabButton.ToolTip.Text = TextManager.Singleton.ParseAndFormat("IF_TabToolTip_" + Name);
			_tabButton.Text = TextManager.Singleton.GetText("IF_TabName_" + Name);
		}


		public void requestUpdate()
		{
			_needUpdate = true;
		}
		
		public void update()
		{
			LogicSession session = GameCore.getSession();
			if (session == null)
			{
				return;
			}
			_tabButton.Pressed = isActive;
		}
	}
}
