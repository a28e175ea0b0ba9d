/*
 * A loot item label that flies toward the collection area when the player hovers over it. create
 * builds it inside an ArenaForm, fills its icon and text from FlyLootManager, and places the back
 * image above the name. It starts in the Parabolic stage, and OnUpdate acts only once stage
 * becomes Linear, which onMouseEnter does from Freeze. The linear flight then runs for
 * lifeTimeLinear seconds toward the collection notifier's parent, or toward (screen width, 0).
 * After that the widget hides its parts, removes itself from the form and stops updating.
 */
using Gui;
using HelperData;
using BattleClientProtocol;
using UnityEngine;
using Battle1;

namespace Gui
{

    public class ArenaFlyLootWidget : JointWidget
    {
        public new const string TypeName = "ArenaFlyLootWidget";

        //attribute
        [BindWidget("icon", new string[0])]
        protected ImageWidget _icon;

        [BindWidget("name", new string[0])]
        protected RichTextWidget _name;
        [BindWidget("back", new string[0])]
        protected ImageWidget _back;

        [BindWidget("mouse_checker", new string[0])]
        protected HintAreaWidget _mouseChecker;

        bool _isStartedLinear = false;
        Vector2 _linearDir = new Vector2();
        float _elapsedLinearTime = float.Epsilon;
        float _linearLen = float.Epsilon;
        Vector2 _linearStartPos = new Vector2();
        ArenaForm _parentForm = null;
        bool _isStoped = false;

        public enum Stage
        {
            Parabolic = 0,
            Freeze = 1,
            Linear = 2
        }
        public Stage stage { get; set; }

        public ArenaFlyLootWidget()
        {
            if (GetType() == typeof(ArenaFlyLootWidget))
                Reset();
            // Stage is set after Reset, so every new instance begins in Parabolic.
            stage = Stage.Parabolic;
        }

        public float lifeTimeLinear { get; set; }

        public BattleLootInfo.Item lootItem { get; set; }

        public bool needNotifyWorkshop { get; set; }

        public override string GetTypeName() { return TypeName; }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            _mouseChecker.Listener += onMouseEnter;
        }

        public override void OnRemovedFromParent()
        {
            base.OnRemovedFromParent();
            if (_mouseChecker != null)
                _mouseChecker.Listener -= onMouseEnter;
        }

        public static ArenaFlyLootWidget create(BattleLootInfo.Item item, ArenaForm form)
        {
            ArenaFlyLootWidget rlt = null;
            // Returns null when either the form or the item is null.
            if (form != null && item != null)
            {
                string skillIconId = null;
                string text_id = null;
                FlyLootManager.getLootItemData(item.id, out skillIconId, out text_id);

                rlt = new ArenaFlyLootWidget();
                form.AddChild(rlt);
                rlt._icon.ImageId = skillIconId;

                RichTextWidget nameText = rlt._name;

                if (item.count > 1)
                    nameText.Text = Common.TextManager.Singleton.ParseAndFormat("ArenaFlyLoot_WarpointsTemplate", new object[]{text_id, item.count});
                else
                    nameText.TextId = text_id;

                nameText.Size = nameText.GetActualSize();
                ImageWidget back = rlt._back;

                // Layout example: a 64x64 back and a 100x20 name give a 100x84 widget, with the
                // back at (18,0) and the name at (0,64), both centered horizontally.
                int width = Mathf.Max(nameText.Width, back.Width);
                int height = back.Height + nameText.Height;
                rlt.Size = new Geom2d.Size(width, height);
                back.Position = new Geom2d.Vector(width / 2 - back.Width / 2, 0);
                nameText.Position = new Geom2d.Vector(width / 2 - nameText.Width / 2, back.Height);
                rlt._parentForm = form;
            }
            return rlt;
        }

        public void onMouseEnter(HintAreaWidget theWidget, HintAreaEvent theEvent, object theParam1, object theParam2, object theParam3)
        {
            // Hover matters only in Freeze; in the Parabolic or Linear stage it is ignored.
            if (theWidget == _mouseChecker && theEvent == HintAreaEvent.MouseEnter)
                if (stage == Stage.Freeze)
                    stage = Stage.Linear;
        }

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);
            // Once the flight has ended, updates do nothing.
            if (_isStoped)
                return;

            if (_isStartedLinear)
            {
                _elapsedLinearTime += theDelta;
                // Past the lifetime, the parts are hidden and the widget leaves its form;
                // _isStoped then keeps later updates from doing anything.
                if (_elapsedLinearTime > lifeTimeLinear)
                {
                    if (_back != null)
                        _back.Visible = false;
                    if (_icon != null)
                        _icon.Visible = false;
                    if (_name != null)
                        _name.Visible = false;

                    if (_parentForm != null)
                    {
                        _parentForm.RemoveChild(this);
                    }
                    _isStartedLinear = false;
                    _isStoped = true;
                }
                // Distance grows linearly with time: a 300-pixel path with lifeTimeLinear 0.5 is
                // at 150 pixels after 0.25 s. Convert.ToInt32 rounds to the nearest pixel.
                float len = (_elapsedLinearTime / lifeTimeLinear) * _linearLen;
                Vector2 curPos = _linearDir * len + _linearStartPos;
                Position = new Geom2d.Vector(System.Convert.ToInt32(curPos.x), System.Convert.ToInt32(curPos.y));
            }
            else
            {
                // The first update in the Linear stage sets up the path from the current position
                // and hides the name. If needNotifyWorkshop is set, it also passes the item to
                // WorkshopNotifierWidget.
                if (stage == Stage.Linear)
                {
                    _name.Visible = false;
                    _isStartedLinear = true;
                    _linearStartPos = new Vector2(Position.X, Position.Y);

                    Vector2 dir = _getLinearFinishPos() - _linearStartPos;

                    _linearLen = dir.magnitude;
                    _linearDir = dir.normalized;
                    _elapsedLinearTime = float.Epsilon;

                    if (needNotifyWorkshop)
                    {
                        WorkshopNotifierWidget.Notify(lootItem, true);
                    }
                }
            }
        }

        private Vector2 _getLinearFinishPos()
        {
            Vector2 finishPos = new Vector2();
            if (_parentForm != null && _parentForm.collectionNotifier != null && _parentForm.collectionNotifier.Parent != null)
            {
                // The target is Pt01 of the world rect of the collection notifier's parent, when
                // that whole chain exists.
                finishPos = (Vector2)_parentForm.collectionNotifier.Parent.WorldRect.Pt01;
            }
            else
            {
                finishPos.x = Manager.Singleton.ScaledSize.width;
                finishPos.y = 0f;
            }
            return finishPos;
        }
    } // class
}
