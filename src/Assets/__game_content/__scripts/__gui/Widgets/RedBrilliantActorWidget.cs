/*
 * Shows an actor tile counting down the time left on the player's red brilliant. Any button child
 * opens the crystal mini-shop on click. OnUpdate adds up frame deltas and, once more than a second
 * has built up, reads the remaining time from the session's rubyInfo. It writes that time as
 * hours, minutes and seconds, then checks whether the ruby is still present. When it is gone, the
 * nearest ActorsPanelWidget ancestor is told to rebuild its actors.
 */
using System;

using SharedTypes;
using UnityEngine;

namespace Gui
{
    public class RedBrilliantActorWidget : ActorWidget
    {
        public const string TypeName = "RedBrilliantActor";

        [BindWidget("timeLeft")]
        protected RichTextWidget _timeLeft;
        protected RubyInfo _rubyInfo;
        protected System.TimeSpan _timer = System.TimeSpan.MinValue;
        private bool bActivated = true;
        private float timeCounter;

        public RedBrilliantActorWidget(RubyInfo actorData)
        {
            _rubyInfo = actorData;
            // The first value comes from the rubyInfo passed in; later updates read the session
            // player's rubyInfo.
            _timer = _rubyInfo.getRemainLifeTime(GameCore.getSession().serverTime);

            if (GetType() == typeof(RedBrilliantActorWidget))
                Reset();
        }

        private static Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(RedBrilliantActorWidget));

        public override string GetTypeName() { return TypeName; }

        public override void update()
        {
        }

        public override void OnBindWidget(Widget theChild)
        {
            base.OnBindWidget(theChild);
            // Every bound button child gets the same click handler.
            if (theChild is ButtonWidget)
            {
                var w = theChild as ButtonWidget;
                w.Listener +=
                    (ButtonWidget theWidget, ButtonEvent theEvent, object theParam) =>
                    {
                        if (theEvent == ButtonEvent.Click)
                        {
                            CrystalMinishopForm.show();
                        }
                    };
            }
        }

        protected override void initialize()
        {
        }

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);

            timeCounter += theDelta;

            // Refreshes about once a second. Any leftover time is dropped because the counter
            // resets to zero.
            if (bActivated && timeCounter > 1.0f)
            {
                var session = GameCore.getSession();
                _timer = session.playerData.description.rubyInfo.getRemainLifeTime(session.serverTime); // estimate time left
                if (_timer.Ticks > 0) // if have time left
                {
                    // Hours come from TotalHours, so they can go past 24: 26 hours, 5 minutes and
                    // 3 seconds shows as 26:05:03. With no time left the previous text stays.
                    _timeLeft.Text = string.Format("{0:00}:{1:00}:{2:00}", (long)_timer.TotalHours, _timer.Minutes, _timer.Seconds);
                }
                timeCounter = 0.0f;
                bActivated = session.playerData.description.rubyInfo.isPresent(GameCore.getSession().serverTime);
            }

            // Once the ruby is gone, each frame walks up to the first ActorsPanelWidget and calls
            // setActors.
            if (!bActivated)
            {
                for (Widget w = this; w != null; w = w.Parent)
                {
                    ActorsPanelWidget panel = w as ActorsPanelWidget;
                    if (panel != null)
                    {
                        panel.setActors();
                        break;
                    }
                }
            }
        }

        public class RedBrilliantActorData : Data
        {
            /// <summary>
            /// Defaults that mark the data as having no node and no quest: uint.MaxValue for the
            /// node and Invalid for the quest type and state.
            /// </summary>
            public RedBrilliantActorData()
            {
                this.actorUid = 0;
                this.nodeId = uint.MaxValue;
                this.cooldown = 0;
                this.questType = Gui.ActorWidget.Data.QuestType.Invalid;
                this.questState = Gui.ActorWidget.Data.QuestState.Invalid;
            }
        }
    }
}
