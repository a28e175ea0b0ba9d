/*
 * Shows one equipped item, rune or aura as an icon with a hover hint and an optional particle
 * effect. setItem sets the icon from the item's icon path and wires the hint to resolve named
 * parameters through ItemTooltipHelper with the item and rune. setAura and addRune both go through
 * setItem. setRawData sets the icon and tooltip text id directly.
 */
using System;

namespace Gui
{
	public sealed class EquipInfoWidget : CustomWidget
	{
		public new const string TypeName = "equip_info";

		[BindWidget("equip_icon")] private ImageWidget _icon;
		[BindWidget("equip_hint")] private HintAreaWidget _hint;
		[BindWidget("equip_effect")] private ParticleEmitterWidget _effect;

		public EquipInfoWidget()
		{
			if (GetType() == typeof(EquipInfoWidget))
				Reset();
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public void setItem(Loot.ItemDesc item, Runes.Rune rune)
		{
			// The extension is cut at the last dot: "weapons/sword.png" becomes
			// "textures/weapons/sword".
			_icon.ImageId = "textures/" + item.icon.Remove(item.icon.LastIndexOf('.'));
			// The delegate captures item and rune and runs whenever the tooltip resolves a named
			// parameter, not once here.
			_hint.ToolTip.Context = (string theName, ref string theValue, ref bool theResult) =>
			{
				Common.ItemTooltipHelper.OnContextParam(item, null, null, rune, true, theName, ref theValue, ref theResult);
			};
			_hint.ToolTip.Text = Common.TextManager.Singleton.ParseAndFormat("WS_ResultTooltip", Common.TextManager.Singleton.GetText(item.name));
		}

		public void setAura(SharedTypes.GlobalImpacts.GlobalImpactDescription impact)
		{
			Loot.ItemDesc item = null;
			// An impact with no mapped item leaves the widget unchanged.
			GameCore.getSession().impactItems.TryGetValue(impact.impactId, out item);
			if (item != null)
				setItem(item, null);
		}

		public void addRune(BattleLogic1.RuneAction runeData, bool withEffect)
		{
			setItem(runeData.itemDesc, runeData.rune);
			// Without the effect, the emitter is removed from this widget rather than just left
			// idle.
			if (withEffect)
				_effect.StartEffectEx();
			else
				RemoveChild(_effect);
		}

		public void setRawData(string imageId, string tooltipTextId)
		{
			_icon.ImageId = imageId;
			_hint.ToolTip.TextId = tooltipTextId;
		}
	}
}
