/*
 * Shows one army unit's upgrade screen: its name and icon, a crown progress bar, and a description
 * of the next upgrade. setData passes the unit to the progress and description children. When no
 * next upgrade exists, it hides both children and shows a max-level plank with the current level.
 * At max level a share button appears if the social network API supports OG. Clicking it publishes
 * either an OG event or a wall post and then hides the upgrade form. Effect, crown-scroll and
 * result calls are passed on to the child widgets.
 */
using System;
using UnityEngine;
using Logic;
using DataStructs;
using DataStructs.UpgradeUnit;
using Common;
using Common.Logger;

namespace Gui
{
    public class UpgradeCreatureInfoWidget : CustomWidget
    {
        /// <summary>
        /// The icon path is this folder prefix followed by the unit's icon value.
        /// </summary>
        private const string _creaturesAvatarsFolder = "textures/units/";
        private static Logger _log = Logger.get(typeof(UpgradeCreatureInfoWidget));
        
        [BindWidget("creature_name")]
        protected RichTextWidget _creatureNameWidget;
        [BindWidget("icon")]
        protected ImageWidget _creatureImageWidget;
        [BindWidget("progress")]
        protected RollCrownsProgressWidget _progressWidget;
        [BindWidget("upgrade_descr")]
        protected UpgradeCreatureDescriptionWidget _descriptionWidget;
        [BindWidget("max_upgr_widget")]
        protected ImageWidget _plankMaxUpgrWidget;
        [BindWidget("max_upgr_val")]
        protected RichTextWidget _plankMaxUpgrValue;
        [BindWidget("BR_share")]
        private ButtonExWidget _shareButton;

        private ArmyUnit _creatureDesc;

        public new const string TypeName = "UpgradeCreatureInfoWidget";

        public UpgradeCreatureInfoWidget() {
            if ((base.GetType() == typeof(UpgradeCreatureInfoWidget))) {
                this.Reset();
            }
        }

        /// <summary>
        /// Reports false when no progress widget is bound.
        /// </summary>
        public bool isScrolledCrowns {
            get {
                bool res = false;
                if (_progressWidget != null) {
                    res = _progressWidget.isScrolled;
                }
                return res;
            }
        }
        
        public override void OnAddedToParent() {
            base.OnAddedToParent();
            // The API fetched here is captured by the click handler below, so clicks use the
            // instance that was present at attach time. When it is null, the button keeps its
            // default text and clicks do nothing.
            SocialNetworkApi sn_api = GameCore.getSocialNetworkApi();
            if (sn_api != null) {
                if (sn_api.isSupportOG) {
                    // With OG support the label comes from the explicit-award text plus the
                    // network icon. Otherwise the button's own format is filled with the icon.
                    _shareButton.Text = TextManager.Singleton.ParseAndFormat("AD_Award_Apply_Text_Explicit", sn_api.GetIcon());
                } else {
                    _shareButton.Format(sn_api.GetIcon());
                }
            }
            _shareButton.Listener += delegate(ButtonWidget widget, ButtonEvent @event, object param) {
                if  (@event == ButtonEvent.Click && sn_api != null) {
                    if (sn_api.isSupportOG) {
                        SharingInfo info = new SharingInfo();
                        info.SharingType = SharingInfo.Type.Explicit;
                        info.OpenGraphType = "maxfuse?creature";
                        // The OG event is keyed by the unit's uid, so _creatureDesc must be set
                        // before the button is clicked.
                        info.OpenGraphEventUID = _creatureDesc.uid.ToString();
                        sn_api.Publish(info);
                    } else {
                        SharingInfo info = new SharingInfo();
                        info.Title = TextManager.Singleton.ParseAndFormat("UU_WallPost_title", TextManager.Singleton.GetText(_creatureDesc.name));
                        info.Text = TextManager.Singleton.GetText("UU_WallPost_text");
                        info.Description = TextManager.Singleton.ParseAndFormat("UU_WallPost_description");
                        info.SharingType = SharingInfo.Type.Sharing;
                        info.Image = "awards/upgrade_creatures.png";
                        sn_api.Publish(info);
                    }
                    // The upgrade form is hidden after publishing in both branches.
                    UpgradeCreatureForm.hide();
                }
            };
        }

        public override string GetTypeName() {
            return TypeName;
        }

        /// <summary>
        /// _creatureDesc is read without a null check, so setData must run before the first state
        /// update.
        /// </summary>
        public override void OnUpdateState() {
            base.OnUpdateState();

            if (_creatureNameWidget != null) {
                _creatureNameWidget.Format(_creatureDesc.name);
            }

            if (_creatureImageWidget != null) {
                _creatureImageWidget.ImageId = _creaturesAvatarsFolder + _creatureDesc.icon;
            }
        }

        public void setData(ArmyUnit creatureDesc) {
            _creatureDesc = creatureDesc;

            _progressWidget.setData(creatureDesc);
            _descriptionWidget.setData(creatureDesc);
            // The unit is at max level when the manager finds no upgrade after its current level.
            bool maxUpgr = !UpgradeUnitManager.isFoundNextUpgrade((int)_creatureDesc.upgradeLevel, _creatureDesc.uid);
            if (maxUpgr) {
                _progressWidget.Visible = false;
                _descriptionWidget.Visible = false;
                _plankMaxUpgrWidget.Visible = true;
                _plankMaxUpgrValue.Format(_creatureDesc.upgradeLevel);
                SocialNetworkApi sn_api = GameCore.getSocialNetworkApi();
                // At max level the share button shows only if an API exists and supports OG; below
                // max level it is always hidden.
                _shareButton.Visible = sn_api != null && sn_api.isSupportOG;
            } else {
                _shareButton.Visible = false;
            }
        }

        public void playEffect() {
            _descriptionWidget.playEffect();
        }

        public void stopEffect(bool force) {
            _descriptionWidget.stopEffect(force);
        }

        public void startScrollCrowns(System.Action onFinishCallback) {
            // Starts the crown progress advancing one level; the callback is handed to the
            // progress widget.
            _progressWidget.incUpgrLvl(onFinishCallback);
        }

        public void showUpgradeResult(bool isSuccess) {
            if (isSuccess) {
                // The result popup is anchored at the description widget's position in either
                // outcome.
                UpgradeCreatureResultWidget.showSuccess(this, _descriptionWidget.Position);
            }
            else {
                UpgradeCreatureResultWidget.showFail(this, _descriptionWidget.Position);
            }
        }

        public void hideUpgradeResult() {
            UpgradeCreatureResultWidget.hide();
        }
    }
}
