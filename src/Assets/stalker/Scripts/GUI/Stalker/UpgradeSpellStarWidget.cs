/*
 * Draws one star of a spell upgrade track, small or big and lit or dimmed, and answers its
 * tooltip's parameters from the upgrade level the star stands for. setStar resizes the star and
 * its direct children, picks one of four images and stores the level. OnAddedToParent registers
 * OnContextParam as the tooltip context, and that callback reads the stored level to fill the
 * minimum player level, description and cost.
 */
using System.Collections.Generic;

namespace Gui
{
	public sealed class UpgradeSpellStarWidget : CustomWidget
	{
		public const string TypeName = "upgradeSpellStarWidget";
	
		public const string _starEmptyName = "textures/interface/upgradespell/str0_32x30";
		public const string _starFullName = "textures/interface/upgradespell/str1_32x30";
		public const string _starBigEnabledName = "textures/interface/upgradespell/strBig_42x38";
		public const string _starBigDisabledName = "textures/interface/upgradespell/strBig_Disabled";
		public const int _starWidth = 32;
		public const int _starHeight = 30;
		public const int _starBigWidth = 42;
		public const int _starBigHeight = 38;
		
		[BindWidget("starImage")]
		ImageWidget _starImage = null;
		[BindWidget("starTooltip")]
		HintAreaWidget _starTooltip = null;
		
		RPG.UpgradeSpellData.OneLevel _upgrDesc = null;
		
		public UpgradeSpellStarWidget()
		{
			Reset();
		}
	
		public void setStar(bool isBig, bool isEnabled, RPG.UpgradeSpellData.OneLevel upgrDesc, string tooltipTemplate)
		{
			// Big stars are 42 by 38, small ones 32 by 30.
			Geom2d.Size sz = isBig ? new Geom2d.Size(_starBigWidth, _starBigHeight) : new Geom2d.Size(_starWidth, _starHeight);
			
			// Each direct child gets the same size as the star itself.
			LinkedListNode<Widget> ch = FirstChild;
			while (ch != null)
			{
				ch.Value.Size = sz;
				ch = ch.Next;
			}
			
			Size = sz;

			string newImgId = string.Empty;
			// Four images cover the two flags: big and enabled, big and disabled, small and full,
			// small and empty.
			if (isBig)
			{
				if (isEnabled)
					newImgId = _starBigEnabledName;
				else
					newImgId = _starBigDisabledName;
			}
			else
			{
				if (isEnabled)
					newImgId = _starFullName;
				else
					newImgId = _starEmptyName;
			}
			// _starImage is checked for null here, but _starTooltip is used below without a check,
			// so it must be bound.
			if (_starImage != null)
			{
				_starImage.ImageId = newImgId;
			}
			// The stored level is what OnContextParam reads later; a null level makes it answer
			// nothing.
			_upgrDesc = upgrDesc;
			_starTooltip.ToolTip.TextId = tooltipTemplate;
		}
		
		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
			
			_starTooltip.ToolTip.Context = OnContextParam;
		}
		
		public override string GetTypeName()
		{
			return TypeName;
		}
		
		public void OnContextParam(string theName, ref string theValue, ref bool theResult)
		{
			// Until setStar gives a level, no parameter is answered and theResult is left as it
			// was.
			if (_upgrDesc == null)
				return;
			// Names other than these three leave theValue and theResult untouched.
			switch (theName)
			{
				case "upgrspell_min_player_level":
				{
					theValue = _upgrDesc.minLevel.ToString();
					theResult = true;
					break;
				}
				
				case "upgrspell_description":
				{
					// The description text comes from UpgradeSpellForm for the stored level.
					theValue = UpgradeSpellForm.getUpgradeParamDescr(_upgrDesc);
					theResult = true;
					break;
				}
				
				case "upgrspell_cost":
				{
					theValue = _upgrDesc.cost.ToString();
					theResult = true;
					break;
				}
			}
		}
	}
}
