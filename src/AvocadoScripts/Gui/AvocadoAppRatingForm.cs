/*
 * Manages a single popup through static members. show activates it only when none is live and
 * records the Unix time in lastShowTime. hide deactivates it and forgets it. showFor starts a
 * coroutine on GameCore.instance that shows the form, waits the given seconds and hides it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Gui
{
    public sealed class AvocadoAppRatingForm : Form
    {
        public const string TypeName = "AvocadoAppRating";

        public AvocadoAppRatingForm()
        {
            Reset();
        }

        public static int lastShowTime { get; private set; }
        public static AvocadoAppRatingForm form { get; private set; }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public static void show()
        {
            if (form == null)
            {
                form = (AvocadoAppRatingForm) Manager.Singleton.ActivateForm(TypeName, false);
                lastShowTime = ZENRAVIA.Server.Times.TimeManager.getUnixTime();
            }
        }

        public static void hide()
        {
            if (form != null)
            {
                Manager.Singleton.DeactivateForm(form);
                form = null;
            }
        }

        public static void showFor(int seconds)
        {
            GameCore.instance.StartCoroutine(_showForCoroutine(seconds));
        }

        /// <summary>
        /// If the form was already showing, show does nothing, but hide still closes it when the
        /// wait ends.
        /// </summary>
        private static IEnumerator _showForCoroutine(int seconds)
        {
            show();
            yield return new WaitForSeconds(seconds);
            hide();
        }
    }
}
