using System;
using SharedTypes;

namespace Logic
{
    /// <summary>
    /// Показ итогов боя на арене: ждёт, пока сцена боя не загружается и другие задачи, блокирующие смену сцены,
    /// закончатся, и вызывает показ формы итогов арены.
    /// </summary>
    class ShowBattleResultFormTask : CommonTask
    {
        private readonly Action<Arena, BattleResult> _show;
        private readonly Arena _arena;
        private readonly BattleResult _battleResult;

        public ShowBattleResultFormTask(Action<Arena, BattleResult> show, Arena arena, BattleResult battleResult)
        {
            _show = show;
            _arena = arena;
            _battleResult = battleResult;
        }

        public override bool canHandle()
        {
            return base.canHandle() && !GameCore.getSession().hasExecutingTask(BLOCK_LOAD_SCENE);
        }

        public override bool handleTask()
        {
            if (base.handleTask())
            {
                return true;
            }
            if (_show != null && _arena != null)
            {
                _show(_arena, _battleResult);
            }
            return true;
        }
    }
}
