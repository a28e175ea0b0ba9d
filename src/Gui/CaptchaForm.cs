/*
 * Shows a downloaded captcha image, lets the player type the answer and passes it to a callback as
 * a CaptchaCode post parameter. A coroutine started on GameCore fetches the image. A failed or
 * tiny download shows an error dialog that restarts the application, and closing the form restarts
 * it too. The refresh button reloads from the URL given to show.
 */
using Graphics;
using System.Collections.Generic;
using UnityEngine;

namespace Gui
{
    public class CaptchaForm : Form
    {
        public const string TypeName = "CaptchaForm";

        public delegate void authCallback(List<PostParamPair> data);
        /// <summary>
        /// Receives the typed answer; set by show.
        /// </summary>
        authCallback callback;

        /// <summary>
        /// URL kept from show so the refresh button can fetch a new image.
        /// </summary>
        string url;

        [BindWidget("btnOk")]
        protected ButtonWidget _btnOk;
        [BindWidget("globalCloseBtn")]
        protected ButtonWidget _closeBtn;
        [BindWidget("updateBtn")]
        protected ButtonWidget _updateBtn;
        [BindWidget("imgCaptcha")]
        protected ImageWidget _imgCaptcha;
        [BindWidget("txtCaptcha")]
        protected EditWidget _txtCaptcha;

        public CaptchaForm()
        {
            // Only reset when the derived type is actually CaptchaForm,
            // not one of it's derived types
            if (GetType() == typeof(CaptchaForm))
            {
                Reset();
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);

            if (theEvent == ButtonEvent.Click)
            {
                if (theButton == this._btnOk)
                {
                    // The answer is sent as a single CaptchaCode pair. A missing callback is only
                    // logged, and the form stays open.
                    List<PostParamPair> data = new List<PostParamPair>() { new PostParamPair("CaptchaCode", _txtCaptcha.Text) };

                    if (callback != null)
                        callback(data);
                    else
                        Debug.LogError("Captcha: callback is null");
                }
                else if (theButton == this._updateBtn)
                {
                    updateCaptcha(url);
                }
                else if (theButton == _closeBtn)
                {
                    // Closing abandons the captcha step, so the application is restarted.
                    close();
                    GameCore.instance.RestartApplication("YES");
                }
            }
        }

        public static CaptchaForm show(string url, authCallback callback)
        {
            var form = Manager.Singleton.ActivateForm(TypeName, true) as CaptchaForm;

            form.callback = callback;
            form.url = url;

            form.updateCaptcha(url);
            return form;
        }

        public void updateCaptcha(string url)
        {
            GameCore.instance.StartCoroutine(this.getCaptcha(url));
        }

        /// <summary>
        /// Displays the new image and clears the previous answer, which no longer applies.
        /// </summary>
        void updateCaptcha(Texture2D captcha)
        {
            _imgCaptcha.Image = new Image(captcha);
            _txtCaptcha.Text = string.Empty;
        }

        /// <summary>
        /// Waits one frame, then downloads from the unescaped URL. The image is accepted only when
        /// there is no error and both sides exceed 8 pixels. Otherwise an OK-only dialog is shown,
        /// and its button restarts the application.
        /// </summary>
        System.Collections.IEnumerator getCaptcha(string url)
        {
            yield return null;

            WWW www = new WWW(WWW.UnEscapeURL(url));
            yield return www;

            if (string.IsNullOrEmpty(www.error) && www.texture.width > 8 && www.texture.height > 8)
            {
                updateCaptcha(www.texture);
            }
            else
            {
                Debug.LogError("CaptchaForm: error while downloading captcha image " + www.error + "\n" + www.text);
                var frm = InfoMessageForm.show()as InfoMessageForm;
                frm.init(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess, (bt) =>
                {
                    GameCore.instance.RestartApplication("YES");
                }, null);
                frm.setTitle("MT_CaptchaNotDownloadedCaption");
                frm.setText("MT_CaptchaNotDownloadedText");
            }
        }

        public void close()
        {
            // Deactivates by instance rather than by type name.
            Manager.Singleton.DeactivateForm(this);
        }
    }
}
