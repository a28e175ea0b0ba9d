/*
 * Shows one pack item from the shop as an icon and a name line that includes the count, plus a
 * hover tooltip. SetItem fills the icon and label and loads the ToolTipData with a text template
 * and a context callback; the template and the ability passed to the callback depend on whether
 * the item is a scroll. MouseEnter and MouseLeave show and hide the tooltip form named by the
 * "tooltip_form" attribute, using the "tooltip_delay" attribute as the delay. The tooltip system
 * reads the tooltip text and the mouse-over state back through IToolTipOwner.
 */
using UnityEngine;

using Gui;
using Common;
using Logger = Common.Logger.Logger;
using Loot;
using RPG;

namespace Gui
{
	public class PackItemWidget:CustomWidget,IToolTipOwner
	{
		public new const string TypeName="PackItemWidget";
		
		const string			_template_ItemTooltip="PS_ItemTooltip";
		const string			_template_ScrollTooltip="SH_ScrollTooltip";
		
		[BindWidget("icon")]
		protected ImageWidget		_icon;
		[BindWidget("name")]
		protected RichTextWidget	_name;
	
		protected ToolTipData		mToolTip=new ToolTipData();
		
		[BindAttribute("tooltip_form")]
		protected string 	_toolTipName=string.Empty;
		[BindAttribute("tooltip_delay")]
		protected float 	_toolTipDelay=0.5f;
		
		
		public PackItemWidget()
		{
			// Reset runs only when the object is exactly this class, not a subclass.
			if(this.GetType()==typeof(PackItemWidget))
			{
				Reset();
			}
		}

		private static readonly Logger _log = Logger.get(typeof(PackItemWidget));
		
		private static readonly string _itemImagesFolder="textures/";
		
		public override string GetTypeName() {return TypeName;}

		public ToolTipData ToolTip { get { return mToolTip; } }
	
		public void SetItem(ItemDesc item,uint count)
		{
			// The image id is the folder plus the icon name up to its first dot, so "sword.png"
			// becomes "textures/sword".
			_icon.ImageId=_itemImagesFolder+item.icon.Substring(0,item.icon.IndexOf("."));
			// The localized item name is the format template, and the count is passed as its
			// argument.
			_name.Format(TextManager.Singleton.GetText(item.name),count.ToString());
			
			// For items that are not scrolls, ability stays null. For scrolls it starts as the
			// template ability and is replaced by the player's instance when one exists. Each
			// failed lookup is logged, and the method goes on either way.
			AbilityBase ability=null;
			if(item.type==ItemDecl.ItemTypes.Scroll)
			{
				ability=AbilityBase.getAbilityById(item.abilityToCast);
				if(ability==null)
				{
					_log.Error("Can't get ability template by id={0}.",item.abilityToCast);
				}
				else
				{
					AbilityBase instanceAbility=UpgradeSpellManager.getInstanceAbilityByCurrentPlayerData(item.abilityToCast);
					if(instanceAbility!=null)
					{
						ability=instanceAbility;
					}
					else
					{
						_log.Error("Can't get instance spell by ability id={0}.",item.abilityToCast);
					}
				}
				
			}
			
			var textId=_template_ItemTooltip;
			if(item.type==ItemDecl.ItemTypes.Scroll)
			{
				textId=_template_ScrollTooltip;
			}
			
			mToolTip.TextId=textId;
			// The lambda captures this call's item and ability, so the tooltip resolves its
			// parameters when it is displayed. A later SetItem replaces both the template and the
			// callback.
			mToolTip.Context=(string theName,ref string theValue,ref bool theResult)=>
			{
				ItemTooltipHelper.OnContextParam(item,ability,null,null,theName,ref theValue,ref theResult);
			};
		}
		
		public override void MouseEnter()
		{
			// If the mouse is already over the widget, the method returns, so a repeated enter
			// does not show the tooltip again.
			if(IsMouseOver)
			{
				return;
			}
			
			base.MouseEnter();
			
			_showTooltip();
		}
		
		public override void MouseLeave()
		{
			base.MouseLeave();
			
			_hideTooltip();
		}
		
		void _hideTooltip()
		{
			Gui.ToolTip.Hide(_toolTipName);
		}
		
		void _showTooltip()
		{
			Gui.ToolTip.ForceShow(this,_toolTipName,_toolTipDelay);
		}
		
		bool IToolTipOwner.IsMouseOver { get { return IsMouseOver; } }
	}
}
