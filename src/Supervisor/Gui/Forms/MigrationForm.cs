/*
 * Shows an account-migration dialog with two account buttons, a left and a right one, and runs
 * caller-supplied callbacks after the player confirms a choice. The static show method picks one
 * of two layouts from a ControlType. It records that layout name so close() later deactivates the
 * same one. Callers fill the buttons through SetLeftUserData and SetRightUserData and assign the
 * three public callbacks. OnButtonEvent opens an FBSureAccountForm confirmation first. A confirmed
 * result then calls the matching callback and closes the form.
 */
namespace Gui
{
    using Common;
	using System;


    using Common.Logger;

	using UnityEngine;

	public class MigrationForm : Form
    {
        /// <summary>
        /// Chooses both the layout that show() activates and how OnButtonEvent treats the two
        /// account buttons.
        /// </summary>
        public enum ControlType
        {
            Select = 0,
            Free = 1,
        }

        #region CLASS CONSTANTS

        /// <summary> Тип формы. </summary>
        public const string TypeName = "MigrationForm";

        public const string tMigrationFree = "MigrationFormFree";
        public const string tMigrationSelect = "MigrationFormSelect";
        /// <summary>
        /// Set by show() after activation, so it stays at its default, Select, until show() runs.
        /// </summary>
        private ControlType _controlType;

        /// <summary>
        /// Name of the layout that is currently active, taken from tMigrationFree or
        /// tMigrationSelect; close() relies on it.
        /// </summary>
        private string _currentTypeName = string.Empty;

		#endregion

		#region CLASS ATTRIBUTES

        [BindWidgetAttribute("imgUserIcon")]
        protected ImageWidget _imgUserIcon;

		[BindWidgetAttribute("btnCancel")]
		public ButtonWidget btnCancel { get; private set; }

		[BindWidgetAttribute("txtTitle")]
		public RichTextWidget txtTitle { get; private set; }

        [BindWidgetAttribute("btnLeft")]
        public ButtonWidget btnLeft { get; private set; }

        [BindWidgetAttribute("btnRight")]
        public ButtonWidget btnRight { get; private set; }

        public System.Action btnLeftCallback;
        public System.Action btnRightCallback;
        public System.Action btnExitCallback;

        private string _leftUserName;
        private string _leftUserLevel;

        private string _rightUserName;
        private string _rightUserLevel;

		#endregion

		#region CTOR

        /// <summary>
        /// Reset runs only for an exact MigrationForm, not for a subclass.
        /// </summary>
        public MigrationForm()
        {
            if (GetType() == typeof(MigrationForm))
            { 
                Reset();
            }
        }

		#endregion

		#region OVERRIDED FORM METHODS

        public override string GetTypeName() { return TypeName; }

        public void close()
        {
            Manager.Singleton.DeactivateForm(_currentTypeName);
        }

        /// <summary>
        /// A null image is only logged; it is still assigned to the icon widget.
        /// </summary>
        public void SetAvatar(global::Graphics.Image avatarImage)
        {
            if (avatarImage == null)
            {
                OSXNative.LogStrW("GameCenter user avatar == NULL");
            }

            _imgUserIcon.Image = avatarImage;
        }

        public void SetLeftUserData(string userName, string userLevel)
        {
            _leftUserName = userName;
            _leftUserLevel = userLevel;
            // The left name is shown unchanged; only the right name is passed through the helper
            // below.
            btnLeft.Format(new object[] {_leftUserName, _leftUserLevel});
        }

        public void SetRightUserData(string userName, string userLevel)
        {
            _rightUserName = userName;
            _rightUserLevel = userLevel;
            // Passes the right name through Helper.getEllipsisWidgetText with argument 8 before it
            // is shown; _rightUserName itself keeps the full value.
            var resultString = Helper.getEllipsisWidgetText(8, _rightUserName, true);
            btnRight.Format(new object[] { resultString, _rightUserLevel });
        }

        /// <summary>Проверка нажатия на доступные элементы.</summary>
        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {

            if (theEvent == ButtonEvent.Click)
            {
                // If the left button is clicked while btnLeftCallback is null, this test fails and
                // the click falls through to the final branch, which runs the exit callback and
                // closes.
                if (theButton == btnLeft && btnLeftCallback != null)
                {
                    string userName;
                    string userLevel;

                    // In Select mode the dialog confirms the left user's data, with "Player_"
                    // added in front and the helper applied with argument 30. In Free mode it
                    // confirms the right user's data, unchanged.
                    if (_controlType == ControlType.Select)
                    {
                        userName = Helper.getEllipsisWidgetText(30, "Player_" + _leftUserName, true);
                        userLevel = _leftUserLevel;
                    }
                    else
                    {
                        userName = _rightUserName;
                        userLevel = _rightUserLevel;
                    }

                    // The callback and close() run only when the confirmation returns Ok, so
                    // cancelling leaves this form open.
                    FBSureAccountForm.show(userName, userLevel, result =>
                    {
                        if (result.FormResult == FBSureAccountForm.FormResults.Ok)
                        {
                            btnLeftCallback();
                            close();
                        }
                    });
                }
                else if (theButton == btnRight && btnRightCallback != null)
                {
                    OSXNative.LogStrW("ControlTYPE == " + _controlType);
                    if (_controlType == ControlType.Select)
                    {
                        var userName = Helper.getEllipsisWidgetText(30, "Player_" + _rightUserName, true);
                        FBSureAccountForm.show(userName, _rightUserLevel, result =>
                        {
                            if (result.FormResult == FBSureAccountForm.FormResults.Ok)
                            {
                                btnRightCallback();
                                close();
                            }
                        });
                    }
                    else
                    {
                        // In Free mode the right button asks about a new game instead of
                        // confirming an account.
                        FBSureAccountForm.showAskNewGame(result =>
                        {
                            if (result.FormResult == FBSureAccountForm.FormResults.Ok)
                            {
                                btnRightCallback();
                                close();
                            }
                        });
                    }
                }

                else
                {
                    // Reached for any other click, including btnCancel, and for a chosen button
                    // whose callback is null.
                    if (btnExitCallback != null)
                    {
                        btnExitCallback();
                    }

                    close();
                }
            }
        }

        public static MigrationForm show(ControlType controlType)
        {
            var type = String.Empty;
            // A value outside the two enum members leaves type empty, and show then returns null
            // without activating anything.
            switch (controlType)
            {
                case ControlType.Select:
                    type = tMigrationSelect;
                    break;

                case ControlType.Free:
                    type = tMigrationFree;
                    break;
            }

            OSXNative.LogStr("Show MigrationForm dialog: controlType=" + controlType);
            MigrationForm result = null;
            if (type != String.Empty)
            {
                result = Manager.Singleton.ActivateForm(type, true) as MigrationForm;
                result._currentTypeName = type;
                result._controlType = controlType;
            }
            return result;
        }

		#endregion
    }
}
