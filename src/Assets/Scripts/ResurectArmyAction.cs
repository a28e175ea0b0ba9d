using System;

namespace Logic
{
    /// <summary>
    /// Что сделать, когда игрок закрыл минимагазин золота, открытый из-за нехватки денег на воскрешение армии:
    /// снова попробовать воскресить (форма армии передаёт свой метод).
    /// </summary>
    public class ResurectArmyAction : IMinishopAction
    {
        private readonly Action<ResurectArmyAction> _action;

        public ResurectArmyAction(Action<ResurectArmyAction> action)
        {
            _action = action;
        }

        public void run()
        {
            if (_action != null)
            {
                _action(this);
            }
        }
    }
}
