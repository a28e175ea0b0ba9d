/*
 * Shows the hero's experience, war points, money, leadership, crystals and active buff icons in
 * one bar whose child widgets are bound by name. While attached, it listens to the session's
 * heroDescUpdated event. On each data update it reads the current hero description and refreshes
 * the labels through one shared HeroContext. It compares the new description with the previous one
 * and plays a particle effect for each value that changed. The buff stack is rebuilt from scratch
 * on every update, and accentImpact moves a shared effect onto one buff icon.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Gui
{
    public sealed class HeroInfoBarWidget : CustomWidget
    {
        public const string TypeName = "hero_info_bar";

        public HeroInfoBarWidget()
        {
            Reset();
        }

        /// <summary>
        /// Each BindWidget property is filled with the child of the given name; any of them may
        /// stay null, and each use below checks for that.
        /// </summary>
        [BindWidget("experience_bar")]
        public ExperienceProgressBar experienceBar { get; private set; }

        [BindWidget("warpoints_label")]
        public RichTextWidget warpointsLabel { get; private set; }

        [BindWidget("warpoints_effect")]
        public ParticleEmitterWidget warpointsEffect { get; private set; }

        [BindWidget("money_label")]
        public RichTextWidget moneyLabel { get; private set; }
        [BindWidget("add_money_button")]
        public ButtonWidget addMoneyButton { get; private set; }

        [BindWidget("money_effect")]
        public ParticleEmitterWidget moneyEffect { get; private set; }

        [BindWidget("leadership_label")]
        public RichTextWidget leadershipLabel { get; private set; }

        [BindWidget("leadership_effect")]
        public ParticleEmitterWidget leadershipEffect { get; private set; }

        [BindWidget("crystals_label")]
        public RichTextWidget crystalsLabel { get; private set; }
        [BindWidget("add_crystals_button")]
        public ButtonWidget addCrystalsButton { get; private set; }

        [BindWidget("crystals_effect")]
        public ParticleEmitterWidget crystalsEffect { get; private set; }

        [BindWidget("active_buffs_panel")]
        public StackWidget heroImpactsStack { get; private set; }

        [BindWidget("license_effect")]
        public ParticleEmitterWidget heroImpactsEffect { get; private set; }

        /// <summary>
        /// The description from the previous OnUpdateData is kept only to detect changes for the
        /// effects.
        /// </summary>
        SharedTypes.HeroDescription _prevHeroData;
        SharedTypes.HeroDescription _currHeroData;

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void Reset()
        {
            base.Reset();
            // Button listeners are assigned after base.Reset so they attach to the buttons as they
            // are at that point.
            _resetButtons();
        }

        void _resetButtons() {
            if (addCrystalsButton != null)
            {
                // The listener is assigned rather than added, so repeated resets leave exactly one
                // handler per button.
                addCrystalsButton.Listener = (ButtonWidget b, ButtonEvent e, object p) =>
                {
                    if (e == ButtonEvent.Click) { CrystalMinishopForm.show(); }
                };
            }

            if (addMoneyButton != null)
            {
                addMoneyButton.Listener = (ButtonWidget b, ButtonEvent e, object p) =>
                {
                    if (e == ButtonEvent.Click) { GameMoneyMinishopForm.show(); }
                };
            }
        }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();
            // The widget subscribes on attach and unsubscribes on detach, so it does not react to
            // hero updates while outside the tree.
            GameCore.getSession().heroDescUpdated += InvalidateData;
        }

        public override void OnRemovedFromParent()
        {
            base.OnRemovedFromParent();
            GameCore.getSession().heroDescUpdated -= InvalidateData;
        }

        public override void OnUpdateData()
        {
            base.OnUpdateData();

            // The current description becomes the previous one before the new one is read; on the
            // first update previous is null, so no effect plays.
            _prevHeroData = _currHeroData;
            _currHeroData = GameCore.getSession().playerData.description;

            // One context built from the current description is shared by every label, and each
            // label re-renders its text from it.
            var context = new Common.HeroContext(_currHeroData);

            if (leadershipLabel != null)
            {
                leadershipLabel.Context = context;
                leadershipLabel.InvalidateText();

                if (leadershipEffect != null && _currHeroData != null && _prevHeroData != null)
                {
                    // Any change in buffed leadership, up or down, triggers the effect.
                    uint currLeadership = _currHeroData.buffedLeadership(true);
                    uint prevLeadership = _prevHeroData.buffedLeadership(true);
                    if (currLeadership != prevLeadership) leadershipEffect.StartEffectEx();
                }
            }

            if (warpointsLabel != null)
            {
                warpointsLabel.Context = context;
                warpointsLabel.InvalidateText();

                if (warpointsEffect != null && _currHeroData != null && _prevHeroData != null
                    && _currHeroData.warPoints != _prevHeroData.warPoints)
                {
                    warpointsEffect.StartEffectEx();
                }
            }

            if (moneyLabel != null)
            {
                moneyLabel.Context = context;
                moneyLabel.InvalidateText();

                if (moneyEffect != null && _currHeroData != null && _prevHeroData != null
                    && _currHeroData.GetMoney(SharedTypes.MoneyType.Money) != _prevHeroData.GetMoney(SharedTypes.MoneyType.Money))
                {
                    moneyEffect.StartEffectEx();
                }
            }

            if (crystalsLabel != null)
            {
                crystalsLabel.Context = context;
                crystalsLabel.InvalidateText();

                if (crystalsEffect != null && _currHeroData != null && _prevHeroData != null
                    && _currHeroData.GetMoney(SharedTypes.MoneyType.Crystal) != _prevHeroData.GetMoney(SharedTypes.MoneyType.Crystal))
                {
                    crystalsEffect.StartEffectEx();
                }
            }

            if (_currHeroData != null)
            {
                if (experienceBar != null) {
                    // The experience bar gets the current experience, the level and the next-level
                    // threshold.
                    experienceBar.updateExperienceProgress(_currHeroData.Exp, _currHeroData.level, _currHeroData.getNextLvlExp());
                }                

                if (heroImpactsStack != null)
                {
                    // Every icon is discarded and recreated, so icons for impacts no longer in the
                    // description disappear.
                    heroImpactsStack.RemoveAllChilds();
                    List<SharedTypes.GlobalImpacts.GlobalImpactDescription> impacts
                        = new List<SharedTypes.GlobalImpacts.GlobalImpactDescription>(_currHeroData.global_buffs.Count + _currHeroData.licenses.Count);
                    impacts.AddRange(_currHeroData.global_buffs);
                    impacts.AddRange(_currHeroData.licenses);
                    // Impacts are sorted by start time, descending, so the most recently started
                    // impact comes first in the stack.
                    impacts.Sort((lhs, rhs) => { return rhs.startTime.CompareTo(lhs.startTime); });

                    for (int i = 0; i < impacts.Count; ++i)
                    {
                        Shared.GlobalImpacts.GlobalImpactBase impact = GameCore.getSession().globalImpacts.getGlobalImpact(impacts[i].impactId);
                        // Impacts unknown to the session, or not marked for the buffs bar, get no
                        // icon.
                        if (impact != null && impact.showInBuffsBar)
                        {
                            var widget = heroImpactsStack.AddChild(new ActiveImpactIconWidget());
                            widget.impactDesc = impacts[i];
                        }
                    }
                }
            }
        }

        public void accentImpact(uint impactId)
        {
            // Nothing happens if the stack, the effect or an icon for this impact id is missing.
            if (heroImpactsStack == null || heroImpactsEffect == null) return;
            var widget = heroImpactsStack.FindWidget<ActiveImpactIconWidget>(
                (ActiveImpactIconWidget w) => { return w.impactDesc != null && w.impactDesc.impactId == impactId; }
            );
            if (widget == null) return;
            // The effect is shifted by the difference of the two world centers so it sits over the
            // icon: an icon center of (100, 40) and an effect center of (60, 40) move it by (40,
            // 0).
            heroImpactsEffect.Position += widget.WorldRect.Center - heroImpactsEffect.WorldRect.Center;
            heroImpactsEffect.StartEffectEx();
        }
    }
}
