/*
 * Shows one battle unit stack in an arena panel: its health fraction, stack count, avatar, and its
 * active effects split into positive and negative slot widgets. OnBindWidget turns child widgets
 * bound with a "paa_" or "naa_" name prefix into the positive and negative slots, in binding
 * order. Update stores the stack and its unit description and hides every slot. It then refills
 * the slots and labels, or, when the stack is null, hides the tooltip and stops. The hint area's
 * mouse events open a unit tooltip built from the same stored stack and description, and Update
 * rebuilds that tooltip if it is already open.
 */
using System.Collections.Generic;

namespace Gui
{
    public class ArenaUnitInfoWidget : CustomWidget
    {
        public const string TypeName = "arena_unit_info";

        /// <summary>
        /// OnBindWidget fills these positive-effect slots, and any positive effect beyond the slot
        /// count is not displayed.
        /// </summary>
        protected List<UnitBuffInfoWidget> mPositives = new List<UnitBuffInfoWidget>(16);
        protected List<UnitBuffInfoWidget> mNegatives = new List<UnitBuffInfoWidget>(16);
        [BindWidget("health")]
        protected ProgressWidget mHealthBar;
        [BindWidget("count")]
        protected RichTextWidget mCountText;
        [BindWidget("face")]
        protected ImageWidget mFaceImage;
        /// <summary>
        /// Passed to ToolTip.ForceShow as its delay argument whenever the unit tooltip is opened,
        /// both on hover and when Update reopens it.
        /// </summary>
        [BindAttribute("tooltip_delay")]
        protected float mUnitToolTipDelay = 0.5f;
        [BindWidget("tooltip_area")]
        protected HintAreaWidget mHintArea;
        /// <summary>
        /// The stack currently shown; while it is null the tooltip handlers show nothing.
        /// </summary>
        protected Battle.UnitStack mUnitStack;
        protected DataStructs.ArmyUnit mUnitDesc;
        public ArenaUnitInfoWidget()
        {
            // Reset runs here only for an object of exactly this class, so a derived class's
            // constructor must call it itself.
            if (GetType() == typeof(ArenaUnitInfoWidget))
            {
                Reset();
            }
        }
        public override string GetTypeName()
        {
            return TypeName;
        }

        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);

            var theCopy = theWidget as ArenaUnitInfoWidget;
            if (theCopy != null)
            {

            }

            return this;
        }
        public override void Reset()
        {
            mHealthBar = null;
            mCountText = null;
            mFaceImage = null;

            // The slot lists are cleared as well as the bound references, so binding the children
            // again does not append duplicate slots.
            mPositives.Clear();
            mNegatives.Clear();

            mUnitStack = null;
            mUnitDesc = null;

            base.Reset();
        }

        public override Widget Clone()
        {
            return new ArenaUnitInfoWidget().Copy(this);
        }
        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            // The count text and hint area are used without null checks, so both children must
            // already be bound when the widget is added; the count starts blank until Update fills
            // it.
            mCountText.Format(string.Empty);
            mHintArea.Listener += new HintAreaListener(onHintAreaEvent);
        }
        public override void OnBindWidget(Widget theChild)
        {
            // Slot order follows the order in which children are bound. A prefixed child that is
            // not a UnitBuffInfoWidget is skipped.
            if (theChild.Name.StartsWith("paa_"))
            {
                var theAffect = theChild as UnitBuffInfoWidget;
                if (theAffect != null)
                {
                    mPositives.Add(theAffect);
                }
            }
            else
            {
                if (theChild.Name.StartsWith("naa_"))
                {
                    var theAffect = theChild as UnitBuffInfoWidget;
                    if (theAffect != null)
                    {
                        mNegatives.Add(theAffect);
                    }
                }
            }
        }
        public void onHintAreaEvent(HintAreaWidget theWidget, HintAreaEvent theEvent,
            object theParam1, object theParam2, object theParam3)
        {
            if (theWidget == mHintArea)
            {
                switch (theEvent)
                {
                    case HintAreaEvent.MouseEnter:
                        {
                            // Hovering shows nothing until Update has supplied a unit whose
                            // description is known.
                            if (mUnitStack != null && mUnitDesc != null)
                            {
                                UnitInfoTooltipForm aForm = null;
                                aForm = Gui.ToolTip.ForceShow(theWidget, UnitInfoTooltipForm.TypeName, mUnitToolTipDelay) as UnitInfoTooltipForm;
                                if (aForm != null)
                                {
                                    aForm.setUnitDescription(mUnitDesc, mUnitStack.unitStackBase.affectedAbilities,
                                        mUnitStack, true, false, StoreUnitWidget.ActionType.None);
                                }
                            }
                            break;
                        }
                    case HintAreaEvent.MouseLeave:
                        {
                            // Hides whatever form the hint area's tooltip currently holds.
                            Gui.ToolTip.Hide(theWidget.ToolTip.Form);
                            break;
                        }
                }
            }
        }
        public void Update(Battle.UnitStack theUnit, bool theHelthBarVisibile)
        {
            mUnitStack = theUnit;
            if (mUnitStack != null)
            {
                mUnitDesc = mUnitStack.unitStackBase.unitBase.unitDescription;
            }
            else
            {
                mUnitDesc = null;
            }

            // Slots are hidden before the null check, so clearing the unit also clears every buff
            // and debuff icon.
            HideAfectedAbilities();
            if (mUnitStack == null)
            {
                // With no unit, an open tooltip is closed so it cannot keep describing the
                // previous stack.
                if (mHintArea != null && mHintArea.ToolTip.Form != null)
                {
                    Gui.ToolTip.Hide(mHintArea.ToolTip.Form);
                }
                return;
            }
            UpdateAffectedAbilities(mUnitStack.unitStackBase.affectedAbilities);
            if (mHealthBar != null)
            {
                // The float cast gives a fractional fill; for example, 30 current health over 120
                // max health yields 0.25.
                mHealthBar.Value = ((float)mUnitStack.unitStackBase.currHealth) / mUnitStack.unitStackBase.unitBase.maxHealth;
                mHealthBar.Visible = theHelthBarVisibile;
            }
            if (mCountText != null)
            {
                mCountText.Format(mUnitStack.unitStackBase.currCount);
            }

            if (mFaceImage != null && mUnitStack.unitStackBase.unitBase.unitDescription != null)
            {

                // An icon value such as "archer.png" becomes "textures/units_avatars/archer.png".
                mFaceImage.ImageId = _avatarPath + mUnitStack.unitStackBase.unitBase.unitDescription.icon;
            }
            // An open tooltip is closed and reopened so that it reflects the new stack instead of
            // the one it was opened for.
            if (mHintArea != null && mHintArea.ToolTip.Form != null)
            {
                Gui.ToolTip.Hide(mHintArea.ToolTip.Form);
                if (mUnitStack != null && mUnitDesc != null)
                {
                    UnitInfoTooltipForm aForm = null;
                    aForm = Gui.ToolTip.ForceShow(mHintArea, UnitInfoTooltipForm.TypeName, mUnitToolTipDelay) as UnitInfoTooltipForm;
                    if (aForm != null)
                    {
                        aForm.setUnitDescription(mUnitDesc, mUnitStack.unitStackBase.affectedAbilities, mUnitStack, true, false, StoreUnitWidget.ActionType.None);
                    }
                }
            }
        }
        public const string _avatarPath = "textures/units_avatars/";

        public void HideAfectedAbilities()
        {
            mPositives.ForEach((ubiw) => ubiw.Visible = false);
            mNegatives.ForEach((ubiw) => ubiw.Visible = false);
        }
        /// <summary>
        /// Each effect goes to the next free slot of its kind, in enumeration order. Once a kind's
        /// slots run out, its remaining effects are dropped: with three positive slots and five
        /// positive effects, only the first three are assigned. Slots that receive nothing keep the
        /// hidden state set by HideAfectedAbilities, which Update calls first.
        /// </summary>
        public void UpdateAffectedAbilities(Units.AffectedAbilities data)
        {
            int aPositiveIndex = 0;
            int aNegativeIndex = 0;

            data.enumAll_readonly((be) =>
                {
                    UnitBuffInfoWidget aWidget = null;
                    if (be.ability.isPositive)
                    {
                        if (aPositiveIndex < mPositives.Count)
                        {
                            aWidget = mPositives[aPositiveIndex++];
                        }
                    }
                    else
                    {
                        if (aNegativeIndex < mNegatives.Count)
                        {
                            aWidget = mNegatives[aNegativeIndex++];
                        }
                    }
                    if (aWidget != null)
                    {
                        aWidget.setAffectedAbility(be);
                    }
                });
        }
    }
}
