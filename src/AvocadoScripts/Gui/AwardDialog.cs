/*
 * Displays one award or achievement dialog and reports how it was closed. The static Show sets the
 * title, text, image size and button set through write-only properties. It loads the image
 * directly or, for achievements, downloads it asynchronously, then stores the close callback.
 * Confirm-style clicks record true and close or No clicks record false. OnDeactivate clears the
 * static instance and passes that result to the callback, and each click is reported to statistics
 * with the achievement id.
 */
using System;
using Logic;

namespace Gui
{
    public class AwardDialog : Form
    {
        /// <summary>
        /// Receives true after Apply, Tell, Share, Yes or Ok, and false otherwise, including a
        /// close that never went through OnButtonEvent.
        /// </summary>
        public delegate void OnClose(bool pApply);
        public const string TypeName = "AwardDialog";
        private static AwardDialog mForm;

        [BindWidget("title")]
        protected RichTextWidget mTitleWidget;
        [BindWidget("text")]
        protected RichTextWidget mTextWidget;
        [BindWidget("BigImage")]
        protected Widget _big;
        [BindWidget("SmallImage")]
        protected Widget _small;
        [BindWidget("smallImage")]
        protected ImageWidget _smallImage;
        [BindWidget("bigImage")]
        protected ImageWidget _bigImage;
        [BindWidget("btnApply")]
        protected ButtonWidget _btnApply;
        [BindWidget("btnYes")]
        protected ButtonWidget _btnYes;
        [BindWidget("btnNo")]
        protected ButtonWidget _btnNo;
        [BindWidget("btnOk")]
        protected ButtonWidget _btnOk;
        [BindWidget("btnTell")]
        protected ButtonWidget _btnTell;
        [BindWidget("btnShare")]
        protected ButtonWidget _btnShare;
        [BindWidget("globalCloseBtn")]
        protected ButtonWidget _btnCloseForm;
        [BindWidget("OkBtn")]
        protected Widget _okBtn;
        [BindWidget("ApplyCloseBtn")]
        protected Widget _applyCloseBtn;
        [BindWidget("YesNoBtn")]
        protected Widget _yesNoBtn;

        /// <summary>
        /// Points at _smallImage or _bigImage, depending on the SmallImage setter. Image writes are
        /// dropped until that setter has run.
        /// </summary>
        protected ImageWidget mImageWidget;
        public OnClose onCloseCallback;
        private bool _resultForCallback;

        private SocialNetworkApi _snApi;
        SharedTypes.GlobalImpacts.AchievementIds _achievementID;

        public AwardDialog()
        {
            // Only the exact type resets here; a subclass constructor skips this Reset.
            if(GetType() == typeof(AwardDialog))
                Reset();

            _snApi = GameCore.getSocialNetworkApi();
        }

        public string Title
        {
            get { return mTitleWidget == null ? string.Empty : mTitleWidget.Text; }
            set
            {
                if (mTitleWidget == null)
                    return;

                mTitleWidget.Format(value);
            }
        }

        public string Text
        {
            get { return mTextWidget == null ? string.Empty : mTextWidget.Text; }
            set
            {
                if (mTextWidget == null)
                    return;

                mTextWidget.Format(value);
            }
        }

        public string Image
        {
            set
            {
                if (mImageWidget == null)
                    return;

                mImageWidget.ImageId = value;
            }
        }

        /// <summary>
        /// Switches between the two image frames and retargets mImageWidget, so it must be set
        /// before Image.
        /// </summary>
        public bool SmallImage
        {
            set
            {
                if (value)
                {
                    _big.Visible = false;
                    _small.Visible = true;
                    mImageWidget = _smallImage;
                }
                else
                {
                    _big.Visible = true;
                    _small.Visible = false;
                    mImageWidget = _bigImage;
                }
            }
        }

        /// <summary>
        /// Setting false restores the single OK group and also hides the Yes/No group, so it
        /// overrides an earlier YesNoButtons.
        /// </summary>
        public bool ApplyCloseButtons
        {
            set
            {
                if (value)
                {
                    _okBtn.Visible = false;
                    _applyCloseBtn.Visible = true;
                    _yesNoBtn.Visible = false;
                }
                else
                {
                    _okBtn.Visible = true;
                    _applyCloseBtn.Visible = false;
                    _yesNoBtn.Visible = false;
                }
            }
        }

        public bool YesNoButtons
        {
            set
            {
                if (value)
                {
                    _okBtn.Visible = false;
                    _applyCloseBtn.Visible = false;
                    _yesNoBtn.Visible = true;
                }
                else
                {
                    _okBtn.Visible = true;
                    _applyCloseBtn.Visible = false;
                    _yesNoBtn.Visible = false;
                }
            }
        }

        /// <summary>
        /// Tell and Share occupy the Apply button's slot; false for either one falls back to Apply.
        /// </summary>
        public bool TellButton
        {
            set
            {
                if (value)
                {
                    _btnApply.Visible = false;
                    _btnTell.Visible = true;
                    _btnShare.Visible = false;
                }
                else
                {
                    _btnApply.Visible = true;
                    _btnTell.Visible = false;
                    _btnShare.Visible = false;
                }
            }
        }

        public bool ShareButton
        {
            set
            {
                if (value)
                {
                    _btnApply.Visible = false;
                    _btnTell.Visible = false;
                    _btnShare.Visible = true;
                }
                else
                {
                    _btnApply.Visible = true;
                    _btnTell.Visible = false;
                    _btnShare.Visible = false;
                }
            }
        }

        public override String GetTypeName() { return TypeName; }

        public override Widget Copy(Widget theWidget)
        {
            base.Copy(theWidget);

            return this;
        }

        /// <summary>
        /// With the references nulled, the Title and Text getters return empty strings and the
        /// setters do nothing.
        /// </summary>
        public override void Reset()
        {
            mTextWidget = null;
            mTitleWidget = null;
            mImageWidget = null;

            base.Reset();
        }

        public override Widget Clone()
        {
            return (new AwardDialog()).Copy(this);
        }

        /// <summary>
        /// True only while an instance created by Show exists and is visible.
        /// </summary>
        public static bool Active()
        {
            return mForm != null && mForm.Visible;
        }

        private static void _Clear()
        {
            mForm = null;
        }

        /// <summary>
        /// The static instance is cleared before the callback runs, so a callback that opens a new
        /// dialog through Show keeps that new mForm.
        /// </summary>
        public override void OnDeactivate()
        {
            base.OnDeactivate();
            _Clear();
            if (onCloseCallback != null) onCloseCallback(_resultForCallback);
        }

        public override void OnActivate()
        {
            base.OnActivate();

            if (_snApi != null)
            {
                _btnApply.Format(_snApi.GetIcon());
                _btnTell.Format(_snApi.GetIcon());
                _btnShare.Format(_snApi.GetIcon());
            }
        }
        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            if (theEvent == ButtonEvent.Click)
            {
                // Logs every click, including clicks handled by neither branch, with the
                // achievement id as text.
                Common.Statistics.Statistics.OnDialogEvent(TypeName, _achievementID.ToString(), theButton.Name);

                if (theButton == _btnApply 
                 || theButton == _btnTell 
                 || theButton == _btnShare
                 || theButton == _btnYes
                 || theButton == _btnOk)
                {
                    _resultForCallback = true;
                    Close();
                }
                else if (theButton == _btnCloseForm
                      || theButton == _btnNo)
                {
                    _resultForCallback = false;
                    Close();
                }
            }

            // Base handling runs last, after the result is recorded and Close is requested.
            base.OnButtonEvent(theButton, theEvent, theParam);
        }

        public static AwardDialog Show(AwardDialogReason theReason, String theTitle, String theText, String theImage, Boolean theSmallImage, Boolean theApplyCloseButtons, Boolean theTellButton, Boolean theShareButton, Boolean theYesNoBtn, SharedTypes.GlobalImpacts.AchievementIds achievementID, OnClose callback)
        {
            // Activates through the manager on every call and replaces mForm. If activation yields
            // no AwardDialog, null is returned with nothing configured.
            mForm = Manager.Singleton.ActivateForm(TypeName, true) as AwardDialog;

            if (mForm == null)
                return mForm;

            theShareButton = true; //forces share button as new default
            mForm.SmallImage = theSmallImage;
            mForm.ApplyCloseButtons = theApplyCloseButtons;
            // Applied only when requested, because setting it to false would reset the groups
            // chosen by ApplyCloseButtons.
            if (theYesNoBtn) mForm.YesNoButtons = theYesNoBtn;
            mForm.ShareButton = theShareButton;
            if (!theShareButton)
                mForm.TellButton = theTellButton;

            mForm.Title = theTitle;
            mForm.Text = theText;

            if (theReason == AwardDialogReason.Achievement)
            {
                WwwDownloader wwwLoader = GameCore.getWwwLoader();
                if (wwwLoader != null)
                {
                    // The callback captures this instance rather than mForm, and sets the image
                    // only if that instance is still active when the download finishes.
                    AwardDialog thisForm = mForm;
                    wwwLoader.downloadImage(theImage, delegate (Graphics.Image image) 
                    {
                        if (thisForm != null && thisForm.isActive) thisForm.mImageWidget.Image = image;
                    });
                }
            }
            else
            {
                mForm.Image = theImage;
            }

            mForm._achievementID = achievementID;
            mForm.UpdateState();
                        
            mForm.onCloseCallback = callback;
            Manager.Singleton.InvalidateLayout();

            if (theReason == AwardDialogReason.Achievement)
                Audio.SoundManager.Singleton.PlaySound("achievement");

            return mForm;
        }

        public static AwardDialog Show(String theTitle, String theText, String theImage, Boolean theSmallImage, Boolean theApplyCloseButtons, Boolean theTellButton, Boolean theYesNoBtn, OnClose callback)
        {
            return Show(AwardDialogReason.None, theTitle, theText, theImage, theSmallImage, theApplyCloseButtons, theTellButton, false, theYesNoBtn, SharedTypes.GlobalImpacts.AchievementIds.Unknown, callback);
        }

        internal static void Close()
        {
            Manager.Singleton.DeactivateForm(TypeName);
        }
    }
}
