/*
 * Keeps six settings checkboxes in step with boolean GameSettings options. OnAddedToParent wraps
 * each bound checkbox in a private CheckBox record, stores the record in the widget's UserData and
 * in _listBoxes, and subscribes to its events. A Changed event or an F/M/H hotkey goes through
 * _tryChecked, which flips the stored option and runs side effects for fullscreen and friend
 * requests. show() copies every option into its widget before the panel appears, and
 * onChangeSetting pushes a single option change from outside into the matching widget.
 */
using System.Collections.Generic;
using Common;
using Common.Logger;
using Gui;
using UnityEngine;
using Log = Common.Logger.Logger;

namespace Gui.Customs
{
    public class SettingsWidget : CustomWidget
	{
		public const string TypeName = "SettingsWidget";
        /// <summary>
        /// One record per bound checkbox; _findCheckBox returns the first record whose option
        /// matches.
        /// </summary>
        private List<CheckBox> _listBoxes = new List<CheckBox>(6);

		public SettingsWidget()
		{
			// Reset runs only when the runtime type is exactly SettingsWidget; a derived type's
			// construction skips it here.
			if ((object)base.GetType() == (object)typeof(SettingsWidget))
			{
				this.Reset();
			}
		}

		/// <summary>
		/// Each of these properties is filled from the named child through BindWidget; if one is
		/// null, _onBindCheckbox skips it and it never enters _listBoxes.
		/// </summary>
		[BindWidget("music_menu_item")]
		public CheckboxWidget checkMusicMenu
		{
			get;
			protected set;
		}
		[BindWidget("sound_menu_item")]
		public CheckboxWidget checkSoundMenu
		{
			get;
			protected set;
		}
		[BindWidget("camera_menu_item")]
		public CheckboxWidget checkCameraMenu
		{
			get;
			protected set;
		}
		[BindWidget("hd_menu_item")]
		public CheckboxWidget checkHDMenu
		{
			get;
			protected set;
		}
		[BindWidget("fullscreen_menu_item")]
		public CheckboxWidget checkFullScreenMenu
		{
			get;
			protected set;
		}
		[BindWidget("friend_request_menu_item")]
		public CheckboxWidget checkFriendRequestnMenu
		{
			get;
			protected set;
		}


		public override string GetTypeName()
		{
			return TypeName;
		}

		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
            // The flag only chooses the "_Tablets" tooltip ids for music, sound and fullscreen;
            // the last three bindings use the same ids either way.
            if (GameCore.isDontNeedShowHotkey)
            {
				_onBindCheckbox(checkMusicMenu, GameSettings.Options.MUSIC_MUTE, "SP_Tool_MusicOn_Tablets", "SP_Tool_MusicOff_Tablets");
				_onBindCheckbox(checkSoundMenu, GameSettings.Options.SOUND_MUTE, "SP_Tool_SoundOn_Tablets", "SP_Tool_SoundOff_Tablets");
				// setWidgetState shows the first id when the option is true and the second when it
				// is false, so for fullscreen, friend requests, camera and HD the "Off" id belongs
				// to the true state, the reverse of music and sound.
				_onBindCheckbox(checkFullScreenMenu, GameSettings.Options.FULL_SCREEN, "SP_Tool_FullscreenOff_Tablets", "SP_Tool_FullscreenOn_Tablets");
			}
			else 
			{
				_onBindCheckbox(checkMusicMenu, GameSettings.Options.MUSIC_MUTE, "SP_Tool_MusicOn", "SP_Tool_MusicOff");
				_onBindCheckbox(checkSoundMenu, GameSettings.Options.SOUND_MUTE, "SP_Tool_SoundOn", "SP_Tool_SoundOff");
				_onBindCheckbox(checkFullScreenMenu, GameSettings.Options.FULL_SCREEN, "SP_Tool_FullscreenOff", "SP_Tool_FullscreenOn");
			}
			_onBindCheckbox(checkFriendRequestnMenu, GameSettings.Options.FRIEND_REQUEST, "SP_Tool_FriendshipRequestsOff", "SP_Tool_FriendshipRequestsOn");
			_onBindCheckbox(checkCameraMenu, GameSettings.Options.CAMERA_FLY, "SP_Tool_CameraCinematicOff", "SP_Tool_CameraCinematicOn");
			_onBindCheckbox(checkHDMenu, GameSettings.Options.HD_MODE, "SP_Tool_HDOff", "SP_Tool_HDOn");
		}

        /// <summary>
        /// UserData carries the record so onCheckedEventHandler can get from the widget back to its
        /// option and tooltip ids.
        /// </summary>
        private void _onBindCheckbox(CheckboxWidget checkbox, GameSettings.Options type, string checkTool, string unCheckTool)
        {
            if (checkbox == null)
            {
                return;
            }

            CheckBox box = new CheckBox(checkbox, type, checkTool, unCheckTool);
            checkbox.UserData = box;
            _listBoxes.Add(box);
            checkbox.Listener += onCheckedEventHandler;
        }

        /// <summary>
        /// Only Changed events reach the toggle; UserData that is not a CheckBox turns into null
        /// through the as-cast, and _tryChecked ignores null.
        /// </summary>
        public void onCheckedEventHandler(CheckboxWidget theWidget, CheckboxEvent theEvent)
        {
            if (theEvent == CheckboxEvent.Changed && theWidget != null && theWidget.UserData != null)
            {
                _tryChecked(theWidget.UserData as CheckBox);
            }
        }

        private void _tryChecked(CheckBox chb)
        {
            if (chb != null)
            {
                // The new value is the negation of the stored option, not of the widget's Checked
                // flag. Example: FULL_SCREEN stored false becomes true, and because oldValue was
                // false the panel hides.
                bool oldValue = GameSettings.GetBoolOption(chb.type);
                GameSettings.SetBoolOption(chb.type, !oldValue);
                if (chb.type == GameSettings.Options.FULL_SCREEN && !oldValue)
                {
                    hide();
                }
                // A friend-request toggle disables its own checkbox and passes the new value
                // (!oldValue) to the neighbour manager; nothing in this class calls
                // unlockAutoRejectBtn.
                if (chb.type == GameSettings.Options.FRIEND_REQUEST)
                {
                    lockAutoRejectBtn();
                    GameCore.getSession().neighbourManager.setAutoRejectFrienshipRequests(!oldValue);
                }
            }
        }

        /// <summary>
        /// newValue is cast to bool, so it must be a boxed bool; an option with no bound checkbox
        /// is ignored.
        /// </summary>
        public void onChangeSetting(GameSettings.Options option, object newValue)
        {
            CheckBox box = _findCheckBox(option);
            if (box != null)
            {
                box.onUpdateOption((bool)newValue);
            }
        }

        private CheckBox _findCheckBox(GameSettings.Options option)
        {
            return _listBoxes.Find(c => option == c.type);
        }
        
        /// <summary>
        /// Hotkeys run the same toggle as a click without any Changed event; any key other than F,
        /// M or H leaves chb null, so nothing happens.
        /// </summary>
        public void onFormKeyDown(KeyCode theKey)
        {
            CheckBox chb = null;
            switch (theKey)
            {
				case KeyCode.F:      chb = _findCheckBox(GameSettings.Options.FULL_SCREEN) ; break;
				case KeyCode.M:      chb = _findCheckBox(GameSettings.Options.MUSIC_MUTE); break;
				case KeyCode.H:      chb = _findCheckBox(GameSettings.Options.SOUND_MUTE); break;
            }
            _tryChecked(chb);
        }

        /// <summary>
        /// Links one checkbox widget to its option and to the tooltip ids for its true and false
        /// states.
        /// </summary>
        private class CheckBox
        {
			public CheckboxWidget widget;
			public GameSettings.Options type;
            public string checkTool;
            public string unCheckTool;

            public CheckBox(CheckboxWidget widget, GameSettings.Options type, string checkTool, string unCheckTool)
			{
                this.widget = widget;
                this.type = type;
                this.checkTool = checkTool;
                this.unCheckTool = unCheckTool;
			}

            public void onUpdateOption(bool newValue)
            {
                setWidgetState(newValue);
            }

            /// <summary>
            /// Sets Checked and the tooltip together: true picks checkTool, false picks
            /// unCheckTool.
            /// </summary>
            public void setWidgetState(bool value)
            {
                widget.Checked = value;
                widget.ToolTip.TextId = value ? checkTool : unCheckTool;
            }

        }

        /// <summary>
        /// Each option is re-read on show, so changes made while the panel was hidden show up.
        /// </summary>
        public void show()
		{
            _listBoxes.ForEach(c =>
            {
                bool boolOption = GameSettings.GetBoolOption(c.type);
                c.setWidgetState(boolOption);
            });
            Visible = true;
		}

		public void hide()
		{
			Visible = false;
		}

        /// <summary>
        /// Enabled is written only when it would change; both methods read checkFriendRequestnMenu
        /// directly with no null check.
        /// </summary>
        public void lockAutoRejectBtn()
        {
            if (checkFriendRequestnMenu.Enabled)
            {
                checkFriendRequestnMenu.Enabled = false;
            }
        }

        public void unlockAutoRejectBtn()
        {
            if (!checkFriendRequestnMenu.Enabled)
            {
                checkFriendRequestnMenu.Enabled = true;

            }
        }
    }
}
