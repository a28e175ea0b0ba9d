/*
 * Shows the hero's army or garrison as a horizontal row of unit widgets inside the bound
 * "armyInfo" panel. Once the widget has been added to a parent, each data update clears the panel
 * and stores the hero id in UID. It then rebuilds the row from the stack list that _stackSrc
 * selects. Mouse events from child unit widgets, hint areas and buttons are routed to the widget's
 * own mouse handlers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Logic;
using SharedTypes;
using Geom2d;

namespace Gui
{
    public class ArmyPlayerInfoWidget : CustomWidget
    {
		//***************************************
		//    : Public interface.
		//***************************************
		public const String TypeName = "ArmyPlayerInfoWidget";
		/// <summary>
		/// Picks which stack list _getArmyStack reads. It is bound from the layout attribute
		/// "stackSrc" and defaults to the active army.
		/// </summary>
		public enum StackSource
		{
			SS_PlayerArmy,
			SS_GarrisonArmy
		}
		
		public const String _avatarPath = "textures/units_avatars/";
		
		/// <summary>
		/// The session is taken once, when the field is initialized, and OnUpdateData and
		/// _getArmyStack read player data through it.
		/// </summary>
		private Logic.LogicSession _session = GameCore.getSession();
		
		public ulong UID
		{
			get;
			private set;			
		}
		
		[BindAttribute("stackSrc")]
		protected StackSource _stackSrc = StackSource.SS_PlayerArmy;
		
		
		[BindWidget("armyInfo")]
		protected PanelWidget _armyInfo = null;
		
        //***************************************
        //    : Constructors.
        //***************************************

      	private bool _bControlsInited;
		
        public ArmyPlayerInfoWidget()
        {
            // Reset and init run here only when the instance is exactly this type, not a subclass.
            if (GetType() == typeof(ArmyPlayerInfoWidget))
            {
                Reset();
				init();
            }
        }
		
		public override string GetTypeName()
		{
            return TypeName;
		}
		
		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
			
			// This flag gates OnUpdateData, so data updates that arrive before the widget is
			// attached to a parent do nothing.
			_bControlsInited = true;
		}
		
		//***************************************
		/// Initilizes the widget.
		public void init()
		{	
			_clearData();
			LogicSession session = GameCore.getSession();
			if (session == null)
			{
				return ;
			}
		}
		
//-----------------------------------------------------------------------------
		
		public override void OnUpdateData()
		{
			base.OnUpdateData();	
			
			if (!_bControlsInited)
			{
				return ;	
			}
			
			// Clearing hides the panel; _fillArmyData removes its children again and makes it
			// visible.
			_clearGui();
			
			HeroDescription heroStat = _session.playerData.description;
			UID = heroStat.heroId;
            _fillArmyData();
		}

		//***************************************
		/// Return gradation by count 1...5 or 0
		private int _getGradationFromCount(uint count)
		{
			// Thresholds are tested in ascending order and the first match wins. For example, with
			// fewUnitsInStack 4 and aLittleUnitsInStack 9, a count of 6 gives 2. A count of 0
			// fails the first test and is compared against the later thresholds.
			LogicSession session = GameCore.getSession();
			if (count <= session.baseCoefficients.fewUnitsInStack && count > 0)
			{
				return 1;
			}
			else
			if (count <= session.baseCoefficients.aLittleUnitsInStack)
			{
				return 2;
			}
			else
			if (count <= session.baseCoefficients.aGroupOfUnitsInStack)
			{
				return 3;
			}
			else
			if (count <= session.baseCoefficients.manyUnitsInStack)
			{
				return 4;
			}
			else
			if (count > session.baseCoefficients.manyUnitsInStack)
			{
				return 5;
			}
			
			return 0;
		}
		
		//***************************************
        ///fill player army data
        private void _fillArmyData()
        {
			
            _armyInfo.RemoveAllChilds();
            _armyInfo.Visible = true;
			
			
			
			if (!_armyInfo.Visible)
			{
				return ;
			}
			
			// If no list is found, the loop is skipped and an empty sizer is still attached.
			List<StackDescription> stacks = _getArmyStack();
			
			SizerWidget armySizer = new SizerWidget(SizerWidget.Type.Horizontal).SetMaxWidth( _armyInfo.Width );
			if (stacks != null)
			{
				for (int i = 0; i <= stacks.Count - 1; ++i)
				{
                    uint count = stacks[i].count;
	
					UnitInfoWidget unitInfo = new UnitInfoWidget(UnitInfoWidget.SizeType.Medium);
					// Events from each child unit widget are handled by UnitInfoListener.
					unitInfo.Listener = UnitInfoListener;
					armySizer.AddChild( unitInfo );
	                unitInfo.initStoreItem(stacks[i].creature_id, (int)count, true, true, true, true);

					// A 5-unit spacer goes between neighbouring units and none after the last one;
					// for 3 stacks that is 2 spacers.
					if (i != stacks.Count - 1)
					{
						armySizer.AddSpacer(5);
					}
				}
			}
			
			// The sizer is measured after all its children are added and is then attached to the
			// panel.
			armySizer.UpdateSize();
			_armyInfo.AddChild<SizerWidget>(armySizer);
            Invalidate();
        }
		
		//***************************************
		private void _clearData()
		{	
			UID = 0;
		}
		
		//***************************************
		private void _clearGui()
		{
			_armyInfo.RemoveAllChilds();
			_armyInfo.Visible = false;
		}
		
		/// <summary>
		/// theParam1 is unboxed as KeyCode and theParam2 as Vector, and for clicks theParam3 as
		/// int. Arguments of another type make the cast throw.
		/// </summary>
		public void UnitInfoListener(UnitInfoWidget theWidget, UnitInfoWidget.UnitInfoEvent theEvent, System.Object theParam1, System.Object theParam2, System.Object theParam3)
		{
			switch (theEvent)
			{
				case UnitInfoWidget.UnitInfoEvent.MouseEnter:
					MouseEnter();
					break;
				case UnitInfoWidget.UnitInfoEvent.MouseLeave:
					MouseLeave();
					break;
				case UnitInfoWidget.UnitInfoEvent.MouseDown:
					MouseButtonDown((KeyCode)theParam1,  (Vector)theParam2);
					break;
				case UnitInfoWidget.UnitInfoEvent.MouseClick:
					MouseButtonClick((KeyCode)theParam1,  (Vector)theParam2, (int)theParam3);
					break;
			}
		}
		
		/// <summary>
		/// Unlike the unit listener, this handler also forwards MouseUp.
		/// </summary>
		public void OnHintAreaEvent(HintAreaWidget theWidget, HintAreaEvent theEvent, System.Object theParam1, System.Object theParam2, System.Object theParam3)
		{
			switch (theEvent)
			{
				case HintAreaEvent.MouseEnter:
					MouseEnter();
					break;
				case HintAreaEvent.MouseLeave:
					MouseLeave();
					break;
				case HintAreaEvent.MouseDown:
					MouseButtonDown((KeyCode)theParam1,  (Vector)theParam2);
					break;
				case HintAreaEvent.MouseUp:
					MouseButtonUp((KeyCode)theParam1,  (Vector)theParam2);
					break;
				case HintAreaEvent.MouseClick:
					MouseButtonClick((KeyCode)theParam1,  (Vector)theParam2, (int)theParam3);
					break;
			}
		}
		
		public void OnButtonListener(ButtonWidget theWidget, ButtonEvent theEvent, System.Object theParam)
		{
			switch (theEvent)
			{
				case	ButtonEvent.MouseEnter	: 	MouseEnter(); break;
				case	ButtonEvent.MouseLeave	: 	MouseLeave(); break;
								
				case	ButtonEvent.MouseDown	:	MouseEnter(); break;
				case	ButtonEvent.Click		:	MouseEnter(); break;
			}
		}
		
		/// <summary>
		/// Returns 0 when _getArmyStack finds no list.
		/// </summary>
		private int _getStacksCount()
		{
			
			List<StackDescription> stacks = _getArmyStack();
			
			
			
			if (stacks != null)
			{
				return stacks.Count;
			}
			return 0;
		}
		
		protected List<StackDescription> _getArmyStack()
		{
			// Returns the list object held by the player description, not a copy. Any _stackSrc
			// value outside the two cases leaves it null.
			List<StackDescription> stacks = null;
			
			switch (_stackSrc)
			{
				case StackSource.SS_PlayerArmy:
				{
					stacks = _session.playerData.description.activeArmyDescription.stacks;
				}break;
				case StackSource.SS_GarrisonArmy:
				{
					stacks = _session.playerData.description.garrisonArmyDescription.stacks;
				}break;
			}
			
			return stacks;
		}
		
		private delegate void _rewardFunc(SizerWidget sizer);
    }
}
