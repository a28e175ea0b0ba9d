using System;
using Gui;
using SharedTypes;

namespace Logic
{
    /// <summary>
    /// Показ формы нового уровня героя. Ждёт, пока панель приключения загрузит портрет героя (canShow),
    /// и выполняется, пока форма открыта.
    /// </summary>
    class ShowLeveUpTask : ShowFormTask
    {
        /// <summary>Форму можно показывать: портрет героя на панели приключения загружен.</summary>
        public static bool canShow = false;

        private readonly LevelUpData _data;

        protected static bool _executing { get; set; }

        public override bool isExecuting
        {
            get { return _executing; }
            set { _executing = value; }
        }

        public ShowLeveUpTask(LevelUpData data)
        {
            _data = data;
        }

        public override bool canHandle()
        {
            return canShow && base.canHandle() && !ValorMedalForm.isActiveForm;
        }

        protected override Form showForm()
        {
            return LevelUpForm.Show(_data);
        }
    }
}
