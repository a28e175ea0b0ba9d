/*
 * A tab strip that registers each InventoryTabWidget added as a child with the TabsWidget base
 * through addTab. Other children only reach the base handler.
 */
using System;
using UnityEngine;
using Common;
using SharedTypes;
using GUI = Gui;

namespace Gui
{
	public class InventoryTabsWidget : TabsWidget<InventoryTabWidget>
	{
		public new const String TypeName = "inventory_tabs";
		
		public InventoryTabsWidget()
			: base()
		{
		}
		
		public override String GetTypeName()
		{
			return TypeName;
		}

		public override void OnChildAdded(Widget child)
		{
			base.OnChildAdded(child);
			InventoryTabWidget tab = child as InventoryTabWidget;
			if(tab != null)
			{
				addTab(tab);
			}
		}
	}
}
