/*
 * An item slot that displays a clan challenge reward. setBaseItemId looks up the item defaults and
 * calls update, which shows the empty, single-item or stacked look, the stack count and the icon.
 * The tooltip is built lazily and cached until the next update. The award border image is chosen
 * from the bound award_type value.
 */
using System;
using Common;
using Loot;

namespace Gui
{
  public sealed class ClanChallengeAwardWidget : CustomWidget, IToolTipOwner
  {
    public new const string TypeName = "ClanChallengeAwardWidget";

    [BindWidget("empty_back")]
    private readonly ImageWidget _inventorySlotEmpty;

    [BindWidget("inventorySlotItem")]
    private readonly ImageWidget _inventorySlotItem;

    [BindWidget("inventorySlotBorderSingle")]
    private readonly ImageWidget _inventorySlotBorderSingle;

    [BindWidget("inventorySlotBorderStack")]
    private readonly ImageWidget _inventorySlotBorderStack;

    [BindWidget("inventorySlotAwardBorder")]
    private readonly ImageWidget _inventorySlotAwardBorder;

    //Количество вещей в стеке
    [BindWidget("inventorySlotStackSize")]
    private readonly RichTextWidget _inventorySlotStackSizeText;

    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(ClanChallengeAwardWidget));

    private Loot.ItemDesc _item;
    private ulong _itemsInStackCount; // количество вещей в стеке в этом виджете
    private ToolTipData _toolTip;

    ToolTipData IToolTipOwner.ToolTip
    {
      get { return toolTip; }
    }

    bool IToolTipOwner.IsMouseOver
    {
      get { return IsMouseOver; }
    }

    /// <summary>
    /// A null item maps to uint.MaxValue, and _isHasItem treats that value as an empty slot.
    /// </summary>
    private uint _baseItemId
    {
      get { return _item != null ? _item.baseItemId : uint.MaxValue; }
    }

    private bool _isHasItem
    {
      get { return _baseItemId != uint.MaxValue; }
    }

    private bool _isStackingAllowed
    {
      get
      {
        return _isHasItem && _item.isCanBeStacked;
      }
    }

      [BindAttribute("award_type")]
      private string _awardType
      {
        
          set
          {
              // The border image path is built from the award type, and an unchanged path is not
              // reassigned.
              var strPath = string.Format("textures/interface/clans/challenge/award_{0}", value);
              if (!string.Equals(_inventorySlotAwardBorder.ImageId, strPath))
                  _inventorySlotAwardBorder.ImageId = strPath;
          }

      }
      
    public ClanChallengeAwardWidget()
    {
      Reset();
    }

    /// <summary>
    /// Set item with count in stack.
    /// As this widget used only for read-only purposes, no backward conversion needed.
    /// </summary>
    public void setBaseItemId(uint baseItemId, ulong count)
    {
      if (baseItemId != uint.MaxValue)
      {
        _item = GameCore.getSession().itemsCollection.getItemDefaults(baseItemId);
        // When the lookup fails, the error is logged and the slot becomes empty. In that case the
        // stack count and Name keep their earlier values.
        if (_item == null)
        {
          _log.ErrorA ("Item id {0} not found", baseItemId);
        }
        else
        {
          _itemsInStackCount = count;
          Name = _item.uid.ToString ();
        }
      }
      else
      {
        _item = null;
      }

      // update always runs, so any call rebuilds the visibility flags and clears the cached
      // tooltip.
      update();
    }

    public override void MouseEnter()
    {
      // Repeated enter events are ignored, so the tooltip is shown once for each time the mouse
      // enters.
      if (IsMouseOver) return;

      base.MouseEnter();
      ToolTip.Show((Widget)this, form.ToolTipName, form.ToolTipDelay);
    }

    public override void MouseLeave()
    {
      base.MouseLeave();
      ToolTip.Hide(((IToolTipOwner) this).ToolTip.Form);
    }

    public override string GetTypeName()
    {
      return TypeName;
    }

    public void update()
    {
      // The cache is cleared before the session check, so the next tooltip read rebuilds it even
      // when no session exists.
      _toolTip = null;
        Logic.LogicSession session = GameCore.getSession();
      if (null == session)
      {
        return;
      }

      bool stackingAllowed = _isStackingAllowed;
      _setVisible(_inventorySlotEmpty, !_isHasItem);
      // A stackable item with a count of 3 shows the stack border and the count text. A count of 0
      // or 1, or an item that cannot stack, shows the single border.
      _setVisible(_inventorySlotBorderSingle, _isHasItem && (!stackingAllowed || _itemsInStackCount <= 1));
      _setVisible(_inventorySlotBorderStack, _isHasItem && stackingAllowed && _itemsInStackCount > 1);
      _setVisible(_inventorySlotStackSizeText, stackingAllowed && _itemsInStackCount > 1);
      _setVisible(_inventorySlotItem, _isHasItem);

      if (_isHasItem)
      {
        if (stackingAllowed)
        {
          _inventorySlotStackSizeText.Format (_itemsInStackCount);
        }

        string icon = string.Empty;
        var itemDefaults = session.itemsCollection.getItemDefaults (_baseItemId);
        if (null != itemDefaults && !String.IsNullOrEmpty (itemDefaults.icon))
        {
          // Everything from the first dot onward is dropped and "textures/" is prefixed, so
          // "items/sword.png" becomes "textures/items/sword". An item with no icon gets an empty
          // image id.
          int dotIndex = itemDefaults.icon.IndexOf (".");
          icon = "textures/" + (dotIndex < 0 ? itemDefaults.icon : itemDefaults.icon.Substring (0, dotIndex));
        }
        _inventorySlotItem.ImageId = icon;
      }
    }

    /// <summary>
    /// Я понимаю, что не совсем консистентное api. С другой стороны, на сайте
    /// win тоже не один widget работают с вещами, поэтому, чтобы не закладываться
    /// на данные, которые могут и не потребоваться - пойдем по такому пути.
    /// </summary>
    private static void _setVisible(Widget widget, bool value)
    {
      // A null widget is skipped, so a layout may leave out any of the bound slot parts.
      if (null != widget)
      {
        widget.Visible = value;
      }
    }

    public string getToolTip()
    {
      // The text comes from a localized template filled with the item's name and description.
      return _item == null ? string.Empty : TextManager.Singleton.ParseAndFormat ("InventoryForm_ItemTooltip", _item.name, _item.textDescription);
    }

    private ToolTipData toolTip
    {
      get
      {
          if (_toolTip == null)
          {
              _toolTip = new ToolTipData();

              if (_item != null)
              {
                _toolTip.Text = getToolTip();
                  RPG.AbilityBase ability = null;

                  // For consumable scrolls, the ability is the upgraded instance for the current
                  // player's data, with the base ability as the fallback.
                  if (
                      _item.category == Loot.ItemDecl.ItemCategories.Consumable
                      && _item.type == Loot.ItemDecl.ItemTypes.Scroll
                  )
                  {
                      RPG.AbilityBase unableAbility = RPG.AbilityBase.getAbilityById(_item.abilityToCast);
                      RPG.AbilityBase instanceAbility = RPG.UpgradeSpellManager.getInstanceAbilityByCurrentPlayerData(_item.abilityToCast);
                      ability = instanceAbility ?? unableAbility;
                  }
                  
                // The callback captures the item and ability as they were when the tooltip was
                // built, and it forwards every context parameter lookup to ItemTooltipHelper.
                _toolTip.Context = (string theName, ref string theValue, ref bool theResult) =>
                {
                  ItemTooltipHelper.OnContextParam(_item, ability, null, null, theName, ref theValue, ref theResult);
                };
              }
          }
          return _toolTip;
      }
    }

  }
}
