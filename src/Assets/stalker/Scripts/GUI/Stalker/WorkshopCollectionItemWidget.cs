/*
 * Base for workshop collection item views that redraw on demand. Setting collection, itemId or
 * isAvailable, an inventory update or a workshop lock switch only raises _needUpdate, and the next
 * OnUpdate calls the virtual update. The base update only clears the flag, so an override that
 * skips the base call leaves the flag set and runs again every frame. The widget subscribes to
 * both events when attached, unsubscribes when removed and draws once at once on attach.
 */
using ItemsCollections;
using Logic;

namespace Gui
{
	public abstract class WorkshopCollectionItemWidget : CustomWidget
	{
		protected bool _needUpdate = false;

		protected ItemCollectionTemplate _collection = null;
		/// <summary>
		/// itemId starts at uint.MaxValue until one is set.
		/// </summary>
		protected uint _itemId = 0xFFFFFFFF;
		protected bool _isAvailable = true;

		protected WorkshopCollectionItemWidget()
		{
		}

		public ItemCollectionTemplate collection
		{
			get { return _collection; }
			set
			{
				_collection = value;
				requestUpdate();
			}
		}

		public uint itemId
		{
			get { return _itemId; }
			set
			{
				_itemId = value;
				requestUpdate();
			}
		}

		public bool isAvailable
		{
			get { return _isAvailable; }
			set
			{
				_isAvailable = value;
				requestUpdate();
			}
		}

		public override void OnAddedToParent()
		{
			base.OnAddedToParent();

			// Each subscription is guarded by its own null check, and OnRemovedFromParent uses the
			// same checks to unsubscribe.
			LogicSession session = GameCore.getSession();
			if (session != null)
			{
				session.playerData.inventoryHelper.subscribeOnInventoryUpdated(requestUpdate);
			}

			if (WorkshopForm.Form != null)
			{
				WorkshopForm.Form.subscribeOnLockSwitchedEvent(requestUpdate);
			}

			// Draws at once instead of waiting for the next frame.
			update();
		}

		public override void OnRemovedFromParent()
		{
			base.OnRemovedFromParent();

			LogicSession session = GameCore.getSession();
			if (session != null)
			{
				session.playerData.inventoryHelper.usubscribeFromInventoryUpdated(requestUpdate);
			}

			if (WorkshopForm.Form != null)
			{
				WorkshopForm.Form.unsubscribeFromLockSwitchedEvent(requestUpdate);
			}
		}

		public override void OnUpdate(float delta)
		{
			base.OnUpdate(delta);

			// Frames with no pending request do nothing beyond the base update.
			if (!_needUpdate)
			{
				return;
			}

			update();
		}

		public void requestUpdate()
		{
			_needUpdate = true;
		}

		public virtual void update()
		{
			_needUpdate = false;
		}
	}
}
