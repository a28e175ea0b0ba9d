/*
 * A ruby icon that, once triggered, slides in a straight line over lifeTimeLinear seconds to an
 * end point and then hands off to its ArenaForm parent. It is triggered either by a direct
 * enableLinearMove call or by a mouse-enter on the hit area while enableMouseCheck is set. At the
 * end, OnUpdate calls the parent's showRuby for the same side and removes the widget.
 */
using UnityEngine;
using System;
using BattleClientProtocol;

namespace Gui
{
    public class ArenaFlyRubyWidget : JointWidget
    {
        public new const string TypeName = "arena_fly_ruby";

        //attribute
		[BindWidget("hit_mouse", new string[0])]
		protected HintAreaWidget _mouseChecker;
		[BindWidget("emitter", new string[0])]
		protected ParticleEmitterWidget _emitter;

        public ArenaFlyRubyWidget()
        {
            // Properties are set before Reset; the widget starts still and ignores hover until
            // enableMouseCheck is turned on.
            _enableLinearMove = false;
			enableMouseCheck = false;
            lifeTimeLinear = float.Epsilon;
            flyRubyGo = null;
            if (GetType() == typeof(ArenaFlyRubyWidget))
                Reset();
        }

		public bool enableMouseCheck {get; set;}

        public bool forRightPlayer { get; set; }

        public float lifeTimeLinear { get; set; }

        public FlyRubyGo flyRubyGo { get; set; }

        public override string GetTypeName() { return TypeName; }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
			_mouseChecker.Listener += _onMouseEnter;
        }

        public override void OnRemovedFromParent()
        {
            base.OnRemovedFromParent();
			if (_mouseChecker != null)
				_mouseChecker.Listener -= _onMouseEnter;
            if(_emitter != null)
                _emitter.ReleaseEffect();
        }

        public void enableLinearMove()
        {
            // The path starts from the current position, so calling this again restarts the flight
            // from wherever the widget is.
            _linearStartPos = new Vector2(Position.X, Position.Y);

            Vector2 dir = _getLinearFinishPos() - _linearStartPos;

            _linearLen = dir.magnitude;
            _linearDir = dir.normalized;
            _elapsedLinearTime = float.Epsilon;
            _enableLinearMove = true;
        }

        private void _onMouseEnter(HintAreaWidget theWidget, HintAreaEvent theEvent, object theParam1, object theParam2, object theParam3)
        {
			if(enableMouseCheck && theWidget == _mouseChecker && theEvent == HintAreaEvent.MouseEnter)
            {
				// Clearing the flag first makes hover trigger the flight only once; the linked
				// flyRubyGo is removed and dropped.
				enableMouseCheck = false;
                enableLinearMove();
                if (null != flyRubyGo)
                {
                    flyRubyGo.remove();
                    flyRubyGo = null;
                }
            }
        }

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);

            if (_enableLinearMove)
            {
                _elapsedLinearTime += theDelta;
                if (_elapsedLinearTime > lifeTimeLinear)
                {
					(Parent as ArenaForm).showRuby(forRightPlayer);
					Parent.RemoveChild(this);
                    _enableLinearMove = false;
                }
                else
                {
                    // Position = start + direction * (elapsed / lifetime * length); halfway
                    // through a 200-pixel path, the widget sits 100 pixels along it.
                    float len = (_elapsedLinearTime / lifeTimeLinear) * _linearLen;
                    Vector2 curPos = _linearDir * len + _linearStartPos;
                    Position = new Geom2d.Vector(System.Convert.ToInt32(curPos.x), System.Convert.ToInt32(curPos.y));
                }
            }
        }

        private Vector2 _getLinearFinishPos()
        {
            Vector2 finishPos = new Vector2();
            // Right-side rubies head for (screen width, 0); others keep the default (0, 0).
            if (forRightPlayer)
            {
                finishPos.x = Manager.Singleton.ScaledSize.width;
                finishPos.y = 0f;
            }
            return finishPos;
        }

        bool _enableLinearMove;
        float _elapsedLinearTime = float.Epsilon;
        Vector2 _linearStartPos = Vector2.zero;
        Vector2 _linearDir = Vector2.zero;
        float _linearLen = float.Epsilon;
    }// class
}
