/*
 * Shows a timed offer of red brilliant crystal packs, which are bought with real money. show
 * activates the form and sends an "Enter" statistics event. OnActivate then calls _init, which
 * rebuilds up to five purchase slots from the player's offer list, cheapest first. OnUpdate
 * refreshes the countdown about once a second and closes the form once rubyInfo reports the offer
 * gone. Clicking a slot passes the slot's offer to CrystalMinishopForm. The close button sends a
 * "Leave" event, closes the form and runs the optional onClose callback.
 */
using Common;
using System;
using Gui;
using SharedTypes;
using System.Collections.Generic;

namespace Gui
{
   public class RedBrilliantForm : Form
   {
      public const string TypeName   = "RedBrilliantForm";

      [BindWidget("globalCloseBtn")]
      protected   ButtonWidget   _closeBtn;

      [BindWidget("buttonPanel")]
      protected   Widget         _buttonPanel;

      [BindWidget("timeLeft")]
      protected   RichTextWidget _timeLeft;
      
      [BindWidget("koreaText")]
      private Widget mKoreaText;

      protected System.TimeSpan  _timer = System.TimeSpan.MinValue;
      protected Logic.LogicSession _session;

      protected SocialNetworkApi   _sn_api;

      /// <summary>
      /// Static and set to true when a purchase starts here. Nothing in this form resets it.
      /// </summary>
      public static bool           PurchaseMadeFromThisForm;

      private System.Action _onClose;
      
      public RedBrilliantForm()
      {
         if(this.GetType() == typeof(RedBrilliantForm))
            this.Reset();
      }

      public override System.String     GetTypeName() {return TypeName;}

      public override void              OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, System.Object theParam)
      {
         base.OnButtonEvent(theButton, theEvent, theParam);

         if(theEvent == ButtonEvent.Click)
         {
            if (theButton == this._closeBtn)
            {
               // Both references are assigned only in show, and the session only when a social
               // network API exists, so statistics are skipped otherwise.
               if(_sn_api != null && _session != null)
                  _sn_api.SendCustomEventStatisticsJS("Leave", "RedBrilliantOffer", "Dialog", null, null, _session.playerData.description.level.ToString());
               
               close();
            }

            // A slot click reports the ButtonComplexWidget. The delegate searches its descendants
            // for the RedBrilliantFormBtn holding the offer. If purchases are disabled, it shows
            // an alert instead of buying.
            if (theButton is ButtonComplexWidget)
            {
               System.Action<Widget> _setCrystal = delegate(Widget widget)
                                                   {
                                                      if (widget is RedBrilliantFormBtn)
                                                      {
                                                         if (CrystalMinishopForm.canPurchase())
                                                         {
                                                            RedBrilliantFormBtn slot            = widget as RedBrilliantFormBtn;
                                                            RedBrilliantForm.PurchaseMadeFromThisForm = true;
                                                            CrystalMinishopForm.purchaseRedBrilliant(slot.currentCrystalForReal);

                                                         }
                                                         else CrystalMinishopForm.alertPurchasesDisabled();
                                                      }
                                                   };
               theButton.ForEachChild(true, _setCrystal);
            }
         }
      }

      public override void              OnActivate()
      {
         // Hides any waiting indicator before the base activation and the slot rebuild.
         WaitingForm.Deactivate();

         base.OnActivate();
         _init();
      }

      public static RedBrilliantForm show(System.Action onClose)
      {
         RedBrilliantForm result = RedBrilliantForm.show();
         // The callback is stored only when activation returned a RedBrilliantForm.
         if (result != null)
             result._onClose = onClose;
         return result;
      }

      public static RedBrilliantForm show()
      {
         RedBrilliantForm result = Manager.Singleton.ActivateForm(TypeName, true) as RedBrilliantForm;
         
         result._sn_api = GameCore.getSocialNetworkApi();
         if (result._sn_api != null)
         {
            result._session = GameCore.getSession();
            if(result._session != null)
               result._sn_api.SendCustomEventStatisticsJS("Enter", "RedBrilliantOffer", "Dialog", null, null, result._session.playerData.description.level.ToString());
         }
         
         return result;
      }
      
      public void close()
      {
         Manager.Singleton.DeactivateForm(this.GetTypeName());
         // The form is deactivated before the callback runs.
         if (_onClose != null)
             _onClose();
      }

      /// <summary>
      /// bActivated stays true while the offer exists. Once it turns false, every later OnUpdate
      /// calls close.
      /// </summary>
      private bool bActivated = true;
      private float timeCounter = 0f;
      public override void              OnUpdate(float theDelta)
      {
         base.OnUpdate(theDelta);
         timeCounter += theDelta;
         // Example: with deltas of 0.4 the counter reads 0.4, 0.8, then 1.2, so the third frame
         // refreshes and the counter goes back to 0.
         if (bActivated && timeCounter > 1.0f)
         {
            Logic.LogicSession  player = GameCore.getSession();
            _timer = player.playerData.description.rubyInfo.getRemainLifeTime(player.serverTime);
            if(_timer.Ticks > 0)
               _timeLeft.Format(string.Format("{0:00}:{1:00}:{2:00}", (long)_timer.TotalHours, _timer.Minutes, _timer.Seconds));

            timeCounter = 0f;
            bActivated = player.playerData.description.rubyInfo.isPresent(GameCore.getSession().serverTime);
         }

         if (!bActivated)
             close();
      }

      protected void _init()
      {
         Logic.LogicSession player = GameCore.getSession();
         _timer = player.playerData.description.rubyInfo.getRemainLifeTime(GameCore.getSession().serverTime);
         _timeLeft.Format(string.Format("{0:00}:{1:00}:{2:00}", (long)_timer.TotalHours, _timer.Minutes, _timer.Seconds));

         // Slots are rebuilt on every activation, so earlier children are removed first.
         _buttonPanel.RemoveAllChilds();
         // An offset of 0 means the gap between slots has not been computed yet. The first slot
         // added computes it.
         int offset = 0, slotCount = 5;
         List<SharedTypes.CrystalForReal> items = new List<CrystalForReal>(player.playerData.itemsForCredits.crystalForRedBrilliant);
         // Sorting a new list orders offers by ascending cent price without reordering the
         // session's list.
         items.Sort((CrystalForReal a, CrystalForReal b) => { return a.centPrice.CompareTo(b.centPrice); });
         CrystalMinishopForm.correctRange<SharedTypes.CrystalForReal>(player.playerData.description, items);

         foreach (SharedTypes.CrystalForReal item in items)
         {
            // At most five slots are added. Null entries are skipped without using up a slot.
            if (_buttonPanel.ChildCount >= slotCount)
               break;

            if (item == null)
               continue;

            Geom2d.Vector position = Geom2d.Vector.Empty;
            if (_buttonPanel.ChildCount > 0)
               position = new Geom2d.Vector(_buttonPanel.LastChild.Value.Position.X + _buttonPanel.LastChild.Value.Width + offset, 0);

            ButtonComplexWidget slot        = new ButtonComplexWidget();
            slot.ImageId                    = "textures/interface/red_brilliant/btn";
            slot.ImageRows                  = 1;
            slot.ImageCols                  = 4;
            slot.internalWidgetName         = "RedBrilliantFormBtn";
            _buttonPanel.AddChild(slot);
            slot.Rect                       = slot.Image.GetFrameRect(0);

            // Example: panel 600 wide, slot 100 wide: 5×100 = 500 < 600, so the gap is (600 − 500)
            // / 6 = 16 after integer division. The first slot sits at x 16 and the second at 16 +
            // 100 + 16 = 132.
            if (offset == 0)
            {
               offset = (slot.Width * slotCount);
               if (offset < _buttonPanel.Width)
               {
                  offset = _buttonPanel.Width - offset;
                  offset /= (slotCount + 1);
               }
            }

            // The first slot still has an empty position, so it is placed one gap from the left
            // edge.
            if (position == Geom2d.Vector.Empty)
               position = new Geom2d.Vector(offset, 0);
            slot.Position = position;
            // Hands this slot's offer to its RedBrilliantFormBtn child so it can display the offer
            // and later purchase it.
            slot.ForEachChild(true, delegate(Widget widget)
                                    {
                                       var _slot = widget as RedBrilliantFormBtn;
                                       if (_slot != null)
                                          _slot.updateData(item);
                                    });
         }
         if (this.mKoreaText != null)
         {
            // The extra text is shown only when the game language is "ko".
            this.mKoreaText.Visible = GameCore.gameLanguage == "ko";
         }
      }
   }
}
