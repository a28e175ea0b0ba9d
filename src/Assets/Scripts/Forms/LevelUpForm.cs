namespace Gui
{
    #if UNITY_5_3_OR_NEWER
        using UnityEngine;
        using Image = Graphics.Image;
    #endif

    using Common;
    using Common.Logger;
    using Logic;
    using SharedTypes;
    using Loot;

    public class LevelUpForm : Form
    {
        public const string TypeName = "LevelUpForm";
        public const string resItemsFolder = "textures/";

        [BindWidget("avatar")]
        private Widget _avatar;

        [BindWidget("avatar_dis")]
        private Widget _avatarDis; 

        [BindWidget("avatarIcon")]
        private ImageWidget _avatarIcon;

        [BindWidget("award")]
        private Widget _award;

        [BindWidget("awardIcon")]
        private ImageWidget _awardIcon;

        [BindWidget("levelTitle")]
        private RichTextWidget _levelTitle;

        [BindWidget("awardInfo")]
        private RichTextWidget _awardInfo;

        [BindWidget("paramReward")]
        private PanelWidget _paramReward;

        [BindWidget("BR_share")]
        private ButtonWidget _shareButton;

        [BindWidget("closeBtn2")]
        private ButtonWidget _closeButton;

        [BindWidget("globalCloseBtn")]
        private ButtonWidget _closeButton2;

        private bool _bControlsInited = false;

        #region Private Static Fields
        private static Logger _log = Logger.@get(typeof(LevelUpForm));
        private static LevelUpForm _form;
        #endregion

        #region Private Fields
        private LevelUpData _data;
        private ItemDesc _itemDescription;

        private LogicSession _session = GameCore.getSession();
        #endregion

        public static bool isActiveForm
        {
            get {return _form != null;}
        }

        public LevelUpForm()
        {
            if (GetType() == typeof(LevelUpForm))
                Reset();
        }

        public override void OnActivate()
        {
            base.OnActivate();
            _bControlsInited = true;

            SocialNetworkApi snApi = GameCore.getSocialNetworkApi();
            if (snApi != null)
            {
                if (snApi.isSupportOG)
                    _shareButton.Text = TextManager.Singleton.ParseAndFormat("AD_Award_Apply_Text_Explicit", snApi.GetIcon());
                else
                    _shareButton.Format(snApi.GetIcon());
            }
        }

        private void _updateWidget()
        {
            if(!_bControlsInited)
                return;

            SocialNetworkApi snApi = GameCore.getSocialNetworkApi();
            bool bPost = (snApi != null && snApi.IsSupportedShare() && ((isPrime(_data.level) && _data.level < 10) || (_data.level % 5 == 0)));

            if (_shareButton != null && _closeButton != null)
            {
                if (bPost)
                {
                    _shareButton.Visible = true;
                    _closeButton.Visible = false;
                }
                else
                {
                    _shareButton.Visible = false;
                    _closeButton.Visible = true;
                }
            }

            _avatarIcon.Image = Location.instance.form.playerAvatarImage;
            _avatarIcon.Invalidate();
            bool isImageFound = _avatarIcon.Image.Texture != null;

            _avatar.Visible = isImageFound;
            _avatarDis.Visible = !isImageFound;

            if (_data == null) return;

            _levelTitle.Format(_data.level);

            _fillParamsReward();

            _award.Visible = false;
            _awardInfo.Visible = false;

            string levelAwardInfo = getAwardInfo(_data.level);

            if (_data.rewardUid != 0)
            {
                _itemDescription = _session.itemsCollection.getItemDefaults(_data.rewardUid);

                if (_itemDescription == null)
                {
                    _log.ErrorA("Item description {0} not found", _data.rewardUid);
                    return;
                }
                
                string awardIcon = _itemDescription.icon;
                awardIcon = awardIcon.Substring(0, awardIcon.IndexOf("."));
                _awardIcon.ImageId = resItemsFolder + awardIcon;
                _award.Visible = true;
                
                if (!_showAwardInfo(levelAwardInfo))
                {
                    _awardInfo.Context = _OnContextParam;
                    _awardInfo.TextId = "LU_AwardItemInfo";
                   
                    _awardInfo.Format(_itemDescription.name, _data.rewardCount,
                            _itemDescription.textDescription);
                    _awardInfo.Visible = true;
                }
            }
            else // _data.rewardUid == 0
            {
                int moveAmount = _awardInfo.Position.X - _award.Position.X;
                _awardInfo.Position = _award.Position;
                _awardInfo.Width += moveAmount;
                _showAwardInfo(levelAwardInfo);
            }
        }

        private void _fillParamsReward()
        {
            SizerWidget sizerMain = new SizerWidget(SizerWidget.Type.Vertical);

            SizerWidget sizerCenter = new SizerWidget(SizerWidget.Type.Vertical);
            sizerCenter.SetMaxHeight(_paramReward.Height);
            sizerCenter.SetMaxWidth(_paramReward.Width);

            SizerItem item = sizerMain.AddChild(sizerCenter);
            item.SetFlexible(false);
            item.SetHeight(sizerCenter.getMaxHeight());
            item.SetWidth(sizerCenter.getMaxWidth());

            if (_data.leadershipDiff != 0)
                _addParamsInternalSizer(sizerCenter, _addLeadershipReward);

            sizerCenter.UpdateSize();
            sizerMain.UpdateSize();
            _paramReward.AddChild(sizerMain);
        }

        delegate void _rewardFunc(SizerWidget sizer);
        private void _addParamsInternalSizer(SizerWidget sizer, _rewardFunc _func)
        {
            SizerWidget internSizer = new SizerWidget(SizerWidget.Type.Horizontal);
            internSizer.SetMaxWidth(sizer.getMaxWidth());
            SizerItem item = sizer.AddChild(internSizer);
            _func(internSizer);
            item.SetHeight(internSizer.Height);
            internSizer.UpdateSize();
        }

        private void _addLeadershipReward(SizerWidget sizer)
        {
            string imageId = "textures/interface/common/icons/leadership_32x32";
            string infoTag = "LU_LeadershipInfo_Text";
            string textTag = "LU_Leadership_Text";
            int value = _data.leadershipDiff;

            _addPeramRewardInfo(sizer, imageId, infoTag, textTag, value);
        }

        private static void _addPeramRewardInfo(SizerWidget sizer,
            string imageId, string infoTag, string textTag, int value)
        {
            ImageWidget image = new ImageWidget();
            image.ImageId = imageId;
            image.SetActualSize();
            SizerItem item = sizer.AddChild(image);
            item.SetFlexible(false);

            sizer.AddSpacer(2);
            sizer.AddText(120, false, "LU_ParamRewardValue", textTag, (value > 0 ? "+" : string.Empty), value);

            sizer.AddSpacer(2);
            sizer.AddText(sizer.getMaxWidth() - sizer.Width, false, "LU_ParamRewardInfo", infoTag);

            sizer.UpdateSize();
        }

        private bool _showAwardInfo(string levelAwardStr)
        {
            if(string.IsNullOrEmpty(levelAwardStr))
                return false;

            _awardInfo.TextId = "LU_AwardInfo";
            _awardInfo.Format(levelAwardStr);
            _awardInfo.Visible = true;
            return true;
        }

        private string getAwardInfo(int level)
        {
            string levelAwardInfo = "Levelup_Award_" + level.ToString();
            return TextManager.Singleton.GetText(levelAwardInfo);
        }

        internal static LevelUpForm Show(LevelUpData data)
        {
            if(_form == null)
            {
                _form = Manager.Singleton.ActivateForm(LevelUpForm.TypeName, true) as LevelUpForm;
                _form._initData(data);

                if(!ValorMedalForm.isActiveForm)
                    Audio.SoundManager.Singleton.PlaySound("level_up");
            }
            else
            { 
                Close();
                _form = Show(data);
            }

            TutorialManager.Singleton.Show(TutorialPart.Level);
            return _form;
        }

        public static void Close()
        {
            Manager.Singleton.DeactivateForm(_form);
        }

        public static bool Active()
        {
            return _form != null && _form.Visible;
        }

        private static void _Clear()
        {
            _form = null;
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            _Clear();
        }

        private void _initData(LevelUpData data)
        {
            _data = data;
            _updateWidget();
        }

        public override void OnButtonEvent(
            ButtonWidget theButton,
            ButtonEvent theEvent,
            object theParam)
        {
            base.OnButtonEvent(
                theButton,
                theEvent,
                theParam);

            switch (theEvent)
            {
                case ButtonEvent.Click:
                {
                    if (theButton.Name == "closeBtn2" || theButton.Name == "globalCloseBtn")
                    {
                        Close();
                        return;
                    }
                    else if (theButton.Name.Equals("BR_share"))
                    {
                        SocialNetworkApi snApi = GameCore.getSocialNetworkApi();
                        if(snApi != null && snApi.isSupportOG)
                        {
                            SharingInfo info = new SharingInfo();
                            info.SharingType = SharingInfo.Type.Explicit;
                            info.OpenGraphType = "reach?level";
                            info.OpenGraphEventUID = _data.level.ToString();
                            snApi.Publish(info);
                        }
                        else if (snApi != null)
                        {
                            SharingInfo info = new SharingInfo();
                            info.Title = TextManager.Singleton.ParseAndFormat("LU_WallPost_title");
                            info.Text = TextManager.Singleton.GetText("LU_WallPost_text");
                            info.Description = TextManager.Singleton.ParseAndFormat("LU_WallPost_description", _data.level);
                            info.SharingType = SharingInfo.Type.Sharing;
                            info.Image = "awards/receiving_level.png";
                            snApi.Publish(info);
                        }

                        Close();
                        return;
                    }
                    break;
                }
            }
        }

        bool isPrime(int number)
        {
            int limit = (int) System.Math.Floor(System.Math.Sqrt(System.Convert.ToDouble(number)));
            for (int i = 2; i <= limit; i++)
            {
                if (number % i == 0)
                    return false;
            }
            return true;
        }

        private void _OnContextParam(string theName,
                                     ref string theValue,
                                     ref bool theResult)
        {
            ItemTooltipHelper.OnContextParam(_itemDescription, null, null, null, theName, ref theValue, ref theResult);
        }
    }
}
