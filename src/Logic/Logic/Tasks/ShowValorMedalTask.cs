using System;
using Gui;
using SharedTypes;

namespace Logic
{
    /// <summary>
    /// Показ окна медали доблести: награда за победы на узле (сервер прислал, sessionId - сессия выбора
    /// наград) или просмотр медали узла (valorInfo - победы и их предел, sessionId = -1).
    /// Большое окно - для наград с выбором больше двух существ. Выполняется, пока окно открыто.
    /// </summary>
    class ShowValorMedalTask : ShowFormTask
    {
        private const int SMALL_FORM_UNITS = 2;

        private readonly ValorMedalReward _reward;
        private readonly CountLimitPair _valorInfo;
        private readonly int _sessionId;

        protected static bool _executing { get; set; }

        public override bool isExecuting
        {
            get { return _executing; }
            set { _executing = value; }
        }

        public ShowValorMedalTask(ValorMedalReward reward, CountLimitPair valorInfo, int sessionId)
        {
            _reward = reward;
            _valorInfo = valorInfo;
            _sessionId = sessionId;
        }

        public override bool canHandle()
        {
            return base.canHandle() && !LevelUpForm.isActiveForm;
        }

        protected override Form showForm()
        {
            if (_reward == null)
            {
                return null;
            }
            ValorMedalForm.Mode mode = (_reward.units != null && _reward.units.Count > SMALL_FORM_UNITS)
                ? ValorMedalForm.Mode.Large
                : ValorMedalForm.Mode.Small;
            return ValorMedalForm.Show(mode, _reward, _valorInfo, _sessionId);
        }
    }
}
