using Battle;
using UnityEngine;

namespace Gui
{
    // The widgets of the arena form that follow one stack on the screen: its bar (count, health, turn order;
    // a pawn has its own bar) and the emitter of its fly texts.
    public class UnitData
    {
        public UnitStack            UnitStack       { get; set; }
        public ArenaUnitBarWidget   UnitBar         { get; private set; }
        public ArenaPawnBarWidget   PawnBar         { get; private set; }
        public JointWidget          FlyJoint        { get; private set; }
        public FlyTextEmitterWidget FlyEmitter      { get; private set; }
        public bool                 IsAnimating     { get; private set; }

        private static void _attach(JointWidget joint, Transform target, Camera camera, Widget parent)
        {
            joint.ObjectTransform = target;
            joint.Camera = camera;
            parent.AddChild(joint);
        }

        public void createUnitBarWidget(Transform target, Camera camera, Widget parent)
        {
            if (UnitBar == null)
            {
                UnitBar = new ArenaUnitBarWidget();
                _attach(UnitBar, target, camera, parent);
            }
        }

        public void createPawnBarWidget(Transform target, Camera camera, Widget parent)
        {
            if (PawnBar == null)
            {
                PawnBar = new ArenaPawnBarWidget();
                _attach(PawnBar, target, camera, parent);
            }
        }

        public void createFlyWidget(Transform target, Camera camera, Widget parent)
        {
            if (FlyJoint == null)
            {
                FlyJoint = new JointWidget();
                FlyJoint.MouseVisible = false;
                _attach(FlyJoint, target, camera, parent);
                FlyEmitter = new FlyTextEmitterWidget();
                FlyEmitter.MouseVisible = false;
                FlyJoint.AddChild(FlyEmitter);
            }
        }

        // Redraws the bar; order is the place of the stack in the turn queue (-1 when it is not in it).
        public void UpdateUnitInfo(bool isMine, int order, bool healthBarsVisible)
        {
            if (UnitStack == null)
            {
                return;
            }
            bool visible = !UnitStack.isDead && !IsAnimating;
            if (UnitBar != null)
            {
                UnitBar.Visible = visible;
                UnitBar.Update(UnitStack, isMine, healthBarsVisible, order);
            }
            if (PawnBar != null)
            {
                PawnBar.Visible = visible;
                PawnBar.update(UnitStack, healthBarsVisible, order);
            }
        }

        // The bars hide while the stack plays an animation.
        public void unitAnimationEvent(bool start)
        {
            IsAnimating = start;
            bool visible = !start && UnitStack != null && !UnitStack.isDead;
            if (UnitBar != null)
            {
                UnitBar.Visible = visible;
            }
            if (PawnBar != null)
            {
                PawnBar.Visible = visible;
            }
        }
    }
}
