/*
 * Holds the daily reward form back until no level-up is waiting: canHandle returns false while the
 * session reports a ShowLeveUpTask or the level-up form is active. Once it passes, the
 * ShowFormTask base shows the form and waits for it to close.
 */
using System;
using Gui;
using SharedTypes;

namespace Logic
{
    /// <summary>Показ формы ежедневной награды (KingReward); выполняется, пока форма открыта.</summary>
    class ShowDailyRewardTask : ShowFormTask
    {
        private readonly KingReward _reward;

        /// <summary>
        /// The flag is static, so every ShowDailyRewardTask instance reports the same isExecuting
        /// value.
        /// </summary>
        protected static bool _executing { get; set; }

        public override bool isExecuting
        {
            get { return _executing; }
            set { _executing = value; }
        }

        public ShowDailyRewardTask(KingReward reward)
        {
            _reward = reward;
        }

        public override bool canHandle()
        {
            if (!base.canHandle())
            {
                return false;
            }
            // сначала новый уровень
            return !GameCore.getSession().hasTaskOfType<ShowLeveUpTask>(false) && !LevelUpForm.Active();
        }

        protected override Form showForm()
        {
            return DailyRewardForm.Show(_reward);
        }
    }
}
