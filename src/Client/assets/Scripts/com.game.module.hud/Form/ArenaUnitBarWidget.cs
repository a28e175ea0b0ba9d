/*
 * A unit's bar in the arena: a back image and health bar, a count text, and an
 * AddinArenaUnitBarWidget strip shown when ArenaShowTooltipCheker.CheckShowPopup says so. Update
 * refreshes all parts from the unit stack and resizes the bar, and OnUpdate resizes it when the
 * strip's visibility flips. Sizing relies on _hpBarOffset, the health bar's offset from the back
 * image, which is captured when the bar is added to a parent.
 */
using UnityEngine;
using Battle;

namespace Gui
{
    public class ArenaUnitBarWidget : JointWidget
    {
        public new const string TypeName = "arena_unit_bar";

        //attribute
        [BindWidget("health", new string[0])]
        protected ProgressWidget mHealthBar;
        [BindWidget("count", new string[0])]
        protected RichTextWidget mCountText;
        [BindWidget("back", new string[0])]
        protected ImageWidget mBackImage;
        [BindWidget("addin_info", new string[0])]
        protected AddinArenaUnitBarWidget _addinArenaUnitBarWidget;


        //normal
        private Geom2d.Vector _hpBarOffset = new Geom2d.Vector();

        public ArenaUnitBarWidget()
        {
            //NOTE: fckin attributes are set in constructor!!! :(
            if(GetType() == typeof(ArenaUnitBarWidget))
                Reset();
        }

        public override string GetTypeName() { return TypeName; }

        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);
            ArenaUnitBarWidget aUnitBarWidget = theWidget as ArenaUnitBarWidget;
            if(aUnitBarWidget != null) {
            }
            return this;
        }

        public override void Reset()
        {
            base.Reset();
        }

        public override Widget Clone()
        {
            return new ArenaUnitBarWidget().Copy(this);
        }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            // Captured once, from the positions the layout gave the two children; _updateSize
            // later moves both while keeping this gap.
            _hpBarOffset = mHealthBar.Position - mBackImage.Position;
        }

        public override void OnUpdate(float theDelta)
        {
            base.OnUpdate(theDelta);

            if (_addinArenaUnitBarWidget != null)
            {
                bool isShow = ArenaShowTooltipCheker.CheckShowPopup();
                if (isShow !=_addinArenaUnitBarWidget.Visible)
                {
                    _addinArenaUnitBarWidget.setVisible(isShow);
                    _updateSize();
                }
            }
        }

        public void Update(Battle.UnitStack theUnit, bool theSide, bool theHelthBarVisibile, int theOrder)
        {
            // A dead unit or a disallowed health bar hides the whole bar.
            Visible = !theUnit.unitStackBase.isDead && theHelthBarVisibile;
            if (mHealthBar != null)
            {
                mHealthBar.Value = (float)theUnit.unitStackBase.currHealth / (float)theUnit.unitStackBase.unitBase.maxHealth;
            }
            if (mCountText != null)
            {
                mCountText.Format(new object[]{theUnit.unitStackBase.currCount});
            }
            if (mBackImage != null)
            {
                mBackImage.ImageFrame = (uint)(theSide ? 1 : 2);
            }
            if (_addinArenaUnitBarWidget != null)
            {
                // The strip is updated before _updateSize reads the strip's Rect to size the bar.
                _addinArenaUnitBarWidget.update(theUnit, theOrder);
            }

            _updateSize();
        }

        //function
        private void _updateSize()
        {
            Geom2d.Size lSize = new Geom2d.Size();

            // If any of the three parts is missing, the bar gets a default-constructed Size.
            if (mHealthBar != null && mBackImage != null && _addinArenaUnitBarWidget != null)
            {
                //取出高度
                lSize.height = _addinArenaUnitBarWidget.Rect.pt11.y;

                //取出长度和元素布局
                if (_addinArenaUnitBarWidget.Visible)
                {
                    lSize.width = _addinArenaUnitBarWidget.Rect.pt11.x;
                    int lHpWeigth = _hpBarOffset.X + mHealthBar.Width;
                    // Centers the back and health block within the strip's width. Example: a strip
                    // 120 wide, offset X 4 and health 60 wide give a block of 64 and a left edge
                    // of 60 - 32 = 28, so the back sits at (28,0) and the health bar at (32,
                    // offset Y). Integer division truncates odd widths.
                    int lOffsetX = lSize.width / 2 - lHpWeigth / 2;
                    mBackImage.Position = new Geom2d.Vector(lOffsetX, 0);
                    mHealthBar.Position = new Geom2d.Vector(lOffsetX + _hpBarOffset.X, _hpBarOffset.Y);
                }
                else
                {
                    // Without the strip, the bar is exactly as wide as the back and health block,
                    // placed at the origin.
                    lSize.width = _hpBarOffset.X + mHealthBar.Width;
                    mBackImage.Position = new Geom2d.Vector();
                    mHealthBar.Position = _hpBarOffset;
                }
            }

            Size = lSize;
        }
    }


}
