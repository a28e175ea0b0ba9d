/*
 * Builds tooltip and description text for unit upgrades through TextManager. getTooltipString
 * picks a text key from the button state and, for detailed states, embeds the cost and the text
 * from getUpgradedParams. That text joins, with "<br>", one line per changed unit parameter
 * (getUnitParamDesc) and one per ability upgrade parameter (getUpgrAbilParamDesc). Labels,
 * tooltips and icon paths are keyed by RpgParams, and the static constructor fills the icon table
 * once.
 */
using System;
using System.Collections.Generic;

using Common;
using RPG;
using DataStructs;
using UpgradeUnit = DataStructs.UpgradeUnit;

namespace Logic {

public static class UpgradeUnitHelper {
	public static string getTooltipString(UpgradeUnit.UpgradeDescOneLevel udol, UpgradeUnitState btnState, ArmyUnit creatureDesc) {
		switch (btnState) {
		case UpgradeUnitState.Unavailable: return TextManager.Singleton.ParseAndFormat("UU_Tooltip_Unavailable");
		case UpgradeUnitState.AllUpgradesComplete: return TextManager.Singleton.ParseAndFormat("UU_Tooltip_AllUpgradesComplete");
		default: {
			// Every remaining state needs the level data and its parameter list; without them, or
			// for a state not listed, the Unavailable text is shown.
			if (udol!=null && udol.listParams!=null) {
				switch (btnState) {
				case UpgradeUnitState.Forbidden: return TextManager.Singleton.ParseAndFormat("UU_Tooltip_Forbidden", udol.cost, getUpgradedParams(udol, creatureDesc)); 
				case UpgradeUnitState.Active: return TextManager.Singleton.ParseAndFormat("UU_Tooltip_Active", udol.cost, getUpgradedParams(udol, creatureDesc));
				// AlreadyUpgrade is the only detailed state that omits the cost.
				case UpgradeUnitState.AlreadyUpgrade: return TextManager.Singleton.ParseAndFormat("UU_Tooltip_AlreadyUpgrade", getUpgradedParams(udol, creatureDesc));
				case UpgradeUnitState.Available: return TextManager.Singleton.ParseAndFormat("UU_Tooltip_Available", udol.cost, getUpgradedParams(udol, creatureDesc));
				}
			}
			return TextManager.Singleton.ParseAndFormat("UU_Tooltip_Unavailable");
		} 
		}
	}

	public static string getUpgradedParams(UpgradeUnit.UpgradeDescOneLevel data, ArmyUnit creatureDesc) {
		// first is shared by both loops, so "<br>" goes between entries but never before the
		// first, even when that is an ability line.
		bool first = true;
		string res = string.Empty;
		// listParams must not be null; getTooltipString checks that before calling here.
		data.listParams.ForEach(d => {
			if (first) {
				first = false;
			} else {
				res += "<br>";
			}
			string imageId;
			// The icon path is not used in this text.
			res += getUnitParamDesc(d, out imageId);
		});
		if (data.listAbilityUpgrades!=null && data.listAbilityUpgrades.Count>0) {
			for (int i = 0; i<data.listAbilityUpgrades.Count; ++i) {
				UpgradeUnit.UpgradeDescOneLevel.UpgrAbil uaol = data.listAbilityUpgrades[i];
				AbilityBase abil1 = null, abil2 = null;
				// Only abil1 supplies the name; if it is null the ability lines show an empty
				// name.
				creatureDesc.getInstanceAbilityByIdEx(uaol.abilityId, out abil1, out abil2);
				string abilName = abil1 == null ? string.Empty : abil1.getNameTag();
				// The lambda fills the UU_AbilityUpgradeDescr template with the ability name plus
				// the sign, value and name the manager passes for each parameter.
				List<string> lst = getUpgrAbilParamDesc(uaol, (sign, value, name) => TextManager.Singleton.ParseAndFormat("UU_AbilityUpgradeDescr", abilName, sign, value, name));
				if (lst!=null && lst.Count>0) {
					lst.ForEach(d => {
						if (first) {
							first = false;
						} else {
							res += "<br>";
						}
						res += d;
					});
				}
			}
		}
		return res;
	}

	public static List<string> getUpgrAbilParamDesc(UpgradeUnit.UpgradeDescOneLevel.UpgrAbil desc, UpgradeAbilityManager.FormatMethod formatMethod) {
		// Stays null when the description, the ability's data, the level or its parameter list is
		// missing or empty, and the caller skips null.
		List<string> res = null;
		if (desc!=null) {
			UpgradeAbilityData uad = UpgradeAbilityManager.getDataForAbility(desc.abilityId);
			if (uad!=null) {
				UpgradeAbilityData.OneLevel lvl = uad.getUpgradeDataByLevel((uint)desc.upgradeLevel);
				if (lvl!=null && lvl.listParams!=null && lvl.listParams.Count>0) {
					res = UpgradeAbilityManager.getUpgradeParamDescr(lvl.listParams, formatMethod);
				}
			}
		}
		return res;
	}

	public static string getTagParamLabel(RpgParams prm) {
		TextManager txtMgr = TextManager.Singleton;
		switch (prm) {
		// The three resist parameters use the same text keys here as in getTagParamTooltip;
		// unlisted parameters show the enum name.
		case RpgParams.AlchmicResist: return txtMgr.ParseAndFormat("UI_UnitResistAlchemicalTooltip");
		case RpgParams.Attack: return txtMgr.ParseAndFormat("UI_UnitAttackLabel");
		case RpgParams.CriticalChance: return txtMgr.ParseAndFormat("UI_UnitCriticalLabel");
		case RpgParams.Defence: return txtMgr.ParseAndFormat("UI_UnitDefenceLabel");
		case RpgParams.DistMove: return txtMgr.ParseAndFormat("UI_UnitSpeedLabel");
		case RpgParams.Initiative: return txtMgr.ParseAndFormat("UI_UnitInitiativeLabel");
		case RpgParams.MagicResist: return txtMgr.ParseAndFormat("UI_UnitResistMagicalTooltip");
		case RpgParams.MaxHealth: return txtMgr.ParseAndFormat("UI_UnitHealthLabel");
		case RpgParams.MissChance: return txtMgr.ParseAndFormat("UI_UnitMissChanceLabel");
		case RpgParams.PhysicResist: return txtMgr.ParseAndFormat("UI_UnitResistPhysicalTooltip");
		default: return prm.ToString();
		}
	}

	public static string getTagParamTooltip(RpgParams prm) {
		TextManager txtMgr = TextManager.Singleton;
		switch (prm) {
		case RpgParams.AlchmicResist: return txtMgr.ParseAndFormat("UI_UnitResistAlchemicalTooltip");
		case RpgParams.Attack: return txtMgr.ParseAndFormat("UI_UnitAttackTooltip");
		// Only the critical chance tooltip gets a resolver, so its text can refer to
		// max_crit_chance.
		case RpgParams.CriticalChance: return txtMgr.ParseAndFormat("UI_UnitCriticalTooltip", new ContextKeyResolver(resolveMaxCritContext));
		case RpgParams.Defence: return txtMgr.ParseAndFormat("UI_UnitDefenceTooltip");
		case RpgParams.DistMove: return txtMgr.ParseAndFormat("UI_UnitSpeedTooltip");
		case RpgParams.Initiative: return txtMgr.ParseAndFormat("UI_UnitInitiativeTooltip");
		case RpgParams.MagicResist: return txtMgr.ParseAndFormat("UI_UnitResistMagicalTooltip");
		case RpgParams.MaxHealth: return txtMgr.ParseAndFormat("UI_UnitHealthTooltip");
		case RpgParams.MissChance: return txtMgr.ParseAndFormat("UI_UnitMissChanceTooltip");
		case RpgParams.PhysicResist: return txtMgr.ParseAndFormat("UI_UnitResistPhysicalTooltip");
		default: return prm.ToString();
		}
	}

	public static void resolveMaxCritContext(string key, ref string value, ref bool result) {
		// Leaves the value untouched when an earlier resolver already answered or the key is
		// anything else.
		if (!result && "max_crit_chance"==key) {
			value = GameCore.getSession().baseCoefficients.maxCritChance.ToString();
			result = true;
		}
	}

	public static string getUnitParamDesc(UpgradeUnit.UpgradeDescOneLevel.Pair desc, out string imageId) {
		imageId = string.Empty;
		string res = string.Empty;
		if (desc!=null) {
			string prmName = getTagParamLabel(desc.prm);
			// Sign and magnitude are passed separately, e.g. val -5 gives "-" and "5".
			string sign = desc.val < 0 ? "-" : "+";
			string val = Math.Abs(desc.val).ToString();
			res = TextManager.Singleton.ParseAndFormat("UU_Param_template", prmName, sign, val);
			// %
			if (desc.prm == RpgParams.AlchmicResist || desc.prm == RpgParams.CriticalChance || desc.prm == RpgParams.MagicResist || desc.prm == RpgParams.PhysicResist) {
				res += "%";
			}
			// Ico
			if ((int)desc.prm>=0 || (int)desc.prm<_listUpgradeParamImageId.Length) {
				imageId = _listUpgradeParamImageId[(int)desc.prm];
				// Parameters without an icon keep an empty imageId; others get the texture folder
				// prefix.
				if (!string.IsNullOrEmpty(imageId)) {
					imageId = _pathToUpgradeParamsImage + imageId;
				}
			}
		}
		return res;
	}

	private const string _pathToUpgradeParamsImage = "textures/interface/common/icons/";

	/// <summary>
	/// Indexed by the RpgParams value; the static constructor sets ten entries and leaves the rest
	/// empty.
	/// </summary>
	private static readonly string[] _listUpgradeParamImageId = new string[13]; 
	static UpgradeUnitHelper() {
		for (int i=0; i<_listUpgradeParamImageId.Length; ++i) {
			_listUpgradeParamImageId[i] = String.Empty;
		}
		_listUpgradeParamImageId[(int)RpgParams.AlchmicResist] = "resist_yellow_20x20";
		_listUpgradeParamImageId[(int)RpgParams.Attack] = "attack_20x20";
		_listUpgradeParamImageId[(int)RpgParams.CriticalChance] = "critical_chance_20x20";
		_listUpgradeParamImageId[(int)RpgParams.Defence] = "defence_20x20";
		_listUpgradeParamImageId[(int)RpgParams.DistMove] = "speed_20x20";
		_listUpgradeParamImageId[(int)RpgParams.Initiative] = "initiative_20x20";
		_listUpgradeParamImageId[(int)RpgParams.MagicResist] = "resist_blue_20x20";
		_listUpgradeParamImageId[(int)RpgParams.MaxHealth] = "health_20x20";
		_listUpgradeParamImageId[(int)RpgParams.MissChance] = "miss_chance_20x20";
		_listUpgradeParamImageId[(int)RpgParams.PhysicResist] = "resist_red_20x20";
	}
}
}
