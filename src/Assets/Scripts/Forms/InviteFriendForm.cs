namespace Gui
{
    using System.Collections.Generic;
    using Common;
    using Logic;
    using Protocol;
    using UnityEngine;

    public class InviteFriendForm : Form
    {
        public const string TypeName = "InviteFriendForm";

        [Gui.BindWidget("yesButton")]
        private Gui.ButtonExWidget _yesButton;

        [Gui.BindWidget("title")]
        private Gui.RichTextWidget _titleText;

        [Gui.BindWidget("text")]
        private Gui.RichTextWidget _textText;

        [Gui.BindWidget("print")]
        private Gui.ImageWidget _printImage;

        public bool bYes;

        public static bool Statistics_LogAction = false;

        private bool _isX2;
        public InviteFriendForm()
        {
            if (GetType() == typeof(InviteFriendForm))
                Reset();

            SocialNetworkApi snApi = GameCore.getSocialNetworkApi();
            _isX2 = (snApi != null && snApi.IsSupportedExpX2());
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public static Form inviteFriends()
        {
            if (TutorialManager.Singleton.Enabled(TutorialPart.Invite1))
            {
                TutorialManager.Singleton.SetFinished(TutorialPart.Invite1);
            }
            else if (TutorialManager.Singleton.Enabled(TutorialPart.Invite2))
            {
                TutorialManager.Singleton.SetFinished(TutorialPart.Invite2);
            }
            else if (TutorialManager.Singleton.Enabled(TutorialPart.Invite3))
            {
                TutorialManager.Singleton.SetFinished(TutorialPart.Invite3);
            }
            else
            {
                GameCore.getSession().inviteFriends();
                return null;
            }

            return show();
        }

        public static Form show()
        {
            InviteFriendForm form = Gui.Manager.Singleton.ActivateForm(InviteFriendForm.TypeName, true) as InviteFriendForm;
            return form;
        }

        public void close()
        {
            Manager.Singleton.DeactivateForm(this);
        }

        public override void OnActivate()
        {
            base.OnActivate();
            _titleText.TextId = _isX2 ? "IFF_TitleTmpl" : "IFF_TitleNoX2Tmpl";
            _textText.TextId  = _isX2 ? "IFF_TextTmpl" : "IFF_TextNoX2Tmpl";
            _printImage.Visible = _isX2;
        }
        

        public override void OnButtonEvent(ButtonWidget theButton,
            ButtonEvent theEvent,
            object theParam)
        {
            base.OnButtonEvent(theButton,
                theEvent,
                theParam);

            switch (theEvent)
            {
                case ButtonEvent.Click:
                    {
#if !UNITY_STANDALONE_WIN
                        SocialNetworkApi snApi = GameCore.getSocialNetworkApi();
                        Logic.LogicSession session = GameCore.getSession();
                        if (theButton == _yesButton)
                        {
                            if (snApi != null && !snApi.IsSupportedUserDefinedInvite())
                            {
                                snApi.InviteFriends(null, null,
                                    delegate(List<string> result) 
                                    {
                                        if (Statistics_LogAction)
                                        {
                                            Statistics_LogAction = false;
                                            string bottom = "Ignore";
                                            if (result != null && result.Count > 0 && result[0].Length > 2 && result[0].Substring(2) != "0")
                                                bottom = "Accept";

                                            snApi.SendCustomEventStatisticsJS(
                                               bottom,
                                               "Basic",
                                               "Share",
                                               "InviteFriends",
                                               null,
                                               session != null ? session.playerData.description.level.ToString() : null);
                                        }
                                        return; 
                                    }
                                );
                            }
                            else
                            {
                                GameCore.getSession().inviteFriends(Statistics_LogAction);
                                Statistics_LogAction = false;
                            }
                        }
                        else if (Statistics_LogAction && snApi != null)
                        {
                            Statistics_LogAction = false;
                            snApi.SendCustomEventStatisticsJS(
                                "Ignore",
                                "Basic",
                                "Share",
                                "InviteFriends",
                                null,
                                session != null ? session.playerData.description.level.ToString() : null);
                        }
#endif
                        close();
                        break;
                    }
            }
        }
    }
}
