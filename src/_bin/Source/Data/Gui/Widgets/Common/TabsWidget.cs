/*
 * Keeps a list of tabs, marks one of them as active, and lays them out in a horizontal sizer that
 * replaces all of this widget's children. Adding, removing and activating tabs only set a flag.
 * The layout is rebuilt on the next OnUpdate, or at once when the widget is added to a parent.
 * Activation, whether it comes from a tab's own activated event or from activateTab, goes through
 * one handler. That handler updates each tab's isActive and raises tabActivated.
 */
using System;

using System.Collections.Generic;

using Common;



namespace Gui

{

	public class TabsWidget< T > : AnchorWidget

		where T : Widget, ICustomTab< T >, new()

	{

		#region Data

		protected List< T > _tabs= new List<T>();

		private bool _needUpdate = false;



		protected T _activeTab = null;

		#endregion



		#region Constructors

		public TabsWidget()

		{

			// Reset runs here only for this exact type. It is skipped when a subclass is being
			// constructed.
			if ( GetType() == typeof( TabsWidget<T> ) )

			{ 

				Reset();

			}

			

		} // TabsWidget

		#endregion

		

		#region Properties

		public event Action< T > tabActivated;



		public override void OnAddedToParent()

		{

			base.OnAddedToParent();

			update();

		}



		public override void OnUpdate(float delta)

		{

			base.OnUpdate(delta);



			// Any number of requests made between updates lead to a single rebuild.
			if (!_needUpdate) return;



			_needUpdate = false;



			update();

		}



		#endregion



		#region Public methods



		public virtual T addTab(T tab)

		{

			if (tab != null)

			{

				// A null tab is ignored and returned unchanged. Otherwise the tab's own activation
				// is sent to the shared handler.
				tab.activated += _onTabActivated;

				_tabs.Add(tab);



				requestUpdate();

			}





			return tab;

		}



		private void _onTabActivated(T activatedTab)

		{

			_activeTab = activatedTab;



			foreach (T tab in _tabs)

			{

				// Only tabs whose flag differs from "is the active one" are toggled. Example: with
				// tabs A (active) and B, activating B flips A to false and B to true, and leaves
				// the others alone.
				if (tab != null && tab.isActive != (tab == _activeTab))

				{

					tab.isActive = !tab.isActive;

				}

			}





			// The event fires before the layout is rebuilt, because the rebuild is only requested
			// here.
			if (tabActivated != null) { tabActivated(activatedTab); }



			requestUpdate();

		}



		public virtual T activateTab(T tab)

		{

			if (tab != null)

			{

				_onTabActivated(tab);

			}



			return tab;

		}



		public virtual T activateTab(Predicate< T > predicate)

		{

			T tab = findTab(predicate);



			if (tab != null)

			{

				_onTabActivated(tab);

			}



			return tab;



		}



		public virtual T getActiveTab()

		{

			return _activeTab;

		}



		public virtual T findTab(Predicate< T > predicate)

		{

			// Returns null when there is no predicate or no tab matches. List.Find returns the
			// first match.
			if (_tabs == null || predicate == null) return null;



			return _tabs.Find(predicate);

		}



		public virtual void removeTab(Predicate< T > predicate)

		{

			T tab = findTab(predicate);

			if (tab != null)

			{

				_tabs.Remove(tab);





				requestUpdate();

			}

		}



		public virtual void removeAllTabs()

		{

			_tabs.Clear();





			requestUpdate();

		}



		public virtual void requestUpdate() { _needUpdate = true; }



		public virtual void update()

		{	

			// A new sizer is built on every rebuild. Each tab is detached from its current parent,
			// usually the previous sizer, before it is added.
			SizerWidget tabsArea = new SizerWidget(SizerWidget.Type.Horizontal);



			tabsArea.HorzAnchor = Gui.WidgetHorzAnchor.Center;

			tabsArea.VertAnchor = Gui.WidgetVertAnchor.Center;

			tabsArea.Name = "TabsSizer";



			foreach (T tab in _tabs)

			{

				if (tab != null)

				{

					tab.DetachSelf();

					tabsArea.AddChild(tab);

				}

			}



			// The size is taken from the sizer after all tabs have been added to it.
			Size = tabsArea.Size;



			// Removes every existing child, including the old sizer, and then attaches the new
			// one.
			RemoveChilds(child => true, true);

			this.AddChild<SizerWidget>(tabsArea);



			// Clipping is turned off for every child, searched recursively, and for this widget.
			ForEachChild(true, child => { child.Clip = false; });

			Clip = false;

		}



		#endregion

	}



}
