/*
 * Connects a NodeShopForm with the player's shop data for one location node. init takes the node
 * id from the form and sorts accepted shop items into a left list, a right list and a creature
 * list. It then sets the title, background, medal and lock panels and calls updateGuiState. The
 * scroll methods move each list's selected index, and the buy methods queue a NodeShopTradeTask
 * for the item in the chosen slot. The session's pending-trade and pending-battle flags block item
 * scrolling, buying and the availability shown on buy buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gui;
using Logic;
using SharedTypes;
using UnityEngine;
using GameLog = Common.Logger.Logger;

namespace Logic
{
  /// <summary>
  /// Bl-компонент управления состоянием игровой вкладки NodeShopForm. Выступает в 
  /// качестве связующего моста между страницей Gui-вкладки, отображающей игровое состояние 
  /// представленнное в BL-модели, и BL-компонентами управления состоянием и хранением 
  /// соответственно.
  /// </summary>
  public class NodeShopManager
  {
    public enum ScrollDirection
    {
      Prev,
      Next
    }

    /// <summary>
    /// Hide means no scrolling is possible; Begin and End mark the first and last scroll positions.
    /// </summary>
    public enum ScrollState
    {
      Hide,
      Begin,
      Middle,
      End
    }

    private class ItemsDescriptionList
    {
      /// <summary>
      /// Index of the first visible item; the neighbours are found at index plus or minus one.
      /// </summary>
      public int selectedItemIndex = 0;
      public List< ItemDescription > listItems = new List< ItemDescription >();

      public void addItem( SharedTypes.NodeShopItemDescription decs, string icon, ulong price, Loot.ItemDesc itemDesc )
      {
        ItemDescription itmDesc = new ItemDescription();
        itmDesc.decs = decs;
        itmDesc.imageId = icon;
        itmDesc.price = price;
        itmDesc.itemDesc = itemDesc;

        listItems.Add( itmDesc );
      }

      public ItemDescription getSelectedItem()
      {
        return getItemByIndex( selectedItemIndex );
      }

      public ItemDescription getNextItem()
      {
        return getItemByIndex( selectedItemIndex + 1 );
      }

      public ItemDescription getPrevItem()
      {
        return getItemByIndex( selectedItemIndex - 1 );
      }

      /// <summary>
      /// Any index outside the list, including any index on an empty list, yields null.
      /// </summary>
      public ItemDescription getItemByIndex( int index )
      {
        ItemDescription retVal = null;
        if (index >= 0 && index < listItems.Count)
        {
          return listItems[ index ];
        }
        return retVal;
      }
    }

    private class ItemDescription
    {
      public SharedTypes.NodeShopItemDescription decs;
      public string imageId = string.Empty;
      public ulong price;
      public Loot.ItemDesc itemDesc;
    }

    private static readonly GameLog _log = GameLog.@get(typeof(NodeShopManager));

    public delegate void ScrollDelegate( NodeShopManager.ScrollDirection dir );

    private NodeShopForm _form;
    /// <summary>
    /// Holds uint.MaxValue until init copies the form's id.
    /// </summary>
    private uint _globalNodeId = uint.MaxValue;
    /// <summary>
    /// Captured once at construction, unlike isAvailableTradeOperation, which reads the session
    /// again on each access.
    /// </summary>
    private LogicSession _session = GameCore.getSession();
    private ItemsDescriptionList _leftItemsList = new ItemsDescriptionList();
    private ItemsDescriptionList _unitsList = new ItemsDescriptionList();
    private ItemsDescriptionList _rigthItemsList = new ItemsDescriptionList();

    /* Отображаемый глобальный идентификатор ноды локации */
    public uint globalNodeId { get { return _globalNodeId; } }

    public static bool isAvailableTradeOperation
    {
      get
      {
        bool retVal = false;
        LogicSession session = GameCore.getSession();
        if (null != session)
        {
          // Without a session, trading is reported as unavailable.
          retVal = ( !session.waitingForTradeOperationResult ) && ( !session.waitingForStartBattle );
        }
        return retVal;
      }
    }

    public NodeShopManager( NodeShopForm form )
    {
      _form = form;
    }

    public void init()
    {
      _globalNodeId = _form.globalNodeId;

      // The lists are filled before any form setup because updateGuiState reads them.
      _initItemsLists();

      NodeDescription node = Location.instance.getNodeDesc( PlayerPersistentData.getNodeId( _globalNodeId ) );
      // If the node cannot be found, the form's panels are not set and no GUI update happens.
      if (null != node)
      {
        _initTitle( node );
        _initBack( node );
        _initMedalOfValor( node );
        _initLockPanel( node );
        updateGuiState();
      }
    }

    public void scrollLeftItem( ScrollDirection dir )
    {
      if (isAvailableTradeOperation)
      {
        if (dir == ScrollDirection.Next)
        {
          if (_leftItemsList.getNextItem() != null)
          {
            // The index moves only when a neighbour exists, so it stays within the list. An
            // unknown direction is logged, but the GUI is still refreshed.
            _leftItemsList.selectedItemIndex++;
          }
        }
        else if (dir == ScrollDirection.Prev)
        {
          if (_leftItemsList.getPrevItem() != null)
          {
            _leftItemsList.selectedItemIndex--;
          }
        }
        else
        {
          _log.Error( "NodeShopManager.scrollLeftItem(): unknown scroll direction = {0}", dir );
        }
        updateGuiState();
      }
    }

    public void scrollRigthItem( ScrollDirection dir )
    {
      if (isAvailableTradeOperation)
      {
        if (dir == ScrollDirection.Next)
        {
          if (_rigthItemsList.getNextItem() != null)
          {
            _rigthItemsList.selectedItemIndex++;
          }
        }
        else if (dir == ScrollDirection.Prev)
        {
          if (_rigthItemsList.getPrevItem() != null)
          {
            _rigthItemsList.selectedItemIndex--;
          }
        }
        else
        {
          _log.Error( "NodeShopManager.scrollRigthItem(): unknown scroll direction = {0}", dir );
        }
        updateGuiState();
      }
    }

    public void scrollUnits( ScrollDirection dir )
    {
      if (dir == ScrollDirection.Next)
      {
        ItemDescription itmDesc = _unitsList.getSelectedItem();
        if (itmDesc != null)
        {
          // Two units are shown at once, so Next advances only if a unit exists two places ahead:
          // with 3 units, index 0 moves to 1, and index 1 stays because index 3 is missing. Unit
          // scrolling is not blocked by pending trades.
          if (_unitsList.getItemByIndex( ( _unitsList.selectedItemIndex + 2 ) ) != null)
          {
            _unitsList.selectedItemIndex++;
          }
        }
      }
      else if (dir == ScrollDirection.Prev)
      {
        if (_unitsList.getPrevItem() != null)
        {
          _unitsList.selectedItemIndex--;
        }
      }
      else
      {
        _log.Error( "NodeShopManager.scrollUnits(): unknown scroll direction = {0}", dir );
      }
      updateGuiState();
    }

    public void buyLeftItem()
    {
      _buy( _leftItemsList.getSelectedItem() );
    }

    public void buyRigthItem()
    {
      _buy( _rigthItemsList.getSelectedItem() );
    }

    public void buyLeftUnit()
    {
      _buy( _unitsList.getSelectedItem() );
    }

    public void buyRigthUnit()
    {
      // The right unit slot shows the item after the selected one.
      _buy( _unitsList.getNextItem() );
    }

    private void _buy( ItemDescription itm )
    {
      // Ignored while a trade or battle start is pending, or when the slot is empty; the
      // navigation manager is told the item uid before the task is queued.
      if (isAvailableTradeOperation)
      {
        if (itm != null)
        {
          Goto.GotoManager.instance.onSelectNodeShopItem( itm.itemDesc.uid );

          NodeShopTradeTask task = new NodeShopTradeTask();
          GameCore.getSession().addTask( task );
          task.globalNodeId = _globalNodeId;
          task.itemDesc = itm.itemDesc;
          task.shopItem = itm.decs;
        }
      }
    }

    private void _initItemsLists()
    {
      if (_session == null)
      {
        return;
      }

      // Items keep the order of the session's shop list.
      List< NodeShopItemDescription > items = _session.playerData.getNodeShop( _globalNodeId );
      bool isLeftItem = true;
      Action< NodeShopItemDescription > _initItemList = new Action< NodeShopItemDescription >( ( NodeShopItemDescription itm ) =>
      {
        Loot.ItemDesc itemDesc = _session.itemsCollection.getItemDefaults( itm.itemId );

        // Items without default data are logged and skipped.
        if (itemDesc == null)
        {
          _log.Error( "NodeShopManager._initItemsLists(): item description {0} not found", itm.itemId );
          return;
        }

        // Only infinite stock with a non-gold price is shown; other items are skipped silently.
        if ((itm.isInfinite == false) || (itm.actualPrice.isGold == true))
          return;
        
        if (itemDesc.category == Loot.ItemDecl.ItemCategories.Creature)
        {
          // Creature icons use only the file name, so "a/b.png" becomes "textures/units/b".
          string icon = string.Format( "textures/units/{0}", System.IO.Path.GetFileNameWithoutExtension( itemDesc.icon ) );
          _unitsList.addItem( itm.Clone(), icon, itm.actualPrice.moneyPrice, itemDesc );
        }
        else
        {
          if (isLeftItem)
          {
            // Other icons keep their folder and drop everything from the first dot, so
            // "items/sword.png" becomes "textures/items/sword".
            string icon = string.Format( "textures/{0}", itemDesc.icon.Substring( 0, itemDesc.icon.IndexOf( "." ) ) );
            _leftItemsList.addItem( itm.Clone(), icon, itm.actualPrice.moneyPrice, itemDesc );
          }
          else
          {
            string icon = string.Format( "textures/{0}", itemDesc.icon.Substring( 0, itemDesc.icon.IndexOf( "." ) ) );
            _rigthItemsList.addItem( itm.Clone(), icon, itm.actualPrice.moneyPrice, itemDesc );
          }
          // Accepted non-creature items alternate sides: the first goes left, the second right,
          // the third left, and so on.
          isLeftItem = !isLeftItem;
        }
      } );
      items.ForEach( _initItemList );
    }

    // инициализация заголовка
    private void _initTitle( NodeDescription node )
    {
      _form.setTitle( node.label );
    }

    // инициализация изображения заднего плана
    private void _initBack( NodeDescription node )
    {
      string back = string.Format( "textures/interface/adventure/backgrounds/{0}", System.IO.Path.GetFileNameWithoutExtension( node.background ) );
      _form.setBackImage( back );
    }

    // инициализация блока Medal of valor
    private void _initMedalOfValor( NodeDescription node )
    {
      _form.setMedalOfValorInfo( node );
    }

    private void _initLockPanel( NodeDescription node )
    {
      // The panel is unlocked only when the player's current node is this node. Otherwise a
      // missing path is logged, and the panel stays locked whether or not a path exists.
      bool isLock = true;

      Location location = Location.instance;
      if ((null != location) && (location.currentNode != null))
      {
        if (Location.instance.currentNode.uid == node.uid)
        {
          isLock = false;
        }
        else
        {
          AI.WorldGraph.MultiLink link = location.graph.makePath(location.currentNode.uid, globalNodeId, location);
          if (link == null)
          {
            _log.Error("NodeShopManager._initLockPanel(): can't find path between nodes, srcNodeId={0}, dstNodeId={1}", location.currentNode.uid, globalNodeId);
          }
        }
      }

      _form.setLockPanelInfo(isLock);
    }

    private void _updateScrolls()
    {
      // The item columns show one entry each and the unit row shows two, which sets where the end
      // of each scroll lies.
      _updateItemsScroll( _leftItemsList, ( NodeShopManager.ScrollState state ) => _form.changeScrollItemLeft( state ), 1 );
      _updateItemsScroll( _rigthItemsList, ( NodeShopManager.ScrollState state ) => _form.changeScrollItemRigth( state ), 1 );
      _updateItemsScroll( _unitsList, ( NodeShopManager.ScrollState state ) => _form.changeScrollUnit( state ), 2 );
    }

    private void _updateItemsScroll( ItemsDescriptionList list, Action< ScrollState > act, int visibleItemsCount )
    {
      ScrollState state = ScrollState.Hide;
      // With 4 units and 2 visible, index 0 is Begin, 1 is Middle and 2 is End; a list no longer
      // than the visible count is Hide.
      if (list.listItems.Count > visibleItemsCount)
      {
        if (list.selectedItemIndex == 0)
        {
          state = ScrollState.Begin;
        }
        else if (list.selectedItemIndex == list.listItems.Count - visibleItemsCount)
        {
          state = ScrollState.End;
        }
        else
        {
          state = ScrollState.Middle;
        }
      }
      act( state );
    }

    private void _updateBuyButtonsState()
    {
      _updateBuyButtonState( _leftItemsList.getSelectedItem(), ( string icon, string price, bool available, Loot.ItemDesc itemDesc ) => _form.changeItemLeft( icon, price, available, itemDesc ) );
      _updateBuyButtonState( _unitsList.getSelectedItem(), ( string icon, string price, bool available, Loot.ItemDesc itemDesc ) => _form.changeUnitLeft( icon, price, available, itemDesc ) ); ;
      _updateBuyButtonState( _unitsList.getNextItem(), ( string icon, string price, bool available, Loot.ItemDesc itemDesc ) => _form.changeUnitRigth( icon, price, available, itemDesc ) ); ;
      _updateBuyButtonState( _rigthItemsList.getSelectedItem(), ( string icon, string price, bool available, Loot.ItemDesc itemDesc ) => _form.changeItemRigth( icon, price, available, itemDesc ) );
    }

    private void _updateBuyButtonState( ItemDescription desc, Action< string, string, bool, Loot.ItemDesc > act )
    {
      if (desc == null)
      {
        act( string.Empty, string.Empty, false, null );
      }
      else
      {
        // Availability is read at the time of the call, so buttons show the trade flags as of the
        // last updateGuiState.
        act( desc.imageId, desc.price.ToString(), isAvailableTradeOperation, desc.itemDesc );
      }
    }

    public void updateGuiState()
    {
      // Scroll states are pushed before buy-button contents.
      _updateScrolls();
      _updateBuyButtonsState();
    }
  }
}
