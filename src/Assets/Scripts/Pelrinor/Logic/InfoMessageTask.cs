/*
 * Shows a dialog form as a queued task and routes its button clicks back to the caller.
 * Constructors and setters only store the dialog mode, side, callbacks and title and text
 * parameters. handleTask later opens the form, initializes it with those values and sends every
 * click to an internal handler, which calls the caller's callback and then removes the task,
 * closing the form and clearing its flags.
 */
using System;

using Gui;
using SharedTypes;
using UnityEngine;
using Common.Statistics;

namespace Logic
{
	/// <summary>
	/// Класс для отображения всплывающего сообщения
	/// </summary>
	public class InfoMessageTask : CommonTask
	{
		/// <summary>
		/// Two alternative click callbacks; when both are set, only the plain one is called.
		/// </summary>
		Gui.InfoMessageForm.OnButtonClicked _onButtonClickedCallback;
		Gui.InfoMessageForm.OnButtonClickedForm _onButtonClickedFormCallback;

		Gui.InfoMessageForm.onCreateCustomButtonsPanel _onCreateCustomButtonsCallback;
		/// <summary>
		/// дополнительные параметры для _title/_text
		/// </summary>
		object[] _titleParams;
		object[] _textParams;

		/// <summary>
		/// тип диалога (Help, YesNo, ToProfile, ...)
		/// </summary>
		Gui.InfoMessageForm.DialogMode _dialogMode = Gui.InfoMessageForm.DialogMode.Unknown;

		/// <summary>
		/// Set only by the SharingInfo constructor; it selects the init overload that also receives
		/// _info.
		/// </summary>
		bool _isSharing;
		SharingInfo _info;

		/// <summary>
		/// тип диалога - появляется с левой или правой стороны
		/// </summary>
		Gui.InfoMessageForm.BackType _type = Gui.InfoMessageForm.BackType.Unknown;

		/// <summary>
		/// имя формы, которая будет отображаться
		/// </summary>
		string _formName = string.Empty;

		/// <summary>
		/// Форма сообщения
		/// </summary>
		private Gui.InfoMessageForm _msgBox;
		/// <summary>
		/// Called once with the opened form after its title and text are set, so the caller can
		/// adjust it.
		/// </summary>
		private System.Action<Gui.InfoMessageForm> _onShowFormCallback;

        /// <summary>
        /// Простой текст, без использования ключа.
        /// </summary>
        private string _simpleText = string.Empty;

		public InfoMessageTask()
		{
			_type = Gui.InfoMessageForm.BackType.Unknown;
		}

		/// <summary>
		/// Base constructor that the shorter overloads chain to; it clears the form-aware click
		/// callback so only the plain one is stored.
		/// </summary>
		public InfoMessageTask(Gui.InfoMessageForm.DialogMode dialogMode, Gui.InfoMessageForm.BackType type, Gui.InfoMessageForm.OnButtonClicked onButtonClickedCallback, Gui.InfoMessageForm.onCreateCustomButtonsPanel onCreateCustomButtonsCallback)
		{
			_dialogMode = dialogMode;
			_type = type;

			_onButtonClickedCallback = onButtonClickedCallback;
			_onButtonClickedFormCallback = null;
			_onCreateCustomButtonsCallback = onCreateCustomButtonsCallback;
		}
        /// <summary>
        /// Same as the base constructor, but it opens the named form instead of the default one.
        /// </summary>
        public InfoMessageTask(Gui.InfoMessageForm.DialogMode dialogMode, Gui.InfoMessageForm.BackType type, Gui.InfoMessageForm.OnButtonClicked onButtonClickedCallback, Gui.InfoMessageForm.onCreateCustomButtonsPanel onCreateCustomButtonsCallback, string formName)
        {
            _dialogMode = dialogMode;
            _type = type;

            _onButtonClickedCallback = onButtonClickedCallback;
            _onCreateCustomButtonsCallback = onCreateCustomButtonsCallback;
            _formName = formName;
        }


        public InfoMessageTask(Gui.InfoMessageForm.DialogMode dialogMode, Gui.InfoMessageForm.BackType type, Gui.InfoMessageForm.OnButtonClicked onButtonClickedCallback)
            : this(dialogMode, type, onButtonClickedCallback, null)
		{
		}

        /// <summary>
        /// The null is cast so the call binds to the four-argument constructor that takes a plain
        /// click callback; this overload then keeps only the show callback and the form-aware click
        /// callback.
        /// </summary>
        public InfoMessageTask(Gui.InfoMessageForm.DialogMode dialogMode, Gui.InfoMessageForm.BackType type, System.Action<Gui.InfoMessageForm> onShowFormCallback, Gui.InfoMessageForm.OnButtonClickedForm onButtonClickedFormCallback)
            : this(dialogMode, type, null as Gui.InfoMessageForm.OnButtonClicked, null)
        {
			_onShowFormCallback = onShowFormCallback;
			_onButtonClickedFormCallback = onButtonClickedFormCallback;
        }

		public InfoMessageTask(Gui.InfoMessageForm.DialogMode dialogMode, Gui.InfoMessageForm.BackType type)
			: this(dialogMode, type, null as Gui.InfoMessageForm.OnButtonClicked, null)
		{
		}

		public InfoMessageTask(Gui.InfoMessageForm.DialogMode dialogMode, Gui.InfoMessageForm.BackType type, SharingInfo info)
			: this(dialogMode, type, null as Gui.InfoMessageForm.OnButtonClicked, null)
		{
			_isSharing = true;
			_info = info;
		}

        public InfoMessageTask(Gui.InfoMessageForm.DialogMode dialogMode, Gui.InfoMessageForm.BackType type, Gui.InfoMessageForm.OnButtonClickedForm onButtonClickedFormCallback)
            : this(dialogMode, type, null as Gui.InfoMessageForm.OnButtonClicked, null)
        {
            _onButtonClickedFormCallback = onButtonClickedFormCallback;
        }

        #region override

		/// <summary>
		/// Static, so every InfoMessageTask, subclasses included, shares one executing flag.
		/// </summary>
		protected static bool _executing { get; set; }
		public override bool isExecuting { get { return _executing; } set { _executing = value; } }

		#endregion

		#region interface

        /// <summary>
        /// Установить тип диалога
        /// </summary>
        /// <param name="dialogMode">YesNo, Help, ToProfile или другой вариант</param>
        /// <returns></returns>
        public void setDialogMode(Gui.InfoMessageForm.DialogMode dialogMode)
        {
            _dialogMode = dialogMode;
        }

        /// <summary>
        /// Установить тип диалога
        /// </summary>
        /// <param name="type">Left или Right</param>
        /// <returns></returns>
        public void setBackType(Gui.InfoMessageForm.BackType type)
        {
            _type = type;
        }

        /// <summary>
        /// установка колбэков для кнопок
        /// </summary>
        /// <param name="callback">делегат(см. описание/определение InfoMessageForm.OnButtonClicked)</param>
        public void setButtonsCallback(Gui.InfoMessageForm.OnButtonClicked onButtonClickedCallback)
        {
            _onButtonClickedCallback = onButtonClickedCallback;
        }

		/// <summary>
		/// Добавляет функцию, через которую происходит добавление кастомных кнопок в диалоговое окно наподобие
		/// AwardDialog.
		/// </summary>
		public void setCreateCustomButtonsCallback(Gui.InfoMessageForm.onCreateCustomButtonsPanel onCreateCustomButtonsCallback)
		{
			_onCreateCustomButtonsCallback = onCreateCustomButtonsCallback;
		}

		/// <summary>
		/// добавление дополнительных параметров к title
		/// </summary>
		/// <param name="list">параметры передаем из кода</param>
		public void setTitle(params object[] list)
		{
			// The values are only stored and reach the form when handleTask runs, so calling this
			// after the task is queued but before it is handled still applies.
			_titleParams = list;
		}

		/// <summary>
		/// добавление дополнительных параметров к text
		/// </summary>
		/// <param name="list">параметры передаем из кода</param>
		public void setText(params object[] list)
		{
			// Text parameters; handleTask ignores them when a simple text is set.
			_textParams = list;
		}

        /// <summary>
        /// Устанавливает простой текст в сообщение, без использования ключевого слова.
        /// </summary>
        /// <param name="text">Текст.</param>
        public void setSimpleText(string text)
        {
            _simpleText = text;
        }

		/// <summary>
		/// Holds the dialog back while a battle start is pending, while an executing task blocks
		/// scene loading, or while an award dialog is active.
		/// </summary>
		public override bool canHandle()
		{
            if (!base.canHandle())
            {
                return false;
            }

			if (GameCore.getSession().waitingForStartBattle)
			{
				return false;
			}

			if (GameCore.getSession().hasExecutingTask(LogicTask.BLOCK_LOAD_SCENE))
			{
				return false;
			}

			if (AwardDialog.Active())
			{
				return false;
			}

			return true;
		}

		public override bool handleTask()
		{
            if (base.handleTask())
            {
                return true;
            }

			// Sets the same scene-loading flag that canHandle checks through hasExecutingTask;
			// removeTask clears it.
			_flags.Init(LogicTask.BLOCK_LOAD_SCENE, true);

            // An empty form name, the default, opens the standard form.
            if (string.IsNullOrEmpty(_formName))
            {
                _msgBox = InfoMessageForm.show();
            }
            else
            {
                _msgBox = InfoMessageForm.show(_formName);
            }

			// Both init calls pass the internal click handler rather than the caller's callbacks,
			// so every click leads to removal.
			if (_isSharing)
			{
				_msgBox.init(_dialogMode, _type, new InfoMessageForm.OnButtonClickedForm(_onInternalButtonsCallback), _onCreateCustomButtonsCallback, _info);
			}
			else
			{
				_msgBox.init(_dialogMode, _type, new InfoMessageForm.OnButtonClickedForm(_onInternalButtonsCallback), _onCreateCustomButtonsCallback);
			}
            
            _msgBox.setTitle(_titleParams);

            // A non-empty simple text replaces the keyed text parameters entirely.
            if (!string.IsNullOrEmpty(_simpleText))
            {
                _msgBox.setSimpleText(_simpleText);
            }
            else
            {
                _msgBox.setText(_textParams);
            }

			if (_onShowFormCallback != null)
			{
				_onShowFormCallback(_msgBox);
			}

			// Returns false with the form open; the task ends only when a button click calls
			// removeTask.
			return false;
		}

		/// <summary>
		/// Prefers the plain callback and falls back to the form-aware one, so at most one is
		/// called, and the task is removed either way, even when no callback is set.
		/// </summary>
		void _onInternalButtonsCallback(Gui.InfoMessageForm.InfoButton button, Gui.InfoMessageForm form)
		{
            if (_onButtonClickedCallback != null)
            {
                _onButtonClickedCallback(button);
            }
            else if (_onButtonClickedFormCallback != null)
            {
                _onButtonClickedFormCallback(button, form);
            }

			removeTask();
		}

		/// <summary>
		/// Closes the form and clears the flag set in handleTask before the base removal.
		/// </summary>
		public override void removeTask()
		{
			_msgBox.close();
			_flags.Clear();

			base.removeTask();
		}

		#endregion
	}
}
