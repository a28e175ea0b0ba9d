/*
 * Resolves a named tooltip placeholder for an item into display text and returns it through the
 * by-reference theValue and theResult pair. Names beginning with "par" plus an index are formatted
 * from the item's equipment parameters, and a fixed set of item names is read from the item
 * description or the shop offer. The ability stages and the rune stage run only while theResult is
 * still false, so they act as fallbacks in that order. formatValue builds the signed,
 * percent-or-absolute text used for equipment parameters.
 */
using System;
using Loot;
using RPG;
using GameLog = Common.Logger.Logger;


namespace Common
{
  public static class ItemTooltipHelper
  {
    // Tooltip
    public static void OnContextParam(ItemDesc itemDesc, AbilityBase ability, SharedTypes.ItemForCredits2 shopItem, Runes.Rune runeInstance, string theName, ref string theValue, ref bool theResult)
    {
      // Uses the coloured tooltip variant.
      OnContextParam(itemDesc, ability, shopItem, runeInstance, true, theName, ref theValue, ref theResult);
    }
      
    public static void OnContextParam(ItemDesc itemDesc, AbilityBase ability, SharedTypes.ItemForCredits2 shopItem, Runes.Rune runeInstance,  bool tooltipColors, string theName, ref string theValue, ref bool theResult)
    {
      // A null item leaves theValue and theResult exactly as the caller passed them.
      if (itemDesc == null)
      {
        return;
      }

      if (theName.StartsWith("par"))
      {
        int id;
        // For example "par2" yields index 2, while a name such as "parX" fails to parse and
        // returns at once, skipping every later stage.
        if (!int.TryParse(theName.Substring(3), out id))
        {
          return;
        }

        // An index out of range sets nothing, so control falls through to the later stages with
        // theResult unchanged.
        if (id < itemDesc.equipmentParams.Count && 0 <= id)
        {
          ItemDesc.EquipmentParamDecs param = itemDesc.equipmentParams[id];
          ItemDecl.EquipmentUnitParam unitParam = param.getUnitParam();

          bool isPercent = false;
          // These four unit parameters are always shown as percentages, combined by OR with the
          // parameter's own isPercent flag.
          if (unitParam != ItemDecl.EquipmentUnitParam.Unknown)
          {
            switch (unitParam)
            {
            case ItemDecl.EquipmentUnitParam.CriticalChance:
            case ItemDecl.EquipmentUnitParam.ResistPhysical:
            case ItemDecl.EquipmentUnitParam.ResistAlchemical:
            case ItemDecl.EquipmentUnitParam.ResistMagical:
              {
                isPercent = true;
              }
              break;
            }
          }

          theValue = formatValue(tooltipColors, param.isPercent || isPercent, param.value);
          theResult = true;
        }
      }

      // Работа с итемом
      switch (theName)
      {
      case "item_name":
        {
          theValue = TextManager.Singleton.GetText(itemDesc.name);
          theResult = true;
        }
        break;
      case "item_desc":
        {
          theValue = TextManager.Singleton.GetText(itemDesc.textDescription);
          theResult = true;
        }
        break;

      case "item_level":
        {
          // The level placeholder is always resolved to an empty string.
          theValue = string.Empty;
          theResult = true;
        }
        break;
      case "item_type":
        {
          theValue = TextManager.Singleton.ParseAndFormat(string.Format("WS_Type{0}", itemDesc.type));
          theResult = true;
        }
        break;
      case "item_value":
        {
          theValue = itemDesc.value.ToString();
          theResult = true;
        }
        break;
      case "item_impact_duration":
        {
          string dur = GlobalImpactsHelper.addImpactDurationString(itemDesc);
          // An empty duration keeps the caller's theValue but still reports the name as resolved.
          if (!string.IsNullOrEmpty(dur))
          {
            theValue = dur;
          }

          theResult = true;
        }
        break;
      case "item_impact_already_activated":
        {
          string dur = GlobalImpactsHelper.impactAlreadyActivatedString(itemDesc);
          if (!string.IsNullOrEmpty(dur))
          {
            theValue = dur;
          }
          theResult = true;
        }
        break;
      case "item_additional_info":
        {
          theValue = TextManager.Singleton.GetText(itemDesc.textDescription);
          theResult = true;
        }
        break;
      case "discount":
        {
          // Outside a discounted shop offer the placeholder resolves to an empty string rather
          // than staying unresolved.
          if (shopItem != null && shopItem.discount != null)
          {
            theValue = shopItem.discount.percent.ToString();
          }
          else
          {
            theValue = string.Empty;
          }

          theResult = true;
        }
        break;
      } // END switch (theName)

      // Абилка
      if (!theResult)
      {
        switch (theName)
        {
        case "ability_text_description":
          {
            // This uses the ability named by the item's abilityToCast, not the ability argument.
            AbilityBase abilityTooltip = AbilityBase.getAbilityById(itemDesc.abilityToCast);
            Common.Helper.GetAbilityContextParam(abilityTooltip, theName, ref theValue, ref theResult);
            break;
          }  
        case "scroll_upgrade_level":
          {
            // With a positive upgrade level the info text receives that level; a null ability or
            // level 0 selects the no-upgrades text, still passing 0.
            theValue = TextManager.Singleton.ParseAndFormat(ability != null && ability.currentUpgradeLevel > 0 ? "SH_ScrollUpgradeInfo" : "SH_ScrollNoUpgrades", ability != null ? ability.currentUpgradeLevel : 0);
            theResult = true;
            break;
          }
        }
      }

      // The passed ability is asked only for names that neither the item nor the ability-related
      // keys resolved.
      if (!theResult && ability != null)
      {
        Common.Helper.GetAbilityContextParam(ability, theName, ref theValue, ref theResult);
      }

      // Руна
      if (!theResult)
      {
        // For rune items with no rune supplied, the instance is looked up by the item's value.
        if (null == runeInstance && itemDesc.type == ItemDecl.ItemTypes.Rune)
        {
          runeInstance = Runes.RuneManager.instance.getRuneInstance(itemDesc.value);
        }

        if (null != runeInstance)
        {
          runeInstance.getContextParam(theName, ref theValue, ref theResult, tooltipColors);
        }
      }
    }

    /// <summary>
    /// Chooses the text key by sign and colour mode and passes the magnitude, so -5 as a percent
    /// with colours gives "InventoryEqNegativeParam", "InventoryEqPercent" and 5.
    /// </summary>
    public static string formatValue(bool withColor, bool isPercent, int value)
    {
      string img = string.Empty;

      if (withColor)
      {
        img = value >= 0 ? "InventoryEqPositiveParam" : "InventoryEqNegativeParam";
      }
      else
      {
        img = value >= 0 ? "InventoryEqPositiveParamDesc" : "InventoryEqNegativeParamDesc";
      }

      return TextManager.Singleton.ParseAndFormat(img, isPercent ? "InventoryEqPercent" : "InventoryEqAbs", Math.Abs(value));
    }
  }
}
