/*
 * Shows one shared waiting overlay that swallows every key, with optional text and an optional
 * delay before it becomes visible. Activate creates the form only when none is tracked but updates
 * the text on every call. Deactivate forgets the instance once the manager reports it deactivated.
 */
using System.Collections;
using UnityEngine;
using Common;
using ZENRAVIAClient.UnityClient;
using Logic;

namespace Gui
{
    public class WaitingForm : Form
    {
        public const string TypeName = "waiting_form";

        public WaitingForm()
        {
            if(typeof(WaitingForm) == this.GetType())
                Reset();
        }

        [BindWidget("text")]
        public RichTextWidget textWidget { get; private set; }

        /// <summary>
        /// Every key, Escape included, is consumed here and never reaches the base form.
        /// </summary>
        public override void KeyDown(KeyCode key)
        {
            
        }

        private static IEnumerator _ShowAfterCoroutine(float delay)
        {
            if(instance != null)
            {
                instance.Visible = false;
            }

            yield return new WaitForSeconds(delay);

            if(instance != null)
            {
                instance.Visible = true;
            }
        }

        public static WaitingForm instance { get; private set; }

        public static WaitingForm Activate()
        {
            return Activate(string.Empty, 0f);
        }

        public static WaitingForm Activate(float delay)
        {
            return Activate(string.Empty, delay);
        }

        public static WaitingForm Activate(string text)
        {
            return Activate(text, 0f);
        }

        public static WaitingForm Activate(string text, float delay)
        {
            // True only when a new form is created, and the delay applies only then. So
            // Activate("x", 0.5f) on an overlay that is already showing changes the text but
            // leaves it visible.
            bool isDelayed = instance == null;

            if(isDelayed)
            {
                instance =  Manager.Singleton.ActivateForm(TypeName) as WaitingForm;
            }

            instance.textWidget.Text = text;

            if(isDelayed && delay > 0f)
            {
                GameCore.instance.StartCoroutine(_ShowAfterCoroutine(delay));
            }

            return instance;
        }

        public static void Deactivate()
        {
            if(instance != null && Manager.Singleton.DeactivateForm(instance))
            {
                instance = null;
            }
        }
    } // class WaitingForm
} // namespace Gui
