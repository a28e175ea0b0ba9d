/*
 * Form for exercising a RollCrownsProgressWidget. The create button loads army unit data, builds
 * an ArmyUnit at upgrade level 0 with a fixed uid and passes it to the widget. The right button
 * raises the widget's upgrade level. The static form field holds the active instance: OnActivate
 * sets it and hide clears it, so hide works from anywhere.
 */
using Common;
using System;
using Gui;
using SharedTypes;

namespace Gui
{
   public class RollCrownForm_test : Form
   {
      public const string TypeName   = "RollCrownForm_test";

      [BindWidget("btn_right")]
      private ButtonWidget _right;
      [BindWidget("btn_close")]
      private ButtonWidget _close;

      [BindWidget("progress")]
      private RollCrownsProgressWidget _progress;

      [BindWidget("btn_create")]
      private ButtonWidget _create;

      public RollCrownForm_test()
      {
         if(this.GetType() == typeof(RollCrownForm_test))
            this.Reset();
      }

      /// <summary>
      /// Set in OnActivate and cleared in hide. It is null while no instance is active.
      /// </summary>
      public static RollCrownForm_test form = null;
      public override System.String GetTypeName() {return TypeName;}

      public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, System.Object theParam)
      {
         base.OnButtonEvent(theButton, theEvent, theParam);

         if (theEvent == ButtonEvent.Click)
         {
            if (theButton == this._close)
            {
               hide();
            }
            else if (theButton == this._right)
            {
               _progress.incUpgrLvl(null);
            }
            else if (theButton == this._create)
            {
               // Army unit data is loaded and passed to ArmyUnit.init before the unit is built.
               // This repeats on every click.
               Storage.CStorageFolder root = ResourceLoader.getArmyUnitData();
               DataStructs.ArmyUnit.init(root);
               
               DataStructs.ArmyUnit unit  = new DataStructs.ArmyUnit();
               unit.upgradeLevel   = 0;
               unit.uid = 1343820848;
               
               _progress.setData(unit);
               // Invalidate and UpdateState make the form redraw with the new unit data.
               Invalidate();
               UpdateState();
            }
         }
      }

      public override void OnActivate()
      {
         base.OnActivate();
         form = this;
      }
      
      public override void OnUpdate(float theDelta)
      {
         base.OnUpdate(theDelta);
      }
      
      public override void OnUpdateState()    {base.OnUpdateState();}

      public static void show()      {   Manager.Singleton.ActivateForm(TypeName);      }
      
      public static void hide()      {   
         // When no instance is active, hide does nothing, so repeated calls are harmless.
         if (form != null)
         {
            Manager.Singleton.DeactivateForm(form);
            form = null;
         }
      }
   }
}
