using Gui;

using UnityEngine;
using Common;

namespace Logic
{
	class ShowSimpleMassageBoxTask : CommonTask
	{
		/// <summary>
		/// These values are passed to responseDelegate as its result argument.
		/// </summary>
		public enum buttonRequestId : int
		{
			BUTTON_YES = 0,
			BUTTON_NO = 1,
		};

		public delegate void responseDelegate(int sessionId, int result);

		private string _label;
		private bool _isQuestion;
		private bool _isUseTemplate;
		private int _mbSessionId;
		private responseDelegate _callback;
		private object[] _templateParams;
		private bool _showButtons;

		/// <summary>
		/// Конструктор. Все запросы на отображение сообщений отдельно от инфо контрола всех типов через этот таск
		/// </summary>
		/// <param name="label">Сообщение</param>
		/// <param name="isQuestion">Отображать ли кнопку "нет"</param>
		/// <param name="isUseTemplate">опреляет, брать ли строку сообщения из шаблонов</param>
		/// <param name="mbSessionId">id требуемый колбэком</param>
		/// <param name="callback">Колбэк, в который передается выбор пользователя</param>
		/// <param name="templateParams">Параметры сообщения, только если isUseTemplate == true</param>
		public ShowSimpleMassageBoxTask(string label, bool isQuestion, bool isUseTemplate, int mbSessionId = 0,
			responseDelegate callback = null, bool showButtons = true, params object[] templateParams)
		{
			_label = label;
			_isQuestion = isQuestion;
			_isUseTemplate = isUseTemplate;
			_mbSessionId = mbSessionId;
			_callback = callback;
			_templateParams = templateParams;
			_showButtons = showButtons;
		}

		/// <summary>
		/// This static flag belongs to this class and is separate from the one in InfoMessageTask.
		/// </summary>
		protected static bool _executing { get; set; }
		public override bool isExecuting { get { return _executing; } set { _executing = value; } }

		/// <summary>
		/// Unlike InfoMessageTask, only BLOCK_LOAD_SCENE holds this task back; a pending battle
		/// start or an open award dialog does not.
		/// </summary>
		public override bool canHandle()
		{
            if (!base.canHandle())
            {
                return false;
            }

			if (GameCore.getSession().hasExecutingTask(LogicTask.BLOCK_LOAD_SCENE))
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

			_flags.Init(LogicTask.BLOCK_LOAD_SCENE, true);

			// When showButtons is false, no buttons are shown whatever isQuestion says. Otherwise
			// isQuestion chooses YesNo over YesOnly.
			SimpleMessageBox.Show(_label, _isUseTemplate, _showButtons ? (_isQuestion ? SimpleMessageBox.ButtonsMode.YesNo : SimpleMessageBox.ButtonsMode.YesOnly) : SimpleMessageBox.ButtonsMode.NoButtons, new SimpleMessageBox.msgBoxClosed(_msgBoxClosed), _templateParams);

			return false;
		}

		protected void _msgBoxClosed(SimpleMessageBox.Button btn)
		{
			// Every button other than No is reported as BUTTON_YES.
			buttonRequestId res = buttonRequestId.BUTTON_YES;

			if (btn == SimpleMessageBox.Button.No)
				res = buttonRequestId.BUTTON_NO;

			if (_callback != null)
				_callback(_mbSessionId, (int)res);

			// The callback runs before the task is removed and BLOCK_LOAD_SCENE is cleared.
			removeTask();
		}

		public override void removeTask()
		{
			_flags.Clear();
			base.removeTask();
		}
	}
}
